/*
 * Checks that reading RedirectURL rebuilds the stored URL from the current client settings.
 * Existing lang and bgm values are replaced in place, missing cid, lang, bgm and sfx are appended
 * in that order, token keeps its place, and param7, o and code are dropped. The second test
 * changes the language and music volume between reads, which shows the URL is rebuilt on each get.
 */
using ObvoFen;
using Xunit;

namespace Tests.Rules
{
    public class PropertiesTests
    {
        [Theory]
        [InlineData("http://h/lobby", "http://h/lobby?cid=2&lang=th-th&bgm=1&sfx=1")]
        [InlineData("http://h/lobby?token=t", "http://h/lobby?token=t&cid=2&lang=th-th&bgm=1&sfx=1")]
        [InlineData("http://h/lobby?lang=en-us&token=t&bgm=0", "http://h/lobby?lang=th-th&token=t&bgm=1&cid=2&sfx=1")]
        [InlineData("http://h/lobby?token=t&param7=x&o=1&code=9", "http://h/lobby?token=t&cid=2&lang=th-th&bgm=1&sfx=1")]
        [InlineData("http://h/lobby?param7=x&token=t", "http://h/lobby?token=t&cid=2&lang=th-th&bgm=1&sfx=1")]
        public void The_redirect_url_carries_client_language_and_sound_and_drops_one_time_parameters(string stored, string expected)
        {
            using (new Harness())
            {
                LobbyPropertiesManager.Instance.RedirectURL = stored;
                Assert.Equal(expected, LobbyPropertiesManager.Instance.RedirectURL);
            }
        }

        [Fact]
        public void The_redirect_url_follows_the_settings_at_each_read()
        {
            using (new Harness())
            {
                LobbyEventManager.Instance.RegisterUnityEvent("language-changed", () => { });
                LobbyPropertiesManager.Instance.RedirectURL = "http://h/lobby?token=t";
                Assert.Contains("lang=th-th&bgm=1", LobbyPropertiesManager.Instance.RedirectURL);
                // Index 0 reads back as en-us and a zero volume as bgm=0 in the next read.
                LobbySettingManager.Instance.SetLanguage(0);
                LobbySettingManager.Instance.SetBgmVolume(0);
                Assert.Equal("http://h/lobby?token=t&cid=2&lang=en-us&bgm=0&sfx=1", LobbyPropertiesManager.Instance.RedirectURL);
            }
        }
    }
}
