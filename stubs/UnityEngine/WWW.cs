// Stand-in for UnityEngine.WWW (Unity engine): a GET started at construction, yieldable until it is done.
using System;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly UnityWebRequest request;

        public WWW(string url)
        {
            request = UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public bool isDone => request.isDone;
        public string error => request.isDone ? request.error : null;
        public string text => request.isDone && request.downloadHandler.text != null ? request.downloadHandler.text : "";
        public override bool keepWaiting => !isDone;

        public void Dispose()
        {
            request.Dispose();
        }
    }
}
