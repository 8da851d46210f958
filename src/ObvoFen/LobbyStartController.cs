/*
 * Runs the lobby's startup sequence: after a splash fade it checks reachability, downloads a
 * server config JSON, stores its settings, fades in the main canvas, then checks maintenance and
 * the app version before asking the lobby service for its status. Each step calls the next only on
 * success, so the order is fixed. A failed download or a bad service-status reply raises a popup
 * whose retry restarts from the reachability check. Game data and the error list are fetched by
 * side coroutines next to the version check. With no maintenance it tries auto login with saved
 * credentials, then moves to the lobby or login scene, keeping shared state in
 * LobbyPropertiesManager's singleton.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using BestHTTP;
using DG.Tweening;
using System;
using SimpleJSON;
using System.Text.RegularExpressions; //Regex

namespace ObvoFen
{
	/// <summary>
	/// Implements IServiceDataResolver so LobbyServiceManager can return lobby service replies
	/// through OnDataReceived.
	/// </summary>
	public class LobbyStartController : MonoBehaviour, IServiceDataResolver
    {
		/// <summary>
		/// Faded in and back out by Start before any other work begins.
		/// </summary>
		public CanvasGroup CG_Splash;
		/// <summary>
		/// Faded in only after the server config has been resolved and the default loading image
		/// prepared.
		/// </summary>
		public CanvasGroup CG_Main;
		/// <summary>
		/// Shown when the build and server versions differ. It may be unassigned, which
		/// CheckVersion checks for.
		/// </summary>
		public LobbyAppUpdateController updateController;
		/// <summary>
		/// Status line rewritten at each startup step in the current language.
		/// </summary>
		public Text txtAction;
		public Image imgEnvironment;
		public RawImage imgBG;
		public Sprite imgEnvironmentDEV;
		public Sprite imgEnvironmentUAT;
		public Text txtVersion;

		/// <summary>
		/// Set by InitUIComponent and compared in CheckVersion, so InitUIComponent must run first,
		/// which Start guarantees.
		/// </summary>
		private string buildVersion;

        #region LIFECYCLE
        // Use this for initialization
        void Start ()
		{
			// The splash takes 0.5s to fade in, holds for 2s and takes 0.5s to fade out, so about
			// 3s pass before the UI is set up and the first network check runs.
			CG_Splash.DOFade (1f, 0.5f).OnComplete (() => {
                CG_Splash.DOFade(0f, 0.5f).SetDelay(2.0f).OnComplete (() => {
					InitUIComponent ();
					CheckNetworkConnection ();
				});
			});
		}
        #endregion

        private void CheckNetworkConnection ()
		{
			// The text is chosen by language code. Any code other than these three leaves the line
			// empty, and every status message below follows the same rule.
			txtAction.text = LobbySettingManager.Instance.GetLanguageString () == "en-us" ? "Checking network connectivity ..." : LobbySettingManager.Instance.GetLanguageString () == "zh-cn" ? "检查网络中 ..." : LobbySettingManager.Instance.GetLanguageString () == "th-th" ? "ตรวจสอบการเชื่อมต่อเครือข่าย ..." : string.Empty;

			// Reachability only says whether a network route exists, not that the server answers,
			// so the later requests can still fail and have their own error paths.
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				OnNetworkError ();

				Debug.LogError ("Please check your internet connection.");
			} else {
				// Cancels any pending Invoke calls on this component before a new server-status
				// fetch begins.
				CancelInvoke ();
				// Started by name, so StopCoroutine with the same string can stop it.
				StartCoroutine ("GetServerStatus");
			}
        }

		private void InitUIComponent ()
		{
			// Each Compare has two literal arguments, so the result is fixed: only the third pair
			// matches, giving "ct".
			string txtClient = string.Compare ("epthb", "obvofen") == 0 ? "a" : string.Compare ("epthb", "obvofenc") == 0 ? "c" : string.Compare ("epthb", "epthb") == 0 ? "ct" : string.Compare ("epthb", "obvofeng") == 0 ? "g" : string.Empty;
			buildVersion = "2.0.24." + 56;
			txtVersion.text = "Version " + buildVersion + " " + txtClient;

			// With the sprite cleared, the check below always takes the transparent branch, which
			// hides the image.
			imgEnvironment.sprite = (Sprite)null;

			txtAction.text = string.Empty;

			imgEnvironment.color = (imgEnvironment.sprite == null) ? new Color (255f, 255f, 255f, 0f) : new Color (255f, 255f, 255f, 120f);
		}

		private IEnumerator GetServerStatus ()
		{
			txtAction.text = LobbySettingManager.Instance.GetLanguageString () == "en-us" ? "Retrieve server informations ..." : LobbySettingManager.Instance.GetLanguageString () == "zh-cn" ? "获取服务器信息 ..." : LobbySettingManager.Instance.GetLanguageString () == "th-th" ? "ดึงข้อมูลเซิร์ฟเวอร์ ..." : string.Empty;

			// Appending the stored timestamp as a query value makes the URL differ for each
			// timestamp, so a cached copy fetched under another value is not reused.
			using (UnityWebRequest loadJsonRequest = UnityWebRequest.Get ("https://cdn.lobby.example/web/lobby/core/common/configs/" + "server-config.json" + "?v=" + LobbyPropertiesManager.Instance.Timestamp)) {
				yield return loadJsonRequest.SendWebRequest ();

				// SendWebRequest has normally finished by the time the yield returns. This loop
				// waits frame by frame if it has not.
				while (!loadJsonRequest.isDone)
					yield return null;

				// A transport failure and an HTTP error status both lead to the same retry popup.
				if (loadJsonRequest.isNetworkError || loadJsonRequest.isHttpError) {
					OnNetworkError ();

					Debug.LogError ("<color=red> Failed to Load Version Checking Json: " + loadJsonRequest.error + "</color>");
				} else {
					if (!string.IsNullOrEmpty (loadJsonRequest.downloadHandler.text)) {
						JSONNode objs = JSON.Parse (loadJsonRequest.downloadHandler.text);

						// Nested callbacks set the order: config stored, default loading image
						// prepared, background applied, main canvas faded in, then maintenance
						// checked. DOKill stops any tween still running on CG_Main, so the new
						// fade does not compete with it.
						ResolveJsonResponse (objs, () => {
							Singleton<LobbyLoadingManager>.Instance.PrepareDefaultLoadingImage (false, () => {
								imgBG.texture = LobbyPropertiesManager.Instance.DefaultBG;
								imgBG.color = Color.white;

								CG_Main.DOKill ();

								CG_Main.DOFade (1f, 0.3f).OnComplete (() => {
									CheckMaintenance ();
								});
							});
						});
					} else {
						OnNetworkError ();

						Debug.LogError ("<color=red> Load Version Checking Json is null</color>");
					}
				}
			}
		}

		private IEnumerator GetGameData ()
		{
			txtAction.text = LobbySettingManager.Instance.GetLanguageString () == "en-us" ? "Retrieve game data informations ..." : LobbySettingManager.Instance.GetLanguageString () == "zh-cn" ? "获取游戏数据 ..." : LobbySettingManager.Instance.GetLanguageString () == "th-th" ? "รับข้อมูลเกม ..." : string.Empty;

			using (WWW loadJsonRequest = new WWW("https://cdn.lobby.example/web/lobby/core/common/configs/" + "arcade-game-data.json" + "?v=" + LobbyPropertiesManager.Instance.Timestamp)) {
				yield return loadJsonRequest;

				while (!loadJsonRequest.isDone)
					yield return null;

				if (!string.IsNullOrEmpty(loadJsonRequest.error)) {
					OnNetworkError ();

					Debug.LogError ("<color=red> Failed to Load Arcade Game Data Json: " + loadJsonRequest.error + "</color>");
				} else {
					if (!string.IsNullOrEmpty(loadJsonRequest.text)) {
						ArcadeGameList response = new ArcadeGameList ();
						JSONNode objs = JSONNode.Parse (loadJsonRequest.text);

						// Each entry of the "Games" array is copied field by field into an
						// ArcadeGameData through SimpleJSON's implicit conversions.
						for(int i = 0; i < objs ["Games"].Count; i++)
						{
							ArcadeGameData game = new ArcadeGameData ();
							game.Version = objs ["Games"] [i] ["Version"];
							game.ID = objs ["Games"] [i] ["ID"];
							game.Title = objs ["Games"] [i] ["Title"];
							game.Scene = objs ["Games"] [i] ["Scene"];
							game.Category = objs ["Games"] [i] ["Category"];
							game.IsAvailable = objs ["Games"] [i] ["IsAvailable"];

							response.Games.Add (game);
						}

						// The list is stored before the stream content manager is initialized,
						// which runs right after.
						LobbyPropertiesManager.Instance.arcadeGameData = response;

						Singleton<LobbyStreamContentManager>.Instance.Initialize ();
					} else {
						OnNetworkError ();

						Debug.LogError ("<color=red> Load Arcade Game Data Json is null</color>");
					}
				}
			}
		}

		private IEnumerator GetErrorList ()
		{
			txtAction.text = LobbySettingManager.Instance.GetLanguageString () == "en-us" ? "Retrieve error informations ..." : LobbySettingManager.Instance.GetLanguageString () == "zh-cn" ? "获取错误数据 ..." : LobbySettingManager.Instance.GetLanguageString () == "th-th" ? "รับข้อมูลข้อผิดพลาด ..." : string.Empty;

			using (WWW loadJsonRequest = new WWW("https://cdn.lobby.example/web/lobby/core/common/configs/" + "lobby-error.json" + "?v=" + LobbyPropertiesManager.Instance.Timestamp)) {
				yield return loadJsonRequest;

				while (!loadJsonRequest.isDone)
					yield return null;

				if (!string.IsNullOrEmpty(loadJsonRequest.error)) {
					OnNetworkError ();

					Debug.LogError ("<color=red> Failed to Load Error List Json: " + loadJsonRequest.error + "</color>");
				} else {
					if (!string.IsNullOrEmpty(loadJsonRequest.text)) {
						JSONNode objs = JSON.Parse (loadJsonRequest.text);

						// The whole parsed node is kept, so readers index it directly.
						LobbyPropertiesManager.Instance.errorList = objs;
					} else {
						OnNetworkError ();

						Debug.LogError ("<color=red> Load Error List Json is null</color>");
					}
				}
			}
		}

		private void ResolveJsonResponse (JSONNode response, Action onComplete)
		{
			// Only the Android maintenance flag is read. If the Status node is absent,
			// isMaintenance keeps whatever value it already held.
			if (response ["epthb"] ["Status"] != null) {
				LobbyPropertiesManager.Instance.serverInfo.isMaintenance = response ["epthb"] ["Status"] ["Android"]["IsMaintenance"].AsBool;
			} else {
				Debug.LogError ("{LobbyStartController} Status response not available");
			}

			// All values sit under the "epthb" key. LatestVersion and AppURL come from its Android
			// subnode, and CheckVersion relies on them.
			if (response ["epthb"] ["Common"] != null) {
				LobbyPropertiesManager.Instance.serverInfo.assetUrl = (string)response ["epthb"] ["Common"] ["AssetUrl"];
				LobbyPropertiesManager.Instance.serverInfo.assetTheme = (string)response ["epthb"] ["Common"] ["AssetTheme"];
				LobbyPropertiesManager.Instance.serverInfo.lobbyServiceUrl = (string)response ["epthb"] ["Common"] ["LobbyServiceUrl"];
				LobbyPropertiesManager.Instance.serverInfo.walletServiceUrl = (string)response ["epthb"] ["Common"] ["WalletServiceUrl"];
				LobbyPropertiesManager.Instance.serverInfo.downloadUrl = (string)response ["epthb"] ["Common"] ["DownloadUrl"];
				LobbyPropertiesManager.Instance.serverInfo.bundleUrl = (string)response ["epthb"] ["Common"] ["BundleUrl"];
				LobbyPropertiesManager.Instance.serverInfo.bgmDelay = (float)response ["epthb"] ["Common"] ["BgmDelay"];
				LobbyPropertiesManager.Instance.serverInfo.latestVersion = (string)response ["epthb"] ["Common"] ["Android"] ["LatestVersion"];
                LobbyPropertiesManager.Instance.serverInfo.appUrl = (string)response["epthb"]["Common"]["Android"]["AppURL"];
			} else {
				Debug.LogError ("{LobbyStartController} Common response not available");
			}

			// Runs even when one or both sections were missing, so startup goes on with whatever
			// serverInfo already held.
			if (onComplete != null)
				onComplete ();
		}

		private void CheckMaintenance ()
		{
			txtAction.text = LobbySettingManager.Instance.GetLanguageString () == "en-us" ? "Retrieve server status ..." : LobbySettingManager.Instance.GetLanguageString () == "zh-cn" ? "获取服务器状态 ..." : LobbySettingManager.Instance.GetLanguageString () == "th-th" ? "รับสถานะเซิร์ฟเวอร์ ..." : string.Empty;

			// The maintenance popup only offers to quit. There is no retry path here.
			if (LobbyPropertiesManager.Instance.serverInfo.isMaintenance == true) {
				Singleton<LobbyPopupManager>.Instance.TriggerPopupPanel (PopupType.WARNING, "MAINTENANCE", string.Empty, "Server under maintenance.\nPlease try again later.", "QUIT", () => {
					Application.Quit ();
				});
			} else {
				// Neither coroutine is awaited and CheckVersion runs at once, so the later steps
				// and the scene change can begin before game data or the error list arrive.
				StartCoroutine ("GetGameData");
				StartCoroutine ("GetErrorList");

				CheckVersion ();
			}
		}

		private void CheckVersion ()
		{
			txtAction.text = LobbySettingManager.Instance.GetLanguageString () == "en-us" ? "Checking server version ..." : LobbySettingManager.Instance.GetLanguageString () == "zh-cn" ? "检查服务器版本 ..." : LobbySettingManager.Instance.GetLanguageString () == "th-th" ? "ตรวจสอบเวอร์ชั่นเซิร์ฟเวอร์ ..." : string.Empty;

			if (string.Compare (buildVersion, LobbyPropertiesManager.Instance.serverInfo.latestVersion) != 0) {
				string currentVersion = "Latest App Version: " + LobbyPropertiesManager.Instance.serverInfo.latestVersion + "\nCurrent App Version: " + buildVersion;

				if (updateController) {
					updateController.ShowUpdatePopup (currentVersion);
				} else {
					Debug.LogError ("{LobbyStartController} Lobby App Update Controller is null");
				}
			} else {
				txtAction.text = LobbySettingManager.Instance.GetLanguageString () == "en-us" ? "Preparing ..." : LobbySettingManager.Instance.GetLanguageString () == "zh-cn" ? "准备中 ..." : LobbySettingManager.Instance.GetLanguageString () == "th-th" ? "การจัดเตรียม ..." : string.Empty;

				// The startup chain continues only when the versions match.
				CheckServiceStatus ();
			}
		}

		private void CheckServiceStatus ()
		{
			txtAction.text = LobbySettingManager.Instance.GetLanguageString () == "en-us" ? "Checking server status ..." : LobbySettingManager.Instance.GetLanguageString () == "zh-cn" ? "检查服务器状态 ..." : LobbySettingManager.Instance.GetLanguageString () == "th-th" ? "ตรวจสอบสถานะเซิร์ฟเวอร์ ..." : string.Empty;

			// The result arrives asynchronously through OnDataReceived, which leads on to
			// ResolveServiceStatus.
			DoGetServiceStatus ();
        }

		private void CheckAutoLogin ()
		{
			txtAction.text = LobbySettingManager.Instance.GetLanguageString () == "en-us" ? "Checking auto login ..." : LobbySettingManager.Instance.GetLanguageString () == "zh-cn" ? "检查自动登入中 ..." : LobbySettingManager.Instance.GetLanguageString () == "th-th" ? "ตรวจสอบการเข้าสู่ระบบอัตโนมัติ ..." : string.Empty;
			
			if (LobbyPropertiesManager.Instance.isAutoLogin) {
				string username = LobbyPropertiesManager.Instance.playerLoginInfo.username;
				string password = LobbyPropertiesManager.Instance.playerLoginInfo.password;

				// Invalid saved credentials are wiped below, so a later launch does not try them
				// again.
				if (IsValidData (username, password)) {
					DoLobbyLogin (LobbyPropertiesManager.Instance.playerLoginInfo.username, LobbyPropertiesManager.Instance.playerLoginInfo.password);
				} else {
					// Clears the stored username, password and remember flag.
					PlayerPrefs.SetString ("epic-username", string.Empty);
					PlayerPrefs.SetString ("epic-password", string.Empty);
					PlayerPrefs.SetInt ("epic-remember", 0);
					PlayerPrefs.Save ();

					txtAction.text = "Auto login details error ...";
                    Singleton<LobbySceneManager>.Instance.GoToLogin(null);
				}
			} else {
				Singleton<LobbySceneManager>.Instance.GoToLogin(null);
			}
		}

		bool IsValidData (string username, string password)
		{
			// Both arguments are literals that differ, so the regex branch never runs. For
			// example, ("a", "") gives false and ("a", "b") gives true.
			if (string.Compare ("epthb", "obvofeng") == 0) {
				 Regex r = new Regex ("[a-zA-Z0-9._]*@[a-zA-Z0-9]*");
				 Match m = r.Match (username);

				if (string.IsNullOrEmpty (m.Value)) {
					Debug.LogError ("@ not found");
					return false;
				}
			}

			if ((!string.IsNullOrEmpty (username) && !string.IsNullOrEmpty (password))) {
				return true;
			} else {
				return false;
			}
		}

		#region Service
		protected void DoGetServiceStatus ()
		{
			// Passes this component as the resolver, so the reply comes back through
			// OnDataReceived tagged LobbyServiceStatus.
			LobbyServiceManager.Instance.DoConnection (LobbyServiceAPI.LobbyServiceStatus, HTTPMethods.Get, this, true, null);
        }

		protected void DoLobbyLogin (string loginId, string password)
		{
			// The request is filled from the stored playerLoginInfo, with a literal AppKey and the
			// stored client type.
			LobbyLoginRequest request = new LobbyLoginRequest ();
			request.LoginId = LobbyPropertiesManager.Instance.playerLoginInfo.username;
			request.Password = LobbyPropertiesManager.Instance.playerLoginInfo.password;
			request.ClientType = LobbyPropertiesManager.Instance.clientType;
			request.AppKey = "epthb";

			LobbyServiceManager.Instance.DoConnection (LobbyServiceAPI.LobbyLogin, HTTPMethods.Post, this, true, request);
		}

		/// <summary>
		/// The out value must be set on every path. Any API type other than the two handled here
		/// reports false.
		/// </summary>
		public void OnDataReceived (LobbyServiceAPI _serviceType, object _response, out bool _resolveResult)
		{
			switch (_serviceType) {
			case LobbyServiceAPI.LobbyServiceStatus:
				_resolveResult = ResolveServiceStatus (_response);
				break;
			case LobbyServiceAPI.LobbyLogin:
				_resolveResult = ResolveLoginData (_response);
				break;
			default:
				_resolveResult = false;
				break;
			}
		}
		#endregion

		bool ResolveServiceStatus (object _response)
		{
			// The response object's ToString text is parsed as JSON. A null result or a status
			// other than 200 leads to the retry popup.
			LobbyServiceStatusResponse response = JsonUtility.FromJson<LobbyServiceStatusResponse> (_response.ToString ());

			if (response != null && response.Status == 200) {
				// bool.Parse accepts only "true" or "false" (case-insensitive, surrounding spaces
				// trimmed) and throws on any other text, including null.
				if (!bool.Parse (response.IsMaintenance)) {
					CheckAutoLogin ();
					return true;
				} else {
					Singleton<LobbyPopupManager>.Instance.TriggerPopupPanel (PopupType.WARNING, "MAINTENANCE", string.Empty, "Server under maintenance.\nPlease try again later.", "OK", () => {
						Application.Quit ();
					});
					return false;
				}
			} else {
				// The retry goes back to the reachability check, which repeats the whole config
				// download and every step after it.
				Singleton<LobbyPopupManager>.Instance.TriggerPopupPanel (PopupType.ERROR, "CONNECTION ERROR", string.Empty, "Unabled to get server status\nPlease try again.", "TRY AGAIN", () => {
					CheckNetworkConnection ();
				});
				return false;
			}
		}

		bool ResolveLoginData (object _response)
		{
			LobbyLoginResponse response = JsonUtility.FromJson<LobbyLoginResponse> (_response.ToString ());

			if (response != null) {
				if (response.Status == 200) {
					// The response, its redirect URL and the login flag are stored before the
					// loading overlay is hidden and the lobby scene is loaded.
					LobbyPropertiesManager.Instance.lobbyLoginResponse = response;
					LobbyPropertiesManager.Instance.RedirectURL = LobbyPropertiesManager.Instance.lobbyLoginResponse.Url;
					LobbyPropertiesManager.Instance.isLogin = true;

					Singleton<LobbyLoadingManager>.Instance.ShowLoading (false, false, null);

                    Singleton<LobbySceneManager>.Instance.GoToLobby(null);

					return true;
				} else {
					// On a non-200 status the popup shows the code, the saved prefs are reset and
					// the player is sent to the login scene.
					Singleton<LobbyPopupManager>.Instance.TriggerPopupPanel (PopupType.ERROR, "AUTO LOGIN FAILED", response != null ? response.Status.ToString () : string.Empty, "Please enter id and password to login.", "OK", null);

					LobbyPropertiesManager.Instance.ResetPlayPrefs ();

                    Singleton<LobbySceneManager>.Instance.GoToLogin(null);

					Debug.LogError ("<color=red>{LobbyLoginController} Login Failed");

					return false;
				}
			} else {
				// A null parse result takes the same route, with an empty code in the popup.
				txtAction.text = LobbySettingManager.Instance.GetLanguageString () == "en-us" ? "Loading scene ..." : LobbySettingManager.Instance.GetLanguageString () == "zh-cn" ? "加载场景中 ..." : LobbySettingManager.Instance.GetLanguageString () == "th-th" ? "โหลดฉาก ..." : string.Empty;

				Singleton<LobbyPopupManager>.Instance.TriggerPopupPanel (PopupType.ERROR, "AUTO LOGIN FAILED", response != null ? response.Status.ToString () : string.Empty, "Please enter id and password to login.", "OK", null);

				LobbyPropertiesManager.Instance.ResetPlayPrefs ();

                Singleton<LobbySceneManager>.Instance.GoToLogin(null);

				Debug.LogError ("<color=red>{LobbyLoginController} Failed to request lobby login");

				return false;
			}
		}

		void OnNetworkError ()
		{
			// Shared by every download failure: the retry restarts the sequence from the
			// reachability check.
			Singleton<LobbyPopupManager>.Instance.TriggerPopupPanel (PopupType.ERROR, "NETWORK CONNECTION ERROR", string.Empty, "Please check your internet connection.", "RETRY", () => {
				CheckNetworkConnection ();
			});
		}
	}
}
