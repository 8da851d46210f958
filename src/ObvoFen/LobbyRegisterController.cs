/*
 * Runs a lobby sign-up flow in three panels: credentials first, then bank details, then a done
 * screen that can log straight in. Panels are switched by fading CanvasGroups with DOTween. The
 * credential checks stop at the first failing field, while the bank checks mark every empty field
 * before a request is sent. Requests go through LobbyServiceManager with this object as resolver,
 * and OnDataReceived routes each reply by API type to a resolve method that updates shared
 * LobbyPropertiesManager state or shows a localized error popup. EnterRegisterPanel must be called
 * first to store the back-to-login callback and clear both forms.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ObvoFen
{
    /// <summary>
    /// Implements IServiceDataResolver so it can pass itself to LobbyServiceManager.DoConnection
    /// and receive the replies in OnDataReceived.
    /// </summary>
    public class LobbyRegisterController : MonoBehaviour, IServiceDataResolver
    {
        /// <summary>
        /// The panel groups have their alpha, interactable and blocksRaycasts values set through
        /// ShowPanel and HidePanel.
        /// </summary>
        [Header("Panels")]
        public CanvasGroup CG_Register;
        public CanvasGroup CG_AddBank;
        public CanvasGroup CG_Done;

        [Header("InputFields")]
        public InputField IF_PhoneNumber;
        public InputField IF_Password;
        public InputField IF_ConfirmPassword;
        public InputField IF_AccountNumber;
        public InputField IF_FirstName;
        public InputField IF_LastName;

        /// <summary>
        /// Each nudge object is switched on to mark a field that failed validation;
        /// ResetRegisterNudgeAnim and ResetAddBankNudgeAnim switch them off before a new check.
        /// </summary>
        [Header("Nudge Animations")]
        public GameObject Nudge_PhoneNumber;
        public GameObject Nudge_Password;
        public GameObject Nudge_ConfirmPassword;
        public GameObject Nudge_AccountNumber;
        public GameObject Nudge_FirstName;
        public GameObject Nudge_LastName;

        /// <summary>
        /// Each pair of icons is kept opposite, so only one of them is active, following
        /// isPasswordVisible or isConfirmPasswordVisible.
        /// </summary>
        [Header("Password Visibility")]
        public GameObject passwordVisibleObj;
        public GameObject passwordInvisibleObj;
        public GameObject confirmPasswordVisibleObj;
        public GameObject confirmPasswordInvisibleObj;

        [Header("Buttons")]
        public Button BTN_PasswordVisibility;
        public Button BTN_ConfirmPasswordVisibility;
        public Button BTN_Next;
        public Button BTN_Login;
        public Button BTN_Back;
        public Button BTN_Continue;
        public Button BTN_Deposit;
        public Button BTN_Enter;

        [Header("Toggles")]
        public Toggle TG_Bonus;

        [Header("Dropdown")]
        public Dropdown DD_Banks;

        /// <summary>
        /// These texts are filled from the entered phone number and password when registration
        /// succeeds, and rebuilt when the language changes.
        /// </summary>
        [Header("Done Text")]
        public Text TXT_Username;
        public Text TXT_Password;

        /// <summary>
        /// Set by EnterRegisterPanel and invoked by OnBackLoginClicked when it is not null.
        /// </summary>
        private Action BackLogin;
        /// <summary>
        /// Stays null while the placeholder option 0 is selected; OnAddBankNextClicked will not
        /// continue while it is null, and DoRegister reads its Id.
        /// </summary>
        private WithdrawalBankInfo selectedBank;
        /// <summary>
        /// Set by the Deposit and Enter buttons just before DoLobbyLogin, then read in
        /// ResolveLoginData when the reply arrives to choose the redirect URL.
        /// </summary>
        private bool isDeposit = false;
        private bool isPasswordVisible = false;
        private bool isConfirmPasswordVisible = false;

        /// <summary>
        /// Wires every button and the bank dropdown to their handlers, and subscribes to the
        /// "language-changed" event so the labels follow the language setting.
        /// </summary>
        private void Start()
        {
            BTN_PasswordVisibility.onClick.AddListener(OnPasswordVisibility);
            BTN_ConfirmPasswordVisibility.onClick.AddListener(OnConfirmPasswordVisibility);
            BTN_Next.onClick.AddListener(OnRegisterNextClicked);
            BTN_Login.onClick.AddListener(OnBackLoginClicked);
            BTN_Continue.onClick.AddListener(OnAddBankNextClicked);
            BTN_Back.onClick.AddListener(OnAddBankBackClicked);
            BTN_Deposit.onClick.AddListener(OnDepositClicked);
            BTN_Enter.onClick.AddListener(OnEnterClicked);
            DD_Banks.onValueChanged.AddListener(OnBankValueChanged);

            LobbyEventManager.Instance.RegisterUnityEvent("language-changed", OnLanguageSettingChanged);
        }

        /// <summary>
        /// Mirrors the subscription in Start by removing the "language-changed" handler with the
        /// same event name and method.
        /// </summary>
        private void OnDestroy()
        {
            BTN_Next.onClick.RemoveAllListeners();
            BTN_Login.onClick.RemoveAllListeners();
            BTN_Continue.onClick.RemoveAllListeners();
            BTN_Back.onClick.RemoveAllListeners();
            BTN_Deposit.onClick.RemoveAllListeners();
            BTN_Enter.onClick.RemoveAllListeners();
            DD_Banks.onValueChanged.RemoveAllListeners();

            LobbyEventManager.Instance.RemoveUnityEvent("language-changed", OnLanguageSettingChanged);
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Enter Register Panel
        /// </summary>
        public void EnterRegisterPanel(Action backLogin)
        {
            // Kept so the login button on any panel can return to the screen that opened
            // registration.
            BackLogin = backLogin;

            // Both forms are cleared so an earlier attempt leaves no text, nudges or revealed
            // passwords behind.
            ResetRegisterPanel();
            ResetAddBankPanel();
            // Only the register panel is faded in here; the add bank and done panels are not
            // touched.
            ShowPanel(CG_Register, null, null);
        }

        /// <summary>
        /// Setup banks dropdown
        /// </summary>
        protected void SetupBanks()
        {
            // Clearing first keeps a repeated call from appending a second placeholder and a
            // second copy of the bank list.
            DD_Banks.ClearOptions();

            DD_Banks.options.Add(new Dropdown.OptionData(
                LobbySettingManager.Instance.GetLanguageString() == "en-us" ? "- Select A Bank -" :
                LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? "- 选择一家银行 -" :
                LobbySettingManager.Instance.GetLanguageString() == "th-th" ? "- เลือกธนาคาร -" : "- Select A Bank -"));
            DD_Banks.value = 0;
            // The caption is set directly so the placeholder text shows at once, without waiting
            // for a redraw.
            DD_Banks.captionText.text = DD_Banks.options[0].text;

            for (int i = 0; i < LobbyPropertiesManager.Instance.withdrawalBanks.Count; i++)
            {
                // Each bank is listed by its Name.TH label, and OnLanguageSettingChanged rewrites
                // only option 0, so bank names keep this label in every language.
                DD_Banks.options.Add(new Dropdown.OptionData(LobbyPropertiesManager.Instance.withdrawalBanks[i].Name.TH));
            }

            // Ends the connection loading that OnRegisterNextClicked started before the bank list
            // was fetched.
            Singleton<LobbyLoadingManager>.Instance.HideConnectionLoading();

            // The bonus toggle is moved to its per-language x position only after the register
            // panel has faded out, just before the add bank panel appears.
            HidePanel(CG_Register, null, () =>
            {
                TG_Bonus.transform.localPosition = LobbySettingManager.Instance.GetLanguageString() == "en-us" ? new Vector3(65f, -185.3f, 0f) :
                    LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? new Vector3(-120f, -185.3f, 0f) :
                    LobbySettingManager.Instance.GetLanguageString() == "th-th" ? new Vector3(-100f, -185.3f, 0f) : new Vector3(65f, -185.3f, 0f);

                ShowPanel(CG_AddBank, null, null);
            });
        }

        /// <summary>
        /// Check is string is alpha numeric
        /// </summary>
        /// <param name="val"></param>
        protected bool IsAlphaNumeric(string val)
        {
            // The two lookaheads require at least one digit and at least one ASCII letter, and the
            // body allows only letters and digits. For example, "abc12345" passes, "abcdefgh"
            // fails because it has no digit, "abc_1234" fails because of the underscore, and an
            // empty string fails.
            return System.Text.RegularExpressions.Regex.Match(val, "^(?=.*[0-9])(?=.*[a-zA-Z])([a-zA-Z0-9]+)$").Success;
        }

        protected bool IsValidPhoneNumber(string val)
        {
            // Accepts 06, 08 or 09 followed by exactly eight digits. For example,
            // "0812345678" matches.
            return System.Text.RegularExpressions.Regex.Match(val, "^(06|08|09)([0-9]{8})$").Success;
        }

        /// <summary>
        /// Trigger when language setting changed
        /// </summary>
        protected void OnLanguageSettingChanged()
        {
            // An empty dropdown means SetupBanks has not run yet, so nothing is updated, including
            // the done texts and the toggle position.
            if(DD_Banks.options.Count <= 0)
            {
                return;
            }

            // Dropdown.OptionData is a reference type, so setting emptyOption.text changes the
            // placeholder stored in the options list.
            var emptyOption = DD_Banks.options[0];
            switch(LobbySettingManager.Instance.GetLanguageString())
            {
                case "en-us":
                    {
                        emptyOption.text = "- Select A Bank -";
                        // The done texts are rebuilt from the current input fields, which still
                        // hold the registered values because only EnterRegisterPanel clears them.
                        TXT_Username.text = "Username: " + IF_PhoneNumber.text;
                        TXT_Password.text = "Password: " + IF_Password.text;
                        break;
                    }
                case "zh-cn":
                    {
                        emptyOption.text = "- 选择一家银行 -";
                        TXT_Username.text = "用户名: " + IF_PhoneNumber.text;
                        TXT_Password.text = "密码: " + IF_Password.text;
                        break;
                    }
                case "th-th":
                    {
                        emptyOption.text = "- เลือกธนาคาร -";
                        TXT_Username.text = "ชื่อผู้ใช้: " + IF_PhoneNumber.text;
                        TXT_Password.text = "รหัสผ่าน: " + IF_Password.text;
                        break;
                    }
                // Any unlisted language falls back to the same English labels as "en-us".
                default:
                    {
                        emptyOption.text = "- Select A Bank -";
                        TXT_Username.text = "Username: " + IF_PhoneNumber.text;
                        TXT_Password.text = "Password: " + IF_Password.text;
                        break;
                    }
            }

            // The caption is rewritten only while the placeholder is selected; with a bank
            // selected, the caption keeps that bank's name.
            if(DD_Banks.value == 0)
            {
                DD_Banks.captionText.text = emptyOption.text;
            }

            // Uses the same per-language toggle offsets as SetupBanks and OnRegisterNextClicked,
            // so the toggle follows a language change while the panel is shown.
            TG_Bonus.transform.localPosition = LobbySettingManager.Instance.GetLanguageString() == "en-us" ? new Vector3(65f, -185.3f, 0f) :
                LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? new Vector3(-120f, -185.3f, 0f) :
                LobbySettingManager.Instance.GetLanguageString() == "th-th" ? new Vector3(-100f, -185.3f, 0f) : new Vector3(65f, -185.3f, 0f);
        }

        /*************************** Listeners ***************************/
        /// <summary>
        /// Switch password visibility
        /// </summary>
        protected void OnPasswordVisibility()
        {
            // Standard content type shows the plain text and Password masks it; ForceLabelUpdate
            // redraws the field so the change shows without further typing.
            isPasswordVisible = !isPasswordVisible;
            this.IF_Password.contentType = isPasswordVisible ? InputField.ContentType.Standard : InputField.ContentType.Password;
            this.IF_Password.ForceLabelUpdate();

            this.passwordVisibleObj.SetActive(isPasswordVisible);
            this.passwordInvisibleObj.SetActive(!isPasswordVisible);
        }

        /// <summary>
        /// Switch confirm password visibility
        /// </summary>
        protected void OnConfirmPasswordVisibility()
        {
            // Works the same way as OnPasswordVisibility, using the confirm field's own flag and
            // icons.
            isConfirmPasswordVisible = !isConfirmPasswordVisible;
            this.IF_ConfirmPassword.contentType = isConfirmPasswordVisible ? InputField.ContentType.Standard : InputField.ContentType.Password;
            this.IF_ConfirmPassword.ForceLabelUpdate();

            this.confirmPasswordVisibleObj.SetActive(isConfirmPasswordVisible);
            this.confirmPasswordInvisibleObj.SetActive(!isConfirmPasswordVisible);
        }

        /// <summary>
        /// Triggered when next button is clicked
        /// </summary>
        protected void OnRegisterNextClicked()
        {
            //Play sfx
            LobbyEventManager.Instance.DispatchEvent("button-clicked");
            // Clears earlier nudges so that only the field failing this check is marked.
            ResetRegisterNudgeAnim();

            //Username validation
            {
                // Checks run in the order phone number, password, confirmation, and the first
                // failure returns. For example, the password "abc123" has six characters, so it
                // shows popup 8004 and IsAlphaNumeric is never reached.
                if (string.IsNullOrEmpty(IF_PhoneNumber.text))
                {
                    Nudge_PhoneNumber.SetActive(true);
                    ShowErrorPopup(911408);
                    return;
                }

                if(!IsValidPhoneNumber(IF_PhoneNumber.text))
                {
                    Nudge_PhoneNumber.SetActive(true);
                    ShowErrorPopup(900403);
                    return;
                }
            }

            //Password validation
            {
                if (string.IsNullOrEmpty(IF_Password.text))
                {
                    Nudge_Password.SetActive(true);
                    ShowErrorPopup(911406);
                    return;
                }

                //8 to 20 characters only
                if (IF_Password.text.Length < 8 || IF_Password.text.Length > 20)
                {
                    Nudge_Password.SetActive(true);
                    ShowErrorPopup(8004);
                    return;
                }

                // The length check runs first, so this pattern is only applied to passwords of 8
                // to 20 characters.
                if (!IsAlphaNumeric(IF_Password.text))
                {
                    Nudge_Password.SetActive(true);
                    ShowErrorPopup(911407);
                    return;
                }
            }

            //Confirm password validation
            {
                if (string.IsNullOrEmpty(IF_ConfirmPassword.text))
                {
                    //Show empty confirm password nudge
                    Nudge_ConfirmPassword.SetActive(true);
                    ShowErrorPopup(8002);

                    return;
                }

                //8 to 20 characters only
                if (IF_ConfirmPassword.text.Length < 8 || IF_ConfirmPassword.text.Length > 20)
                {
                    Nudge_ConfirmPassword.SetActive(true);
                    ShowErrorPopup(8004);
                    return;
                }

                // string.Compare returns 0 when the texts match, so any other result means the
                // confirmation differs from the password.
                if (string.Compare(IF_Password.text, IF_ConfirmPassword.text) != 0)
                {
                    Nudge_ConfirmPassword.SetActive(true);
                    ShowErrorPopup(8003);
                    return;
                }
            }

            // A null bank list means it has not been fetched yet. The request is sent first, and
            // ResolveWithdrawalBankData then calls SetupBanks, which fills the dropdown and opens
            // the add bank panel. When the list is already cached but this screen's dropdown has no
            // options yet (the login scene was loaded again), SetupBanks fills it and opens the
            // panel; otherwise the panel switch happens here and the dropdown keeps its options.
            if (LobbyPropertiesManager.Instance.withdrawalBanks == null)
            {
                // The loading indicator stays up during the fetch; SetupBanks hides it on success,
                // and ResolveWithdrawalBankData hides it on failure.
                Singleton<LobbyLoadingManager>.Instance.ShowConnectionLoading();
                DoGetWithdrawalBank();
            }
            else if (DD_Banks.options.Count <= 0)
            {
                SetupBanks();
            }
            else
            {
                // Performs the same panel change as the end of SetupBanks but keeps the existing
                // options, so a bank chosen on an earlier pass stays selected.
                HidePanel(CG_Register, null, () =>
                {
                    TG_Bonus.transform.localPosition = LobbySettingManager.Instance.GetLanguageString() == "en-us" ? new Vector3(65f, -185.3f, 0f) :
                        LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? new Vector3(-120f, -185.3f, 0f) :
                        LobbySettingManager.Instance.GetLanguageString() == "th-th" ? new Vector3(-100f, -185.3f, 0f) : new Vector3(65f, -185.3f, 0f);

                    ShowPanel(CG_AddBank, null, null);
                });
            }
        }

        /// <summary>
        /// Trigger when login button clicked
        /// </summary>
        protected void OnBackLoginClicked()
        {
            // Every handler dispatches "button-clicked" first, which the existing comment in
            // OnRegisterNextClicked ties to the click sound.
            LobbyEventManager.Instance.DispatchEvent("button-clicked");

            // The three fades start together, and BackLogin runs at once without waiting for them
            // to finish.
            HidePanel(CG_Register, null, null);
            HidePanel(CG_AddBank, null, null);
            HidePanel(CG_Done, null, null);

            if (BackLogin != null)
            {
                BackLogin();
            }
        }

        /// <summary>
        /// Trigger when next button of add bank panel clicked
        /// </summary>
        protected void OnAddBankNextClicked()
        {
            LobbyEventManager.Instance.DispatchEvent("button-clicked");

            //Selected bank validation
            {
                // The bank is checked before the nudges are reset, so a missing bank returns with
                // a popup and leaves any earlier nudges showing.
                if (selectedBank == null)
                {
                    ShowErrorPopup(8001);
                    return;
                }
            }

            ResetAddBankNudgeAnim();
            // The three text checks do not return early, so every empty field gets its nudge and
            // no popup is shown. For example, a filled account number with both names empty marks
            // two fields and sends no request.
            bool isEmpty = false;

            //Account Number validation
            {
                if (string.IsNullOrEmpty(IF_AccountNumber.text))
                {
                    Nudge_AccountNumber.SetActive(true);
                    isEmpty = true;
                }
            }

            //First Name validation
            {
                if (string.IsNullOrEmpty(IF_FirstName.text))
                {
                    Nudge_FirstName.SetActive(true);
                    isEmpty = true;
                }
            }

            //Last Name validation
            {
                if (string.IsNullOrEmpty(IF_LastName.text))
                {
                    Nudge_LastName.SetActive(true);
                    isEmpty = true;
                }
            }

            //Prevent registration if one of the inputfield is empty
            if (isEmpty)
            {
                return;
            }

            //Call register
            Singleton<LobbyLoadingManager>.Instance.ShowConnectionLoading();
            // The connection loading started here is hidden by ResolveRegisterData, after the done
            // panel has faded in or at once on failure.
            DoRegister();
        }

        /// <summary>
        /// Triggre when back button of add bank panel clicked
        /// </summary>
        protected void OnAddBankBackClicked()
        {
            LobbyEventManager.Instance.DispatchEvent("button-clicked");

            // Going back keeps the text in both forms, so the user returns to the credentials they
            // entered.
            HidePanel(CG_AddBank, null, () =>
            {
                ShowPanel(CG_Register, null, null);
            });
        }

        /// <summary>
        /// Trigger when deposit button clicked
        /// </summary>
        protected void OnDepositClicked()
        {
            LobbyEventManager.Instance.DispatchEvent("button-clicked");
            // Deposit and Enter both log in with the credentials just registered; they differ only
            // in this flag, which ResolveLoginData reads.
            isDeposit = true;

            DoLobbyLogin();
        }

        /// <summary>
        /// Trigger when enter button clicked
        /// </summary>
        protected void OnEnterClicked()
        {
            LobbyEventManager.Instance.DispatchEvent("button-clicked");
            isDeposit = false;

            DoLobbyLogin();
        }

        /// <summary>
        /// Trigger when dropdown of banks changed value
        /// </summary>
        protected void OnBankValueChanged(int value)
        {
            LobbyEventManager.Instance.DispatchEvent("button-clicked");
            // Index 0 is the placeholder and gives null; any other index is shifted down by one
            // because SetupBanks put the placeholder first. For example, value 3 selects
            // withdrawalBanks[2].
            selectedBank = value > 0 ? LobbyPropertiesManager.Instance.withdrawalBanks[value - 1] : null;
        }

        /*************************** Utility ***************************/
        /// <summary>
        /// Show panel with fade in
        /// </summary>
        /// <param name="CG"></param>
        /// <param name="onComplete"></param>
        protected void ShowPanel(CanvasGroup CG, Action onStart, Action onComplete)
        {
            if(onStart != null)
            {
                onStart();
            }

            // Raycasts are blocked as soon as the fade begins, but the panel only becomes
            // interactable after the 0.3 second fade ends.
            CG.blocksRaycasts = true;

            // DOKill stops a fade that is still running on the same group without completing it,
            // so that fade's OnComplete callback does not run.
            CG.DOKill();
            CG.DOFade(1f, 0.3f).OnComplete(() =>
            {
                CG.interactable = true;

                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }

        /// <summary>
        /// Hide panel with fade out
        /// </summary>
        /// <param name="CG"></param>
        /// <param name="onComplete"></param>
        protected void HidePanel(CanvasGroup CG, Action onStart, Action onComplete)
        {
            if(onStart != null)
            {
                onStart();
            }

            // This is the reverse of ShowPanel: input stops at once, while raycasts stay blocked
            // until the fade ends. Chaining ShowPanel in onComplete gives a hide followed by a
            // show, about 0.6 seconds in all.
            CG.interactable = false;

            CG.DOKill();
            CG.DOFade(0f, 0.3f).OnComplete(() =>
            {
                CG.blocksRaycasts = false;

                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }

        /// <summary>
        /// Show error popup
        /// </summary>
        /// <param name="errorCode"></param>
        protected void ShowErrorPopup(int errorCode)
        {
            // An unknown code uses the details stored under 500, but the popup still shows the
            // original code in its second argument.
            ErrorDetails errorDetail = LobbyPropertiesManager.Instance.GetErrorDetail(errorCode) ?? LobbyPropertiesManager.Instance.GetErrorDetail(500);

            // The title and message are chosen by the language string and fall back to English;
            // the popup has a single "OK" button with no callback.
            Singleton<LobbyPopupManager>.Instance.TriggerPopupPanel(PopupType.ERROR,
                LobbySettingManager.Instance.GetLanguageString() == "en-us" ? errorDetail.title.en :
                LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? errorDetail.title.zh :
                LobbySettingManager.Instance.GetLanguageString() == "th-th" ? errorDetail.title.th : errorDetail.title.en,

                errorCode.ToString(),

                LobbySettingManager.Instance.GetLanguageString() == "en-us" ? errorDetail.message.en :
                LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? errorDetail.message.zh :
                LobbySettingManager.Instance.GetLanguageString() == "th-th" ? errorDetail.message.th : errorDetail.message.en,

                "OK", null);
        }

        /*************************** Helper ***************************/
        /// <summary>
        /// Reset register panel
        /// </summary>
        protected void ResetRegisterPanel()
        {
            // Clears the credential text and puts both password fields back into masked mode with
            // matching icons and no nudges.
            IF_PhoneNumber.text = string.Empty;
            IF_Password.text = string.Empty;
            IF_ConfirmPassword.text = string.Empty;

            isPasswordVisible = false;
            this.IF_Password.contentType = isPasswordVisible ? InputField.ContentType.Standard : InputField.ContentType.Password;
            this.IF_Password.ForceLabelUpdate();

            isConfirmPasswordVisible = false;
            this.IF_ConfirmPassword.contentType = isConfirmPasswordVisible ? InputField.ContentType.Standard : InputField.ContentType.Password;
            this.IF_ConfirmPassword.ForceLabelUpdate();

            passwordVisibleObj.SetActive(isPasswordVisible);
            passwordInvisibleObj.SetActive(!isPasswordVisible);

            confirmPasswordVisibleObj.SetActive(isPasswordVisible);
            confirmPasswordInvisibleObj.SetActive(!isPasswordVisible);

            ResetRegisterNudgeAnim();
        }

        /// <summary>
        /// Reset Add bank panel
        /// </summary>
        protected void ResetAddBankPanel()
        {
            // Only the text fields and nudges are reset; the dropdown, selectedBank and the bonus
            // toggle keep their state.
            IF_AccountNumber.text = string.Empty;
            IF_FirstName.text = string.Empty;
            IF_LastName.text = string.Empty;

            ResetAddBankNudgeAnim();
        }

        /// <summary>
        /// Reset register panel input nudge animation
        /// </summary>
        protected void ResetRegisterNudgeAnim()
        {
            Nudge_PhoneNumber.SetActive(false);
            Nudge_Password.SetActive(false);
            Nudge_ConfirmPassword.SetActive(false);
        }

        /// <summary>
        /// Reset add bank panel input nudge animation
        /// </summary>
        protected void ResetAddBankNudgeAnim()
        {
            Nudge_AccountNumber.SetActive(false);
            Nudge_FirstName.SetActive(false);
            Nudge_LastName.SetActive(false);
        }


        /*************************** API ***************************/
        /// <summary>
        /// Do login for deposit/enter
        /// </summary>
        protected void DoLobbyLogin()
        {
            // On failure ResolveLoginData hides this indicator; on success it switches to the full
            // loading screen before moving to the lobby.
            Singleton<LobbyLoadingManager>.Instance.ShowConnectionLoading();

            LobbyLoginRequest request = new LobbyLoginRequest();
            // Logs in with the phone number and password that were just registered, read straight
            // from the register input fields.
            request.LoginId = IF_PhoneNumber.text;
            request.Password = IF_Password.text;
            request.ClientType = LobbyPropertiesManager.Instance.clientType;
            request.AppKey = "YOUR_APP_KEY";

            // Passing this as the resolver sends the reply to OnDataReceived, which routes it to
            // ResolveLoginData.
            LobbyServiceManager.Instance.DoConnection(LobbyServiceAPI.LobbyLogin, BestHTTP.HTTPMethods.Post, this, true, request);
        }

        /// <summary>
        /// Do register
        /// </summary>
        protected void DoRegister()
        {
            LobbyRegisterRequest request = new LobbyRegisterRequest();
            request.LoginId = IF_PhoneNumber.text;
            request.Password = IF_Password.text;
            // selectedBank cannot be null here because OnAddBankNextClicked returns before calling
            // DoRegister when no bank is selected.
            request.BankId = selectedBank.Id;
            request.BankAccNo = IF_AccountNumber.text;
            request.FirstName = new NameInfo(null, IF_FirstName.text);
            request.LastName = new NameInfo(null, IF_LastName.text);
            // The bonus flag is read from the toggle at the moment of the request.
            request.IsBonus = TG_Bonus.isOn;

            LobbyServiceManager.Instance.DoConnection(LobbyServiceAPI.Register, BestHTTP.HTTPMethods.Post, this, true, request);
        }

        /// <summary>
        /// Do Get Withdrawal Bank
        /// </summary>
        protected void DoGetWithdrawalBank()
        {
            // A GET request with no body; its reply is handled by ResolveWithdrawalBankData.
            LobbyServiceManager.Instance.DoConnection(LobbyServiceAPI.GetWithdrawalBank, BestHTTP.HTTPMethods.Get, this, true, null);
        }

        /*************************** Interface ***************************/
        public void OnDataReceived(LobbyServiceAPI _serviceType, object _response, out bool _resolveResult)
        {
            // Each API type is sent to its own resolve method, and any other type reports false in
            // _resolveResult.
            switch (_serviceType)
            {
                case LobbyServiceAPI.LobbyLogin:
                    {
                        _resolveResult = this.ResolveLoginData(_response);
                        break;
                    }
                case LobbyServiceAPI.GetWithdrawalBank:
                    {
                        _resolveResult = this.ResolveWithdrawalBankData(_response);
                        break;
                    }
                case LobbyServiceAPI.Register:
                    {
                        _resolveResult = this.ResolveRegisterData(_response);
                        break;
                    }
                default:
                    {
                        _resolveResult = false;
                        break;
                    }
            }
        }

        /// <summary>
        /// Resolve login data 
        /// </summary>
        /// <param name="_response"></param>
        private bool ResolveLoginData(object _response)
        {
            // The reply is turned into a string and parsed as JSON before its Status is checked.
            LobbyLoginResponse loginResponse = JsonUtility.FromJson<LobbyLoginResponse>(_response.ToString());
            if (loginResponse != null)
            {
                if (loginResponse.Status == 200 /* Success */)
                {
                    // On success the credentials and the full response are stored in the shared
                    // LobbyPropertiesManager state before the scene change.
                    LobbyPropertiesManager.Instance.playerLoginInfo = new PlayerLoginInfo(IF_PhoneNumber.text, IF_Password.text);
                    LobbyPropertiesManager.Instance.lobbyLoginResponse = loginResponse;
                    // When isDeposit is true, the literal "&ea=1" is appended to the returned Url;
                    // otherwise the Url is used unchanged.
                    LobbyPropertiesManager.Instance.RedirectURL = LobbyPropertiesManager.Instance.lobbyLoginResponse.Url + (isDeposit ? "&ea=1" : string.Empty);
                    LobbyPropertiesManager.Instance.isLogin = true;

                    Singleton<LobbyLoadingManager>.Instance.ShowLoading(false, false, null);
                    Singleton<LobbySceneManager>.Instance.GoToLobby(null);

                    return true;
                }
                else
                {
                    Singleton<LobbyLoadingManager>.Instance.HideConnectionLoading();
                    // A non-200 status is shown as the popup code, and ShowErrorPopup falls back
                    // to the 500 details if that status has no entry.
                    this.ShowErrorPopup(loginResponse.Status);

                    Debug.LogError("<color=red>{LobbyLoginController} Login Failed");

                    return false;
                }
            }
            else
            {
                Singleton<LobbyLoadingManager>.Instance.HideConnectionLoading();
                this.ShowErrorPopup(500);

                Debug.LogError("<color=red>{LobbyLoginController} Failed to request lobby login");

                return false;
            }
        }

        /// <summary>
        /// Resolve withdrawal bank status
        /// </summary>
        /// <param name="_response"></param>
        protected bool ResolveWithdrawalBankData(object _response)
        {
            GetWithdrawalBankResponse bankResponse = JsonUtility.FromJson<GetWithdrawalBankResponse>(_response.ToString());
            if (bankResponse != null)
            {
                if (bankResponse.Status == 200 /* Success */)
                {
                    // The list is cached in LobbyPropertiesManager, so later passes through
                    // OnRegisterNextClicked skip the fetch.
                    LobbyPropertiesManager.Instance.withdrawalBanks = bankResponse.Bank;

                    // SetupBanks also ends the loading state and opens the add bank panel, so
                    // nothing else is needed on success.
                    SetupBanks();

                    return true;
                }
                else
                {
                    Singleton<LobbyLoadingManager>.Instance.HideConnectionLoading();
                    this.ShowErrorPopup(bankResponse.Status);

                    Debug.LogError("<color=red>{LobbyLoginController} Failed to get withdrawal banks");

                    return false;
                }
            }
            else
            {
                Singleton<LobbyLoadingManager>.Instance.HideConnectionLoading();
                this.ShowErrorPopup(500);

                Debug.LogError("<color=red>{LobbyLoginController} Failed to get withdrawal banks");

                return false;
            }
        }

        /// <summary>
        /// Resolve register data response
        /// </summary>
        /// <param name="_response"></param>
        protected bool ResolveRegisterData(object _response)
        {
            BaseResponse registerResponse = JsonUtility.FromJson<BaseResponse>(_response.ToString());
            if (registerResponse != null)
            {
                if (registerResponse.Status == 200 /* Success */)
                {
                    // The labels are chosen the same way as in OnLanguageSettingChanged, so the
                    // done texts match whether they are built here or rebuilt later.
                    string word1 = LobbySettingManager.Instance.GetLanguageString() == "en-us" ? "Username" :
                        LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? "用户名" :
                        LobbySettingManager.Instance.GetLanguageString() == "th-th" ? "ชื่อผู้ใช้" : "Username";

                    string word2 = LobbySettingManager.Instance.GetLanguageString() == "en-us" ? "Password" :
                        LobbySettingManager.Instance.GetLanguageString() == "zh-cn" ? "密码" :
                        LobbySettingManager.Instance.GetLanguageString() == "th-th" ? "รหัสผ่าน" : "Password";

                    TXT_Username.text = word1 + ": " + IF_PhoneNumber.text;
                    TXT_Password.text = word2 + ": " + IF_Password.text;

                    // The add bank panel fades out, then the done panel fades in, and the loading
                    // indicator is hidden only after both fades have finished.
                    HidePanel(CG_AddBank, null, () =>
                    {
                        ShowPanel(CG_Done, null, null);

                        Singleton<LobbyLoadingManager>.Instance.HideConnectionLoading();
                    });

                    return true;
                }
                else
                {
                    // On failure the loading indicator is hidden at once and the add bank panel
                    // stays open, so the user can correct the details and try again.
                    Singleton<LobbyLoadingManager>.Instance.HideConnectionLoading();
                    this.ShowErrorPopup(registerResponse.Status);

                    Debug.LogError("<color=red>{LobbyLoginController} Failed to resgiter account");

                    return false;
                }
            }
            else
            {
                Singleton<LobbyLoadingManager>.Instance.HideConnectionLoading();
                this.ShowErrorPopup(500);

                Debug.LogError("<color=red>{LobbyLoginController} Failed to register account");

                return false;
            }
        }
    }
}
