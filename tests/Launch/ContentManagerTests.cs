/*
 * Launches sample games from the web lobby page and checks whether their bundles download, open
 * again without downloading, or are queued without being requested twice. The checks use the scene
 * reached, the saved version in PlayerPrefs, the cache, and log lines counted with Count. Ticket,
 * Count and InGame come from LaunchTests through the static import.
 */
using ObvoFen;
using UnityEngine;
using Xunit;
using static Tests.Launch.LaunchTests;

namespace Tests.Launch
{
    /// <summary>
    /// The launch's content checks: a game is downloaded, updated or already playable; a second launch while its
    /// download runs or waits in the queue adds nothing.
    /// </summary>
    public class ContentManagerTests
    {
        [Theory]
        [InlineData("1009", 0, new[] { "SampleGame" })]
        [InlineData("1011", -1, new[] { "SampleGame", "SampleGameExtra" })]
        public void A_game_not_downloaded_or_of_an_older_saved_version_is_downloaded_with_progress_and_opens(string code, int saved, string[] scenes)
        {
            using (var app = Harness.InLobby())
            {
                // A negative value writes nothing, the never-downloaded case; 0 saves a version
                // older than the 1 expected after the download.
                if (saved >= 0)
                {
                    PlayerPrefs.SetInt("android_SampleGame.unity3d", saved);
                }
                app.Do("page launch(" + code + ")");
                bool downloading = false;
                // The progress text is gone once the download ends, so |= latches having seen it;
                // with && the wait ends only when that was seen and a ticket exists.
                app.Until(() => (downloading |= app.Shows("txtProgress: DOWNLOADING")) && Ticket() != null, "the downloaded game with its ticket");
                Assert.Equal("SampleGame", app.Scene);
                Assert.Equal(1, PlayerPrefs.GetInt("android_SampleGame.unity3d", -1));
                // Every listed scene's bundle must be cached at version 1, so 1011 also fetches
                // SampleGameExtra.
                Assert.All(scenes, scene => Assert.True(Caching.IsVersionCached("https://cdn.lobby.example/bundles/android_" + scene + ".unity3d", 1)));
                // Exactly one game login request, so the download did not start the game twice.
                Assert.Equal(1, Count(app, "Start request: LobbyGameLogin"));
            }
        }

        [Theory]
        [InlineData("1009")]
        [InlineData("1011")]
        public void A_game_downloaded_before_opens_again_without_a_download(string code)
        {
            using (var app = InGame(code))
            {
                RecordingGame.Helper.BackToLobby();
                app.Until(() => Count(app, "obvofen://gameReady") == 2, "the lobby page again");
                app.Do("page launch(" + code + ")");
                bool downloading = false;
                // The non-short-circuit | evaluates both sides each frame; the wait stops at the
                // first sign of a download or at the opened game, and the assert then rejects a
                // download.
                app.Until(() => (downloading |= app.Shows("txtProgress: DOWNLOADING")) | (app.Scene == "SampleGame" && Ticket() != null), "the game again");
                Assert.False(downloading);
                // Two login requests in all, counting the earlier launch.
                Assert.Equal(2, Count(app, "Start request: LobbyGameLogin"));
            }
        }

        [Theory]
        [InlineData(null, "1009")]
        [InlineData("1009", "1011")]
        public void A_second_launch_while_the_game_downloads_or_waits_in_the_queue_adds_nothing(string running, string code)
        {
            using (var app = Harness.InLobby())
            {
                if (running != null)
                {
                    // Requests the running game's download before the page launches, so the
                    // launched 1011 has to wait in the queue behind 1009.
                    Singleton<LobbyStreamContentManager>.Instance.CreateDownloadSceneRequest(running);
                }
                // Both launches go to the page in one command, so the second arrives while the
                // first is still downloading or queued.
                app.Do($"page launch({code}); launch({code})");
                app.Until(() => Ticket() != null, "the game with its ticket");
                // 20 more frames give a duplicate launch time to show up as a second login request
                // or an error log.
                app.Frames(20);
                Assert.Equal(code, RecordingGame.Helper.GetGameIdFromLobby());
                Assert.Equal(1, Count(app, "Start request: LobbyGameLogin"));
                Assert.Equal(0, Count(app, "Error: "));
            }
        }

        [Theory]
        [InlineData(new[] { "1009" }, "1009")]
        [InlineData(new[] { "1009", "1011" }, "1011")]
        public void A_launch_while_the_game_downloads_or_waits_in_the_queue_opens_it_when_its_download_ends(string[] background, string code)
        {
            using (var app = Harness.InLobby())
            {
                // Each background id is requested directly; with two, 1011 waits behind 1009, and
                // the page launch finds it already requested.
                foreach (string id in background)
                {
                    Singleton<LobbyStreamContentManager>.Instance.CreateDownloadSceneRequest(id);
                }
                app.Do("page launch(" + code + ")");
                app.Until(() => app.Scene == "SampleGame" && Ticket() != null, "the game with its ticket");
                Assert.Equal(code, RecordingGame.Helper.GetGameIdFromLobby());
                Assert.Equal(1, Count(app, "Start request: LobbyGameLogin"));
            }
        }
    }
}
