/*
 * Drives the lobby login panel. Awake positions the fields, fills them from PlayerPrefs, wires the
 * button and dropdown listeners and fades the panel in. A login click checks the inputs, disables
 * both buttons and posts a LobbyLoginRequest through LobbyServiceManager, passing this object as
 * the resolver so the reply comes back through OnDataReceived. A 200 status stores the response
 * and credentials on LobbyPropertiesManager, saves or clears the remembered details and moves to
 * the lobby scene; any other result re-enables the buttons and shows a localized error popup. A
 * core-logout event runs the same initialization again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using DG.Tweening;

namespace ObvoFen
{
    /// <summary>
    /// Implements IServiceDataResolver so that LobbyServiceManager can return service replies to
    /// OnDataReceived; DoLobbyLogin passes this instance in.
    /// </summary>
    public class LobbyLoginController : MonoBehaviour, IServiceDataResolver
    {
        /// <summary>
        /// OnRegisterButtonClicked enters this after the fade-out and passes ShowLoginPanel as the
        /// callback that brings this panel back.
        /// </summary>
        [SerializeField] public LobbyRegisterController registerControl;
        /// <summary>
        /// ShowLoginPanel and HideLoginPanel fade this group; its interactable and blocksRaycasts
        /// flags are switched around each fade.
        /// </summary>
        [SerializeField] public CanvasGroup CG_Login;
        [SerializeField] public Dropdown DROPDOWN_Language;
        [SerializeField] public InputField IF_Username;
        [SerializeField] public InputField IF_Password;
        [SerializeField] public Toggle TOGGLE_Remember;
        [SerializeField] public Button BTN_Login;
        [SerializeField] public Button BTN_Register;
        [SerializeField] public Button BTN_PasswordVisiblity;
        [SerializeField] public Text Txt_Version;
        /// <summary>
        /// visibleObj and invisibleObj are kept opposite to each other and follow
        /// isPasswordVisible.
        /// </summary>
        [SerializeField] public GameObject visibleObj;
        [SerializeField] public GameObject invisibleObj;

        /// <summary>
        /// Reset to false on every Initialize and before entering registration;
        /// OnPasswordVisibility flips it.
        /// </summary>
        private bool isPasswordVisible;

        //============================================== GameObject =============================================
        private void Awake()
        {
            OnInitialize();

            // OnDestroy removes these two handlers under the same event names, so a renamed key
            // must be changed in both places.
            LobbyEventManager.Instance.RegisterUnityEvent("core-logout", OnLogout);
            LobbyEventManager.Instance.RegisterUnityEvent("language-changed", OnLanguageSettingChanged);

            // This only logs; the panel has already been initialized above.
            if (string.IsNullOrEmpty(Configurations.appKey))
            {
                Debug.LogError("App key connot be null");
                return;
            }
        }

        private void OnDestroy()
        {
            LobbyEventManager.Instance.RemoveUnityEvent("core-logout", OnLogout);
            LobbyEventManager.Instance.RemoveUnityEvent("language-changed", OnLanguageSettingChanged);

            // Clears the listeners added in InitEventListener so the UI holds no delegates to this
            // destroyed component.
            TOGGLE_Remember.onValueChanged.RemoveAllListeners();
            BTN_Login.onClick.RemoveAllListeners();
            BTN_Register.onClick.RemoveAllListeners();
            BTN_PasswordVisiblity.onClick.RemoveAllListeners();
        }
        //============================================== GameObject =============================================
        //
        //
        //============================================== Service Connection =============================================
        protected void DoLobbyLogin()
        {
            LobbyLoginRequest lobbyLoginRequest = new LobbyLoginRequest();
            // The fields are sent as typed; OnLoginButtonClicked has already checked them with
            // IsValidData.
            lobbyLoginRequest.LoginId = IF_Username.text;
            lobbyLoginRequest.Password = IF_Password.text;
            lobbyLoginRequest.ClientType = LobbyPropertiesManager.Instance.clientType;
            lobbyLoginRequest.AppKey = Configurations.appKey;

            // No result comes back here. The service manager calls OnDataReceived on this instance
            // with LobbyLogin, which routes to ResolveLoginData.
            LobbyServiceManager.Instance.DoConnection(LobbyServiceAPI.LobbyLogin, BestHTTP.HTTPMethods.Post, this, true, lobbyLoginRequest);
        }

        /// <summary>
        /// Coroutine that downloads the login background into LobbyPropertiesManager.LoginBG; it
        /// must be run through StartCoroutine.
        /// </summary>
        private IEnumerator GetLoginImage(string themeId = null, int retryCount = 3, System.Action onComplete = null)
        {
            // The URL joins the asset base, the theme, login/, portrait/ or landscape/ by
            // orientation, and bg.jpg, then adds a timestamp query; for example a theme of x/ in
            // portrait gives {assetUrl}x/login/portrait/bg.jpg?v={Timestamp}.
            var imageUrl = $"{LobbyPropertiesManager.Instance.serverInfo.assetUrl}{LobbyPropertiesManager.Instance.serverInfo.assetTheme}login/{(LobbyPropertiesManager.Instance.IsPortrait ? "portrait/" : "landscape/")}bg.jpg?v={LobbyPropertiesManager.Instance.Timestamp}";

            // The using block disposes the request on exit, so the downloaded bytes must be read
            // inside it.
            using (var www = UnityWebRequest.Get(imageUrl))
            {
                #region wait for responses
                yield return www.SendWebRequest();

                // Yields one frame at a time until the request reports isDone.
                while (!www.isDone)
                {
                    yield return null;
                }
                #endregion

                if (www.isNetworkError)
                {
                    // The count is decremented before each new attempt, so a start of 3 runs
                    // through 2, 1 and 0, giving up to three more attempts; each failure is
                    // logged.
                    if (retryCount > 0)
                    {
                        StartCoroutine(GetLoginImage(imageUrl, --retryCount));
                    }

                    Debug.LogError(www.error);
                }
                else
                {
                    if (www.downloadHandler.data != null)
                    {
                        // LoadImage resizes the texture to match the decoded JPEG, so 1560x720
                        // RGB24 is only the starting allocation.
                        Texture2D image = new Texture2D(1560, 720, TextureFormat.RGB24, false);
                        if (image.LoadImage(www.downloadHandler.data))
                        {
                            LobbyPropertiesManager.Instance.LoginBG = image;
                        }

                        // This runs whenever data arrived, even if LoadImage failed, so a callback
                        // cannot assume LoginBG changed.
                        onComplete?.Invoke();
                    }
                }
            }
        }

        //============================================== Service Connection =============================================
        //
        //
        #region ============================================== Initialize ==============================================

        private void OnInitialize()
        {
            // Awake reaches Initialize through this wrapper, while OnLogout calls Initialize
            // directly.
            Initialize();
        }

        #endregion ============================================== Initialize ==============================================
        //
        //
        //============================================== Data Response =============================================
        #region ============================================== Data Response ==============================================

        public void OnDataReceived(LobbyServiceAPI _serviceType, System.Object _response, out bool _resolveResult)
        {
            // Only LobbyLogin is handled; any other service type sets _resolveResult to false.
            switch (_serviceType)
            {
                case LobbyServiceAPI.LobbyLogin:
                    _resolveResult = ResolveLoginData(_response);
                    break;

                default:
                    _resolveResult = false;
                    break;
            }
        }

        /// <summary>
        /// Re-enables the two buttons that OnLoginButtonClicked disabled before sending.
        /// </summary>
        private void OnResetInteractableObjects()
        {
            BTN_Login.interactable = true;
            BTN_Register.interactable = true;
        }

        private void OnLogout()
        {
            // Rebuilds the panel, which reloads the fields from PlayerPrefs, then calls
            // ResetPlayPrefs. The buttons are re-enabled here because a successful login left them
            // disabled.
            Initialize();
            LobbyPropertiesManager.Instance.ResetPlayPrefs();
            BTN_Login.interactable = true;
            BTN_Register.interactable = true;
        }

        #endregion ============================================== Data Response ==============================================
        //
        //
        #region ============================================== Initialize ==============================================

        private void Initialize()
        {
            // Hides any connection spinner left from an earlier request before the panel is
            // rebuilt.
            Singleton<LobbyLoadingManager>.Instance.HideConnectionLoading();         // Set Loading object

            // InitUIComponent sets DROPDOWN_Language.value before InitEventListener attaches its
            // listener, so on first load the restored language does not fire
            // OnLanguageValueChanged.
            InitUIPosition();
            InitUIComponent();
            InitEventListener();
        }

        private void InitUIPosition()
        {
            // Fixed local offsets: username row at y 20, password row at y -67 with the eye button
            // at x 244, remember toggle at y -130, and the login button and version text at y
            // -200.
            IF_Username.transform.parent.localPosition = new Vector3(0, 20f, 0);
            IF_Password.transform.parent.localPosition = new Vector3(0, -67f, 0);
            TOGGLE_Remember.transform.parent.localPosition = new Vector3(-1.1f, -130f, 0f);

            BTN_Login.transform.localPosition = new Vector3(0, -200f, 0);
            Txt_Version.transform.localPosition = new Vector3(345, -200, 0);
            BTN_PasswordVisiblity.transform.localPosition = new Vector3(244f, -67f, 0f);

            BTN_Register.gameObject.SetActive(true);
        }

        private void InitUIComponent()
        {
            // Turns the app key into a short suffix for the version text. With VERSION_STRING 1.0,
            // BUILD_NUMBER 5 and the APP_OBVOFENC key the text reads "Version 1.0.5 c"; an
            // unmatched key leaves the suffix empty.
            string channel = string.Compare(Configurations.appKey, GameConstants.APP_OBVOFEN) == 0 ? "a" :
                            string.Compare(Configurations.appKey, GameConstants.APP_OBVOFENC) == 0 ? "c" :
                            string.Compare(Configurations.appKey, GameConstants.APP_OBVOFENCTV) == 0 ? "ct" :
                            string.Compare(Configurations.appKey, GameConstants.APP_OBVOFENG) == 0 ? "g" : string.Empty;

            Txt_Version.text = $"Version {Configurations.VERSION_STRING}.{Configurations.BUILD_NUMBER} {channel}";
            // Reads the keys written by RememberPlayerInfo; a missing key leaves the field empty.
            IF_Username.text = PlayerPrefs.HasKey("epic-username") ? PlayerPrefs.GetString("epic-username") : string.Empty;
            IF_Password.text = PlayerPrefs.HasKey("epic-password") ? PlayerPrefs.GetString("epic-password") : string.Empty;
            // A missing key or a stored 0 leaves the toggle off; any non-zero value turns it on.
            TOGGLE_Remember.isOn = PlayerPrefs.HasKey("epic-remember") ? PlayerPrefs.GetInt("epic-remember") == 0 ? false : true : false;
            DROPDOWN_Language.value = LobbySettingManager.Instance.GetLanguage();
            isPasswordVisible = false;
            // isPasswordVisible was just set to false, so this masks the field; ForceLabelUpdate
            // redraws it right away.
            IF_Password.contentType = isPasswordVisible ? InputField.ContentType.Standard : InputField.ContentType.Password;
            IF_Password.ForceLabelUpdate();
            visibleObj.SetActive(isPasswordVisible);
            invisibleObj.SetActive(!isPasswordVisible);

            ShowLoginPanel();
        }

        private void ShowLoginPanel()
        {
            // Raycasts are blocked at once, but interactable turns on only after the 0.3 s delay
            // and the 0.3 s fade, so for about 0.6 s clicks are caught but ignored.
            CG_Login.blocksRaycasts = true;

            // Stops any fade still running so a show and a hide cannot fight over alpha.
            CG_Login.DOKill();
            CG_Login.DOFade(1, 0.3f).SetDelay(0.3f).OnComplete(() =>
            {
                CG_Login.interactable = true;
            });
        }

        private void HideLoginPanel(System.Action onComplete = null)
        {
            // Input is turned off before the fade, and raycasts stay blocked until the fade ends.
            CG_Login.interactable = false;

            CG_Login.DOKill();
            CG_Login.DOFade(0, 0.3f).OnComplete(() =>
            {
                CG_Login.blocksRaycasts = false;

                // Runs after the 0.3 s fade. A DOKill from a later show or hide before then drops
                // the tween, and this callback with it.
                onComplete?.Invoke();
            });
        }

        private void InitEventListener()
        {
            // Listeners are cleared first because Initialize runs again on logout; without this
            // every logout would add another copy of each handler.
            TOGGLE_Remember.onValueChanged.RemoveAllListeners();
            BTN_Login.onClick.RemoveAllListeners();
            BTN_Register.onClick.RemoveAllListeners();
            BTN_PasswordVisiblity.onClick.RemoveAllListeners();
            DROPDOWN_Language.onValueChanged.RemoveAllListeners();

            TOGGLE_Remember.onValueChanged.AddListener(OnRememberToggleClicked);
            // The lambda ignores the index; OnLanguageValueChanged reads the dropdown's current
            // value.
            DROPDOWN_Language.onValueChanged.AddListener((int _index) => OnLanguageValueChanged(DROPDOWN_Language));

            BTN_Login.onClick.AddListener(OnLoginButtonClicked);
            BTN_Register.onClick.AddListener(OnRegisterButtonClicked);
            BTN_PasswordVisiblity.onClick.AddListener(OnPasswordVisibility);
        }

        private void CheckRememberToggle()
        {
            // Called from ResolveLoginData after a status of 200.
            if (TOGGLE_Remember.isOn)
            {
                RememberPlayerInfo();
            }
            else
            {
                LobbyPropertiesManager.Instance.ResetPlayPrefs();
            }
        }

        private void RememberPlayerInfo()
        {
            // Writes the same keys InitUIComponent reads back; Save writes them to disk at once.
            PlayerPrefs.SetString("epic-username", IF_Username.text);
            PlayerPrefs.SetString("epic-password", IF_Password.text);
            // This branch runs only when the toggle is on, so it stores 1.
            PlayerPrefs.SetInt("epic-remember", TOGGLE_Remember.isOn ? 1 : 0);
            PlayerPrefs.Save();
        }

        private bool ResolveLoginData(object _response)
        {
            LobbyLoginResponse lobbyLoginResponse = JsonUtility.FromJson<LobbyLoginResponse>(_response.ToString());
            // The else branch handles a parse that yields no object.
            if (lobbyLoginResponse != null)
            {
                // Only 200 counts as success; any other status, including other 2xx codes, goes to
                // the error branch.
                if (lobbyLoginResponse.Status == 200)
                {
                    // The credentials are taken from the fields before CheckRememberToggle may
                    // save them.
                    LobbyPropertiesManager.Instance.playerLoginInfo = new PlayerLoginInfo(IF_Username.text, IF_Password.text);
                    CheckRememberToggle();
                    LobbyPropertiesManager.Instance.lobbyLoginResponse = lobbyLoginResponse;
                    LobbyPropertiesManager.Instance.RedirectURL = LobbyPropertiesManager.Instance.lobbyLoginResponse.Url;
                    LobbyPropertiesManager.Instance.isLogin = true;

                    // The buttons stay disabled after a successful login; OnLogout re-enables
                    // them.
                    Singleton<LobbyLoadingManager>.Instance.ShowLoading();
                    Singleton<LobbySceneManager>.Instance.GoToLobby();
                    HideLoginPanel();

                    return true;
                }
                else
                {
                    OnResetInteractableObjects();

                    // Falls back to the 500 entry when the status has none of its own; for example
                    // a 401 with no entry shows the 500 text, while the popup still shows 401.
                    ErrorDetails errorDetails = LobbyPropertiesManager.Instance.GetErrorDetail(lobbyLoginResponse.Status) ?? LobbyPropertiesManager.Instance.GetErrorDetail(500);
                    // Uses the en-us, zh-cn or th-th text and falls back to English for any other
                    // language string; the message line follows the same rule.
                    string title = LobbySettingManager.Instance.GetLanguageString() == "en-us" ? errorDetails.title.en : LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? errorDetails.title.zh : LobbySettingManager.Instance.GetLanguageString() == "th-th" ? errorDetails.title.th : errorDetails.title.en;
                    string message = LobbySettingManager.Instance.GetLanguageString() == "en-us" ? errorDetails.message.en : LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? errorDetails.message.zh : LobbySettingManager.Instance.GetLanguageString() == "th-th" ? errorDetails.message.th : errorDetails.message.en;

                    Singleton<LobbyPopupManager>.Instance.TriggerPopupPanel(PopupType.ERROR, title, lobbyLoginResponse.Status.ToString(), message, "OK");
                    Debug.LogError("<color=red>{LobbyLoginController} Login Failed");
                    return false;
                }
            }
            else
            {
                // Reached when parsing yields null; the popup shows the 500 details and code.
                OnResetInteractableObjects();

                ErrorDetails errorDetails = LobbyPropertiesManager.Instance.GetErrorDetail(500);
                string title = LobbySettingManager.Instance.GetLanguageString() == "en-us" ? errorDetails.title.en : LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? errorDetails.title.zh : LobbySettingManager.Instance.GetLanguageString() == "th-th" ? errorDetails.title.th : errorDetails.title.en;
                string message = LobbySettingManager.Instance.GetLanguageString() == "en-us" ? errorDetails.message.en : LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? errorDetails.message.zh : LobbySettingManager.Instance.GetLanguageString() == "th-th" ? errorDetails.message.th : errorDetails.message.en;

                Singleton<LobbyPopupManager>.Instance.TriggerPopupPanel(PopupType.ERROR, title, "500", message, "OK");
                Debug.LogError("<color=red>{LobbyLoginController} Failed to request lobby login");
                return false;
            }
        }
        #endregion ============================================== Data Response ==============================================
        //
        //
        #region ============================================== Method ==============================================
        #endregion ============================================== Method ==============================================
        //
        //
        #region ============================================== Events ==============================================

        private bool IsValidData(string username, string password)
        {
            // Only the APP_OBVOFENG key needs this check. Any username that contains an @ gives a
            // non-empty match ("x@" matches "x@"), while "user" matches only the empty string and
            // is rejected.
            if (string.Compare(Configurations.appKey, GameConstants.APP_OBVOFENG) == 0)
            {
                var res = new System.Text.RegularExpressions.Regex("[a-zA-Z0-9._]*@[a-zA-Z0-9]*");
                var valid = res.Match(username);
                if (string.IsNullOrEmpty(valid.Value))
                {
                    Debug.LogError("@ not found");
                    return false;
                }
            }


            // Both fields must be non-empty; text made only of spaces still passes.
            return !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password);
        }

        private void OnLoginButtonClicked()
        {
            // The click event is dispatched even when validation fails.
            LobbyEventManager.Instance.DispatchEvent("button-clicked");


            if (!IsValidData(IF_Username.text, IF_Password.text))
            {
                Singleton<LobbyPopupManager>.Instance.TriggerPopupPanel(PopupType.WARNING, "INVALID INFORMATIONS", string.Empty, "Please make sure username and password fill in correctly", "OK");
                Debug.LogError("{LobbyLoginController} Please make sure username and password not empty");
                return;
            }

            // Both buttons stay off while the request is pending; ResolveLoginData turns them back
            // on after a failure.
            BTN_Login.interactable = false;
            BTN_Register.interactable = false;

            DoLobbyLogin();
        }

        private void OnRegisterButtonClicked()
        {
            LobbyEventManager.Instance.DispatchEvent("button-clicked");


            // Clearing the fields and handing off wait for the fade-out. ShowLoginPanel does not
            // reload the fields, so they come back empty.
            HideLoginPanel(() => {
                IF_Username.text = string.Empty;
                IF_Password.text = string.Empty;
                isPasswordVisible = false;
                IF_Password.contentType = isPasswordVisible ? InputField.ContentType.Standard : InputField.ContentType.Password;
                IF_Password.ForceLabelUpdate();
                visibleObj.SetActive(isPasswordVisible);
                invisibleObj.SetActive(!isPasswordVisible);

                registerControl.EnterRegisterPanel(ShowLoginPanel);
            });
        }

        private void OnPasswordVisibility()
        {
            // Each press flips the state, and the two icon objects are set opposite to each other.
            isPasswordVisible = !isPasswordVisible;
            IF_Password.contentType = isPasswordVisible ? InputField.ContentType.Standard : InputField.ContentType.Password;
            IF_Password.ForceLabelUpdate();
            visibleObj.SetActive(isPasswordVisible);
            invisibleObj.SetActive(!isPasswordVisible);

        }

        private void OnRememberToggleClicked(bool enabled)
        {
            // The toggle value is not stored here; CheckRememberToggle saves it after a successful
            // login.
            LobbyEventManager.Instance.DispatchEvent("button-clicked");
        }

        private void OnLanguageValueChanged(Dropdown change)
        {
            LobbyEventManager.Instance.DispatchEvent("button-clicked");
            // The dropdown index is passed as the language, the same value InitUIComponent reads
            // from GetLanguage to set the dropdown.
            LobbySettingManager.Instance.SetLanguage(change.value);
        }

        private void OnLanguageSettingChanged()
        {
            // Handles the language-changed event by dispatching the click event; no text on this
            // panel is refreshed here.
            LobbyEventManager.Instance.DispatchEvent("button-clicked");
        }

        private void OnAutoLoginToggleClicked(bool enabled)
        {

        }
        #endregion ============================================== Events ==============================================
    }
}
