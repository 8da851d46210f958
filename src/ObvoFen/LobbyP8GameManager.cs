/*
 * Launches a streamed game scene from the lobby and brokers the session between the lobby and that
 * game. A launch stores the game code, token and service URL, then makes sure the scene is
 * downloaded, either by waiting on a download or by starting one. It then asks for the scene to be
 * loaded and logs in to the game service. The first successful login switches to the game's scene,
 * and later logins hand the new ticket to the running game. The game registers through Init and
 * calls back through the IGameHelper methods for settings, errors, reloads and the return to the
 * lobby, while shared fields hold the launch info, the latest ticket and the launch and reload
 * flags.
 */
using BestHTTP;
using OneSDK.StarterPack;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using System;

namespace ObvoFen
{
    public class LobbyP8GameManager : Singleton<LobbyP8GameManager>, IGameHelper, IServiceDataResolver
    {
        /// <summary>
        /// Game registered through Init; it is null before registration and after BackToLobby, and
        /// Init treats a call as a reload whenever this is already set.
        /// </summary>
        IGame curGame;
        LaunchInfo launchInfo;

        /// <summary>
        /// Status and ticket from the last successful login, handed to the game on init; both are
        /// reset to 0 and empty on reload and on return to the lobby.
        /// </summary>
        int responseStatus;
        string responseGameTicket;

        bool isReloadScene;
        bool isDownloading;
        /// <summary>
        /// Set by each launch so that the first successful login loads the game scene; that login
        /// clears it, and later logins only deliver new tickets to curGame.
        /// </summary>
        bool isFirstLaunch;

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Polls scene download progress every physics step while a launch waits for a scene
        /// download; isDownloading is cleared in OnGameSceneReady.
        /// </summary>
        protected void FixedUpdate()
        {
            if (isDownloading)
            {
                float progress = Singleton<LobbyStreamContentManager>.Instance.GetDownloadProgress(RequestAssetType.scene, RequestType.scene);
                Singleton<LobbyLoadingManager>.Instance.UpdateProgress(progress);
            }
        }

        public void OnP8GameLaunch(string gameCode, string lobbyToken, string serviceUrl)
        {
            launchInfo = new LaunchInfo();
            launchInfo.gameCode = gameCode;
            // A service URL without :// gets one inserted after its https prefix, so a value
            // written as https followed directly by the host becomes a full address; a URL that
            // already holds :// is kept as it is.
            launchInfo.serviceUrl = serviceUrl.Contains("://") ? serviceUrl : serviceUrl.Replace("https", "https://");
            launchInfo.token = lobbyToken;

            LobbyServiceURL.Instance.ReconnectUrl = launchInfo.serviceUrl;
            isFirstLaunch = true;

            // Every branch of the check reaches OnGameSceneReady, either at once when the scene is
            // playable or later through the download-complete listener.
            CheckGameSceneAvailability();
        }

        /// <summary>
        /// Branch order matters: a download already running or queued must not start a second
        /// request; the launch waits for it with the completion listener instead.
        /// </summary>
        private void CheckGameSceneAvailability()
        {
            // IsGamePlayable
            if (GetIsGamePlayable(launchInfo.gameCode))
            {
                // Reached when neither a download nor an update is required; the last two branches
                // test exactly those two cases, so any call that skips this branch is caught by
                // one of them.
                Singleton<LobbyLoadingManager>.Instance.ShowLoading(false, false, null);
                OnGameSceneReady();
            }
            // Check If Downloading
            else if (Singleton<LobbyStreamContentManager>.Instance.GetIsDownloading(RequestAssetType.scene, launchInfo.gameCode))
            {
                isDownloading = true;
                // Progress is pushed once now, so the bar shows the running download's state
                // before the next FixedUpdate poll.
                Singleton<LobbyLoadingManager>.Instance.UpdateProgress(Singleton<LobbyStreamContentManager>.Instance.GetDownloadProgress(RequestAssetType.scene, RequestType.scene));
                // Removed first, so a second launch of the same download adds no second listener.
                Singleton<LobbyStreamContentManager>.Instance.RemoveDownloadCompleteListener(RequestAssetType.scene, OnGameSceneReady);
                Singleton<LobbyStreamContentManager>.Instance.AddDownloadCompleteListener(RequestAssetType.scene, OnGameSceneReady);
            }
            // Check If Enqueued
            else if (Singleton<LobbyStreamContentManager>.Instance.GetIsInDownloadQueue(RequestType.scene, launchInfo.gameCode))
            {
                isDownloading = true;
                Singleton<LobbyLoadingManager>.Instance.ShowLoading(false, true, null);
                Singleton<LobbyStreamContentManager>.Instance.RemoveDownloadCompleteListener(RequestAssetType.scene, OnGameSceneReady);
                Singleton<LobbyStreamContentManager>.Instance.AddDownloadCompleteListener(RequestAssetType.scene, OnGameSceneReady);
                return;
            }
            // Check If Update
            else if (Singleton<LobbyStreamContentManager>.Instance.GetIsRequiredUpdate(RequestType.scene, launchInfo.gameCode))
            {
                isDownloading = true;
                Singleton<LobbyLoadingManager>.Instance.ShowLoading(false, true, null);
                // A new download request is made only here and in the download branch, after both
                // the running and the queued checks have come back false.
                Singleton<LobbyStreamContentManager>.Instance.CreateDownloadSceneRequest(launchInfo.gameCode);
                Singleton<LobbyStreamContentManager>.Instance.AddDownloadCompleteListener(RequestAssetType.scene, OnGameSceneReady);
            }
            // Check If Downloaded
            else if (Singleton<LobbyStreamContentManager>.Instance.GetIsRequiredDownload(RequestType.scene, launchInfo.gameCode))
            {
                isDownloading = true;
                Singleton<LobbyLoadingManager>.Instance.ShowLoading(false, true, null);
                Singleton<LobbyStreamContentManager>.Instance.CreateDownloadSceneRequest(launchInfo.gameCode);
                Singleton<LobbyStreamContentManager>.Instance.AddDownloadCompleteListener(RequestAssetType.scene, OnGameSceneReady);
            }
        }

        private bool GetIsGamePlayable(string gameCode)
        {
            // Checks only the scene's download state, not whether the game is in the game list; an
            // unknown game is caught later in LaunchMinoDexcene.
            if (Singleton<LobbyStreamContentManager>.Instance.GetIsRequiredDownload(RequestType.scene, gameCode) == false
            && Singleton<LobbyStreamContentManager>.Instance.GetIsRequiredUpdate(RequestType.scene, gameCode) == false)
            {
                return true;
            }
            return false;
        }

        private void LaunchMinoDexcene()
        {
            // Looks up the game whose ID, as text, equals the launch's game code; Find returns the
            // first match.
            ArcadeGameData gameInfo = LobbyPropertiesManager.Instance.arcadeGameData.Games.Find(game => game.ID.ToString() == launchInfo.gameCode);
            if (gameInfo != null)
			{
				// A scene list such as "A,B" loads only its first entry, "A"; a single name is
				// used as given.
				string sceneName = gameInfo.Scene.Contains(",") ? gameInfo.Scene.Split(',')[0] : gameInfo.Scene;
                Singleton<LobbySceneManager>.Instance.GoToUnityGame(sceneName);
            }
            else
            {
                Debug.LogError("<color=red>{LobbyP8GameManager} Game info " + launchInfo.gameCode + " not found</color>");
            }
        }

        private void DoGameLogin()
        {
            LobbyGameLoginRequest _request = new LobbyGameLoginRequest();
            _request.Token = launchInfo.token;
            _request.Game = launchInfo.gameCode;
            _request.Language = LobbySettingManager.Instance.GetLanguageString();
            _request.TargetPlatform = "2";
            // Passes this object as the resolver, so the login reply comes back through
            // OnDataReceived and then ResolveGameLoginData.
            LobbyServiceManager.Instance.DoConnection(LobbyServiceAPI.LobbyGameLogin, HTTPMethods.Post, this, true, _request);
        }

        private bool ResolveGameLoginData(object _response)
        {
            // The response is parsed from its ToString text; a null parse result takes the generic
            // 500 path below.
            LobbyGameLoginResponse _data = JsonUtility.FromJson<LobbyGameLoginResponse>(_response.ToString());
            if (_data != null)
            {
                if (_data.Status == 200)
                {
                    // Stored before the scene switch, because the game loaded by LaunchMinoDexcene
                    // receives them later through Init and OnGameInit.
                    responseStatus = _data.Status;
                    responseGameTicket = _data.GameTicket;

                    if (isFirstLaunch)
                    {
                        isFirstLaunch = false;
                        LaunchMinoDexcene();
                    }
                    else
                    {
                        curGame.OnNewTicketArrived(responseStatus, responseGameTicket);
                    }

                    // Set by Init when a game calls it while one is set; the game is
                    // re-initialized only after the fresh ticket is stored.
                    if (isReloadScene)
                    {
                        isReloadScene = false;
                        OnGameInit();
                    }
                    
                    // Only this success path returns true; every error reply returns false after
                    // showing its popup.
                    return true;
                }
                else
                {
                    // A status missing from the error list takes the 500 text.
                    ErrorDetails errorDetail = LobbyPropertiesManager.Instance.GetErrorDetail(_data.Status) ?? LobbyPropertiesManager.Instance.GetErrorDetail(500);
                    // Any language other than en-us, zh-cn or th-th falls back to English.
                    string errorTitle = LobbySettingManager.Instance.GetLanguageString() == "en-us" ? errorDetail.title.en : LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? errorDetail.title.zh : LobbySettingManager.Instance.GetLanguageString() == "th-th" ? errorDetail.title.th : errorDetail.title.en;
                    string errorMessage = LobbySettingManager.Instance.GetLanguageString() == "en-us" ? errorDetail.message.en : LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? errorDetail.message.zh : LobbySettingManager.Instance.GetLanguageString() == "th-th" ? errorDetail.message.th : errorDetail.message.en;
                    // Dismissing this error leaves the game and returns to the lobby, which resets
                    // all launch state.
                    Singleton<LobbyPopupManager>.Instance.TriggerPopupPanel(PopupType.ERROR, errorTitle, _data.Status.ToString(), errorMessage, "OK", () =>
                    {
                        BackToLobby();
                    });
                }
            }
            else
            {
                ErrorDetails errorDetail = LobbyPropertiesManager.Instance.GetErrorDetail(500);
                string errorTitle = LobbySettingManager.Instance.GetLanguageString() == "en-us" ? errorDetail.title.en : LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? errorDetail.title.zh : LobbySettingManager.Instance.GetLanguageString() == "th-th" ? errorDetail.title.th : errorDetail.title.en;
                string errorMessage = LobbySettingManager.Instance.GetLanguageString() == "en-us" ? errorDetail.message.en : LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? errorDetail.message.zh : LobbySettingManager.Instance.GetLanguageString() == "th-th" ? errorDetail.message.th : errorDetail.message.en;
                // Unlike the status error above, this popup has no button action, so dismissing it
                // does not leave the current scene.
                Singleton<LobbyPopupManager>.Instance.TriggerPopupPanel(PopupType.ERROR, errorTitle, "500", errorMessage, "OK", null);
                Debug.LogError("{LobbyP8GameManager} Reconnect failed 500 ");
            }
            return false;
        }

        /// <summary>
        /// Does nothing until a game has registered; it passes the stored ticket together with the
        /// current volumes and language.
        /// </summary>
        private void OnGameInit()
        {
            if (curGame != null)
            {
                curGame.OnInitialize(responseStatus, responseGameTicket, GetMusicVolume(), GetSfxVolume(), LobbySettingManager.Instance.GetLanguage(), 2);
            }
        }

        /// <summary>
        /// Only game login replies are handled; any other service type reports false.
        /// </summary>
        public void OnDataReceived(LobbyServiceAPI _serviceType, object _response, out bool _resolveResult)
        {
            switch (_serviceType)
            {
                case LobbyServiceAPI.LobbyGameLogin:
                    _resolveResult = ResolveGameLoginData(_response);
                    break;
                default:
                    _resolveResult = false;
                    break;
            }
        }

        /// <summary>
        /// Runs either directly from CheckGameSceneAvailability or as the download-complete
        /// listener, and removes itself so that a later scene download does not call it again.
        /// </summary>
        private void OnGameSceneReady()
        {
            if (isDownloading)
            {
                // Fills the bar to 1 and stops FixedUpdate's polling; a directly playable scene
                // skips this, because no download ran.
                Singleton<LobbyLoadingManager>.Instance.UpdateProgress(1);
                isDownloading = false;
            }
            Singleton<LobbyStreamContentManager>.Instance.RemoveDownloadCompleteListener(RequestAssetType.scene, OnGameSceneReady);
            // The scene request is loaded before login; its callback, OnGameSceneLoaded, then
            // starts DoGameLogin.
            Singleton<LobbyStreamContentManager>.Instance.CreateLoadSceneRequest(launchInfo.gameCode, OnGameSceneLoaded);
        }

        private void OnGameSceneLoaded(string gameCode, RequestData data)
        {
            DoGameLogin();
        }

        #region IGameHelper implementation

        /// <summary>
        /// A game calling while one is set (ReloadScene keeps curGame) means a reload: store it, fetch
        /// a new ticket first and initialize after it arrives. Otherwise it is stored and initialized
        /// with the current ticket.
        /// </summary>
        public void Init(string gameId, IGame game)
        {
            if (curGame != null)
            {
                curGame = game;
                isReloadScene = true;
                RequestGameTicket();
            }
            else
            {
                curGame = game;
                isReloadScene = false;
                OnGameInit();
            }
        }

        public void RequestGameTicket()
        {
            DoGameLogin();
        }

        public int EnvironmentCode()
        {
            return 2;
        }

        public void BackToLobby()
        {
            LobbyPropertiesManager.Instance.isBackFromFishGame = true;
            Singleton<LobbyLoadingManager>.Instance.ShowLoading(false, false, null);
            Scene activeScene = SceneManager.GetActiveScene();
            // GoToLobby's coroutine waits half a second before loading, so the cleanup and resets
            // below run while the game scene is still active.
            Singleton<LobbySceneManager>.Instance.GoToLobby(null);
            if (curGame != null)
            {
                curGame.OnCleanup();
            }
            // Clearing curGame makes the next Init a first-time registration rather than a reload.
            curGame = null;
            isReloadScene = false;
            responseStatus = 0;
            responseGameTicket = string.Empty;
            // A fresh LaunchInfo drops the old code, token and URL, so GetGameIdFromLobby no
            // longer returns the game that was left.
            launchInfo = new LaunchInfo();
        }

        public void BackToAppStart()
        {
            Debug.LogError("{LobbyP8GameManager} Back to app start not implemented");
        }

        public string GetGameIdFromLobby()
        {
            return launchInfo.gameCode;
        }

        public float GetMusicVolume()
        {
            return LobbySettingManager.Instance.GetBgmVolume();
        }

        public float GetSfxVolume()
        {
            return LobbySettingManager.Instance.GetSfxVolume();
        }

        public void SetMusicVolume(float musicValue)
        {
            LobbySettingManager.Instance.SetBgmVolume(musicValue);
        }

        public void SetSfxVolume(float sfxValue)
        {
            LobbySettingManager.Instance.SetSfxVolume(sfxValue);
        }

        public bool GetFullScreen()
        {
            return LobbySettingManager.Instance.GetFullScreen();
        }

        public void SetFullScreen(bool isFull)
        {
            LobbySettingManager.Instance.SetFullScreen(isFull);
        }

        public void ChangeLanguage(int languageCode)
        {
            LobbySettingManager.Instance.SetLanguage(languageCode);
        }

        public int GetLanguageCode()
        {
            return LobbySettingManager.Instance.GetLanguage();
        }

        public void ReportError(int code, string message, string gameId)
        {
            // Shows the game's own code and message with an empty title instead of the localized
            // error list, and returns to the lobby when dismissed.
            Singleton<LobbyPopupManager>.Instance.TriggerPopupPanel(PopupType.ERROR, string.Empty, code.ToString(), message, "OK", () =>
            {
                BackToLobby();
            });
        }

        /// <summary>
        /// Reloads the active scene while curGame stays set, so when the reloaded game calls Init
        /// it takes the reload path and requests a new ticket.
        /// </summary>
        public void ReloadScene()
        {
            if (curGame != null)
            {
                curGame.OnCleanup();
            }
            // The old ticket is cleared, so nothing hands it to the reloaded game before the new
            // login answers.
            responseStatus = 0;
            responseGameTicket = string.Empty;
            SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().name);
        }

        #endregion IGameHelper implementation
    }
}
