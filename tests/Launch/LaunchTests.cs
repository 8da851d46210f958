/*
 * Drives a game launch end to end through the Harness: a page command in the web lobby starts the
 * download, the game scene loads, and the game's ticket is read from the sample game's text and
 * checked against the test server. InGame gives the later tests a lobby with the game already
 * running. Those tests call the lobby's IGameHelper through RecordingGame.Helper, then wait frame
 * by frame for the scene, the shown text or the recorded game calls to change.
 */
using OneSDK.StarterPack;
using Player;
using UnityEngine;
using Xunit;

namespace Tests.Launch
{
    /// <summary>
    /// A game launched from the web lobby: download, game login, the game scene with its ticket, and the lobby
    /// serving the game's IGameHelper calls.
    /// </summary>
    public class LaunchTests
    {

        /// <summary>
        /// Returns the text after the prefix, or null when no SampleGameImpl is loaded or its field
        /// holds anything else; the empty fallback makes StartsWith false, so a missing game also
        /// gives null. Example: "Received game ticker: ab12" gives "ab12".
        /// </summary>
        public static string Ticket()
        {
            string text = Object.FindObjectOfType<SampleGameImpl>()?.txtTicket.text ?? "";
            return text.StartsWith("Received game ticker: ") ? text.Substring("Received game ticker: ".Length) : null;
        }

        public static int Count(Harness app, string part)
        {
            // The lock on Logs is held while FindAll walks it, so code that locks the same list
            // cannot change it mid-scan.
            lock (app.Logs) return app.Logs.FindAll(l => l.Contains(part)).Count;
        }

        public static Harness InGame(string code = "1009")
        {
            var app = Harness.InLobby();
            app.Do("page launch(" + code + ")");
            // Ticket()?.Length is null while no ticket shows, and a lifted comparison with null is
            // false, so this waits for the game scene and a ticket longer than 30 characters.
            app.Until(() => app.Scene == "SampleGame" && Ticket()?.Length > 30, "the game scene with a ticket");
            return app;
        }

        [Fact]
        public void A_launch_from_the_lobby_page_opens_the_game_with_a_ticket_from_the_game_login()
        {
            using (var app = Harness.InLobby())
            {
                app.Do("page launch(1009)");
                bool downloading = false;
                // The non-short-circuit |= runs Shows on every poll and keeps downloading true
                // once DOWNLOADING has been seen, so the wait ends only if the download showed
                // before or together with the ticket.
                app.Until(() => (downloading |= app.Shows("txtProgress: DOWNLOADING")) && Ticket() != null, "the game with its ticket");
                Assert.Equal("SampleGame", app.Scene);
                Assert.Equal("demo01", app.Server.TicketPlayer(Ticket()));
                // The loading screen may still be up when the ticket appears, so its removal is
                // waited for rather than asserted at once.
                app.Until(() => !app.Shows("txtProgress"), "the loading screen to go");
            }
        }

        [Fact]
        public void The_game_sets_and_reads_volumes_language_and_fullscreen_and_the_next_init_gets_them()
        {
            using (var app = InGame())
            {
                RecordingGame.Helper.SetMusicVolume(0);
                RecordingGame.Helper.SetSfxVolume(0.4f);
                RecordingGame.Helper.ChangeLanguage(0);
                RecordingGame.Helper.SetFullScreen(false);
                Assert.Equal((0f, 1f, 0, false, false, "1009"), (RecordingGame.Helper.GetMusicVolume(), RecordingGame.Helper.GetSfxVolume(), RecordingGame.Helper.GetLanguageCode(), RecordingGame.Helper.GetFullScreen(), Screen.fullScreen, RecordingGame.Helper.GetGameIdFromLobby()));
                var game = new RecordingGame();
                RecordingGame.Helper.Init("1009", game);
                app.Until(() => game.Calls.Exists(c => c.StartsWith("init")), "the game's init");
                // RecordingGame formats init as "init code [ticket] music m sfx s language l env
                // e", so matching from the closing bracket checks the settings handed to the new
                // init and ignores the ticket.
                Assert.EndsWith("] music 0 sfx 1 language 0 env 2", game.Calls.Find(c => c.StartsWith("init")));
            }
        }

        [Fact]
        public void A_reported_error_shows_a_popup_whose_OK_returns_to_the_web_lobby()
        {
            using (var app = InGame())
            {
                RecordingGame.Helper.ReportError(7001, "Table closed", "1009");
                app.Frames(10);
                Assert.True(app.Shows("txtErrorCode: 7001") && app.Shows("txtErrorMessage: Table closed"));
                Assert.Equal("tapped btnOkay", app.Do("tap btnOkay"));
                app.Until(() => app.Scene == "epic-webview-lobby" && app.Shows("&ea=0"), "the web lobby");
                Assert.Null(Object.FindObjectOfType<SampleGameImpl>());
            }
        }

        [Fact]
        public void BackToLobby_cleans_up_the_game_and_reopens_the_web_lobby_as_back_from_a_game()
        {
            using (var app = InGame())
            {
                var game = new RecordingGame();
                RecordingGame.Helper.Init("1009", game);
                app.Until(() => game.Calls.Exists(c => c.StartsWith("init")), "the game's init");
                RecordingGame.Helper.BackToLobby();
                // Checked right after BackToLobby returns, with no wait, so the game's OnCleanup
                // must run within BackToLobby and be its last recorded call.
                Assert.Equal("cleanup", game.Calls[game.Calls.Count - 1]);
                app.Until(() => app.Scene == "epic-webview-lobby" && app.Shows("webview shown: ") && app.Shows("&ea=0"), "the web lobby");
            }
        }

        [Fact]
        public void ReloadScene_reloads_the_game_and_initialises_it_with_a_fresh_ticket()
        {
            using (var app = InGame())
            {
                string first = Ticket();
                var old = Object.FindObjectOfType<SampleGameImpl>();
                RecordingGame.Helper.ReloadScene();
                // Unity's == reports a destroyed object as null, so old == null means the first
                // game instance is gone; only a ticket shown after that counts.
                app.Until(() => old == null && Ticket() != null, "the reloaded game with a ticket");
                Assert.NotEqual(first, Ticket());
                Assert.Equal("demo01", app.Server.TicketPlayer(Ticket()));
                Assert.False(app.Logged("Server error code"));
            }
        }

        [Fact]
        public void A_ticket_the_game_asks_for_arrives_as_a_new_ticket()
        {
            using (var app = InGame())
            {
                var game = new RecordingGame();
                RecordingGame.Helper.Init("1009", game);
                app.Until(() => game.Calls.Exists(c => c.StartsWith("init")), "the game's init");
                int calls = game.Calls.Count;
                RecordingGame.Helper.RequestGameTicket();
                app.Until(() => game.Calls.Count > calls, "a new ticket");
                Assert.Matches(@"^ticket 200 \[\w{32}\]$", game.Calls[calls]);
                // "ticket 200 [" is 12 characters, so Substring(12, 32) takes the 32-character
                // ticket the pattern above guarantees; Calls[calls] is the first entry added after
                // the request.
                string ticket = game.Calls[calls].Substring(12, 32);
                Assert.Equal("demo01", app.Server.TicketPlayer(ticket));
                // The entry before it is the init call, so the new ticket must differ from the one
                // init received.
                Assert.DoesNotContain(ticket, game.Calls[calls - 1]);
            }
        }

        [Theory]
        [InlineData(true, "เซสชันหมดอายุ")]
        [InlineData(false, "เซิร์ฟเวอร์ผิดพลาด")]
        public void A_refused_game_login_shows_its_error_popup_whose_OK_returns_to_the_web_lobby(bool listed, string title)
        {
            using (var app = Harness.InLobby("expired01"))
            {
                if (!listed)
                {
                    // A status the error list does not name: the popup takes the server error's text.
                    var properties = ObvoFen.LobbyPropertiesManager.Instance;
                    // Renames the 4000 key to 4999 by rewriting the list's JSON text and parsing
                    // it back, so 4000 is no longer in the list.
                    properties.errorList = SimpleJSON.JSON.Parse(properties.errorList.ToString().Replace("\"4000\"", "\"4999\""));
                }
                app.Do("page launch(1009)");
                app.Until(() => app.Shows("txtErrorCode: 4000"), "the error popup");
                Assert.True(app.Shows("txtErrorTitle: " + title));
                Assert.Null(Object.FindObjectOfType<SampleGameImpl>());
                app.Frames(10);
                Assert.Equal("tapped btnOkay", app.Do("tap btnOkay"));
                app.Until(() => app.Scene == "epic-webview-lobby" && app.Shows("webview shown: ") && app.Shows("&ea=0"), "the web lobby");
            }
        }
    }
}
