/*
 * Checks where the fish table reads and writes music, sound and language: to the obvofen lobby's
 * LobbySettingManager or to PlayerPrefs when standalone, including fractional volumes surviving a
 * restart.
 */
using MinoDex.Fish;
using ObvoFen;
using UnityEngine;
using Xunit;

namespace Tests.Fish
{
    public class SettingsTests
    {
        // In a lobby the settings are the lobby's (its language stays GameImpl's first); on its own, PlayerPrefs.
        [Theory]
        [InlineData("obvofen")]
        [InlineData("standalone")]
        public void Music_sound_and_language_go_to_the_lobby_or_to_PlayerPrefs(string lobby)
        {
            using (var app = TableTests.Table(gameTime: 30))
            {
                // FishS is preset to 0, so the standalone game, which reads PlayerPrefs, starts
                // with sound off while the lobby game starts at 1.
                PlayerPrefs.SetInt("FishS", 0);
                TableTests.Join(app, lobby, "Fish10");
                var game = Object.FindObjectOfType<GameImpl>();
                Assert.Equal(lobby == "obvofen" ? 1 : 0, game.sfxVolume);
                app.Do("tap musicButton");
                app.Do("tap sfxButton");
                app.Do("tap chineseButton");
                // Each tap toggles: music goes to 0 in both, sound goes from 1 to 0 in the lobby
                // and from 0 to 1 standalone.
                Assert.Equal((0f, lobby == "obvofen" ? 0f : 1f), (game.musicVolume, game.sfxVolume));
                if (lobby == "obvofen")
                {
                    var settings = LobbySettingManager.Instance;
                    Assert.Equal((0f, 0f, 1), (settings.GetBgmVolume(), settings.GetSfxVolume(), settings.GetLanguage()));
                    Assert.Equal(2, game.languageCode);
                }
                else
                {
                    Assert.Equal((0, 1, 1), (PlayerPrefs.GetInt("FishM"), PlayerPrefs.GetInt("FishS"), PlayerPrefs.GetInt("FishL")));
                    Assert.Equal(1, game.languageCode);

                    // A volume between 0 and 1 is kept as it is for the next start.
                    game.SetMusicValume(0.5f);
                    game.SetSfxValume(0.25f);
                    // A fresh GameImpl initialised standalone with null reads the saved values
                    // back; 0.5 and 0.25 must come back as they are, not rounded to 0 or 1.
                    var next = new GameObject("next").AddComponent<GameImpl>();
                    next.StandaloneInitGame(null);
                    Assert.Equal((0.5f, 0.25f), (next.musicVolume, next.sfxVolume));
                }
            }
        }
    }
}
