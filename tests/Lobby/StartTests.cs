/*
 * Covers what the start scene does before login: the loading screen and version, the server config
 * fetched through the Harness with a config file name choosing the server's answers, the network
 * check and its retry popup, maintenance popups that request a quit, and auto login from
 * remembered credentials. Remembered writes those credentials to PlayerPrefs before starting, so
 * the start scene sees them on its first run.
 */
using System.Linq;
using Player;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests.Lobby
{
    public class StartTests
    {
        [Fact]
        public void The_start_checks_pass_and_the_login_scene_opens()
        {
            using (var app = new Harness().Start(ObvoFenScenes.Register, "epic-start"))
            {
                app.Until(() => app.Shows("imgBG: [64x36 picture]"), "the default loading image");
                Assert.True(app.Shows("txtVersion: Version 2.0.24.56 ct"));
                app.Until(() => app.Scene == "epic-login", "the login scene");
                // The service status is requested on the way to login.
                Assert.True(app.Logged("Start request: LobbyServiceStatus"));
            }
        }

        [Fact]
        public void Without_network_a_retry_popup_shows_until_the_network_is_back()
        {
            using (var app = new Harness().Start(ObvoFenScenes.Register, "epic-start"))
            {
                app.Do("network off");
                app.Until(() => app.Shows("txtErrorTitle: NETWORK CONNECTION ERROR"), "the network popup");
                Assert.True(app.Shows("btnOkay: RETRY"));
                app.Do("tap btnOkay");
                app.Frames(10);
                // Retrying while still offline brings the popup back.
                Assert.True(app.Shows("btnOkay: RETRY"));
                // Two log lines, one per popup: the first check and the failed retry.
                Assert.Equal(2, app.Logs.Count(l => l.Contains("Please check your internet connection.")));
                Assert.Equal("epic-start", app.Scene);
                app.Do("network on");
                app.Do("tap btnOkay");
                app.Until(() => app.Scene == "epic-login", "the login scene");
            }
        }

        [Fact]
        public void A_config_answered_with_an_http_error_shows_the_retry_popup()
        {
            // This config file name makes the config request answer 404.
            using (var app = new Harness("server-config-missing.json").Start(ObvoFenScenes.Register, "epic-start"))
            {
                app.Until(() => app.Shows("txtErrorTitle: NETWORK CONNECTION ERROR"), "the network popup");
                Assert.True(app.Logged("Failed to Load Version Checking Json: HTTP/1.1 404"));
                // A failed config stops the start before the service status request.
                Assert.False(app.Logged("Start request: LobbyServiceStatus"));
            }
        }

        [Theory]
        [InlineData("server-config-maintenance.json", "QUIT")]
        [InlineData("server-config-service-maintenance.json", "OK")]
        public void Maintenance_shows_a_popup_that_quits(string config, string button)
        {
            using (var app = new Harness(config).Start(ObvoFenScenes.Register, "epic-start"))
            {
                app.Until(() => app.Shows("txtErrorTitle: MAINTENANCE"), "the maintenance popup");
                Assert.True(app.Shows("txtErrorMessage: Server under maintenance. Please try again later."));
                Assert.True(app.Shows("btnOkay: " + button));
                app.Do("tap btnOkay");
                // With either button, the tap asks the engine to quit and the scene stays as it
                // is.
                Assert.True(Engine.QuitRequested);
                Assert.Equal("epic-start", app.Scene);
            }
        }

        [Fact]
        public void A_remembered_player_is_logged_in_at_start()
        {
            using (var app = Remembered("demo01", "pass1234"))
            {
                app.Until(() => app.Scene == "epic-webview-lobby", "the lobby scene");
                Assert.True(app.Logged("Start request: LobbyLogin"));
                // A successful auto login keeps the remember flag.
                Assert.Equal(1, PlayerPrefs.GetInt("epic-remember"));
            }
        }

        [Theory]
        [InlineData("demo01", "", null)]
        [InlineData("demo01", "wrong999", "4001")]
        public void Bad_remembered_data_is_forgotten_and_the_login_scene_opens(string username, string password, string code)
        {
            using (var app = Remembered(username, password))
            {
                app.Until(() => app.Scene == "epic-login", "the login scene");
                // An empty remembered password is dropped without a request; a wrong one is sent
                // and refused with 4001.
                Assert.Equal(code != null, app.Logged("Start request: LobbyLogin"));
                if (code != null)
                {
                    app.Until(() => app.Shows("txtErrorTitle: AUTO LOGIN FAILED"), "the auto login popup");
                    Assert.True(app.Shows("txtErrorCode: " + code));
                }
                // Either way the remembered flag and username are cleared.
                Assert.Equal(0, PlayerPrefs.GetInt("epic-remember"));
                Assert.Equal("", PlayerPrefs.GetString("epic-username"));
            }
        }

        static Harness Remembered(string username, string password)
        {
            var app = new Harness();
            PlayerPrefs.SetString("epic-username", username);
            PlayerPrefs.SetString("epic-password", password);
            PlayerPrefs.SetInt("epic-remember", 1);
            // Saved before Start so the start scene reads them when it begins.
            PlayerPrefs.Save();
            return app.Start(ObvoFenScenes.Register, "epic-start");
        }
    }
}
