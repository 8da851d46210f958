/*
 * Describes one asset operation: its type, id, the asset data it works on, options and a
 * completion callback. AssetType maps the operation type to an asset kind, with only scene
 * recognised.
 */
using System;
using UnityEngine;

namespace ObvoFen
{
    /// <summary>
    /// Usage:
    /// StreamableObject
    /// </summary>
    public class RequestData
    {
        public RequestType operationType;
        public string operationId = string.Empty;
        public string fileName = string.Empty;
        public AssetRequestData operationAssetData;

        public Action<string,RequestData> onComplete;
		public float delayReturn;
        public bool forceNewAsset;
        public bool unloadBundle;
        public bool immediate;

		public bool InvokeOnComplete()
		{
            if (onComplete != null){
                // operationAssetData must be set whenever a callback is, because its DataId is
                // passed to the callback. The return value tells whether a callback ran.
                onComplete.Invoke(operationAssetData.DataId, this);
                return true;
            }
            else return false;
		}

		public RequestAssetType AssetType
		{
			get
			{
				switch (operationType)
				{
					case RequestType.scene:
						return RequestAssetType.scene;
					default:
						return RequestAssetType.undefined;
				}
			}
		}
    }
}
