/*
 * Base for one kind of asset request. It owns the version and a cursor over the download URLs,
 * which callers advance with UpdateUrlCount and rewind with ResetUrlCount. Subclasses supply the
 * URLs, the bundle storage and the download and update checks.
 */
using UnityEngine;

namespace ObvoFen
{
    public abstract class BaseAssetRequest
    {
        private Version version = new Version();

        protected int currentUrlCount = 0;

        public Version GetVersion()
        {
            return version;
        }

        public abstract bool GetRequiredDownload();

        public abstract bool GetRequiredUpdate();

        public abstract string[] GetDownloadUrls();

        public string GetCurrentDownloadUrl()
        {
            // Throws once the cursor has moved past the last URL.
            return GetDownloadUrls()[currentUrlCount];
        }

        public abstract string GetSceneName();

        public void UpdateUrlCount()
        {
            ++currentUrlCount;
        }

        public void ResetUrlCount()
        {
            currentUrlCount = 0;
        }

        public int GetUrlCount()
        {
            return currentUrlCount;
        }

        public bool GetIsLastUrlCount()
        {
            Debug.Log("GetIsLastUrlCount: " + currentUrlCount + ", " + GetDownloadUrls().Length);
            // True on the final URL: cursor 1 of 2 URLs gives 1+1>=2. With no URLs it is true at
            // once.
            return currentUrlCount + 1 >= GetDownloadUrls().Length;
        }

        public abstract void SetAsset(System.Object _asset,int _locale);

        public abstract void SetBundle(AssetBundle _bundle);

        public abstract object GetAsset(int _locale);

        public abstract void RemoveAsset();

        public abstract void OnInternalAssetReceived();
    }

}
