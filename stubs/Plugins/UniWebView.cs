// Stand-in for UniWebView (a webview): fetches the page for real and runs its inline scripts in Jint with a small browser shim.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Jint;
using Jint.Native;
using Jint.Runtime.Interop;
using UnityEngine;
using Engine = StandIn.Engine;
using JsEngine = Jint.Engine;
using StubHosts = StandIn.StubHosts;

public enum UniWebViewTransitionEdge
{
    None
}

public enum UniWebViewContentInsetAdjustmentBehavior
{
    Never
}

public class UniWebViewNativeResultPayload
{
    public string resultCode;
    public string data;
}

// A navigation to a URL with a scheme added by AddUrlScheme, e.g. "obvofen://path?a=b&c=d".
public struct UniWebViewMessage
{
    public UniWebViewMessage(string rawMessage)
    {
        RawMessage = rawMessage;
        string rest = rawMessage.Substring(rawMessage.IndexOf("://", StringComparison.Ordinal) + 3);
        int query = rest.IndexOf('?');
        Path = Uri.UnescapeDataString((query < 0 ? rest : rest.Substring(0, query)).TrimEnd('/'));
        Args = new Dictionary<string, string>();
        if (query >= 0)
        {
            foreach (string pair in rest.Substring(query + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                Args[Uri.UnescapeDataString(key)] = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
        }
    }

    public string RawMessage { get; private set; }
    public string Path { get; private set; }
    public Dictionary<string, string> Args { get; private set; }
}

public class UniWebView : MonoBehaviour
{
    public delegate void PageFinishedDelegate(UniWebView webView, int statusCode, string url);
    public delegate void PageErrorReceivedDelegate(UniWebView webView, int errorCode, string errorMessage);
    public delegate void MessageReceivedDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate void OrientationChangedDelegate(UniWebView webView, ScreenOrientation orientation);
    public delegate bool ShouldCloseDelegate(UniWebView webView);

    public event PageFinishedDelegate OnPageFinished;
    public event PageErrorReceivedDelegate OnPageErrorReceived;
    public event MessageReceivedDelegate OnMessageReceived;
    /// <summary>
    /// Orientation changes and close requests are never raised in this stub; UniWebView raises
    /// these events when the device turns and when the view is asked to close.
    /// </summary>
    public event OrientationChangedDelegate OnOrientationChanged;
    public event ShouldCloseDelegate OnShouldClose;

    private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
    private readonly List<string> schemes = new List<string>();
    private readonly List<KeyValuePair<float, JsValue>> timers = new List<KeyValuePair<float, JsValue>>();
    private JsEngine js;
    private string url;
    private int loadNumber;
    private float clock;

    public bool Visible { get; private set; }
    public string Url => url;
    public Rect Frame { get; set; }
    public float Alpha { get; set; } = 1f;

    public void AddUrlScheme(string scheme)
    {
        schemes.Add(scheme);
    }

    /// <summary>
    /// These setters and UpdateFrame do nothing here, and Frame and Alpha are only stored; in
    /// UniWebView each one applies to the native web view.
    /// </summary>
    public void SetContentInsetAdjustmentBehavior(UniWebViewContentInsetAdjustmentBehavior behavior) { }
    public void SetHorizontalScrollBarEnabled(bool enabled) { }
    public void SetVerticalScrollBarEnabled(bool enabled) { }
    public void SetOpenLinksInExternalBrowser(bool flag) { }
    public void SetAllowFileAccessFromFileURLs(bool flag) { }
    public void SetBackButtonEnabled(bool enabled) { }
    public void SetBouncesEnabled(bool enabled) { }
    public void SetCalloutEnabled(bool enabled) { }
    public void SetImmersiveModeEnabled(bool enabled) { }
    public void UpdateFrame() { }

    /// <summary>
    /// Show and Hide switch Visible at once and ignore fade, edge and duration, and Hide calls
    /// completionHandler before returning; UniWebView animates the transition and calls the handler
    /// after it ends.
    /// </summary>
    public void Show(bool fade = false, UniWebViewTransitionEdge edge = UniWebViewTransitionEdge.None, float duration = 0.4f)
    {
        Visible = true;
    }

    public void Hide(bool fade = false, UniWebViewTransitionEdge edge = UniWebViewTransitionEdge.None, float duration = 0.4f, Action completionHandler = null)
    {
        Visible = false;
        if (completionHandler != null)
        {
            completionHandler();
        }
    }

    // Fetches the page on a background task; on the main thread its inline scripts run in a new page
    // engine, then OnPageFinished is raised (OnPageErrorReceived when the page cannot be fetched).
    public void Load(string url)
    {
        int number = ++loadNumber;
        if (url == "about:blank")
        {
            Engine.Post(() => Open(number, url, 200, string.Empty));
            return;
        }
        Task.Run(async () =>
        {
            try
            {
                using (HttpResponseMessage reply = await http.GetAsync(StubHosts.Map(url)))
                {
                    string html = await reply.Content.ReadAsStringAsync();
                    Engine.Post(() => Open(number, url, (int)reply.StatusCode, html));
                }
            }
            catch (Exception e)
            {
                Engine.Post(() =>
                {
                    if (number == loadNumber && this != null && OnPageErrorReceived != null)
                    {
                        OnPageErrorReceived(this, -1, e.Message);
                    }
                });
            }
        });
    }

    public void Reload()
    {
        if (url != null)
        {
            Load(url);
        }
    }

    public void Stop()
    {
        loadNumber++;
    }

    /// <summary>
    /// The script runs at once in the page engine and completionHandler is called before this
    /// returns; UniWebView evaluates it in the native view and reports the result asynchronously.
    /// </summary>
    public void EvaluateJavaScript(string jsString, Action<UniWebViewNativeResultPayload> completionHandler = null)
    {
        UniWebViewNativeResultPayload payload = Run(jsString);
        if (completionHandler != null)
        {
            completionHandler(payload);
        }
    }

    public void AddJavaScript(string jsString, Action<UniWebViewNativeResultPayload> completionHandler)
    {
        UniWebViewNativeResultPayload payload = Run(jsString);
        payload.data = payload.resultCode == "0" ? string.Empty : payload.data;
        if (completionHandler != null)
        {
            completionHandler(payload);
        }
    }

    private void Open(int number, string pageUrl, int statusCode, string html)
    {
        if (number != loadNumber || this == null)
        {
            return;
        }
        url = pageUrl;
        js = NewPage();
        foreach (Match script in Regex.Matches(html, @"<script\b([^>]*)>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
        {
            // Scripts with a src attribute are skipped and only inline code runs, with no DOM or
            // styles; a real web view fetches and runs those scripts too.
            if (!script.Groups[1].Value.Contains("src=", StringComparison.OrdinalIgnoreCase))
            {
                UniWebViewNativeResultPayload result = Run(script.Groups[2].Value);
                if (result.resultCode != "0")
                {
                    Debug.LogError("UniWebView: script error in " + pageUrl + ": " + result.data);
                }
            }
        }
        if (OnPageFinished != null)
        {
            OnPageFinished(this, statusCode, pageUrl);
        }
    }

    // The browser shim: window (the global object), location (href get/set, search), setTimeout (game
    // time), console.log (Debug.Log).
    private JsEngine NewPage()
    {
        timers.Clear();
        JsEngine engine = new JsEngine(options => options.TimeoutInterval(TimeSpan.FromSeconds(10)));
        engine.SetValue("window", engine.Global);
        engine.SetValue("location", new PageLocation(this));
        engine.SetValue("setTimeout", new ClrFunction(engine, "setTimeout", (self, args) =>
        {
            float ms = args.Length > 1 && args[1].IsNumber() ? (float)args[1].AsNumber() : 0f;
            timers.Add(new KeyValuePair<float, JsValue>(clock + ms / 1000f, args.Length > 0 ? args[0] : JsValue.Undefined));
            return JsValue.Undefined;
        }));
        JsObject console = new JsObject(engine);
        console.Set("log", new ClrFunction(engine, "log", (self, args) =>
        {
            Debug.Log(string.Join(" ", args.Select(a => a.ToString())));
            return JsValue.Undefined;
        }));
        engine.SetValue("console", console);
        return engine;
    }

    private UniWebViewNativeResultPayload Run(string code)
    {
        if (js == null)
        {
            js = NewPage();
        }
        try
        {
            JsValue value = js.Evaluate(code);
            return new UniWebViewNativeResultPayload { resultCode = "0", data = value.IsNull() || value.IsUndefined() ? string.Empty : value.ToString() };
        }
        catch (Exception e)
        {
            return new UniWebViewNativeResultPayload { resultCode = "-1", data = e.Message };
        }
    }

    // Setting location.href: an added scheme becomes a message (raised at the next frame, as a device
    // would), any other URL is loaded (relative to the page).
    private void Navigate(string target)
    {
        int colon = target.IndexOf("://", StringComparison.Ordinal);
        if (colon > 0 && schemes.Contains(target.Substring(0, colon)))
        {
            UniWebViewMessage message = new UniWebViewMessage(target);
            Engine.Post(() =>
            {
                if (this != null && OnMessageReceived != null)
                {
                    OnMessageReceived(this, message);
                }
            });
            return;
        }
        Load(url != null && Uri.TryCreate(new Uri(url), target, out Uri absolute) ? absolute.ToString() : target);
    }

    // Runs the page's setTimeout callbacks when their game time has come.
    private void Update()
    {
        clock += Time.deltaTime;
        JsEngine page = js;
        foreach (KeyValuePair<float, JsValue> timer in timers.Where(t => t.Key <= clock).ToList())
        {
            timers.Remove(timer);
            try
            {
                page.Invoke(timer.Value);
            }
            catch (Exception e)
            {
                Debug.LogError("UniWebView: setTimeout error: " + e.Message);
            }
            if (js != page)
            {
                return;
            }
        }
    }

    private void OnDestroy()
    {
        loadNumber++;
        timers.Clear();
    }

    private class PageLocation
    {
        private readonly UniWebView view;

        public PageLocation(UniWebView view)
        {
            this.view = view;
        }

        public string href
        {
            get { return view.url; }
            set { view.Navigate(value); }
        }

        public string search
        {
            get
            {
                int query = view.url == null ? -1 : view.url.IndexOf('?');
                return query < 0 ? string.Empty : view.url.Substring(query).Split('#')[0];
            }
        }
    }
}
