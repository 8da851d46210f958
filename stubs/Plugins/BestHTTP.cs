// Stand-in for BestHTTP: HTTPRequest/HTTPResponse over HttpClient; the callback comes back on the main thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using StandIn;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    /// <summary>
    /// Only Get and Post exist here; BestHTTP's HTTPMethods also has Head, Put, Delete, Patch and
    /// others.
    /// </summary>
    public enum HTTPMethods
    {
        Get,
        Post
    }

    public enum HTTPRequestStates
    {
        Initial,
        Processing,
        Finished,
        Error,
        /// <summary>
        /// Nothing in this stub sets Aborted, because HTTPRequest has no Abort method here;
        /// BestHTTP's HTTPRequest.Abort does set this state.
        /// </summary>
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }

    public static class HTTPManager
    {
        public static byte MaxConnectionPerServer { get; set; } = 4;

        internal static readonly HttpRequestOptionsKey<TimeSpan> ConnectTimeoutKey = new HttpRequestOptionsKey<TimeSpan>("ConnectTimeout");
        private static HttpClient client;

        // One client for every request, made at the first Send (main thread) so MaxConnectionPerServer is
        // already set. The connect step has its own time limit, taken from the request that opens the connection.
        internal static HttpClient Client()
        {
            if (client == null)
            {
                SocketsHttpHandler handler = new SocketsHttpHandler { MaxConnectionsPerServer = Math.Max(1, (int)MaxConnectionPerServer) };
                handler.ConnectCallback = async (context, token) =>
                {
                    context.InitialRequestMessage.Options.TryGetValue(ConnectTimeoutKey, out TimeSpan limit);
                    Socket socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                    using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(token))
                    {
                        if (limit > TimeSpan.Zero)
                        {
                            cts.CancelAfter(limit);
                        }
                        try
                        {
                            await socket.ConnectAsync(context.DnsEndPoint, cts.Token);
                            return new NetworkStream(socket, true);
                        }
                        catch (OperationCanceledException) when (!token.IsCancellationRequested)
                        {
                            socket.Dispose();
                            throw new TimeoutException("Connection timed out");
                        }
                        catch
                        {
                            socket.Dispose();
                            throw;
                        }
                    }
                };
                client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
            }
            return client;
        }
    }

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public string Message { get; internal set; }
        public byte[] Data { get; internal set; }

        public bool IsSuccess
        {
            // Only a 2xx status passes here, while BestHTTP's IsSuccess also counts 304 Not
            // Modified as a success.
            get { return StatusCode >= 200 && StatusCode < 300; }
        }

        public string DataAsText
        {
            get { return Data == null ? null : Encoding.UTF8.GetString(Data); }
        }
    }

    public class HTTPRequest
    {
        private readonly OnRequestFinishedDelegate callback;
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            this.callback = callback;
        }

        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; private set; }
        public object Tag { get; set; }
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Priority is stored but never read: Send starts every request at once, while BestHTTP
        /// takes a request with a higher Priority from its queue sooner.
        /// </summary>
        public int Priority { get; set; }
        public byte[] RawData { get; set; }
        public HTTPRequestStates State { get; private set; }
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }

        public void SetHeader(string name, string value)
        {
            headers[name] = value;
        }

        // Runs the request on a background task; the callback runs on the main thread at a following frame.
        // A request may be sent again (the lobby resends a failed one).
        public void Send()
        {
            State = HTTPRequestStates.Processing;
            Response = null;
            Exception = null;
            HttpClient client = HTTPManager.Client();
            Task.Run(async () =>
            {
                HTTPRequestStates state;
                HTTPResponse response = null;
                Exception exception = null;
                using (CancellationTokenSource cts = new CancellationTokenSource(Timeout))
                {
                    try
                    {
                        response = await Run(client, cts.Token);
                        state = HTTPRequestStates.Finished;
                    }
                    catch (Exception e)
                    {
                        exception = e;
                        if (cts.IsCancellationRequested)
                        {
                            state = HTTPRequestStates.TimedOut;
                        }
                        else if (e is TimeoutException || e.InnerException is TimeoutException)
                        {
                            state = HTTPRequestStates.ConnectionTimedOut;
                        }
                        else
                        {
                            state = HTTPRequestStates.Error;
                        }
                    }
                }
                Engine.Post(() =>
                {
                    State = state;
                    Response = response;
                    Exception = exception;
                    if (callback != null)
                    {
                        callback(this, response);
                    }
                });
            });
        }

        private async Task<HTTPResponse> Run(HttpClient client, CancellationToken token)
        {
            HttpMethod method = MethodType == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get;
            // The address goes through StubHosts.Map before it is sent, which BestHTTP does not
            // do, so the host that is reached can differ from Uri.
            using (HttpRequestMessage message = new HttpRequestMessage(method, StubHosts.Map(Uri.AbsoluteUri)))
            {
                if (RawData != null)
                {
                    message.Content = new ByteArrayContent(RawData);
                }
                foreach (KeyValuePair<string, string> header in headers)
                {
                    if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                    {
                        message.Content.Headers.Remove(header.Key);
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                message.Options.Set(HTTPManager.ConnectTimeoutKey, ConnectTimeout);
                using (HttpResponseMessage reply = await client.SendAsync(message, token))
                {
                    return new HTTPResponse
                    {
                        StatusCode = (int)reply.StatusCode,
                        Message = reply.ReasonPhrase,
                        Data = await reply.Content.ReadAsByteArrayAsync(token)
                    };
                }
            }
        }
    }
}
