/*
 * Checks the loading screens: the lobby's loading text, the progress while the game page loads,
 * the network loading cover during a request, and a start that goes on when the background server
 * cannot be reached. The progress test expects the text to climb past 45% to the page's last value
 * of 60% and stay there, with the version line shown. The connection test drives the register
 * panel to send a request and watches the first network cover's alpha and raycast blocking.
 */
using System;
using System.IO;
using ObvoFen;
using Player;
using Xunit;
using static Tests.Web.LobbyPageTests;

namespace Tests.Web
{
    public class LoadingTests
    {
        [Fact]
        public void Loading_enters_the_lobby_then_climbs_only_to_the_page_progress_under_the_version()
        {
            using (var app = Harness.InLobby())
            {
                app.Until(() => app.Shows("txtProgress: ENTERING LOBBY NOW"), "the lobby to enter");
                app.Do("page redirect(0, 0, undefined, -1)");
                app.Until(() => app.Shows("txtProgress: LOADING 45%"), "the progress to climb");
                app.Until(() => app.Shows("txtProgress: LOADING 60%"), "the page's last progress");
                // Sixty more frames show that progress holds at the page's value instead of
                // climbing past it.
                app.Frames(60);
                Assert.True(app.Shows("txtProgress: LOADING 60%"));
                Assert.True(app.Shows("txtVersion: Version 2.0.24.56 ct"));
            }
        }

        [Fact]
        public void The_connection_loading_covers_a_request_until_its_answer()
        {
            using (var app = new Harness().Start(ObvoFenScenes.Register, "epic-start"))
            {
                app.Until(() => app.Scene == "epic-login", "the login scene");
                app.Do("tap BTN_Register");
                app.Until(() => app.Shows("BTN_Next"), "the register panel");
                app.Do("type IF_PhoneNumber 0891234567");
                app.Do("type IF_Password abc12345");
                app.Do("type IF_ConfirmPassword abc12345");
                // The tap within a frame, as in the app, so that frame runs its fade-in before any reply.
                StandIn.Engine.Post(() => app.Do("tap BTN_Next"));
                app.Frames(1);
                var network = LobbyLoadingManager.Instance.CG_NetworkLoading[0];
                // Right after the tap frame, the cover is fully shown and blocks input.
                Assert.Equal((1f, true), (network.alpha, network.blocksRaycasts));
                // The bank list shows once the reply is handled, and by then the cover must be
                // hidden and let input through again.
                app.Until(() => app.Shows("DD_Banks") && network.alpha == 0 && !network.blocksRaycasts, "the bank list");
                // A reply within the frame of its request: hidden before the fade-in has begun.
                LobbyLoadingManager.Instance.ShowConnectionLoading();
                LobbyLoadingManager.Instance.HideConnectionLoading();
                app.Frames(2);
                Assert.Equal((0f, false), (network.alpha, network.blocksRaycasts));
            }
        }

        [Fact]
        public void Without_the_background_server_the_start_goes_on_with_the_bundled_background()
        {
            // A copy of the server config is written to a temp file with only the assets address
            // moved to one the test expects to fail, so only the background download is affected.
            string config = Path.GetTempFileName();
            File.WriteAllText(config, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "server-config.json"))
                .Replace("{base}assets/", "http://127.0.0.1:1/assets/"));
            try
            {
                using (var app = new Harness(config).Start(ObvoFenScenes.Register, "epic-start"))
                {
                    app.Until(() => app.Scene == "epic-login", "the login scene");
                    // The bundled background is recognised by its width of 16.
                    Assert.Equal(16, LobbyPropertiesManager.Instance.DefaultBG.width);
                }
            }
            finally
            {
                // The temp file is deleted even when the test fails.
                File.Delete(config);
            }
        }
    }
}
