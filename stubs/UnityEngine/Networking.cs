// Stand-in for UnityEngine.Networking (Unity engine): UnityWebRequest and its download handlers over real HTTP (HttpClient).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    // The request runs on a background task; what it learns (isDone last) is readable from any thread, and coroutines poll it.
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private readonly CancellationTokenSource abort = new CancellationTokenSource();
        private Dictionary<string, string> headers;
        private long received;
        private long expected = -1;
        private volatile bool done;

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public string url { get; }
        public string method { get; set; } = "GET";
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone => done;
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);

        public float downloadProgress
        {
            get
            {
                long total = Interlocked.Read(ref expected);
                return done ? 1f : total > 0 ? (float)Interlocked.Read(ref received) / total : 0f;
            }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() };
        }

        /// <summary>
        /// The crc argument is ignored in this stub, unlike Unity, which compares a nonzero crc
        /// with the downloaded bundle's checksum and fails the load when they differ.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAssetBundle(uri, version) };
        }

        /// <summary>
        /// Each call starts another background run of the same request in this stub, unlike Unity,
        /// which throws InvalidOperationException when a request is sent a second time.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Task.Run(Run);
            return new UnityWebRequestAsyncOperation(this);
        }

        public string GetResponseHeader(string name)
        {
            return headers != null && headers.TryGetValue(name, out string value) ? value : null;
        }

        public void Dispose()
        {
            abort.Cancel();
        }

        private async Task Run()
        {
            try
            {
                byte[] body;
                if (downloadHandler is DownloadHandlerAssetBundle bundle && File.Exists(bundle.CachePath))
                {
                    body = File.ReadAllBytes(bundle.CachePath); // in the cache: no download, as Unity does
                }
                else if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    body = File.ReadAllBytes(url.Substring("file://".Length));
                }
                else
                {
                    body = await Download();
                }
                Interlocked.Exchange(ref received, body.Length);
                downloadHandler?.Complete(body, !isHttpError);
            }
            catch (Exception e)
            {
                isNetworkError = true;
                responseCode = 0;
                error = abort.IsCancellationRequested ? "Request aborted"
                    : e is HttpRequestException || e is IOException ? "Cannot connect to destination host" : e.Message;
            }
            done = true;
        }

        private async Task<byte[]> Download()
        {
            using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), StandIn.StubHosts.Map(url)))
            using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, abort.Token))
            {
                Dictionary<string, string> found = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var header in response.Headers)
                {
                    found[header.Key] = string.Join(", ", header.Value);
                }
                foreach (var header in response.Content.Headers)
                {
                    found[header.Key] = string.Join(", ", header.Value);
                }
                headers = found;
                responseCode = (long)response.StatusCode;
                if (responseCode >= 400)
                {
                    isHttpError = true;
                    error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                }
                Interlocked.Exchange(ref expected, response.Content.Headers.ContentLength ?? -1);

                MemoryStream body = new MemoryStream();
                using (Stream stream = await response.Content.ReadAsStreamAsync(abort.Token))
                {
                    byte[] buffer = new byte[81920];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, abort.Token)) > 0)
                    {
                        body.Write(buffer, 0, read);
                        Interlocked.Add(ref received, read);
                    }
                }
                return body.ToArray();
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            this.request = request;
        }

        public override bool isDone => request.isDone;
    }

    public class DownloadHandler
    {
        public byte[] data { get; private set; }
        /// <summary>
        /// The body is always decoded as UTF-8 in this stub, unlike Unity, which uses the charset
        /// named in the reply's Content-Type header when there is one.
        /// </summary>
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
        public bool isDone { get; private set; }

        // Runs on the request's task with the whole body of the reply.
        internal virtual void Complete(byte[] body, bool success)
        {
            data = body;
            isDone = true;
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        private float length;
        private AudioClip clip;

        internal override void Complete(byte[] body, bool success)
        {
            length = AudioClip.Mp3Length(body);
            base.Complete(body, success);
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            DownloadHandlerAudioClip handler = (DownloadHandlerAudioClip)www.downloadHandler;
            if (handler.clip == null && handler.isDone)
            {
                handler.clip = new AudioClip(handler.length);
            }
            return handler.clip;
        }
    }

    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        private readonly string url;
        private AssetBundle bundle;

        internal DownloadHandlerAssetBundle(string url, uint version)
        {
            this.url = url;
            CachePath = Caching.PathOf(url, version);
        }

        internal string CachePath { get; }

        // A downloaded bundle is stored in the cache under its url and version.
        internal override void Complete(byte[] body, bool success)
        {
            if (success && !File.Exists(CachePath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(CachePath));
                File.WriteAllBytes(CachePath, body);
            }
            base.Complete(body, success);
        }

        public static AssetBundle GetContent(UnityWebRequest www)
        {
            DownloadHandlerAssetBundle handler = (DownloadHandlerAssetBundle)www.downloadHandler;
            if (handler.bundle == null && handler.isDone && www.error == null)
            {
                handler.bundle = new AssetBundle(handler.url);
            }
            return handler.bundle;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// The audioType argument is ignored in this stub: the body is always measured as MP3,
        /// unlike Unity, which decodes the clip by the given type.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAudioClip() };
        }
    }
}
