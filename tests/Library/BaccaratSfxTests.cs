/*
 * Tests the baccarat sound controller on a bare table object whose GameImpl is initialised
 * standalone and whose private clip fields are filled by reflection. Each test counts AudioSource
 * children and the harness's "[Audio]" log lines, advancing frames to let clips end or to let a
 * queued number clip start, so the frame counts are set against the clip lengths chosen in Table.
 */
using System.Linq;
using System.Reflection;
using MinoDex.Fish;
using P8BaccaratPoker.Sound;
using UnityEngine;
using Xunit;
using static Player.SceneKit;

namespace Tests.Library
{
    public class BaccaratSfxTests
    {
        // The README's table: GameImpl (standalone, settings from PlayerPrefs) and the controller on one object,
        // placeholder clips set as the inspector would.
        static Baccarat_SfxController Table()
        {
            var table = new GameObject("BaccaratTable");
            table.AddComponent<GameImpl>().StandaloneInitGame(null);
            var sfx = table.AddComponent<Baccarat_SfxController>();
            // The clip fields are private instance fields, so they are set by name through
            // reflection; a misspelled name makes GetField return null and the call throw.
            void Set(string field, object value) => typeof(Baccarat_SfxController).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(sfx, value);
            // Each voice pack holds one English and one Chinese clip named with an en- or zh-
            // prefix, which the language test looks for.
            VoicePack Pack(string name, float seconds) => new VoicePack { englishClip = new[] { Clip("en-" + name, seconds) }, chineseClip = new[] { Clip("zh-" + name, seconds) } };
            Set("cardFlip", Clip("card-flip", 0.3f));
            Set("bankerHas", Pack("banker-has", 1.2f));
            Set("playerHas", Pack("player-has", 1.1f));
            Set("placeYourBet", Pack("place-your-bet", 1.5f));
            Set("noMoreBet", Pack("no-more-bet", 1f));
            // Ten number clips per language, indexed 0 to 9, so a score picks its clip, as "en-3"
            // for PlayerHas(3, true).
            Set("numberPacks", new VoicePack
            {
                englishClip = Enumerable.Range(0, 10).Select(n => Clip("en-" + n, 0.8f)).ToArray(),
                chineseClip = Enumerable.Range(0, 10).Select(n => Clip("zh-" + n, 0.8f)).ToArray()
            });
            return sfx;
        }

        static int Sources(Component sfx) => sfx.GetComponentsInChildren<AudioSource>().Length;

        static int Times(Harness app, string part) => app.Logs.Count(l => l.Contains("[Audio] " + part));

        [Fact]
        public void Each_call_plays_its_clip_on_a_new_source_that_goes_when_the_clip_ends()
        {
            using (var app = new Harness())
            {
                var sfx = Table();
                sfx.PlayCardFlip();
                sfx.PlayCardFlip();
                Assert.Equal(2, Sources(sfx));
                Assert.Equal(2, Times(app, "card-flip at volume 1"));
                app.Frames(8);
                Assert.Equal(0, Sources(sfx));
            }
        }

        [Theory]
        [InlineData(0, "en-")]
        [InlineData(1, "zh-")]
        [InlineData(2, "zh-")]
        public void Voice_lines_follow_the_language_of_GameImpl(int language, string prefix)
        {
            using (var app = new Harness())
            {
                // Set before Table() so the standalone GameImpl starts with this language; 1 and 2
                // both give the Chinese clips.
                PlayerPrefs.SetInt("FishL", language);
                var sfx = Table();
                sfx.PlaceYourBet();
                sfx.BankerHas(7, true);
                Assert.Equal(1, Times(app, prefix + "place-your-bet"));
                Assert.Equal(1, Times(app, prefix + "banker-has"));
                // The score clip follows the 1.2 second banker-has clip, hence the wait before
                // checking it.
                app.Frames(26);
                Assert.Equal(1, Times(app, prefix + "7"));
            }
        }

        [Theory]
        [InlineData(1f, "1")]
        [InlineData(0.6f, "0.6")]
        [InlineData(0f, "0")]
        public void Sound_plays_at_the_volume_of_GameImpl(float volume, string heard)
        {
            using (var app = new Harness())
            {
                var sfx = Table();
                sfx.SetSfxVolume(volume);
                sfx.PlayCardFlip();
                sfx.PlayerHas(2, true);
                Assert.Equal(1, Times(app, "card-flip at volume " + heard));
                Assert.Equal(1, Times(app, "en-player-has at volume " + heard));
            }
        }

        [Fact]
        public void Only_one_voice_line_plays_at_a_time_and_a_second_is_dropped()
        {
            using (var app = new Harness())
            {
                var sfx = Table();
                sfx.PlaceYourBet();
                sfx.NoMoreBet();
                sfx.PlayCardFlip();
                Assert.Equal(2, Sources(sfx));
                // NoMoreBet is dropped while the first voice line plays, not queued: it is still
                // missing after the frames below.
                Assert.Equal(0, Times(app, "en-no-more-bet"));
                Assert.Equal(1, Times(app, "card-flip"));
                app.Frames(32);
                Assert.Equal(0, Times(app, "en-no-more-bet"));
                sfx.NoMoreBet();
                Assert.Equal(1, Times(app, "en-no-more-bet"));
            }
        }

        [Fact]
        public void BankerHas_and_PlayerHas_return_the_summed_lengths_and_play_the_clips_in_turn()
        {
            using (var app = new Harness())
            {
                var sfx = Table();
                // 1.2 s banker-has plus 0.8 s number clip gives 2.0; with false nothing plays, yet
                // the length is still returned.
                Assert.Equal(2.0f, sfx.BankerHas(5, false), 3);
                Assert.Equal(0, Sources(sfx));
                Assert.Equal(1.9f, sfx.PlayerHas(3, true), 3);
                app.Frames(21);
                // At 21 frames the 1.1 second player-has clip is still playing, so the number clip
                // has not started.
                Assert.Equal(0, Times(app, "en-3"));
                app.Frames(2);
                Assert.Equal(1, Times(app, "en-3"));
                // The first source has gone and the number clip's source is the only one left.
                Assert.Equal(1, Sources(sfx));
                app.Frames(16);
                Assert.Equal(0, Sources(sfx));
            }
        }
    }
}
