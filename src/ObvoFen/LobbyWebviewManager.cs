using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace ObvoFen
{
	public class LobbyWebviewManager : MonoBehaviour
	{
		public UniWebView webView;
		private LobbyAudioManager audioManager;
		/// <summary>
		/// Messages not yet handled, oldest first; index 0 is the one being handled, and it is
		/// removed only after every handler has seen it.
		/// </summary>
		private List<UniWebViewMessage> messageQueue = new List<UniWebViewMessage>();

		/// <summary>
		/// These three Android objects are created only in HandleClipboard, and are created anew on
		/// each copy message.
		/// </summary>
		AndroidJavaClass unityPlayerClass;
		AndroidJavaObject currentActivity;
		/// <summary>
		/// Class name of the Android helper whose static copy method HandleClipboard calls.
		/// </summary>
		string targetPluginFQCN = "com.solbelix.clipboard.Helper";
		AndroidJavaObject ourTargetPluginJavaObject;

		/// <summary>
		/// True while the queue is being drained, so a message that arrives meanwhile is only
		/// queued and handled in turn instead of starting a second drain.
		/// </summary>
		private bool isProcessMessage;

		private void Awake()
		{
			audioManager = FindObjectOfType(typeof(LobbyAudioManager)) as LobbyAudioManager;
			StartWebView();
		}

		private void OnDestroy()
		{
			RemoveWebviewEvents();
		}

		private void RemoveWebviewEvents()
		{
			webView.OnPageFinished -= OnWebviewPageLoaded;
			webView.OnMessageReceived -= OnMessageReceived;
			webView.OnOrientationChanged -= OnOrientationChanged;
			webView.OnPageErrorReceived -= OnPageErrorReceived;
			webView.OnShouldClose -= OnWebviewShouldClose;
		}

		private void StartWebView()
		{
			var url = LobbyPropertiesManager.Instance.RedirectURL;

			// The suffix begins with &, so RedirectURL is expected to carry a query string
			// already; for example ...?t=1 becomes ...?t=1&ea=0 when returning from the fish game.
			url += LobbyPropertiesManager.Instance.isBackFromFishGame ? "&ea=0" : string.Empty;


			// With no web view assigned, the lobby page is never loaded and no handler is wired.
			if (webView != null)
			{
				webView.OnPageFinished += OnWebviewPageLoaded;
				webView.OnMessageReceived += OnMessageReceived;
				webView.OnOrientationChanged += OnOrientationChanged;
				webView.OnPageErrorReceived += OnPageErrorReceived;
				webView.OnShouldClose += OnWebviewShouldClose;
				webView.AddUrlScheme("obvofen");
				webView.Load(url);
				webView.SetImmersiveModeEnabled(true);
				webView.SetContentInsetAdjustmentBehavior(UniWebViewContentInsetAdjustmentBehavior.Never); //set to never to ignore the safe zone insets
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
			// Both a 200 status and an http(s) URL are required, so loads such as the about:blank
			// reset in OnWebviewShouldClose fall into the hide branch.
			if (statusCode == 200 && url.Contains("http"))
			{
				Debug.LogWarning("{WebviewController} On Webview Page Started");
				// Y is Screen.height, so the view is shown but sits just below the visible area
				// until HandleGameReady, the code-less error branch or an orientation change moves
				// it to the origin.
				webView.Frame = new Rect(0, Screen.height, Screen.width, Screen.height);
				webView.UpdateFrame();
				webView.Show(false, UniWebViewTransitionEdge.None, .4f);
				// TransferString is spliced in verbatim as the JavaScript argument, with no
				// quoting added here, so it must already be a valid expression.
				webView.EvaluateJavaScript("setT(" + LobbySettingManager.Instance.TransferString + ");");
				// isLogin is consumed on the first successful load after a login, so setF(1)
				// reaches the page once per login.
				if (LobbyPropertiesManager.Instance.isLogin)
				{
					LobbyPropertiesManager.Instance.isLogin = false;
					webView.EvaluateJavaScript("setF(1);");
				}
			}
			else
			{
				webView.Hide(false, UniWebViewTransitionEdge.None, .4f);
				Debug.LogWarning("{LobbyWebviewManager} Url invalid: " + url);
			}
		}

		private bool OnWebviewShouldClose(UniWebView webView)
		{
			Debug.LogWarning("{WebviewController} On webview should close");
			// Stop and the blank load run in the hide callback, so the page is cleared only after
			// the 0.4 s hide finishes.
			webView.Hide(false, UniWebViewTransitionEdge.None, .4f, delegate
			{
				webView.Stop();
				webView.Load("about:blank");
				Debug.LogWarning("{WebviewController} Reset");
			});

			return true;
		}

		private void OnPageErrorReceived(UniWebView webView, int errorCode, string errorMessage)
		{
			Debug.LogError("<color=red>{LobbyWebviewManager} OnPageErrorReceived: " + errorCode + ", " + errorMessage + "</color>");
		}

		private void OnOrientationChanged(UniWebView webView, ScreenOrientation orientation)
		{
			// Resets the view to the origin at full screen size, which also brings a parked view
			// into sight.
			webView.Frame = new Rect(0, 0, Screen.width, Screen.height);
			webView.UpdateFrame();
		}

		private void OnMessageReceived(UniWebView webView, UniWebViewMessage message)
		{
			Debug.Log("Received message: " + message.RawMessage);
			messageQueue.Add(message);
			if (!isProcessMessage)
			{
				ProcessMessage();
			}
		}

		private void ProcessMessage()
		{
			if (messageQueue.Count <= 0)
			{
				isProcessMessage = false;
				return;
			}

			isProcessMessage = true;

			try
			{
				// Every handler sees the head message and compares Path itself, so only the
				// matching one acts, apart from HandleLogout's flag reset, which runs for any
				// path.
				HandleLoadInit(messageQueue[0]);
				HandleLoadProgress(messageQueue[0]);
				HandleLoadingError(messageQueue[0]);
				HandleGameInit(messageQueue[0]);
				HandleGameReady(messageQueue[0]);
				HandleSetting(messageQueue[0]);
				HandleTransferString(messageQueue[0]);
				HandleError(messageQueue[0]);
				HandleExternalLink(messageQueue[0]);
				HandleGameRedirect(messageQueue[0]);
				HandleGameLaunch(messageQueue[0]);
				HandleLogout(messageQueue[0]);
				HandleDebugging(messageQueue[0]);
				HandleClipboard(messageQueue[0]);
			}
			finally
			{
				// A handler that throws does not hold up the messages after it.
				messageQueue.RemoveAt(0);
				// Recursing after the removal drains the queue in arrival order; once it is empty,
				// the first branch clears isProcessMessage.
				ProcessMessage();
			}
		}

		#region Handle Func

		private void HandleLoadInit(UniWebViewMessage message)
		{
			if (message.Path == "loadInit")
			{
				Debug.LogWarning("Load init not implemented");
			}
		}

		private void HandleLoadProgress(UniWebViewMessage message)
		{
			if (message.Path == "load-progress")
			{
				// Parsing with the invariant culture reads "0.5" as one half whatever the device
				// locale; a missing progress key throws.
				LobbyLoadingManager.Instance.UpdateProgress(float.Parse(message.Args["progress"], CultureInfo.InvariantCulture));
				LobbyLoadingManager.Instance.KeepShowLoading();
			}
		}

		private void HandleLoadingError(UniWebViewMessage message)
		{
			if (message.Path == "loadingError")
			{
				// The loading error always uses the fixed code 8001; if no detail exists for it,
				// no popup is shown.
				var errorDetail = LobbyPropertiesManager.Instance.GetErrorDetail(8001);

				if (errorDetail == null)
				{
					return;
				}

				// Picks the text for the current language: en-us, zh-cn and th-th map to en, zh
				// and th, and any other language falls back to en.
				var title = LobbySettingManager.Instance.GetLanguageString() == "en-us" ? errorDetail.title.en : LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? errorDetail.title.zh : LobbySettingManager.Instance.GetLanguageString() == "th-th" ? errorDetail.title.th : errorDetail.title.en;
				var content = LobbySettingManager.Instance.GetLanguageString() == "en-us" ? errorDetail.message.en : LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? errorDetail.message.zh : LobbySettingManager.Instance.GetLanguageString() == "th-th" ? errorDetail.message.th : errorDetail.message.en;
				LobbyPopupManager.Instance.TriggerPopupPanel(PopupType.ERROR, title, "8001", content, "RETRY", () =>
				{
					// RETRY resets the loading screen and reloads the current page, which runs
					// OnWebviewPageLoaded again.
					LobbyLoadingManager.Instance.Reset();
					webView.Reload();
				});
			}
		}

		private void HandleGameInit(UniWebViewMessage message)
		{
			if (message.Path == "gameInit")
			{
				LobbyLoadingManager.Instance.UpdateProgress(1);
			}
		}

		private void HandleGameReady(UniWebViewMessage message)
		{
			if (message.Path == "gameReady")
			{
				webView.Frame = new Rect(0, 0, Screen.width, Screen.height);
				webView.UpdateFrame();

				// Both scripts answer through callbacks; a result code of "0" is taken as success,
				// and the audio manager may be null if Awake found none.
				webView.EvaluateJavaScript("getBgmLink();", (payload) =>
				{
					if (payload.resultCode.Equals("0") && audioManager != null)
					{
						audioManager.bgmLink = payload.data;
					}
				});

				webView.EvaluateJavaScript("getBgms();", (payload) =>
				{
					if (payload.resultCode.Equals("0") && audioManager != null)
					{
						// The page returns the track list pipe-separated, so "a|b|c" gives three
						// entries, and loading starts only once the list is set.
						audioManager.bgms = payload.data.Split('|').ToList();
						audioManager.StartLoadAudio();
					}
				});

				LobbyLoadingManager.Instance.HideLoading();
			}
		}

		private void HandleError(UniWebViewMessage message)
		{
			if (message.Path == "error")
			{
				if (message.Args.ContainsKey("code"))
				{
					// int.Parse throws on a non-numeric code; an unknown code yields no popup.
					var errorDetail = LobbyPropertiesManager.Instance.GetErrorDetail(int.Parse(message.Args["code"]));

					if (errorDetail == null)
					{
						return;
					}

					var title = LobbySettingManager.Instance.GetLanguageString() == "en-us" ? errorDetail.title.en : LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? errorDetail.title.zh : LobbySettingManager.Instance.GetLanguageString() == "th-th" ? errorDetail.title.th : errorDetail.title.en;
					var content = LobbySettingManager.Instance.GetLanguageString() == "en-us" ? errorDetail.message.en : LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? errorDetail.message.zh : LobbySettingManager.Instance.GetLanguageString() == "th-th" ? errorDetail.message.th : errorDetail.message.en;

					// Dismissing the popup always returns to the login scene.
					LobbyPopupManager.Instance.TriggerPopupPanel(PopupType.ERROR, title, message.Args["code"], content, "OK", () =>
					{
						LobbySceneManager.Instance.GoToLogin();
					});
				}
				else
				{
					// An error without a code only reveals the page at full screen and drops the
					// loading screen.
					webView.Frame = new Rect(0, 0, Screen.width, Screen.height);
					webView.UpdateFrame();
					webView.Show(false, UniWebViewTransitionEdge.None, .4f);
					LobbyLoadingManager.Instance.HideLoading();
				}
			}
		}

		private void HandleSetting(UniWebViewMessage message)
		{
			if (message.Path == "settings")
			{
				// Each setting is optional and applied only if present; volumes parse with the
				// invariant culture.
				if (message.Args.ContainsKey("bgm"))
				{
					LobbySettingManager.Instance.SetBgmVolume(float.Parse(message.Args["bgm"], CultureInfo.InvariantCulture));
				}

				if (message.Args.ContainsKey("sfx"))
				{
					LobbySettingManager.Instance.SetSfxVolume(float.Parse(message.Args["sfx"], CultureInfo.InvariantCulture));
				}

				if (message.Args.ContainsKey("lang"))
				{
					LobbySettingManager.Instance.SetLanguageString(message.Args["lang"]);
				}
			}
		}

		private void HandleTransferString(UniWebViewMessage message)
		{
			if (message.Path == "transfer")
			{
				if (message.Args.ContainsKey("str"))
				{
					LobbySettingManager.Instance.TransferString = message.Args["str"];
				}
			}
		}

		private void HandleExternalLink(UniWebViewMessage message)
		{
			if (message.Path == "launchurl")
			{
				if (message.Args.ContainsKey("link"))
				{
					string urlWithoutHeaders = message.RawMessage.Replace("obvofen://launchurl?link=", string.Empty);
					Application.OpenURL(urlWithoutHeaders);
				}
			}
		}

		private void HandleGameRedirect(UniWebViewMessage message)
		{
			if (message.Path == "redirect")
			{
				if (message.Args.ContainsKey("r"))
				{
					// The stored URL is everything after r=, including the o, code and wa
					// parameters read below.
					string url = message.RawMessage.Replace("obvofen://redirect?r=", string.Empty);
					LobbyPropertiesManager.Instance.RedirectURL = url;

					LobbyPropertiesManager.Instance.isBackFromFishGame = false;

					if (message.RawMessage.Contains("&o=") && message.RawMessage.Contains("&code="))
					{
						// For ...?x=1&o=1&code=7, o is "1", which both selects the first
						// ShowLoading option and later sets IsPortrait.
						var o = GetQueryStringValue(url, "o");
						var code = GetQueryStringValue(url, "code");

						LobbyLoadingManager.Instance.ShowLoading(o == "1",
																 onComplete: () =>
																 {
																	 // These steps run from the onComplete callback given
																	 // to ShowLoading; wa=1 marks a web arcade game,
																	 // whose progress starts at 0 instead of 0.2.
																	 LobbyPropertiesManager.Instance.IsWebArcade = GetQueryStringValue(url, "wa") == "1";
																	 LobbyLoadingManager.Instance.UpdateProgress(LobbyPropertiesManager.Instance.IsWebArcade ? 0 : .2f);
																	 LobbyPropertiesManager.Instance.IsPortrait = o == "1";
																	 Destroy(webView);
																	 LobbySceneManager.Instance.GoToGame(false);
																 });
					}
					else
					{
						// Without both &o= and &code=, the game is entered at once and the web
						// view is destroyed immediately.
						Debug.LogWarning("Code not found");
						LobbyLoadingManager.Instance.ShowLoading(false, false);
						Destroy(webView);
						LobbySceneManager.Instance.GoToGame(false);
					}
				}
			}
		}

		private void HandleGameLaunch(UniWebViewMessage message)
		{
			if (message.Path == "launch")
			{
				// All three keys are needed; otherwise the message is ignored and the lobby stays.
				if (message.Args.ContainsKey("gameCode") && message.Args.ContainsKey("lobbyToken") && message.Args.ContainsKey("serviceUrl"))
				{
					LobbyPropertiesManager.Instance.IsWebArcade = false;
					LobbyPropertiesManager.Instance.isBackFromFishGame = false;
					Destroy(webView);
					LobbyP8GameManager.Instance.OnP8GameLaunch(message.Args["gameCode"], message.Args["lobbyToken"], message.Args["serviceUrl"]);
				}
			}
		}

		private void HandleLogout(UniWebViewMessage message)
		{
			// This line runs for every processed message, before the path test.
			LobbyPropertiesManager.Instance.isBackFromFishGame = false;
			if (message.Path == "logout")
			{
				LobbySceneManager.Instance.GoToLogin();
			}
		}

		private void HandleDebugging(UniWebViewMessage message)
		{
			if (message.Path == "debug")
			{
				Debug.Log("[CocosDebug] " + message.RawMessage.Replace("obvofen://debug?str=", string.Empty));
			}
		}

		private void HandleClipboard(UniWebViewMessage message)
		{
			if (message.Path == "copy")
			{
				// The text is whatever follows the fixed prefix in the raw message; no decoding is
				// done here.
				string copyTextString = message.RawMessage.Replace("obvofen://copy?str=", string.Empty);
				unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
				ourTargetPluginJavaObject = new AndroidJavaObject(targetPluginFQCN);
				Debug.Log("Executing the copy method call");
				// Invoked as a static Java method, with the current activity and the text as
				// arguments.
				ourTargetPluginJavaObject.CallStatic("copyTextToClipboard", currentActivity, copyTextString);
			}
		}

		#endregion

		private string GetQueryStringValue(string url, string param)
		{
			// param goes into the pattern as is, and the match includes the leading ? or &; for
			// ...?a=1&o=1 and param o, "&o=1" loses its first character to become "o=1", then
			// loses "o=" to give "1".
			string pattern = @"[\?&]" + param + "=([^&#]*)";
			Regex r = new Regex(pattern);
			var m = r.Match(url);
			string res = string.Empty;
			// No match leaves Value empty, so an absent parameter returns an empty string, the
			// same as an empty value.
			if (!string.IsNullOrEmpty(m.Value))
			{
				res = m.Value.Substring(1);
				res = res.Replace(param + "=", string.Empty);
			}

			return res;
		}
	}
}
