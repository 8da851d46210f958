/*
 * Shows the game page in a UniWebView and turns the page's messages into lobby actions. Awake
 * subscribes to the lobby's cancelLoading event and starts the view, which loads
 * LobbyPropertiesManager's RedirectURL. Page-finished events set the view's frame and whether it
 * is shown. Messages sent through the obvofen scheme are queued and passed one at a time through a
 * fixed chain of handlers, and each handler acts only on its own Path. A cancel flag set by the
 * lobby mutes the progress and gameInit handlers for the rest of this object's life.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;

namespace ObvoFen
{
  public class GameWebviewManager : MonoBehaviour
  {
    public UniWebView webView;

    /// <summary>
    /// True while ProcessMessage is working through the queue, so OnMessageReceived only enqueues
    /// and does not start a second pass.
    /// </summary>
    bool isProcessMessage;
    /// <summary>
    /// Set once by OnCancelLoading and never cleared, so later load-progress and gameInit messages
    /// are ignored.
    /// </summary>
    bool isCancelLoading;

    /// <summary>
    /// Pending messages in arrival order. Index 0 is the message being handled, and it is removed
    /// only after every handler has seen it.
    /// </summary>
    List<UniWebViewMessage> messageQueue = new List<UniWebViewMessage>();

	#region ENGINE

    private void Awake()
    {
      LobbyEventManager.Instance.RegisterUnityEvent("cancelLoading", OnCancelLoading);

      StartWebView();
    }

    private void OnDestroy()
    {
      LobbyEventManager.Instance.RemoveUnityEvent("cancelLoading", OnCancelLoading);

      // Detaches the same handlers StartWebView attached. This dereferences webView without a null
      // check.
      webView.OnPageFinished -= OnWebviewPageLoaded;
      webView.OnMessageReceived -= OnMessageReceived;
      webView.OnOrientationChanged -= OnOrientationChanged;
      webView.OnPageErrorReceived -= OnPageErrorReceived;
      webView.OnShouldClose -= OnWebviewShouldClose;
    }

    #endregion

    #region WEBVIEW BEHAVIOUR

    private void StartWebView()
    {
      // The page to open is whatever RedirectURL holds when this runs. HandleGoToLobby overwrites
      // it before leaving the scene.
      var url = LobbyPropertiesManager.Instance.RedirectURL;
      Debug.Log(url);
      if (webView != null)
      {
        // Handlers are attached before Load so the first page-finished event is not missed.
        webView.OnPageFinished += OnWebviewPageLoaded;
        webView.OnMessageReceived += OnMessageReceived;
        webView.OnOrientationChanged += OnOrientationChanged;
        webView.OnPageErrorReceived += OnPageErrorReceived;
        webView.OnShouldClose += OnWebviewShouldClose;

        // Navigation to obvofen URLs is delivered as OnMessageReceived messages, which the HANDLE
        // MESSAGE handlers then parse.
        webView.AddUrlScheme("obvofen");
        webView.SetContentInsetAdjustmentBehavior(UniWebViewContentInsetAdjustmentBehavior.Never);
        webView.Load(url);
        webView.SetHorizontalScrollBarEnabled(false);
        webView.SetVerticalScrollBarEnabled(false);
        webView.SetOpenLinksInExternalBrowser(true);
        webView.SetAllowFileAccessFromFileURLs(true);
        webView.SetBackButtonEnabled(false);
        webView.SetBouncesEnabled(false);
        webView.SetCalloutEnabled(false);
      }
    }

    private void OnWebviewPageLoaded(UniWebView webView, int statusCode, string url)
    {
      // The view is shown only for a 200 status on a URL containing "http". The about:blank page
      // loaded by OnWebviewShouldClose fails that check and ends in Hide.
      if (statusCode == 200 && url.Contains("http"))
      {

        if (LobbyPropertiesManager.Instance.IsWebArcade)
        {
          Singleton<LobbyLoadingManager>.Instance.UpdateCancelButton(false);
          Singleton<LobbyLoadingManager>.Instance.HideLoading();

          // So we will show full screen that will cover straps after hide loading
          webView.Frame = new Rect(0, 0, Screen.width, Screen.height);
        }
        else
        {
          // A y of Screen.height puts the view just below the screen, so it stays out of sight
          // until HandleGameInit or HandleError moves the frame to y 0.
          webView.Frame = new Rect(0, Screen.height, Screen.width, Screen.height);
        }

        webView.UpdateFrame();
        webView.Show();
      }
      else
      {
        webView.Hide();
      }
    }

    protected void OnCancelLoading()
    {
      isCancelLoading = true;

      // The call is made inside the AddJavaScript completion callback, so UnityBackLobby is
      // evaluated only after it has been defined in the page.
      webView.AddJavaScript("function UnityBackLobby () { lbs.glob(); }", payload =>
      {
        webView.EvaluateJavaScript("UnityBackLobby();");
      });
    }

    private void DsiableLoading()
    {
      Singleton<LobbyLoadingManager>.Instance.HideLoading();
    }

    private void Cleanup()
    {
      webView.Stop();
      webView.Alpha = 0;
    }

    #endregion

    #region DELEGATES

    private bool OnWebviewShouldClose(UniWebView webView)
    {
      // Hides without a fade over 0.4 seconds, then stops the page and blanks it in the completion
      // callback.
      webView.Hide(false, UniWebViewTransitionEdge.None, 0.4f, () =>
      {
        webView.Stop();
        webView.Load("about:blank");
      });
      return true;
    }

    private void OnPageErrorReceived(UniWebView webView, int errorCode, string errorMessage)
    {
      Debug.LogError("<color=red>{LobbyWebviewManager} OnPageErrorReceived: " + errorCode + ", " + errorMessage + "</color>");
    }

    private void OnOrientationChanged(UniWebView webView, ScreenOrientation orientation)
    {
      // Always switches to full screen on rotation, even for a non-arcade view still parked below
      // the screen.
      webView.Frame = new Rect(0, 0, Screen.width, Screen.height);
      webView.UpdateFrame();
    }

    #endregion

    #region HANDLE MESSAGE

    private void OnMessageReceived(UniWebView webView, UniWebViewMessage message)
    {
      // A message that arrives while the queue is being processed waits its turn and is picked up
      // by ProcessMessage's recursion.
      messageQueue.Add(message);
      if (!isProcessMessage)
      {
        ProcessMessage();
      }
    }

    private void ProcessMessage()
    {
      // The empty queue is the recursion's end, and it is the only place that clears
      // isProcessMessage.
      if (messageQueue.Count <= 0)
      {
        isProcessMessage = false;
        return;
      }

      isProcessMessage = true;

      try
      {
        // Every handler gets every message and filters on Path itself, so this order only matters
        // if a message could match more than one handler.
        HandleLoadInit(messageQueue[0]);
        HandleLoadProgress(messageQueue[0]);
        HandleGameInit(messageQueue[0]);
        HandleError(messageQueue[0]);
        HandleSetting(messageQueue[0]);
        HandleGoToLobby(messageQueue[0]);
        HandleGoToLogin(messageQueue[0]);
      }
      finally
      {
        // A handler that throws does not hold up the messages after it.
        messageQueue.RemoveAt(0);
        // Recurses once per queued message, so a backlog of n messages nests n calls deep.
        ProcessMessage();
      }
    }

    private void HandleLoadInit(UniWebViewMessage message)
    {
      if (message.Path == "loadInit")
      {
        Debug.LogWarning("Load init implementation exception");
      }
    }

    private void HandleLoadProgress(UniWebViewMessage message)
    {
      if (isCancelLoading)
      {
        return;
      }

      if (message.Path == "load-progress")
      {
        if (message.Args.ContainsKey("progress"))
        {
          // enable cancel button
          Singleton<LobbyLoadingManager>.Instance.UpdateCancelButton(true);

          // Invariant culture makes "0.5" parse as 0.5 even on devices whose locale uses a decimal
          // comma. A malformed value throws, and ProcessMessage's finally still drops the message.
          Singleton<LobbyLoadingManager>.Instance.UpdateProgress(float.Parse(message.Args["progress"], CultureInfo.InvariantCulture));
          Singleton<LobbyLoadingManager>.Instance.KeepShowLoading();
        }
        else
        {
          Debug.LogWarning("Can't find progress arg in {" + message.RawMessage + "}");
        }
      }
    }

    private void HandleGameInit(UniWebViewMessage message)
    {
      if (isCancelLoading)
      {
        return;
      }

      if (message.Path == "gameInit")
      {
        // So unity show straps that use to swipe back to lobby
        Singleton<LobbyLoadingManager>.Instance.UpdateCancelButton(false);
        Singleton<LobbyLoadingManager>.Instance.HideLoading();
        webView.Frame = new Rect(0, 0, Screen.width, Screen.height);
        webView.UpdateFrame();
      }
    }

    private void HandleError(UniWebViewMessage message)
    {
      if (message.Path == "error")
      {
        if (message.Args.ContainsKey("code"))
        {
          // int.Parse throws on a non-numeric code. An unknown code returns null and the message
          // is dropped without any popup.
          ErrorDetails error = LobbyPropertiesManager.Instance.GetErrorDetail(int.Parse(message.Args["code"]));

          if (error == null)
            return;

          // Picks the localized text for en-us, zh-cn or th-th. Any other language falls back to
          // English, so with "ja-jp" title becomes error.title.en.
          String title = LobbySettingManager.Instance.GetLanguageString() == "en-us" ? error.title.en : (LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? error.title.zh : (LobbySettingManager.Instance.GetLanguageString() == "th-th" ? error.title.th : error.title.en));
          String content = LobbySettingManager.Instance.GetLanguageString() == "en-us" ? error.message.en : (LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? error.message.zh : (LobbySettingManager.Instance.GetLanguageString() == "th-th" ? error.message.th : error.message.en));

          // The raw code string is passed through as shown. Pressing OK resets portrait mode and
          // returns to login.
          Singleton<LobbyPopupManager>.Instance.TriggerPopupPanel(PopupType.ERROR, title, message.Args["code"], content, "OK", () =>
          {
            LobbyPropertiesManager.Instance.IsPortrait = false;
            Singleton<LobbySceneManager>.Instance.GoToLogin();
          });
        }
        else
        {
          webView.Frame = new Rect(0, 0, Screen.width, Screen.height);
          webView.UpdateFrame();

          // unity will follow show strap (Cause by handle gameInit)
          webView.Show();

          // if cannot find code we just show webview, not handle any error process
          Singleton<LobbyLoadingManager>.Instance.HideLoading();
        }
      }
    }

    private void HandleSetting(UniWebViewMessage message)
    {
      if (message.Path == "settings")
      {
        if (message.Args.ContainsKey("bgm"))
        {
          LobbySettingManager.Instance.SetBgmVolume(float.Parse(message.Args["bgm"], CultureInfo.InvariantCulture));
        }

        if (message.Args.ContainsKey("sfx"))
        {
          LobbySettingManager.Instance.SetSfxVolume(float.Parse(message.Args["sfx"], CultureInfo.InvariantCulture));
        }
      }
    }

    private void HandleGoToLobby(UniWebViewMessage message)
    {
      if (message.Path == "gotoLobby")
      {
        if (message.Args.ContainsKey("url"))
        {
          // The url argument is taken by removing the literal prefix from the raw message, not
          // from Args. Everything after the prefix is kept, including any further &-separated
          // parts. If the raw text does not start with exactly that prefix, nothing is removed.
          string url = message.RawMessage.Replace("obvofen://gotoLobby?url=", string.Empty);
          LobbyPropertiesManager.Instance.RedirectURL = url;
          LobbyPropertiesManager.Instance.IsPortrait = false;

          Singleton<LobbyLoadingManager>.Instance.ShowLoading(false, false, () =>
          {

            Singleton<LobbyLoadingManager>.Instance.UpdateProgress(0.2f);

            // Destroys the UniWebView component only after the loading screen's callback runs,
            // just before switching scenes.
            Destroy(webView);
            Singleton<LobbySceneManager>.Instance.GoToLobby();
          });
        }
        else
        {
          Debug.LogWarning("Can't find url arg in {" + message.RawMessage + "}");
        }
      }
    }

    private void HandleGoToLogin(UniWebViewMessage message)
    {
      if (message.Path == "gotoLogin")
      {
        LobbyPropertiesManager.Instance.IsPortrait = false;
        Singleton<LobbySceneManager>.Instance.GoToLogin();
      }
    }

    #endregion
  }
}
