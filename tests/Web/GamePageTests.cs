/*
 * Checks the web game page opened from the lobby page: the loading screen with its cancel button
 * and progress, the confirmation on cancel, error codes, settings, and the gotoLobby and gotoLogin
 * calls. OpenGame starts in the lobby and runs the page's redirect with a portrait flag and a
 * gameInit delay, then waits for the game scene and its URL. Several tests open in portrait and
 * check that leaving the game sets landscape again.
 */
using ObvoFen;
using Xunit;
using static Tests.Web.LobbyPageTests;

namespace Tests.Web
{
    public class GamePageTests
    {
        /// <summary>
        /// The web game page opened from the lobby; with initMs -1 it never sends gameInit. The page
        /// sends its last progress at 0.5 s.
        /// </summary>
        internal static Harness OpenGame(int portrait = 0, int initMs = -1)
        {
            var app = Harness.InLobby();
            app.Do($"page redirect({portrait}, 0, undefined, {initMs})");
            app.Until(() => app.Scene == "epic-webview-game" && Page.Url != null, "the game page");
            return app;
        }

        [Fact]
        public void The_game_loads_with_a_cancel_button_until_gameInit_enters_it()
        {
            using (var app = OpenGame(initMs: 1500))
            {
                app.Until(() => Loading().btnCancel.gameObject.activeSelf, "the cancel button");
                Assert.True(app.Shows("txtProgress: LOADING "));
                // Before gameInit the page frame is pushed down by one screen height under the
                // loading screen; after gameInit it moves to 0.
                Assert.Equal(UnityEngine.Screen.height, Page.Frame.y);
                app.Until(() => app.Shows("txtProgress: ENTERING GAME NOW"), "the game to enter");
                Assert.False(Loading().btnCancel.gameObject.activeSelf);
                Assert.Equal(0, Page.Frame.y);
            }
        }

        [Fact]
        public void On_a_decimal_comma_device_progress_climbs_and_a_bad_error_code_holds_up_no_later_message()
        {
            // fr-FR formats numbers with a decimal comma. Progress must still reach 60%, and a
            // non-numeric error code must not block the gotoLogin that follows.
            OnDevice("fr-FR", () =>
            {
                using (var app = OpenGame())
                {
                    app.Until(() => app.Shows("txtProgress: LOADING 60%"), "the page's last progress");
                    app.Do("page error('x')");
                    app.Do("page gotoLogin()");
                    app.Until(() => app.Scene == "epic-login", "the login scene");
                }
            });
        }

        [Fact]
        public void Cancel_asks_first_no_closes_the_question_and_back_to_lobby_runs_the_page_exit()
        {
            using (var app = OpenGame())
            {
                app.Until(() => Loading().btnCancel.gameObject.activeSelf, "the cancel button");
                app.Do("tap btnCancel");
                app.Frames(10);
                // Alpha 1 on CG_Confirmation means the question is shown; No sets it back to 0 and
                // stays in the game scene.
                Assert.Equal(1, Loading().CG_Confirmation.alpha);
                app.Do("tap btnNo");
                app.Frames(10);
                Assert.Equal(("epic-webview-game", 0f), (app.Scene, Loading().CG_Confirmation.alpha));
                app.Do("tap btnCancel");
                app.Frames(10);
                app.Do("tap btnBackLobby");
                // The wait needs both the lobby page's ready message in the log and the lobby
                // scene.
                app.Until(() => app.Logged("obvofen://gameReady") && app.Scene == "epic-webview-lobby", "the lobby (lbs.glob sends gotoLobby)");
            }
        }

        [Fact]
        public void An_error_code_shows_its_lobby_error_and_OK_goes_to_login_in_landscape()
        {
            using (var app = OpenGame(portrait: 1))
            {
                // 4002 is a listed code, so its popup shows the code, and OK leads to login in
                // landscape even though the game opened in portrait.
                app.Do("page error(4002)");
                app.Frames(10);
                Assert.True(app.Shows("txtErrorCode: 4002"));
                app.Do("tap btnOkay");
                app.Until(() => app.Scene == "epic-login", "the login scene");
                Assert.False(LobbyPropertiesManager.Instance.IsPortrait);
            }
        }

        [Fact]
        public void An_error_without_a_code_shows_the_page_over_the_loading_screen()
        {
            using (var app = OpenGame())
            {
                app.Frames(12);
                app.Do("page error()");
                app.Frames(20);
                // A codeless error moves the page frame to 0 and fades the loading screen out, so
                // the page itself shows.
                Assert.Equal((0f, 0f), (Page.Frame.y, Loading().CG_Loading.alpha));
            }
        }

        [Fact]
        public void Settings_from_the_game_turn_music_and_sounds_off()
        {
            using (var app = OpenGame())
            {
                app.Do("page settings(0, 0)");
                app.Frames(2);
                // settings(0, 0) turns both music and sound off, and both volumes read back as 0.
                Assert.Equal((0f, 0f), (LobbySettingManager.Instance.GetBgmVolume(), LobbySettingManager.Instance.GetSfxVolume()));
            }
        }

        [Fact]
        public void GotoLobby_goes_back_to_the_lobby_at_the_given_url_in_landscape()
        {
            using (var app = OpenGame(portrait: 1))
            {
                app.Frames(12);
                // The logs are cleared so the ready message awaited next can only come from the
                // new lobby page.
                app.Logs.Clear();
                app.Do("page gotoLobby(base + 'web/lobby/index.html?token=other&param7=x')");
                app.Until(() => app.Logged("obvofen://gameReady"), "the lobby page");
                // The given URL carries token=other and param7; the loaded page keeps the token,
                // drops param7 and gets the client parameters added, as the redirect URL rule
                // requires.
                Assert.Equal(app.Server.BaseUrl + "web/lobby/index.html?token=other&cid=2&lang=th-th&bgm=1&sfx=1", Page.Url);
                Assert.False(LobbyPropertiesManager.Instance.IsPortrait);
            }
        }

        [Fact]
        public void GotoLogin_goes_to_login_in_landscape()
        {
            using (var app = OpenGame(portrait: 1))
            {
                app.Do("page gotoLogin()");
                app.Until(() => app.Scene == "epic-login", "the login scene");
                Assert.False(LobbyPropertiesManager.Instance.IsPortrait);
            }
        }
    }
}
