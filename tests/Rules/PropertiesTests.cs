using ObvoFen;
using SimpleJSON;
using UnityEngine;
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
                LobbySettingManager.Instance.SetLanguage(0);
                LobbySettingManager.Instance.SetBgmVolume(0);
                Assert.Equal("http://h/lobby?token=t&cid=2&lang=en-us&bgm=0&sfx=1", LobbyPropertiesManager.Instance.RedirectURL);
            }
        }

        [Fact]
        public void A_remembered_login_is_read_at_start_and_forgotten_on_reset()
        {
            using (new Harness())
            {
                PlayerPrefs.SetString("epic-username", "demo01");
                PlayerPrefs.SetString("epic-password", "pass1234");
                PlayerPrefs.SetInt("epic-remember", 1);
                var properties = LobbyPropertiesManager.Instance;
                Assert.True(properties.isAutoLogin);
                Assert.Equal(("demo01", "pass1234"), (properties.playerLoginInfo.username, properties.playerLoginInfo.password));
                properties.ResetPlayPrefs();
                Assert.False(properties.isAutoLogin);
                Assert.Null(new LobbyPropertiesManager().playerLoginInfo);
                Assert.Equal("", PlayerPrefs.GetString("epic-username", null) + PlayerPrefs.GetString("epic-password", null));
            }
        }

        [Fact]
        public void An_error_code_gives_its_texts_per_language_and_an_unlisted_code_none()
        {
            using (new Harness())
            {
                var properties = LobbyPropertiesManager.Instance;
                properties.errorList = JSON.Parse("""
                    { "error": { "4001": {
                        "title": { "en-us": "Login failed", "zh-cn": "登录失败", "th-th": "ไม่สำเร็จ" },
                        "description": { "en-us": "Wrong password", "zh-cn": "密码错误", "th-th": "รหัสผิด" } } } }
                    """);
                var detail = properties.GetErrorDetail(4001);
                Assert.Equal(("Login failed", "登录失败", "ไม่สำเร็จ"), (detail.title.en, detail.title.zh, detail.title.th));
                Assert.Equal(("Wrong password", "密码错误", "รหัสผิด"), (detail.message.en, detail.message.zh, detail.message.th));
                Assert.Null(properties.GetErrorDetail(500));
            }
        }
    }
}
