/*
 * Drives the sample lobby through its login scene. The tests type a player id and password, pick a
 * game and tap login, then follow the flow into the SampleGame scene, where the game shows a
 * ticket that the test server maps back to the player. Once in the game, the tests call
 * RecordingGame.Helper to check volumes, screen mode, language, leaving and reloading, and error
 * and ticket reports. InGame is the shared entry: it returns only when the game scene is loaded
 * and its ticket text is longer than 30 characters.
 */
using OneSDK.StarterPack;
using Player;
using SampleP8Lobby;
using UnityEngine;
using Xunit;

namespace Tests.Sample
{
    public class SampleLobbyTests
    {

        static Harness LoginScene()
        {
            var app = new Harness().Start(SampleScenes.Register, "login-scene");
            app.Frames(2);
            return app;
        }

        /// <summary>
        /// pick is an index into the selectGame drop-down; in the cases here 0 leads to game 1009,
        /// 1 to 1011 and 2 to 9999.
        /// </summary>
        static void Login(Harness app, string id, string password, int pick)
        {
            app.Do("type playerid " + id);
            app.Do("type password " + password);
            app.Do("pick selectGame " + pick);
            app.Do("tap btnLogin");
        }

        /// <summary>
        /// Returns null while no SampleGameImpl is loaded, so callers can poll it before the game
        /// scene exists.
        /// </summary>
        static string Ticket()
        {
            return Object.FindObjectOfType<SampleGameImpl>()?.txtTicket.text;
        }

        static Harness InGame(int pick = 0)
        {
            var app = LoginScene();
            Login(app, "demo01", "pass1234", pick);
            // The label "Received game ticker: " alone is 22 characters, so a length over 30 means
            // at least 9 characters of ticket follow it.
            app.Until(() => app.Scene == "SampleGame" && Ticket()?.Length > 30, "the game scene with a ticket");
            return app;
        }

        [Theory]
        [InlineData("", "pass1234")]
        [InlineData("demo01", "")]
        public void An_empty_id_or_password_sends_nothing(string id, string password)
        {
            using (var app = LoginScene())
            {
                Login(app, id, password, 0);
                app.Frames(20);
                // Either empty field stops the login before any lobby request is logged.
                Assert.True(app.Logged("Cannot provide null player id or password"));
                Assert.False(app.Logged("Lobby login request"));
                Assert.Equal("login-scene", app.Scene);
            }
        }

        [Fact]
        public void An_unreachable_lobby_service_shows_the_login_error()
        {
            using (var app = LoginScene())
            {
                // Disposing the server before login leaves the lobby service with nothing to
                // answer.
                app.Server.Dispose();
                Login(app, "demo01", "pass1234", 0);
                app.Until(() => app.Shows("Lobby Login Error"), "the login error");
            }
        }

        [Theory]
        [InlineData(0, "1009")]
        [InlineData(1, "1011")]
        public void Login_and_game_login_load_the_game_scene_showing_the_ticket(int pick, string code)
        {
            using (var app = InGame(pick))
            {
                // The ticket is cut from the text after its label, and the server's TicketPlayer
                // must map it to demo01.
                string ticket = Ticket().Substring("Received game ticker: ".Length);
                Assert.Equal("demo01", app.Server.TicketPlayer(ticket));
                Assert.True(app.Shows("txtTicket: Received game ticker: " + ticket));
                Assert.True(app.Logged("Lobby game login request: " + code));
                Assert.Equal(code, RecordingGame.Helper.GetGameIdFromLobby());
            }
        }

        /// <summary>
        /// A wrong password, the unknown game id 9999 and an expired session each wait for both a
        /// status text and a log line, then must leave the app in the login scene with no game.
        /// </summary>
        [Theory]
        [InlineData("demo01", "wrong", 0, "txtStatus: Lobby Login Completed", "Incorrect player id or password")]
        [InlineData("demo01", "pass1234", 2, "txtStatus: Error 4002 : Invalid Game Id", "Lobby game login request: 9999")]
        [InlineData("expired01", "pass1234", 0, "txtStatus: Error 4000 : Session Expired", "Lobby game login request: 1009")]
        public void A_refused_login_or_game_login_shows_its_status(string id, string password, int pick, string shown, string logged)
        {
            using (var app = LoginScene())
            {
                Login(app, id, password, pick);
                app.Until(() => app.Shows(shown) && app.Logged(logged), shown);
                // Ten more frames show that no late scene change follows the refusal.
                app.Frames(10);
                Assert.Equal("login-scene", app.Scene);
                Assert.Null(Object.FindObjectOfType<SampleGameImpl>());
            }
        }

        [Theory]
        [InlineData(0.4f, 1f)]
        [InlineData(0f, 0f)]
        public void Volumes_a_game_sets_are_on_or_off_and_handed_to_the_next_game(float volume, float handed)
        {
            using (var app = InGame())
            {
                var game = new RecordingGame();
                RecordingGame.Helper.SetMusicVolume(volume);
                RecordingGame.Helper.SetSfxVolume(volume);
                RecordingGame.Helper.Init("1009", game);
                // Init hands the game the settings in its first call: 0.4 arrives as 1 and 0 as 0,
                // with language 0 and env 1.
                Assert.EndsWith($"] music {handed} sfx {handed} language 0 env 1", game.Calls[0]);
            }
        }

        [Theory]
        [InlineData(false, 1024, 576)]
        [InlineData(true, 1920, 1080)]
        public void Fullscreen_or_windowed_sets_the_screen(bool full, int width, int height)
        {
            using (var app = InGame())
            {
                // The opposite mode is set first, so the asserted screen comes from the second
                // call; the full-screen size here is 1920 by 1080.
                RecordingGame.Helper.SetFullScreen(!full);
                RecordingGame.Helper.SetFullScreen(full);
                Assert.Equal(full, RecordingGame.Helper.GetFullScreen());
                Assert.Equal((width, height, full), (Screen.width, Screen.height, Screen.fullScreen));
            }
        }

        [Fact]
        public void A_language_change_is_handed_to_the_next_game()
        {
            using (var app = InGame())
            {
                var game = new RecordingGame();
                RecordingGame.Helper.ChangeLanguage(1);
                RecordingGame.Helper.Init("1009", game);
                Assert.Equal(1, RecordingGame.Helper.GetLanguageCode());
                Assert.Contains("language 1 env 1", game.Calls[0]);
            }
        }

        [Theory]
        [InlineData("BackToLobby")]
        [InlineData("BackToAppStart")]
        public void Back_goes_to_the_login_scene_keeping_one_lobby_that_logs_in_again(string call)
        {
            using (var app = InGame())
            {
                var lobby = Object.FindObjectOfType<SampleLobbyManager>();
                // The helper method is looked up by name on IGameHelper and called with no
                // arguments, so both cases share one body.
                typeof(IGameHelper).GetMethod(call).Invoke(RecordingGame.Helper, null);
                app.Until(() => app.Scene == "login-scene", "the login scene");
                app.Frames(2);
                // Exactly one SampleLobbyManager remains, it is the one from before, and its
                // drop-down again holds one option per game.
                Assert.Same(lobby, Assert.Single(Object.FindObjectsOfType(typeof(SampleLobbyManager))));
                Assert.Equal(lobby.gameInfo.Count, lobby.selectGame.options.Count);
                Assert.Null(Object.FindObjectOfType<SampleGameImpl>());
                // Only a tap is sent; no id or password is typed again.
                app.Do("tap btnLogin");
                app.Until(() => app.Scene == "SampleGame" && Ticket()?.Length > 30, "the game scene again");
            }
        }

        [Fact]
        public void ReloadScene_cleans_up_the_game_and_reloads_it_with_a_fresh_ticket()
        {
            using (var app = InGame())
            {
                var game = new RecordingGame();
                var old = Object.FindObjectOfType<SampleGameImpl>();
                string first = Ticket();
                RecordingGame.Helper.Init("1009", game);
                RecordingGame.Helper.ReloadScene();
                // ReloadScene calls the game's cleanup right away, as its second call after init.
                Assert.Equal("cleanup", game.Calls[1]);
                // old compares equal to null once Unity has destroyed the previous SampleGameImpl,
                // so the wait ends only after a new game instance has shown a new ticket.
                app.Until(() => old == null && Ticket()?.Length > 30, "the reloaded game with a ticket");
                Assert.Equal("SampleGame", app.Scene);
                Assert.NotEqual(first, Ticket());
                Assert.Equal("demo01", app.Server.TicketPlayer(Ticket().Substring("Received game ticker: ".Length)));
            }
        }

        [Fact]
        public void ReportError_and_RequestGameTicket_reach_the_lobby()
        {
            using (var app = InGame())
            {
                RecordingGame.Helper.ReportError(500, "lost", "1009");
                RecordingGame.Helper.RequestGameTicket();
                // Both calls are logged by the lobby before they return, with no frame in between.
                Assert.True(app.Logged("{SampleLobbyManager} Received Error :500[lost]"));
                Assert.True(app.Logged("{SampleLobbyManager} Request Game Ticket"));
            }
        }
    }
}
