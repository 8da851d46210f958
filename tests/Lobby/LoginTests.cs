using Player;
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
    }
}
