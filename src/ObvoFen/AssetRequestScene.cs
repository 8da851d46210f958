/*
 * A scene request that can span several bundle URLs, with one bundle slot per URL indexed by the
 * inherited URL cursor. It needs a download when any URL is missing from Unity's cache at the
 * current version. It needs an update when the version saved in PlayerPrefs under the scene name
 * differs from the current one, and OnInternalAssetReceived writes that saved version.
 */
using UnityEngine;

namespace ObvoFen
{
    public class AssetRequestScene : BaseAssetRequest
    {
        public AssetBundle[] sceneBundle;
        public string[] sceneDownloadUrls;
        public string sceneName;

        public override bool GetRequiredDownload()
        {
            bool hasDownload = false;
            // Every URL is checked without stopping early, so a single uncached URL is enough to
            // return true.
            for (int i = 0; i < GetDownloadUrls().Length; i++)
            {
                if (!Caching.IsVersionCached(GetDownloadUrls()[i], GetVersion().VersionInt))
                {
                    hasDownload = true;
                }
            }
            return hasDownload;
        }

        public override bool GetRequiredUpdate()
        {
            int sceneVersion = PlayerPrefs.GetInt(sceneName, -1);
            // A scene with no saved version reports no update. A saved 3 against a current 4
            // reports true.
            if (sceneVersion <= -1)
            {
                return false;
            }
            return GetVersion().VersionInt != sceneVersion;
        }

        public override string[] GetDownloadUrls()
        {
            return sceneDownloadUrls;
        }

        public override string GetSceneName()
        {
            return sceneName;
        }

        public override void SetBundle(AssetBundle _bundle)
        {
            if (sceneBundle == null)
            {
                // The array is sized to the URL count when the first bundle arrives, so the cursor
                // must stay below that count.
                sceneBundle = new AssetBundle[GetDownloadUrls().Length];
            }
            sceneBundle[currentUrlCount] = _bundle;
        }

        /// <summary>
        /// Scenes arrive only as bundles, so plain assets are ignored.
        /// </summary>
        public override void SetAsset(System.Object _asset,int _locale)
        {
        }

        public override object GetAsset(int _locale)
        {
            if (sceneBundle == null)
            {
                return null;
            }
            // Returns only the bundle at the current URL index.
            return sceneBundle[currentUrlCount];
        }

        /// <summary>
        /// Unloads every bundle that was set along with its loaded objects, then drops the array so
        /// the next SetBundle allocates a new one.
        /// </summary>
        public override void RemoveAsset()
        {
            if (sceneBundle != null){
                for (int i = 0; i < sceneBundle.Length; i++)
                {
                    if (sceneBundle[i] != null)
                    {
                        sceneBundle[i].Unload(true);
                    }
                }
                sceneBundle = null;
            }
        }

        public override void OnInternalAssetReceived()
        {
            PlayerPrefs.SetInt(sceneName,GetVersion().VersionInt);
            PlayerPrefs.Save();
        }
    }

}
