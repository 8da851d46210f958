/*
 * Loads either a preset URL or one typed into an input field into a UniWebView when the matching
 * button is clicked. RedirectUrl subscribes the page, message, orientation, error and close
 * handlers, then applies the same view settings the lobby uses. A successful http(s) load is shown
 * at full screen at once, messages are only logged, and closing hides the view and blanks it.
 * OnDestroy removes the button listeners and, when a view is assigned, the handlers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The attribute ensures a UniWebView component exists on this object, but the webview field is
/// still set by assignment, not looked up here.
/// </summary>
[RequireComponent(typeof(UniWebView))]
public class TargetUrlController : MonoBehaviour
{
	public UniWebView webview;

	public Button btnDefault;
	public Button btnGo;
	public InputField input_targetUrl;

	/// <summary>
	/// Used as is by the default button; unlike the typed URL, it is not checked for being empty.
	/// </summary>
	public string defaultUrl = string.Empty;

	void Start()
	{
		btnDefault.onClick.AddListener(OnDefaultURLClicked);
		btnGo.onClick.AddListener(OnGoTargetUrlClicked);
	}

	void Update()
	{
	}

	void OnDestroy()
	{
		btnDefault.onClick.RemoveAllListeners();
		btnGo.onClick.RemoveAllListeners();

		if (webview != null)
		{
			RemoveWebviewHandlers();
		}
	}

	private void RemoveWebviewHandlers()
	{
		webview.OnPageFinished -= OnWebviewPageLoaded;
		webview.OnMessageReceived -= OnMessageReceived;
		webview.OnOrientationChanged -= OnOrientationChanged;
		webview.OnPageErrorReceived -= OnPageErrorReceived;
		webview.OnShouldClose -= OnWebviewShouldClose;
	}

	private void OnDefaultURLClicked()
	{
		RedirectUrl(defaultUrl);
	}

	private void OnGoTargetUrlClicked()
	{
		// An empty field is ignored, so no blank load is attempted.
		if (string.IsNullOrEmpty(input_targetUrl.text))
			return;

		RedirectUrl(input_targetUrl.text);
	}

	private void RedirectUrl(string url)
	{
		Debug.Log("GOTO : " + url);

		// With no web view assigned, a click only logs the URL.
		if (webview != null)
		{
			// Removed first, so a second redirect does not subscribe the handlers twice.
			RemoveWebviewHandlers();
			webview.OnPageFinished += OnWebviewPageLoaded;
			webview.OnMessageReceived += OnMessageReceived;
			webview.OnOrientationChanged += OnOrientationChanged;
			webview.OnPageErrorReceived += OnPageErrorReceived;
			webview.OnShouldClose += OnWebviewShouldClose;
			webview.AddUrlScheme("obvofen");
			webview.SetContentInsetAdjustmentBehavior(UniWebViewContentInsetAdjustmentBehavior.Never); //set to never to ignore the safe zone insets
			webview.Load(url);
			webview.SetHorizontalScrollBarEnabled(false);
			webview.SetVerticalScrollBarEnabled(false);
			webview.SetOpenLinksInExternalBrowser(true);
			webview.SetAllowFileAccessFromFileURLs(true);
			webview.SetBackButtonEnabled(false);
			webview.SetBouncesEnabled(false);
			webview.SetCalloutEnabled(false);
		}
	}
	private void OnWebviewPageLoaded(UniWebView webView, int statusCode, string url)
	{
		// Unlike the lobby, a valid page is placed at the origin and shown at once; failed loads
		// and non-http URLs leave the view as it is.
		if (statusCode == 200 && url.Contains("http"))
		{
			webView.Frame = new Rect(0, 0, Screen.width, Screen.height);
			webView.UpdateFrame();
			webView.Show(false, UniWebViewTransitionEdge.None, .4f);
		}
	}

	private void OnMessageReceived(UniWebView webView, UniWebViewMessage message)
	{
		Debug.Log("Received Message: " + message.RawMessage);
	}

	private void OnOrientationChanged(UniWebView webView, ScreenOrientation orientation)
	{
		webView.Frame = new Rect(0, 0, Screen.width, Screen.height);
		webView.UpdateFrame();
	}

	private void OnPageErrorReceived(UniWebView webView, int errorCode, string errorMessage)
	{
		Debug.LogError("<color=red>{LobbyWebviewManager} OnPageErrorReceived: " + errorCode + ", " + errorMessage + "</color>");
	}

	private bool OnWebviewShouldClose(UniWebView webView)
	{
		// The stop and blank load happen in the hide callback, after the 0.4 s hide completes.
		webView.Hide(false, UniWebViewTransitionEdge.None, .4f, delegate
		{
			webView.Stop();
			webView.Load("about:blank");
		});

		return true;
	}
}
