/*
 * Checks the stream-content rules for scene bundles. A game in the lobby's game list needs a
 * download until a scene request has fetched its bundles from the test server, and it needs an
 * update once a later start brings a higher version. The first test sets the bundle URL and game
 * list on the properties singleton before it initializes the stream manager, then destroys and
 * rebuilds that manager to model a new start. The second test fetches one bundle directly and
 * checks that removing a scene holding only that bundle clears it.
 */
using ObvoFen;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Tests.Rules
{
    public class AssetRequestTests
    {
        [Theory]
        [InlineData("SampleGame")]
        [InlineData("SampleGame, SampleGameExtra")]
        public void A_game_needs_a_download_until_its_bundles_are_cached_and_an_update_when_its_version_moves(string scenes)
        {
            using (var app = new Harness())
            {
                var game = new ArcadeGameData { Version = 1, ID = 1009, Scene = scenes, IsAvailable = "true" };
                LobbyPropertiesManager.Instance.serverInfo.bundleUrl = app.Server.BaseUrl + "bundles/";
                LobbyPropertiesManager.Instance.arcadeGameData = new ArcadeGameList { Games = { game } };
                var streams = Singleton<LobbyStreamContentManager>.Instance;
                streams.Initialize();
                Assert.True(streams.GetIsRequiredDownload(RequestType.scene, "1009"));
                Assert.False(streams.GetIsRequiredUpdate(RequestType.scene, "1009"));

                bool done = false;
                streams.AddDownloadCompleteListener(RequestAssetType.scene, () => done = true);
                streams.CreateDownloadSceneRequest("1009");
                app.Until(() => done, "the bundles to download");
                // The cached version of the first bundle is kept in player prefs under its file
                // name, so it must read 1, the game's version; -1 would mean the key is missing.
                Assert.Equal(1, PlayerPrefs.GetInt("android_SampleGame.unity3d", -1));
                Assert.False(streams.GetIsRequiredDownload(RequestType.scene, "1009"));
                Assert.False(streams.GetIsRequiredUpdate(RequestType.scene, "1009"));

                // A newer version comes with the game list of a later start.
                Singleton<LobbyStreamContentManager>.DestroySingleton();
                app.Frames(1);
                // The game object is changed in place, so the list held by the properties
                // singleton now reports version 2 against the cached 1, which is why both download
                // and update are required.
                game.Version = 2;
                streams = Singleton<LobbyStreamContentManager>.Instance;
                streams.Initialize();
                Assert.True(streams.GetIsRequiredDownload(RequestType.scene, "1009"));
                Assert.True(streams.GetIsRequiredUpdate(RequestType.scene, "1009"));
            }
        }

        [Fact]
        public void Removing_a_scene_whose_download_stopped_after_its_first_bundle_unloads_that_bundle()
        {
            using (var app = new Harness())
            {
                // Only the first of the scene's two bundle names is fetched, which models a
                // download that stopped after its first bundle.
                var www = UnityWebRequest.GetAssetBundle(app.Server.BaseUrl + "bundles/android_SampleGame.unity3d?1", 1, 0);
                www.SendWebRequest();
                app.Until(() => www.isDone, "the first bundle");
                var scene = new AssetRequestScene { sceneDownloadUrls = new[] { "android_SampleGame.unity3d", "android_SampleGameExtra.unity3d" } };
                scene.SetBundle(DownloadHandlerAssetBundle.GetContent(www));
                scene.RemoveAsset();
                Assert.Null(scene.sceneBundle);
            }
        }
    }
}
