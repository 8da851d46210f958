/*
 * Tracks the asset requests of one streamable item, one request per type. RefreshAssetRequestData
 * must run first. It creates the scene request on first use, copies version, URLs and a bundle
 * name into it, and stores the locale that later reads and writes use. The other methods forward
 * to the stored request. Queries on a missing type answer false or zero, while the getters and
 * setters assume the entry exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObvoFen
{
    public class AssetRequestData
    {
        public IStreamableAsset assetData;

        public Dictionary<RequestType, BaseAssetRequest> assetRequestDict = new Dictionary<RequestType, BaseAssetRequest>();
        public RequestType requestTypeCollection;
        public int currentLocale = -1;

        public string DataId { get; internal set; }

        public AssetRequestData(IStreamableAsset _data)
        {
            assetData = _data;
            requestTypeCollection = assetData.GetRequestType();
            DataId = assetData.GetId();
        }

        public void RefreshAssetRequestData(int _locale)
        {
            currentLocale = _locale;

            // RequestType.scene
            if ((requestTypeCollection & RequestType.scene) == RequestType.scene)
            {
                // The request is created only when absent, so an existing request and any bundles
                // it holds survive a refresh; only version, URLs and name are overwritten.
                if (!assetRequestDict.ContainsKey(RequestType.scene))
                    assetRequestDict.Add(RequestType.scene, new AssetRequestScene());
                string version = assetData.GetRequestAssetDetails(RequestType.scene).version;
                string[] bundleUrl = assetData.GetRequestAssetDetails(RequestType.scene).downloadUrls;
                // The bundle name is the last path segment of the first URL ("a/b/lobby" gives
                // "lobby"), and it later serves as the PlayerPrefs key for the saved version. At
                // least one URL is required.
                string[] bundleNameArr = bundleUrl[0].Split('/');
                string bundleName = bundleNameArr[bundleNameArr.Length - 1];

                AssetRequestScene sceneAsset = assetRequestDict[RequestType.scene] as AssetRequestScene;
                sceneAsset.GetVersion().VersionString = version;
                sceneAsset.sceneDownloadUrls = bundleUrl;
                sceneAsset.sceneName = bundleName;
            }
        }

        /// <summary>
        /// The type is ignored; all types share the item's id.
        /// </summary>
        public string GetOperationId(RequestType _type)
        {
            return DataId;
        }

        public int GetUrlCount(RequestType _type)
        {
            // Counts the type's URLs, not how far the download has progressed.
            return assetRequestDict.ContainsKey(_type) ? assetRequestDict[_type].GetDownloadUrls().Length : 0;
        }

        /// <summary>
        /// Check if there is nothing to be done
        /// </summary>
        public bool GetNothingRequired(RequestType _type)
        {
            // A type with no entry counts as needing nothing.
            return !GetRequiredDownload(_type) && !GetRequiredUpdate(_type) && !GetRequiredLoad(_type);
        }

        public bool GetRequiredLoad(RequestType _type)
        {
            // A load is required only when the request holds no asset for the current locale.
            return assetRequestDict.ContainsKey(_type) ? (assetRequestDict[_type].GetAsset(currentLocale) == null ? true : false) : false;
        }

        public bool GetRequiredDownload(RequestType _type)
        {
            return assetRequestDict.ContainsKey(_type) ? assetRequestDict[_type].GetRequiredDownload() : false;
        }

        public bool GetRequiredUpdate(RequestType _type)
        {
            return assetRequestDict.ContainsKey(_type) ? assetRequestDict[_type].GetRequiredUpdate() : false;
        }

        public Texture2D GetTexture(RequestType _type)
        {
            return (Texture2D)assetRequestDict[_type].GetAsset(currentLocale);
        }

        public GameObject GetPrefab(RequestType _type)
        {
            return (GameObject)assetRequestDict[_type].GetAsset(currentLocale);
        }

        public void SetTexture(RequestType _type, Texture2D _tex)
        {
            assetRequestDict[_type].SetAsset(_tex,currentLocale);
        }

        public void SetPrefab(RequestType _type, GameObject _obj)
        {
            // Prefabs are stored under locale -1, while textures use the current locale.
            assetRequestDict[_type].SetAsset(_obj, -1);
        }

        public void SetAssetBundle(RequestType _type, AssetBundle _obj)
        {
            assetRequestDict[_type].SetBundle(_obj);
        }

        public void NotifyAssetReceived(RequestType _type)
        {
            assetRequestDict[_type].OnInternalAssetReceived();
        }

        public void RemoveAssets(RequestType _type)
        {
            if (assetRequestDict.ContainsKey(_type)) assetRequestDict[_type].RemoveAsset();
        }

        public void RemoveAllAssets(bool _isRefresh = false)
        {
            // Clears every request's assets but keeps the entries, so URLs and versions remain for
            // later queries.
            foreach (KeyValuePair<RequestType, BaseAssetRequest> kv in assetRequestDict)
            {
                kv.Value.RemoveAsset();
            }
        }
    }

}
