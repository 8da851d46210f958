/*
 * Describes one streamable game and turns it into download requests. GetRequestAssetDetails hands
 * out the version and bundle URLs only for the request type the object is set to. GetBundleUrls
 * builds those URLs by prefixing each platform bundle name with the server's bundle base URL.
 * SetCategory maps a numeric id onto the GameCategory enum, and a small credentials holder sits
 * beside it.
 */
using System;

namespace ObvoFen
{
    public class P8GameInfo : IStreamableAsset
    {
        public int Version;
        public string gameId;
        public string title;
        public string scene;
        public string[] PlatformBundles;
        public bool isAvailable;
        public GameCategory GameCategory;

		public RequestType type = RequestType.scene;


		public string GetId()
		{
			return gameId;
		}

		public RequestDetails GetRequestAssetDetails(RequestType _type)
		{
			// Any other request type gets the default struct, whose version and downloadUrls are
			// both null.
			if (_type == type) return new RequestDetails(Version.ToString(), GetBundleUrls());
			else return default(RequestDetails);
		}

		public RequestType GetRequestType()
		{
			return type;
		}

		public string[] GetBundleUrls()
		{
            string bundleUrl = LobbyPropertiesManager.Instance.serverInfo.bundleUrl;
			// With no platform bundles there is nothing to download, so null is returned rather
			// than an empty array.
			if (PlatformBundles != null)
			{
				string[] bundleUrlArray = new string[PlatformBundles.Length];
				for (int i = 0; i < PlatformBundles.Length; i++)
				{
					// This is plain concatenation, so the base must end with its own separator:
					// base "X/" with bundle "y" gives "X/y".
					bundleUrlArray[i] = bundleUrl + PlatformBundles[i];
				}
				return bundleUrlArray;
			}
			return null;
		}

        public void SetCategory(int id){
            switch(id){
                case 0:
                GameCategory = GameCategory.ARCADE;
                break;
                case 1:
                GameCategory = GameCategory.TABLE;
                break;
                case 2:
                GameCategory = GameCategory.LIVE_CASINO;
                break;
                // Ids outside 0 to 2 fall back to NONE instead of failing.
                default:
                GameCategory = GameCategory.NONE;
                break;
            }
        }

		public void SetRequestType(RequestType type)
		{
			this.type = type;
		}
    }

    public class PlayerLoginInfo
    {
        public string username;
        public string password;

        public PlayerLoginInfo(string username, string password){
            this.username = username;
            this.password = password;
        }
    }
}
