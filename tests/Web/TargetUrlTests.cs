/*
 * Drives the target-url scene through the test harness and checks three outcomes. Tapping Go with
 * an empty field opens no page. The Default button opens the lobby page. A URL typed into the
 * field, pointing at the test server, opens that page with its query string intact.
 */
using Player;
using Xunit;

namespace Tests.Web
{
    public class TargetUrlTests
    {
        [Fact]
        public void Default_and_Go_open_their_urls_and_an_empty_field_does_nothing()
        {
            using (var app = new Harness().Start(TargetUrlScene.Register, "target-url"))
            {
                app.Frames(2);
                app.Do("tap btnGo");
                app.Frames(10);
                // After the empty Go tap, no page URL is set and no GOTO line is logged.
                Assert.Null(LobbyPageTests.Page.Url);
                Assert.False(app.Logged("GOTO"));
                app.Do("tap btnDefault");
                app.Until(() => app.Logged("Received Message: obvofen://gameReady"), "the default page");
                Assert.True(app.Shows("webview shown: https://cdn.lobby.example/web/lobby/index.html"));
                // Clearing the logs means the next wait can only match messages from the typed
                // page.
                app.Logs.Clear();
                app.Do("type input_targetUrl " + app.Server.BaseUrl + "web/game/index.html?token=t1");
                app.Do("tap btnGo");
                app.Until(() => app.Logged("Received Message: obvofen://load-progress?progress=0.3"), "the typed page");
                Assert.True(app.Shows("webview shown: " + app.Server.BaseUrl + "web/game/index.html?token=t1"));
            }
        }
    }
}
