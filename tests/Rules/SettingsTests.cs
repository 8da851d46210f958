/*
 * Checks how LobbySettingManager keeps settings in player prefs. A language code is stored as its
 * index under epic-language, volumes are reduced to on or off and stored as mode strings, and full
 * screen is stored as a bool string together with the screen size it picks. A fresh
 * LobbySettingManager reads each value back, which shows the value came from the prefs and not
 * from the instance. The unknown-language test runs the start scene so that its popup can appear.
 */
using System.Collections.Generic;
using ObvoFen;
using Player;
using UnityEngine;
using Xunit;

namespace Tests.Rules
{
    public class SettingsTests
    {
        /// <summary>
        /// The indexes come from the data: en-us 0, zh-cn 1, vi-vn 3; the default is th-th, which
        /// the unknown-language test reads back as index 2.
        /// </summary>
        [Theory]
        [InlineData("en-us", 0)]
        [InlineData("zh-cn", 1)]
        [InlineData("vi-vn", 3)]
        public void A_language_code_is_kept_as_its_index_and_a_change_is_announced_once(string code, int index)
        {
            using (new Harness())
            {
                int changes = 0;
                LobbyEventManager.Instance.RegisterUnityEvent("language-changed", () => changes++);
                var settings = LobbySettingManager.Instance;
                Assert.Equal("th-th", settings.GetLanguageString());
                // Setting the current language again raises no language-changed event; only the
                // real change afterwards counts.
                settings.SetLanguageString("th-th");
                Assert.Equal(0, changes);
                settings.SetLanguageString(code);
                Assert.Equal(index, PlayerPrefs.GetInt("epic-language"));
                Assert.Equal(code, new LobbySettingManager().GetLanguageString());
                Assert.Equal(1, changes);
            }
        }

        [Theory]
        [InlineData("EN-US")]
        [InlineData("4")]
        public void An_unknown_language_shows_a_popup_and_keeps_the_language(string code)
        {
            using (var app = new Harness().Start(ObvoFenScenes.Register, "epic-start"))
            {
                app.Frames(1);
                // A digit string goes through the index setter and anything else through the code
                // setter; EN-US being refused while en-us is accepted shows the code match is
                // case-sensitive.
                if (int.TryParse(code, out int index))
                {
                    LobbySettingManager.Instance.SetLanguage(index);
                }
                else
                {
                    LobbySettingManager.Instance.SetLanguageString(code);
                }
                app.Frames(10);
                Assert.True(app.Shows("Invalid Language Code: " + code));
                // Index 2 is the default th-th, left unchanged by the refused value.
                Assert.Equal(2, LobbySettingManager.Instance.GetLanguage());
            }
        }

        /// <summary>
        /// 0.4 is stored as mode True and reads back as 1, while 0 stores False and reads back as
        /// 0.
        /// </summary>
        [Theory]
        [InlineData(0.4f, "True", 1f)]
        [InlineData(0f, "False", 0f)]
        public void A_volume_is_only_on_or_off_and_kept_as_a_mode_string(float volume, string mode, float readBack)
        {
            using (new Harness())
            {
                var heard = new List<string>();
                SoundSettings.SoundSettingChanged listener = (bgm, sfx) => heard.Add(bgm + "/" + sfx);
                SoundSettings.OnSoundSettingChanged += listener;
                try
                {
                    var settings = LobbySettingManager.Instance;
                    Assert.Equal(1f, settings.GetBgmVolume());
                    settings.SetBgmVolume(volume);
                    settings.SetSfxVolume(volume);
                    Assert.Equal(mode, PlayerPrefs.GetString("epic-bgm-mode"));
                    Assert.Equal(mode, PlayerPrefs.GetString("epic-sfx-mode"));
                    Assert.Equal(readBack, new LobbySettingManager().GetBgmVolume());
                    Assert.Equal(readBack, new LobbySettingManager().GetSfxVolume());
                    // The event fires once per setter with both current modes. With volume 0,
                    // SetBgmVolume reports False/True because sfx is still on, then SetSfxVolume
                    // reports False/False.
                    Assert.Equal(new[] { mode + "/True", mode + "/" + mode }, heard);
                }
                finally
                {
                    // The event is static, so the handler is removed in finally or it would
                    // outlive this test.
                    SoundSettings.OnSoundSettingChanged -= listener;
                }
            }
        }

        [Theory]
        [InlineData(true, 2560, 1440)]
        [InlineData(false, 1024, 576)]
        public void Full_screen_takes_the_display_size_and_a_window_is_1024_by_576(bool full, int width, int height)
        {
            using (new Harness())
            {
                // The display is set to 2560 by 1440 so full screen can be told apart from the
                // fixed 1024 by 576 window.
                Screen.currentResolution = new Resolution { width = 2560, height = 1440 };
                LobbySettingManager.Instance.SetFullScreen(full);
                Assert.Equal((width, height, full), (Screen.width, Screen.height, Screen.fullScreen));
                Assert.Equal(full.ToString(), PlayerPrefs.GetString("epic-fullscreen"));
                Assert.Equal(full, new LobbySettingManager().GetFullScreen());
            }
        }
    }
}
