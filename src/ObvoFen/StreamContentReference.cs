using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace ObvoFen
{
    /// <summary>
    /// Event Hub for each asset in the streaming manager
    /// </summary>
    public class StreamContentReference
    {
        public Coroutine currentCoroutine;

        /// <summary>
        /// The request details of this currently downloaded file
        /// </summary>
        public RequestData previousRequestData;

        /// <summary>
        /// The request details of this download session
        /// </summary>
        public RequestData currentRequestData;

        public AssetBundle assetBundle;

        public UnityWebRequest uwr;

        /// <summary>
        /// Starts as true, meaning no download is in progress.
        /// </summary>
        public bool isCompleted = true;

        /// <summary>
        /// An event that is called on start
        /// </summary>
        public UnityEvent OnStartDownload = new UnityEvent();

        /// <summary>
        /// An event that is called on completed
        /// </summary>
        public UnityEvent OnCompleteDownload = new UnityEvent();

        public UnityEvent OnAbortDownload = new UnityEvent();

        /// <summary>
        /// Get download progress
        /// </summary>
        public float GetDownloadProgress()
        {
            if (uwr == null) return 0;
            return uwr.downloadProgress;
        }

        /// <summary>
        /// Call this whenever you dont want this reference to be used anymore
        /// </summary>
        public void Cleanup()
        {
            if (uwr != null)
            {
                uwr.Dispose();
                uwr = null;
            }
            currentRequestData = null;
        }
    }

}
