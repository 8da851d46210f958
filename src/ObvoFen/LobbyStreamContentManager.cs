/*
 * Downloads and loads streamed asset bundles for the lobby's games through a request queue that is
 * processed by asset type. Initialize creates one StreamContentReference slot each for texture,
 * prefab and scene, then registers every available game as an AssetRequestData keyed by its id.
 * CreateAssetContentRequest queues a RequestData for a registered id, and
 * StartProcessContentRequest hands each free slot the first queued request of its type. Scene
 * requests run CoroutineGetScene, which downloads each URL of the asset in turn. After the last
 * URL, the request's callback runs after its delay and the queue is processed again; a slot counts
 * as free whenever its isCompleted flag is set.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using System.Text.RegularExpressions;

namespace ObvoFen
{
	public class LobbyStreamContentManager : Singleton< LobbyStreamContentManager >
	{
		private Dictionary<string, AssetRequestData> cacheContentDataDict = new Dictionary<string, AssetRequestData>(); // stores the streamed asset data.
		private Dictionary<RequestAssetType, StreamContentReference> streamedContentReferenceDict = new Dictionary<RequestAssetType, StreamContentReference>(); // stores the current session references to downloaded bundles for cleaning up.

		/// <summary>
		/// Pending requests in order, with immediate ones inserted at the front. An entry stays
		/// here until its last URL has been started.
		/// </summary>
		private List<RequestData> contentRequestList = new List<RequestData>();
		private bool isContentRequestStarted = false;

		/// <summary>
		/// Passed as the locale for every game that ResolveGameListData registers.
		/// </summary>
		private int currentLocaleId = 0; // Current Localization language switch to determine the required asset assetBundle to download.

		// UI Loader references.
		private WaitForEndOfFrame mWaitForEndOfFrame = new WaitForEndOfFrame(); // For UI interaction after rendering.

		private void Start ()
		{

		}

		/// <summary>
		/// Must run before any method that indexes streamedContentReferenceDict, which throws for a
		/// missing asset type. Calling it again rebuilds empty slots and registers the games again.
		/// </summary>
		public void Initialize()
		{
			streamedContentReferenceDict.Clear ();
			streamedContentReferenceDict.Add (RequestAssetType.texture, new StreamContentReference ());
			streamedContentReferenceDict.Add (RequestAssetType.prefab, new StreamContentReference ());
			streamedContentReferenceDict.Add (RequestAssetType.scene, new StreamContentReference ());

			ResolveGameListData ();


		}

		// STARTING POINT
		public void CreateAssetContentRequest(string _requestId, RequestType _type, Action<string,RequestData> _onComplete, float _delayReturn = .0f, bool _forceNewAsset = false, bool _allowDuplicate = false, bool _unloadBundle = false, bool _immediate = false)
		{
			// The id must already be registered through AddEmptyRequestContent or Initialize; an
			// unknown id throws KeyNotFoundException.
			AssetRequestData assetReqData = cacheContentDataDict [_requestId];
			string operationId = assetReqData.GetOperationId (_type);

			RequestData requestData = new RequestData ();
			requestData.operationType = _type;
			requestData.operationAssetData = assetReqData;
			requestData.operationId = operationId;
			requestData.onComplete = _onComplete;
			requestData.delayReturn = _delayReturn;
			requestData.forceNewAsset = _forceNewAsset;
			requestData.unloadBundle = _unloadBundle;
			requestData.immediate = _immediate;

		// Reset availble url count.
			requestData.operationAssetData.assetRequestDict [_type].ResetUrlCount ();

			// _allowDuplicate skips the Contains check; otherwise a request equal to one already
			// queued is not added. Processing starts either way.
			if (_allowDuplicate || !contentRequestList.Contains (requestData))
				contentRequestList.Insert (_immediate ? 0 : contentRequestList.Count, requestData);

			StartProcessContentRequest ();
		}

		public void CreateDownloadSceneRequest(string _requestId)
		{
			// Positional arguments mean no callback, zero delay, no forced download, no duplicates
			// and unloadBundle set. The scene assets are therefore dropped once all URLs are done.
			CreateAssetContentRequest (_requestId, RequestType.scene, null, .0f, false, false, true);
		}

		public void CreateLoadSceneRequest(string _requestId, Action<string,RequestData> _onComplete)
		{
			// Unlike the download request, this keeps the bundle and is immediate, so it goes to
			// the queue front and can take over a running scene download.
			CreateAssetContentRequest (_requestId, RequestType.scene, _onComplete, .0f, false, false, false, true);
		}

		// QUERY FOR DOWNLOAD AND UPDATE VALIDATION
		public bool GetIsRequiredDownload(RequestType _type, string _requestId)
		{
			AssetRequestData assetReqData = cacheContentDataDict [_requestId];

			return assetReqData.GetRequiredDownload (_type);
		}

		// QUERY FOR DOWNLOAD AND UPDATE VALIDATION
		public bool GetIsRequiredUpdate(RequestType _type, string _requestId)
		{
			AssetRequestData assetReqData = cacheContentDataDict [_requestId];

			return assetReqData.GetRequiredUpdate (_type);
		}
			
		// QUERY CURRENT DOWNLOAD PROGRESS
		public float GetDownloadProgress(RequestAssetType _assetType, RequestType _type)
		{
			// Progress counts finished URLs plus the fraction of the current one. With 4 URLs,
			// index 1 and the slot at 0.5, the result is 0.5*0.25 + 1*0.25 = 0.375. The slot must
			// have a current request.
			float totalDownloadUrlCount = streamedContentReferenceDict [_assetType].currentRequestData.operationAssetData.assetRequestDict [_type].GetDownloadUrls ().Length;
			float percentageDownloadUrlCount = 1.0f / totalDownloadUrlCount; // e.g. 2 assets to download 1/2 = 0.5f 

			float currentDownloadUrlCount = streamedContentReferenceDict [_assetType].currentRequestData.operationAssetData.assetRequestDict [_type].GetUrlCount (); // current index in the array.

			return (streamedContentReferenceDict [_assetType].GetDownloadProgress() * percentageDownloadUrlCount) + (currentDownloadUrlCount * percentageDownloadUrlCount);
		}

		// QUERY IS ASSET DOWNLOADING
		public bool GetIsDownloading(RequestAssetType _type, string _id)
		{
			// True only while the slot's current request belongs to the asset with this id.
			if (streamedContentReferenceDict [_type].currentRequestData == null)
				return false;

			if (streamedContentReferenceDict [_type].currentRequestData.operationAssetData == null)
				return false;

			return streamedContentReferenceDict [_type].currentRequestData.operationAssetData.DataId == _id;
		}

		// LISTENER FOR DOWNLOADTION
		public void AddDownloadStartListener(RequestAssetType _type, UnityAction _callback)
		{
			streamedContentReferenceDict [_type].OnStartDownload.AddListener (_callback);
		}

		// LISTENER FOR DOWNLOADTION
		public void AddDownloadCompleteListener(RequestAssetType _type, UnityAction _callback)
		{
			streamedContentReferenceDict [_type].OnCompleteDownload.AddListener (_callback);
		}

		// LISTENER FOR DOWNLOADTION
		public void AddDownloadAbortListener(RequestAssetType _type, UnityAction _callback)
		{
			streamedContentReferenceDict [_type].OnAbortDownload.AddListener (_callback);
		}


		// LISTENER FOR DOWNLOADTION
		public void RemoveDownloadStartListener(RequestAssetType _type, UnityAction _callback)
		{
			streamedContentReferenceDict [_type].OnStartDownload.RemoveListener (_callback);
		}

		// LISTENER FOR DOWNLOADTION
		public void RemoveDownloadCompleteListener(RequestAssetType _type, UnityAction _callback)
		{
			streamedContentReferenceDict [_type].OnCompleteDownload.RemoveListener (_callback);
		}

		// LISTENER FOR DOWNLOADTION
		public void RemoveDownloadAbortListener(RequestAssetType _type, UnityAction _callback)
		{
			streamedContentReferenceDict [_type].OnAbortDownload.RemoveListener (_callback);
		}


		// LISTENER FOR DOWNLOADTION
		public void RemoveAllDownloadStartListener(RequestAssetType _type)
		{
			streamedContentReferenceDict [_type].OnStartDownload.RemoveAllListeners ();
		}

		// LISTENER FOR DOWNLOADTION
		public void RemoveAllDownloadCompleteListener(RequestAssetType _type)
		{
			streamedContentReferenceDict [_type].OnCompleteDownload.RemoveAllListeners ();
		}

		// LISTENER FOR DOWNLOADTION
		public void RemoveAllDownloadAbortListener(RequestAssetType _type)
		{
			streamedContentReferenceDict [_type].OnAbortDownload.RemoveAllListeners ();
		}

		// QUERY END
		public bool GetIsInDownloadQueue(RequestType _type, string _id)
		{
			// search for queued request.
			RequestData requestData =  contentRequestList.FirstOrDefault(x => x.operationType == _type && x.operationId == _id);

			// Only entries still in the list count. A request whose last URL has been started has
			// already been removed, even while it is still running.
			return requestData != null;
		}


		// PRE-RESOLVE GAMES BEFORE ADDING CONTENT REQUEST
		public void AddEmptyRequestContent(IStreamableAsset _assetData, int _locale)
		{
			// A second registration only refreshes the existing entry for the new locale, so its
			// cached data is kept.
			string id = _assetData.GetId ();

			if (!cacheContentDataDict.ContainsKey (id))
			{
				AssetRequestData reqData = new AssetRequestData(_assetData);
				reqData.RefreshAssetRequestData(_locale);

				cacheContentDataDict.Add(id, reqData);
			}
			else
				cacheContentDataDict[id].RefreshAssetRequestData(_locale);
			
		}


		public int GetDownloadedBundleCount(RequestAssetType _assetType, RequestType _type)
		{
			try
			{
				// Any failure, such as a slot with no current request, is logged and returns -1.
				return streamedContentReferenceDict [_assetType].currentRequestData.operationAssetData.assetRequestDict[_type].GetUrlCount();
			}
			catch (Exception _e)
			{
				Debug.LogError ("Downloaded bundle count not found !!!");
				Debug.LogErrorFormat ("Exception {0}", _e.StackTrace);
			}

			return -1;
		}

		/// <summary>
		/// First throws InvalidOperationException when nothing matches, so the request must still
		/// be queued.
		/// </summary>
		public void RemoveDownloadFromQueue(RequestType _type, string _id)
		{
			// search for queued request.
			RequestData data = contentRequestList.First(x => x.operationType == _type && x.operationId == _id);

			// remove previous request queue.
			contentRequestList.Remove(data);
		}

		public void RemoveAllDownloadFromQueue(RequestAssetType _type)
		{
			StreamContentReference streamedContent = null;

			// Stops the slot's running download, marks the slot free and raises its abort event.
			// It then removes every queued request whose operationType is scene.
			if (streamedContentReferenceDict.TryGetValue (_type, out streamedContent))
            {
                if (streamedContent.currentCoroutine != null)
                {
                    StopCoroutine(streamedContent.currentCoroutine);
                    streamedContent.currentCoroutine = null;
                }

                streamedContent.isCompleted = true;
				streamedContent.OnAbortDownload.Invoke ();

				List<RequestData> dataAbs = contentRequestList.Where (x => x.operationType == RequestType.scene).ToList ();

				for (int i = 0; i < dataAbs.Count; i++) {
					contentRequestList.Remove (dataAbs [i]);
				}
			} 
			else
			{
				Debug.LogErrorFormat ("Couldn't find requested asset type {0} in stream content list", _type.ToString ());
			}
		}

		private void ResolveGameListData()
		{

			ArcadeGameList arcadeGameList = LobbyPropertiesManager.Instance.arcadeGameData;

			// Each game becomes a P8GameInfo. IsAvailable must parse as a boolean, and only
			// available games are registered.
			arcadeGameList.Games.ForEach ((game) => {
				P8GameInfo p8data = new P8GameInfo ();
				p8data.Version = game.Version;
				p8data.gameId = game.ID.ToString();
				p8data.title = game.Title;
				p8data.scene = game.Scene;
				p8data.GameCategory = (GameCategory)game.Category;
				p8data.isAvailable = bool.Parse(game.IsAvailable);

				// Bundle file names come from the comma-separated Scene field with the android
				// prefix.
				p8data.PlatformBundles = ProcessDelimiterString (p8data.scene, "android");

				if (p8data.isAvailable) {
					AddEmptyRequestContent(p8data, currentLocaleId);
				}
			});
		}

		private string[] ProcessDelimiterString(string data, string platformPrefix)
		{
			if (data == null)
				return null;

			if (!platformPrefix.EndsWith ("_", StringComparison.Ordinal))
				platformPrefix += "_";

			string suffix = ".unity3d";

			// Splits on commas with any whitespace around them; "a , b" with prefix android gives
			// android_a.unity3d and android_b.unity3d. A missing underscore is added to the prefix
			// first.
			string[] result = Regex.Split (data, "\\s*,\\s*");
			for (int i = 0; i < result.Length; i++) {
				result [i] = string.Format ("{0}{1}{2}", platformPrefix, result[i], suffix);
			}

			return result;
		}

		private void StartProcessNextContentRequest()
		{
			StartProcessContentRequest ();
		}

		private void StartProcessContentRequest()
		{
			// prevent next request until current request is complete.
			// no more content in request queue.
			if (contentRequestList.Count <= 0)
			{
				isContentRequestStarted = false;
				return;
			}

			// Each slot takes the first queued request of its own asset type. A slot with nothing
			// queued gets null and stays free.
			foreach(KeyValuePair<RequestAssetType, StreamContentReference> item in streamedContentReferenceDict)
			{
				RequestData nextRequestData = contentRequestList.FirstOrDefault(x =>
					{
						return x.AssetType == item.Key;
					});

				// an immediate request aborts the current one.
				if (nextRequestData != null && nextRequestData.immediate && item.Value.currentRequestData != null && item.Value.currentRequestData.operationId != nextRequestData.operationId)
				{
					// Marking the slot complete lets the branch below take the immediate request
					// at once and stop the running coroutine. The interrupted asset's URL index is
					// reset, so it starts over later.
					item.Value.isCompleted = true;
					item.Value.currentRequestData.operationAssetData.assetRequestDict[nextRequestData.operationType].ResetUrlCount ();
				}

				if (item.Value.isCompleted)
				{
					StreamContentReference streamedContent = item.Value;

                    streamedContent.Cleanup();

					// The finished request moves to previousRequestData before the slot takes the
					// next one.
					streamedContent.previousRequestData = streamedContent.currentRequestData;
					streamedContent.currentRequestData = nextRequestData;

					if (streamedContent.currentRequestData != null)
					{
						// currently has request downloads.
						streamedContent.isCompleted = false;

						if (streamedContent.currentCoroutine != null)
						{
						StopCoroutine(streamedContent.currentCoroutine);
						streamedContent.currentCoroutine = null;
						}

						// REMOVE CURRENT DOWNLOAD OPERATION QUEUE ITEM
						if (nextRequestData.operationAssetData.assetRequestDict [nextRequestData.operationType].GetIsLastUrlCount ())
						{
							contentRequestList.Remove(nextRequestData);
						}

						// CHECK REQUIRED DOWNLOAD OR LOAD
						if (nextRequestData.forceNewAsset || nextRequestData.operationAssetData.GetRequiredLoad (nextRequestData.operationType))
						{
							// download asset...
							if (!string.IsNullOrEmpty (nextRequestData.operationAssetData.assetRequestDict [nextRequestData.operationType].GetCurrentDownloadUrl ()))
							{
								switch (nextRequestData.operationType)
								{
								case RequestType.scene:

									// The version goes into both the URL and Unity's bundle cache.
									// A CRC of 0 skips the CRC check.
									streamedContent.currentCoroutine =  StartCoroutine (
									CoroutineGetScene (
								streamedContent,
								nextRequestData.operationAssetData.assetRequestDict [nextRequestData.operationType].GetCurrentDownloadUrl(),
										nextRequestData.operationAssetData.assetRequestDict [nextRequestData.operationType].GetVersion ().VersionInt,
										0,
										OnRequestedSceneDownloaded));
									break;
								default:
									// Non-scene types start no download and go to the next asset
									// type, leaving the slot free.
									streamedContent.isCompleted = true;
									continue;
								}
							}
							else
							{
								// With no URL to download, the slot is freed. If nothing else is
								// needed, the request finishes like a completed download on its
								// last URL, or moves to the next URL otherwise.
								streamedContent.isCompleted = true;

								if (nextRequestData.operationAssetData.GetRequiredLoad (nextRequestData.operationType) == false &&
									nextRequestData.operationAssetData.GetRequiredDownload (nextRequestData.operationType) == false &&
								    nextRequestData.operationAssetData.GetRequiredUpdate (nextRequestData.operationType) == false) {
									if (nextRequestData.operationAssetData.assetRequestDict [nextRequestData.operationType].GetIsLastUrlCount ()) {
										StartCoroutine (CoroutineDelayCall (nextRequestData, () => {
											StartProcessNextContentRequest();
										}));
										// The completion event raised is the scene slot's,
										// whatever asset type is being handled.
										streamedContentReferenceDict [RequestAssetType.scene].OnCompleteDownload.Invoke ();

										continue;
									} else {
										nextRequestData.operationAssetData.assetRequestDict [nextRequestData.operationType].UpdateUrlCount ();
										StartProcessNextContentRequest ();
									}
								}
							}
						}
						else
						{
							// Allow new request content asset.
							streamedContent.isCompleted = true;

							// asset exists and don't need to update.
							if(nextRequestData.operationAssetData.GetRequiredLoad(nextRequestData.operationType) == false &&
								nextRequestData.operationAssetData.GetRequiredDownload(nextRequestData.operationType) == false &&
								nextRequestData.operationAssetData.GetRequiredUpdate(nextRequestData.operationType) == false)
							{
								// Same finishing steps as in the empty-URL case above.
								if (nextRequestData.operationAssetData.assetRequestDict [nextRequestData.operationType].GetIsLastUrlCount ())
								{
									StartCoroutine (CoroutineDelayCall (nextRequestData, () => {
										StartProcessNextContentRequest();
									}));
									streamedContentReferenceDict [RequestAssetType.scene].OnCompleteDownload.Invoke ();
								}
								else
								{
									nextRequestData.operationAssetData.assetRequestDict [nextRequestData.operationType].UpdateUrlCount ();
									StartProcessNextContentRequest ();
								}
							}
						}
					}
				}
			}
		}

		private void OnRequestedSceneDownloaded()
		{
			// notify content requester.
			RequestData cRequestData = streamedContentReferenceDict[RequestAssetType.scene].currentRequestData;

			// Read from the scene slot, since only scene downloads call back here.
			if (cRequestData != null)
			{
				// cache into memory.
				cacheContentDataDict [cRequestData.operationAssetData.DataId].SetAssetBundle (cRequestData.operationType, streamedContentReferenceDict [RequestAssetType.scene].assetBundle);

				// notify client.
				cacheContentDataDict [cRequestData.operationAssetData.DataId].NotifyAssetReceived (cRequestData.operationType);

				// With more URLs left, the index is advanced and the queue processed again; the
				// entry is still queued and is picked up for the next URL.
				if (cRequestData.operationAssetData.assetRequestDict [cRequestData.operationType].GetIsLastUrlCount ())
				{
					if (cRequestData.unloadBundle)
					{
						// Download-only requests drop their scene assets once every URL has been
						// fetched.
						cRequestData.operationAssetData.RemoveAssets (RequestType.scene);
					}

					StartCoroutine (CoroutineDelayCall (cRequestData, () => {
						StartProcessNextContentRequest();
					}));

					streamedContentReferenceDict [RequestAssetType.scene].OnCompleteDownload.Invoke ();
				}
				else
				{
					cRequestData.operationAssetData.assetRequestDict [cRequestData.operationType].UpdateUrlCount ();
					StartProcessNextContentRequest ();
				}
			}
			else
			{
				// With no current request, processing simply continues with the queue.
				StartProcessNextContentRequest ();
			}
		}

/////////////////////////////////////////////////////////////////////////////
/// COROUTINES
/////////////////////////////////////////////////////////////////////////////

		private IEnumerator CoroutineDelayCall(RequestData _data, Action _onComplete)
		{
			// Waits the request's own delayReturn and runs its callback before the continuation,
			// so the caller is told before the next request starts.
			yield return new WaitForSeconds (_data.delayReturn);

			// notify preview load content set complete.
			_data.InvokeOnComplete ();

			_onComplete.Invoke ();
		}
		
		private IEnumerator CoroutineGetScene (
			StreamContentReference _ref,
			string _url,
			int _version,
			int _crc,
			Action _onComplete)
		{
			AssetBundle bundle =  null;

			string originalUrl = _url;
			// The version is appended as a query, so version 3 gives url?3 and each version is
			// cached under its own URL.
			var versionUrl = originalUrl + "?" + _version;

			_ref.OnStartDownload.Invoke ();

			// The nested coroutine puts the UnityWebRequest on the slot before sending and sets
			// bundle only on success. After an error, bundle stays null.
			yield return StartCoroutine(
				CoroutineGetAssetBundle(
					UnityWebRequest.GetAssetBundle (versionUrl, (uint)_version, (uint)_crc),
					(www) => {
						_ref.uwr = www;
					},
					(www) => {
					Debug.LogWarning("{Error} Received error: "+www.error);
				},
					(www) =>
					{
						bundle = DownloadHandlerAssetBundle.GetContent(www);
				}));

			// The slot is freed after both success and failure, so the next request can be taken.
			_ref.isCompleted = true;
			_ref.assetBundle = bundle;

			if(bundle != null)
			{
				// After a successful load, older cached copies are cleared; version 3 clears url?1
				// and url?2.
				if (_version > 1)
                {
                    for (int i = 1; i < _version; i++)
                        Caching.ClearAllCachedVersions(originalUrl + "?" + i);
                }

				_onComplete ();
			}
			else
			{
				// A failed download skips the completion handler and moves on with the queue.
				StartProcessNextContentRequest ();
			}
		}

		

		private IEnumerator CoroutineGetAssetBundle (UnityWebRequest _www, Action<UnityWebRequest> _onStart, Action<UnityWebRequest> _onError, Action<UnityWebRequest> _onComplete)
		{
			UnityWebRequest www = _www;

			// The start callback runs before sending, so the slot holds the request for the whole
			// download.
			_onStart (www);

			yield return www.SendWebRequest();

			
			// Ignore thread interruption exceptions
			try
			{
				// Network and HTTP errors go to _onError. Anything thrown by either callback is
				// caught and logged below.
				if (www.isNetworkError || www.isHttpError)
				{
					Debug.LogFormat ("Error download asset for operation url {0}", www.url);
				
						_onError(www);
				}
				else
				{
						_onComplete (www);
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("Existing download thread terminated... :"+ e.Message);
			}
		}
/////////////////////////////////////////////////////////////////////////////
/// COROUTINE END
/////////////////////////////////////////////////////////////////////////////


	}
}
