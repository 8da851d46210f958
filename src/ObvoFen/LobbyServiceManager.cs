/*
 * Runs HTTP calls to lobby services one at a time through a queue whose head is the request in
 * flight. DoConnection builds or reuses a ConnectionRequestData, appends it and starts the queue
 * only when it is idle. BestHTTP calls back into OnRequestFinished, which retries failures after a
 * delay, hands the body to the caller's resolver and then moves to the next entry. Successful
 * string responses are kept per service key, so a later call for the same key replays the stored
 * response without sending anything. Every path that clears the queue also resets
 * isProcessingQueue, so the next call restarts processing.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Collections.Generic;
using BestHTTP;


namespace ObvoFen 
{
	public class LobbyServiceManager 
	{
		private static LobbyServiceManager mInstance;

		/// <summary>
		/// Completed string responses keyed by service key. An entry is the same object that gets
		/// requeued, so its request and Response are reused on replay until a forced reset removes
		/// it.
		/// </summary>
		private Dictionary<string, ConnectionRequestData> serviceRequestDataDict = new Dictionary<string, ConnectionRequestData>();

		/// <summary>
		/// The head at index 0 is the request being processed. It leaves the list only through
		/// OnNotifyNextRequest or a full clear.
		/// </summary>
		private List<ConnectionRequestData> serviceQueue = new List<ConnectionRequestData>();
		/// <summary>
		/// Drained one entry at a time, and only after serviceQueue has run empty.
		/// </summary>
		private List<ConnectionRequestData> imageServiceQueue = new List<ConnectionRequestData>();

		/// <summary>
		/// True from the first enqueue until OnCleanupQueue, so a second head is never started
		/// while one is in flight.
		/// </summary>
		private bool isProcessingQueue;
		/// <summary>
		/// Realtime start of the current head, used for the elapsed milliseconds in the response
		/// log.
		/// </summary>
		private float timeStamp;

		LobbyServiceURL serviceUrl = LobbyServiceURL.Instance;

		private float connectionTimeout = 30.0f;
		private float timeout = 30.0f;
		private float retryDelay = 3.0f;
		private int currentAttempt = -1;
		private int maxAttempt = 3;

		private LobbyServiceManager()
		{
			// Global BestHTTP setting, applied once when the singleton is first built.
			HTTPManager.MaxConnectionPerServer = 2;
		}

		public static LobbyServiceManager Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = new LobbyServiceManager();
				}
				return mInstance;
			}
		}

		public void DoConnection (LobbyServiceAPI _serviceType, HTTPMethods _method, IServiceDataResolver _resolver, bool _forceReset, object _postParams)
		{
			LobbyServiceAPI serviceType = _serviceType;
			// The enum name is both the cache key and the request tag, so all calls for one
			// service share one cache entry.
			string url = serviceUrl.GetUrl (serviceType);

			DoConnection (url, serviceType, serviceType.ToString(), string.Empty, _method, _resolver, _forceReset, _postParams);
		}

		private void DoConnection (
			string _url, 
			LobbyServiceAPI _serviceType, 
			string _serviceKey, 
			string _requestMsg, 
			HTTPMethods _method, IServiceDataResolver _resolver, bool _forceReset, object _postParams)
		{
			LobbyServiceAPI serviceType = _serviceType;
			string url = _url;

			bool hasCachedData = serviceRequestDataDict.ContainsKey(_serviceKey);

			// A forced reset drops the stored entry so that a fresh request is built and sent.
			if (hasCachedData && _forceReset)
			{
				hasCachedData = false;
				serviceRequestDataDict.Remove(_serviceKey);
			}

			if (hasCachedData)
			{
				ConnectionRequestData connReqData = serviceRequestDataDict[_serviceKey];
				// The cached object is changed in place, so any other queued copy of it shares
				// these values.
				connReqData.requestMsg = _requestMsg;
				connReqData.resolver = _resolver;
				serviceQueue.Add(connReqData);
			}
			else
			{
				HTTPRequest request = new HTTPRequest(new Uri(url), _method, OnRequestFinished);

				// The tag is the service name, and replies are matched back to the first queue
				// entry with that tag, which is the head in flight.
				request.Tag = serviceType.ToString();

				request.Timeout = TimeSpan.FromSeconds((double)timeout);
				request.ConnectTimeout = TimeSpan.FromSeconds((double)connectionTimeout);

				request.Priority = 1;

				// Only POST carries a body: _postParams is serialised with JsonUtility and sent as
				// UTF-8 JSON.
				if (request.MethodType == HTTPMethods.Post)
				{
					request.SetHeader ("Content-Type", "application/json; charset=UTF-8");
					request.RawData = Encoding.UTF8.GetBytes(JsonUtility.ToJson(_postParams));
				}

				ConnectionRequestData connReqData = new ConnectionRequestData();
				connReqData.serviceApiType = serviceType;
				connReqData.serviceApiKey = _serviceKey;
				connReqData.requestMsg = _requestMsg;
				connReqData.request = request;
				connReqData.resolver = _resolver;
				serviceQueue.Add (connReqData);
			}

			// While a request is in flight the new entry just waits, and OnNotifyNextRequest
			// reaches it later.
			if(!isProcessingQueue && serviceQueue.Count > 0)
			{
				isProcessingQueue = true;
				OnStartProcessRequestQueue();
			}
		}

		private Texture2D CustomDataAsTexture2D(byte[] _byteArr)
		{
			// The 4x4 size is a placeholder, because LoadImage resizes the texture to the decoded
			// image.
			Texture2D texture2D = new Texture2D(4, 4, TextureFormat.ARGB32, false);
			texture2D.LoadImage(_byteArr);
			texture2D.filterMode = FilterMode.Bilinear;
			texture2D.Apply();

			return texture2D;
		}

		private string CurrentTime()
		{
			DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			// Seconds since the epoch, printed with at most two decimals; for example, 12.5
			// becomes "ts:12.5".
			double timestamp = (System.DateTime.Now - epochStart).TotalSeconds;
			return "ts:" + timestamp.ToString("#.##");
		}

		private void OnStartProcessRequestQueue()
		{
			ConnectionRequestData connData = serviceQueue[0];

			// Replay happens only when the head is the very object stored in the cache, not merely
			// one with the same key.
			bool isCached = serviceRequestDataDict.ContainsKey(connData.serviceApiKey) && serviceRequestDataDict[connData.serviceApiKey] == connData;

			Debug.Log ("Start request: " + connData.serviceApiKey);

			if (connData.hasEnableLogging)
			{
				string logMsg = string.Empty;

				// Before logging, body values whose JSON key ends in Password are replaced with
				// ***, and the result is Base64-encoded.
				logMsg = string.Format ("<color=#007AA5><b>[{0}] [{1}] [{2}] {3} {4} \n[Message]</b> : </color>{5}",
					connData.request.Tag,
					CurrentTime(),
					isCached ? "CACHED" : connData.request.MethodType.ToString(),
					connData.request.Uri.AbsoluteUri,
					connData.request.RawData == null ? string.Empty : Convert.ToBase64String(Encoding.UTF8.GetBytes(Regex.Replace(Encoding.UTF8.GetString(connData.request.RawData), "\"(\\w*Password)\":\"(\\\\.|[^\"\\\\])*\"", "\"$1\":\"***\""))),
					connData.requestMsg);

				Debug.Log (logMsg);
			}

			timeStamp = Time.realtimeSinceStartup;

			// A replayed entry skips the network and goes straight to completion with its stored
			// Response.
			if(isCached)
				OnRequestFinished(connData);
			else
				connData.request.Send();
		}

		private void OnRequestFinished(HTTPRequest _request, HTTPResponse _response)
		{
			// Matching by tag finds the first queued entry for that service, which is the head
			// while requests run one at a time.
			ConnectionRequestData connData = serviceQueue.First (x => x.request.Tag == _request.Tag);

			if (connData != null)
			{
				// The callback's request replaces the stored one, so State and Response come from
				// this reply.
				connData.request = _request;

				// States not listed in the switch leave the queue as it is.
				switch (connData.request.State)
				{
				case HTTPRequestStates.Finished:
					currentAttempt = -1;
					OnRequestFinished (connData);
					return;
				case HTTPRequestStates.Error:
				case HTTPRequestStates.ConnectionTimedOut:
				case HTTPRequestStates.TimedOut:
				// The attempt counter is shared across all requests and reset to -1 when a request
				// finishes or retries run out. With maxAttempt 3 there are two retries, at attempts 1 and 2,
				// each after retryDelay seconds.
				currentAttempt = currentAttempt < 0 ? 1 : currentAttempt+1;

    			if (connData.hasEnableLogging)
				{
				string logMsg = "Network not reachable, attempted "+currentAttempt+"/"+maxAttempt+".";
				 Debug.Log (logMsg);
				}

					// A retry leaves the head in place, so the same entry is started again after
					// the delay.
					if(currentAttempt < maxAttempt)
					{
					OnNotifyRetry(retryDelay);
					return;
					}

					Debug.Log("Request Finished with Error! " + (connData.request.Exception != null ? (connData.request.Exception.Message + "\n" + connData.request.Exception.StackTrace) : "No Exception"));
					currentAttempt = -1;

					// With error handling, the queue is cleared and every pending request is
					// dropped. Without it, the entry goes through normal completion, where a null
					// response just advances the queue.
					if (connData.hasConnectionErrorHandling)
					{
						int errCode = -1;
						string errMsg = string.Empty;

						if (_response != null)
						{
							errCode = _response.StatusCode;
							errMsg = _response.Message;
						}
						else
						{

							errCode = -1;
							errMsg = connData.request.Exception != null ? (connData.request.Exception.Message + "\n" + connData.request.Exception.StackTrace) : "No Exception";
						}

						NotifyConnectionError (errCode, errMsg);
					}
					else
					{
						// no error handling, expecting notifier to manually handle the error.
						OnRequestFinished (connData);

						if (imageServiceQueue.Count > 0)
						{
							imageServiceQueue.Clear();
						}
					}
					return;
				// An aborted request is dropped and the queue moves on.
				case HTTPRequestStates.Aborted:
					Debug.LogWarning("Request aborted");
					OnNotifyNextRequest();
					return;
				}
			}
		}

		private void OnRequestFinished(ConnectionRequestData _requestData)
		{
			Debug.Log("Request Done");
			// Stays true when there is no resolver, so the result is still cached and the queue
			// advances.
			bool updateResolver = true;

			ConnectionRequestData connData = _requestData;

			// A missing response is logged and skipped rather than passed to the resolver.
			if(connData.request.Response == null)
			{
				Debug.LogError("Received NULL response from request "+connData.serviceApiKey);
				OnNotifyNextRequest();
				return;
			}

			if(connData.hasEnableLogging)
			{
				// Elapsed time is measured from timeStamp; a start at 10.0 s and an end at 10.25 s
				// logs 250ms.
				string logMsg = string.Format ("<color=#008B8B><b>[{0}]</b> [{1}] [{2}ms] \n[Response]</color> {3}", 
					connData.request.Tag,
					CurrentTime(),
					(int)((Time.realtimeSinceStartup - timeStamp) * 1000f),
					connData.request.Response.DataAsText);

				Debug.Log(logMsg);
			}

			// Text for string requests, and a decoded texture otherwise.
			var requestResponse = (connData.responseDataType == ServiceResponseDataType.Type_String ? connData.request.Response.DataAsText : (object)CustomDataAsTexture2D(connData.request.Response.Data));

			if(connData.resolver != null)
			{
				try
				{
					connData.resolver.OnDataReceived(connData.serviceApiType, requestResponse, out updateResolver);
				}
				catch(Exception e)
				{
					// A throwing resolver counts as a failure. The queue is cleared here, and the
					// cleanup below then runs on the already empty queue.
					updateResolver = false;

					string logMsg = string.Format ("Lobby Service Manager Exception : {0} {1}", 
						e.Message,
						e.StackTrace);

					Debug.LogError (logMsg);
					
					NotifyConnectionError (-1, string.Empty);
				}
			}

			// Only string responses are stored, so textures are fetched again on every call.
			if(updateResolver)
			{
				// not cached yet and is string data.
				if(!serviceRequestDataDict.ContainsKey(connData.serviceApiKey) && connData.responseDataType == ServiceResponseDataType.Type_String) serviceRequestDataDict.Add(connData.serviceApiKey, connData);
				OnNotifyNextRequest();
			}
			else
			{
				// invalid mapping, error cleanup.
				OnCleanupQueue();
			}
		}

		private void OnNotifyRetry(float _delay)
		{
				// LeanTween runs the restart after _delay seconds. The head is still at index 0,
				// so the same entry is sent again.
				LeanTween.delayedCall(_delay, delegate() {
				OnStartProcessRequestQueue();
				});
		}

		private void OnNotifyNextRequest()
		{
			Debug.Log ("Remove service queue 0");
			// The finished head is dropped before the next entry is chosen.
			serviceQueue.RemoveAt (0);

			if(serviceQueue.Count > 0)
			{
				OnStartProcessRequestQueue();
			}
			else if (imageServiceQueue.Count > 0) // No more service queue to process, start any images request.
			{
				// An image request is moved onto serviceQueue so it is processed and removed like
				// any other head.
				serviceQueue.Add(imageServiceQueue[0]);
				imageServiceQueue.RemoveAt(0);
				OnStartProcessRequestQueue();
			}
			else // No more service queue to process.
			{
				OnCleanupQueue();
			}
		}

		private void NotifyConnectionError(int _code, string _message, Action _dismissAction = null)
		{
			// Ends processing by clearing the queue and the processing flag.
			OnCleanupQueue();
		}

		private void OnCleanupQueue()
		{
			// Clearing the flag lets the next DoConnection start processing again. Cached
			// responses are kept.
			isProcessingQueue = false;

			if (serviceQueue.Count > 0)
			{
				serviceQueue.Clear();
			}
		}
	}
}
