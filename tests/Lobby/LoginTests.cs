/*
 * Drives the login scene through the Harness: type, tap and pick commands act on named controls,
 * and the tests read back shown text, the log, the scene name and PlayerPrefs. AtLogin starts the
 * app from the start scene and waits for the localized login panel, so each test begins with text
 * already drawn. The tests cover empty fields, a refused password in each language, keeping or
 * clearing a remembered login, the password eye and the language dropdown.
 */
using Player;
using UnityEngine;
using Xunit;

namespace Tests.Lobby
{
    public class LoginTests
    {
        [Fact]
        public void A_player_logs_in_and_the_web_lobby_opens()
        {
            using (var app = new Harness().Start(ObvoFenScenes.Register, "epic-start"))
            {
                app.Until(() => app.Scene == "epic-login", "the login scene");
                app.Do("type IF_Username demo01");
                app.Do("type IF_Password pass1234");
                app.Frames(20);
                Assert.Equal("tapped BTN_Login", app.Do("tap BTN_Login"));
                app.Until(() => app.Logged("obvofen://gameReady"), "the lobby page to be ready");
                Assert.Equal("epic-webview-lobby", app.Scene);
                Assert.True(app.Shows("webview shown: " + app.Server.BaseUrl + "web/lobby/index.html?token="));
            }
        }

        /// <summary>
        /// The app started and its login panel shown.
        /// </summary>
        internal static Harness AtLogin()
        {
            var app = new Harness().Start(ObvoFenScenes.Register, "epic-start");
            // Waiting on the Title text as well as the scene makes sure the panel's localized
            // texts are set before a test types.
            app.Until(() => app.Scene == "epic-login" && app.Shows("Title: "), "the login panel");
            return app;
        }

        [Theory]
        [InlineData("", "pass1234")]
        [InlineData("demo01", "")]
        public void An_empty_field_shows_a_warning_and_sends_nothing(string username, string password)
        {
            using (var app = AtLogin())
            {
                app.Do("type IF_Username " + username);
                app.Do("type IF_Password " + password);
                app.Do("tap BTN_Login");
                app.Until(() => app.Shows("txtErrorTitle: INVALID INFORMATIONS"), "the warning popup");
                Assert.True(app.Shows("btnOkay: OK"));
                // No LobbyLogin request goes out when either field is empty.
                Assert.False(app.Logged("Start request: LobbyLogin"));
            }
        }

        [Theory]
        [InlineData(0, "Login failed", "Incorrect player id or password.")]
        [InlineData(1, "登录失败", "玩家账号或密码错误。")]
        [InlineData(2, "เข้าสู่ระบบไม่สำเร็จ", "ชื่อผู้ใช้หรือรหัสผ่านไม่ถูกต้อง")]
        public void A_wrong_password_shows_the_error_in_the_current_language(int language, string title, string message)
        {
            using (var app = AtLogin())
            {
                app.Do("pick DROPDOWN_Language " + language);
                app.Do("type IF_Username demo01");
                app.Do("type IF_Password pass0000");
                app.Do("tap BTN_Login");
                // A second tap while the request is under way is refused, as the button is not
                // interactable.
                Assert.Equal("BTN_Login is not interactable", app.Do("tap BTN_Login"));
                app.Until(() => app.Shows("txtErrorCode: 4001"), "the error popup");
                Assert.True(app.Shows("txtTitle: ERROR"));
                Assert.True(app.Shows("txtErrorTitle: " + title));
                Assert.True(app.Shows("txtErrorMessage: " + message));
                Assert.Equal("epic-login", app.Scene);
                Assert.Equal("tapped btnOkay", app.Do("tap btnOkay"));
                // After OK the button takes taps again.
                Assert.Equal("tapped BTN_Login", app.Do("tap BTN_Login"));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void The_remember_toggle_keeps_the_login_for_the_next_start(bool remember)
        {
            using (var app = AtLogin())
            {
                // The saved login is written after start, so it is not used to log in
                // automatically; the test checks whether the new login replaces or clears it.
                PlayerPrefs.SetString("epic-username", "demo01");  // a login an earlier start kept
                PlayerPrefs.SetString("epic-password", "pass1234");
                PlayerPrefs.SetInt("epic-remember", 1);
                if (remember)
                {
                    // The toggle starts off here, so one tap turns it on.
                    Assert.Equal("TOGGLE_Remember is on", app.Do("tap TOGGLE_Remember"));
                }
                app.Do("type IF_Username demo02");
                app.Do("type IF_Password pass5678");
                app.Do("tap BTN_Login");
                app.Until(() => app.Scene == "epic-webview-lobby", "the lobby scene");
                // With the toggle off, the saved username and password are cleared to empty and
                // the flag to 0.
                Assert.Equal(remember ? "demo02" : "", PlayerPrefs.GetString("epic-username", ""));
                Assert.Equal(remember ? "pass5678" : "", PlayerPrefs.GetString("epic-password", ""));
                Assert.Equal(remember ? 1 : 0, PlayerPrefs.GetInt("epic-remember", 0));
            }
        }

        [Fact]
        public void The_eye_button_shows_and_hides_the_password()
        {
            using (var app = AtLogin())
            {
                app.Do("type IF_Password pass1234");
                Assert.True(app.Shows("IF_Password: ********"));
                // Hidden, the password is masked and the closed-eye image shows.
                Assert.True(app.Shows("invisibleObj: [eye-closed]"));
                app.Do("tap BTN_PasswordVisiblity");
                Assert.True(app.Shows("IF_Password: pass1234"));
                Assert.True(app.Shows("visibleObj: [eye-open]"));
                Assert.False(app.Shows("invisibleObj: [eye-closed]"));
                app.Do("tap BTN_PasswordVisiblity");
                Assert.True(app.Shows("IF_Password: ********"));
                Assert.False(app.Shows("visibleObj: [eye-open]"));
            }
        }

        [Fact]
        public void The_language_dropdown_changes_the_localized_texts_and_is_saved()
        {
            using (var app = AtLogin())
            {
                // The panel starts with the Thai title and logo before any pick.
                Assert.True(app.Shows("Title: เข้าสู่ระบบ"));
                Assert.True(app.Shows("Logo: [logo-th]"));
                Assert.Equal("picked English", app.Do("pick DROPDOWN_Language 0"));
                Assert.True(app.Shows("Title: LOGIN"));
                Assert.True(app.Shows("Logo: [logo-en]"));
                // The picked index is saved under epic-language.
                Assert.Equal(0, PlayerPrefs.GetInt("epic-language"));
            }
        }
    }
}
