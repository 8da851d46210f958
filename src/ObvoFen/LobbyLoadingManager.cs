/*
 * Runs the two loading screens, index 0 landscape and 1 portrait, plus the matching
 * network-loading overlays, using DOTween fades on CanvasGroups. loadIndex is shared state:
 * ShowLoading and ShowConnectionLoading set it, and every other call acts on the page it names.
 * Callers set a target with UpdateProgress, and FixedUpdate moves the shown percentage toward it
 * one point at a time. Background images are fetched into LobbyPropertiesManager, with the bundled
 * default textures used after failures.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

namespace ObvoFen
{
    /// <summary>
    /// One orientation's set of loading-screen references, assigned in the inspector.
    /// </summary>
    [Serializable]
    public class LoadingPageComponent{
        public CanvasGroup CG_Loading;          // Loading main object.
        public CanvasGroup CG_Confirmation;     // Login Confirmation object.
        public RawImage imgBG;                  // loading background image.

        public CanvasGroup CG_bar;
        public Button btnCancel;
        public Button btnBackLobby;
        public Button btnNo;
        public Image imgEnv;
        public Text txtVersion;
        public Text txtProgress;            // progress text.
    }

    public class LobbyLoadingManager : Singleton<LobbyLoadingManager>
    {
        /// <summary>
        /// Indexed by loadIndex, so it needs the landscape entry at 0 and the portrait entry at 1.
        /// </summary>
        public List<CanvasGroup> CG_NetworkLoading;
        public List<LoadingPageComponent> loadingPages;
        public Sprite sprite_dev, sprite_uat;
        public Texture2D defaultHorizontalTexture;
        public Texture2D defaultVerticalTexture;
        public Action HideLoadingAction;

        /// <summary>
        /// Page chosen by the last ShowLoading or ShowConnectionLoading call.
        /// </summary>
        private int loadIndex;
        private float curProgress;           // progress of loaded, 0 for 0%, 1 for 100%
        private float targetProgress;
        private int frameCount = 0;

        /// <summary>
        /// With frameCount counting 0, 1, 2, progress advances on every third fixed step, so 0 to
        /// 100% takes 300 fixed steps.
        /// </summary>
        private const int maxFrameCount = 2;
        private string prefixString = string.Empty;

        protected override void Awake()
        {
            base.Awake();
            // Maps appKey to a short suffix for the version text; an unrecognised key gives an
            // empty suffix.
            var appKeyIdentify = string.Compare(Configurations.appKey, "obvofen") == 0 ? "a" :
                                 string.Compare(Configurations.appKey, "obvofenc") == 0 ? "c" :
                                 string.Compare(Configurations.appKey, "epthb") == 0 ? "ct" :
                                 string.Compare(Configurations.appKey, "obvofeng") == 0 ? "g" : string.Empty;

            this.loadingPages.ForEach((LoadingPageComponent page) =>
            {
                // The sprite is cleared first, so the check always passes and the environment
                // badge is hidden on every page.
                page.imgEnv.sprite = null;
                if(page.imgEnv.sprite == null)
                {
                    page.imgEnv.enabled = false;
                }
                page.txtVersion.text = "Version "+ Configurations.VERSION_STRING + "." + Configurations.BUILD_NUMBER + " " + appKeyIdentify;
            });
        }

        void FixedUpdate()
        {
            if(this.curProgress < this.targetProgress)
            {
                if(frameCount >= maxFrameCount)
                {
                    frameCount = 0;
                    // Example: at 0.37, three fixed steps later it is 0.38 and the text reads
                    // "LOADING 38%".
                    this.curProgress = Mathf.Clamp(this.curProgress + 0.01f, 0, 1);
                    this.loadingPages[loadIndex].txtProgress.text = prefixString + " " + Mathf.Floor(this.curProgress * 100) + "%";
                }
                else
                {
                    frameCount++;
                }
            }
            else if(this.curProgress >= 1)
            {
                // Only a "LOADING" run swaps the finished text for an entering message;
                // "DOWNLOADING" keeps its last text.
                if (string.Compare(prefixString, "LOADING") == 0)
                {
                    this.loadingPages[loadIndex].txtProgress.text = LobbyCoreManager.Instance.AppState == AppState.Lobby ? "ENTERING LOBBY NOW" : LobbyCoreManager.Instance.AppState == AppState.WebGame ? "ENTERING GAME NOW" : "ENTERING NOW";
                }
            }
        }

        /// <summary>
        /// Progress is reset for both pages, not just the current one.
        /// </summary>
        public void Reset()
        {
            loadingPages.ForEach((LoadingPageComponent page) =>
            {
                this.curProgress = this.targetProgress = 0;
                page.txtProgress.text = "LOADING 0%";
            });
        }

        /// <summary>
        /// Both public entry points pass a retry count of 0, so one failed request goes straight to
        /// the bundled default.
        /// </summary>
        public void PrepareDefaultLoadingImage(bool isGame = false, Action onComplete = null)
        {
            StartCoroutine(GetLoadingImage(null, isGame, false, 0, onComplete));
        }

        public void PrepareLoadingImage(string code, bool isGame = false, bool isPortrait = false, Action onComplete = null)
        {
            StartCoroutine(GetLoadingImage(code, isGame, isPortrait, 0, onComplete));
        }

        /// <summary>
        /// Example: isGame with code "abc" requests assetUrl + assetTheme +
        /// "game_loading/abc/bg.jpg?v=" + Timestamp; for the lobby, isPortrait picks the portrait
        /// or landscape folder.
        /// </summary>
        IEnumerator GetLoadingImage(string gameCode = null, bool isGame = false, bool isPortrait = false, int retryCount = 3, Action onComplete = null)
        {
            string imageUrl = LobbyPropertiesManager.Instance.serverInfo.assetUrl + 
                LobbyPropertiesManager.Instance.serverInfo.assetTheme + 
                (isGame ? "game_loading/" : "lobby_loading/") +
                (isGame ? gameCode + "/" : isPortrait ? "portrait/" : "landscape/") +
                "bg.jpg" + "?v=" + LobbyPropertiesManager.Instance.Timestamp;

            using (UnityWebRequest www = UnityWebRequest.Get(imageUrl))
            {
                yield return www.SendWebRequest();

                while (!www.isDone)
                {
                    yield return null;
                }

                if (www.isNetworkError && retryCount > 0)
                {
                    // On a network error the callback comes from the retry; with no retries left
                    // the bundled default below is used.
                    StartCoroutine(GetLoadingImage(gameCode, isGame, isPortrait, retryCount - 1, onComplete));

                    Debug.LogError(www.error);
                }
                else if (!www.isNetworkError && !www.isHttpError && www.downloadHandler.isDone && www.downloadHandler.data != null)
                {
                    // The initial size is only a placeholder; LoadImage resizes the texture to the
                    // decoded image.
                    Texture2D t = new Texture2D(1560, 720, TextureFormat.RGB24, false);
                    if(t.LoadImage(www.downloadHandler.data, false))
                    {
                        if (isGame)
                            LobbyPropertiesManager.Instance.GameBG = t;
                        else
                            LobbyPropertiesManager.Instance.DefaultBG = t;
                    }
                    else
                    {
                        // A response that cannot be decoded keeps the previous background but
                        // still calls onComplete.
                        Destroy(t);
                    }

                    if (onComplete != null)
                        onComplete();
                }
                else
                {
                    if(retryCount > 0)
                    {
                        StartCoroutine(GetLoadingImage(gameCode, isGame, isPortrait, retryCount - 1, onComplete));
                    }
                    else{
                        // After the last retry the bundled default is used, so failures always
                        // finish.
                        var t = isPortrait ? new Texture2D(720, 1560, TextureFormat.RGB24, false) : new Texture2D(1560, 720, TextureFormat.RGB24, false);
                        // The default texture is copied by re-encoding it as JPG and decoding it
                        // into a new texture.
                        if (t.LoadImage(isPortrait ? this.defaultVerticalTexture.EncodeToJPG(): this.defaultHorizontalTexture.EncodeToJPG()))
                        {
                            if (isGame)
                                LobbyPropertiesManager.Instance.GameBG = t;
                            else
                                LobbyPropertiesManager.Instance.DefaultBG = t;
                        }
                        if (onComplete != null)
                            onComplete();
                    }
                }
            }
        }
        
        public void ShowConnectionLoading()
        {
            // Also moves loadIndex, so later loading-page calls act on the page for the current
            // orientation.
            loadIndex = LobbyPropertiesManager.Instance.IsPortrait? 1 : 0;

            this.CG_NetworkLoading[loadIndex].blocksRaycasts = true;
            this.CG_NetworkLoading[loadIndex].DOKill();
            // Blocking input is turned on before the near-instant fade so touches are caught right
            // away.
            this.CG_NetworkLoading[loadIndex].DOFade(1f, 0.01f);
        }

        public void HideConnectionLoading()
        {
            // Already hidden, so no new tween is started. Blocking tells it, not alpha: a show
            // blocks at once, before its fade-in has raised alpha.
            if (!CG_NetworkLoading[loadIndex].blocksRaycasts)
                return;

            this.CG_NetworkLoading[loadIndex].DOKill();
            // Blocking ends only when the fade-out completes; a ShowConnectionLoading in between
            // kills this tween and its callback, so the overlay stays blocking.
            this.CG_NetworkLoading[loadIndex].DOFade(0f, 0.01f).OnComplete(()=>
            {
                this.CG_NetworkLoading[loadIndex].blocksRaycasts = false;
            });
        }

        public void ShowConfirmationPopup()
        {
            loadingPages[loadIndex].CG_Confirmation.DOKill();
            loadingPages[loadIndex].CG_Confirmation.blocksRaycasts = true;
            // Buttons are wired only after the fade-in ends; clearing listeners first stops
            // repeated shows from stacking handlers.
            loadingPages[loadIndex].CG_Confirmation.DOFade(1f, 0.3f).OnComplete(() =>
            {
                this.loadingPages[loadIndex].btnBackLobby.onClick.RemoveAllListeners();
                this.loadingPages[loadIndex].btnBackLobby.onClick.AddListener(() => {           //Back lobby
                    // Dispatched without a validity check, so "cancelLoading" must be registered
                    // before this button is pressed.
                    LobbyEventManager.Instance.DispatchEvent("cancelLoading");
                    UpdateCancelButton(false);
                    HideConfirmationPopup();
                    HideLoading();
                });

                this.loadingPages[loadIndex].btnNo.onClick.RemoveAllListeners();
                this.loadingPages[loadIndex].btnNo.onClick.AddListener(() => {                  //Close the control
                    HideConfirmationPopup();
                });

                loadingPages[loadIndex].CG_Confirmation.interactable = true;
            });
        }

        public void HideConfirmationPopup()
        {
            loadingPages[loadIndex].CG_Confirmation.DOKill();
            loadingPages[loadIndex].CG_Confirmation.interactable = false;
            loadingPages[loadIndex].CG_Confirmation.DOFade(0f, 0.3f).OnComplete(() =>
            {
                loadingPages[loadIndex].CG_Confirmation.blocksRaycasts = false;
            });
        }

        public void UpdateCancelButton(bool isCancelable)
        {
            if (isCancelable)
            {
                loadingPages[loadIndex].btnCancel.gameObject.SetActive(true);
                loadingPages[loadIndex].btnCancel.onClick.RemoveAllListeners();
                loadingPages[loadIndex].btnCancel.onClick.AddListener(() => ShowConfirmationPopup());
            }
            else
            {
                loadingPages[loadIndex].btnCancel.gameObject.SetActive(false);
            }
        }

        public void UpdateProgress(float progress)
        {
            // Sets only the goal; FixedUpdate climbs toward it, and a goal below the current value
            // leaves the shown percentage unchanged.
            this.targetProgress = progress;
        }

        public void ShowLoading(bool isPortrait = false, bool isUpdate = false, Action onComplete=null)
        {
            // Reset runs before loadIndex changes, clearing both pages' text regardless of which
            // one opens.
            Reset();
            
            loadIndex = isPortrait ? 1 : 0;
            loadingPages[loadIndex].CG_bar.alpha = 0;
            prefixString = isUpdate ? "DOWNLOADING" : "LOADING";
            loadingPages[loadIndex].CG_Loading.blocksRaycasts = true;
            loadingPages[loadIndex].CG_Loading.DOKill();
            // onComplete runs once the page is fully opaque, after a 0.15 s delay and 0.3 s fade;
            // the bar then fades in over 1 s.
            loadingPages[loadIndex].CG_Loading.DOFade(1f, 0.3f).SetDelay(0.15f).OnComplete(()=>{

                if (onComplete != null)
                    onComplete();

                loadingPages[loadIndex].CG_Loading.interactable = true;
                loadingPages[loadIndex].CG_bar.DOKill();
                loadingPages[loadIndex].CG_bar.DOFade(1f, 1f).SetEase(Ease.InQuart).OnComplete(() => {
                    loadingPages[loadIndex].CG_bar.interactable = true;
                    loadingPages[loadIndex].CG_bar.blocksRaycasts = true;
                });
            });
        }

        public void KeepShowLoading()
        {
            // Killing the tween also drops ShowLoading's completion callback, so its onComplete
            // and the bar fade-in do not happen.
            loadingPages[loadIndex].CG_Loading.DOKill();
            loadingPages[loadIndex].CG_Loading.alpha = 1f;
        }

        public void HideLoading(Action onComplete = null)
        {
            // Setting progress to 1 stops the climb; for a "LOADING" run the next FixedUpdate
            // replaces the 100% text with an entering message.
            curProgress = 1f;
            loadingPages[loadIndex].txtProgress.text = prefixString + " 100%";
            loadingPages[loadIndex].CG_Confirmation.DOKill();
            loadingPages[loadIndex].CG_Confirmation.blocksRaycasts = false;
            loadingPages[loadIndex].CG_Confirmation.interactable = false;
            loadingPages[loadIndex].CG_Confirmation.alpha = 0;
            loadingPages[loadIndex].CG_bar.DOKill();
            loadingPages[loadIndex].CG_bar.interactable = false;
            loadingPages[loadIndex].CG_bar.blocksRaycasts = false;
            loadingPages[loadIndex].CG_bar.alpha = 0;
            loadingPages[loadIndex].CG_Loading.DOKill();
            loadingPages[loadIndex].CG_Loading.interactable = false;
            loadingPages[loadIndex].CG_Loading.blocksRaycasts = false;
            // onComplete runs when the fade begins, after the 0.5 s delay, not when the page has
            // faded out.
            loadingPages[loadIndex].CG_Loading.DOFade(0f, 0.3f).SetDelay(0.5f).OnStart(() =>
            {
                if (onComplete != null)
                    onComplete();
            });
        }

        void OnSliderValueChanged(float val)
        {
        }
    }
}
