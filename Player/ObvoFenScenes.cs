/*
 * Builds the lobby app's four scenes from code. Each builder creates objects, adds the lobby
 * components, and then hands them to Wire or WireFields, which fill every still-empty inspector
 * field with a child object named after that field. The builder then adjusts the children it
 * needs, mostly by hiding panels through CanvasGroup alpha 0. The typed `show` and `tap` commands
 * read that alpha to decide what a player sees. Fields assigned before Wire are left alone, and
 * fields assigned after it override what Wire made, so the order of assignments around each Wire
 * call matters.
 */
using System.Collections.Generic;
using ObvoFen;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneKit;

namespace Player
{
    /// <summary>
    /// The lobby app's scenes: epic-start (with the persistent managers), epic-login,
    /// epic-webview-lobby and epic-webview-game.
    /// </summary>
    public static class ObvoFenScenes
    {
        public static void Register()
        {
            // Registering the sample game and fish scenes as well lets the lobby load any of those
            // scenes by name once this program runs.
            Engine.RegisterScene("epic-start", BuildStart);
            Engine.RegisterScene("epic-login", BuildLogin);
            Engine.RegisterScene("epic-webview-lobby", BuildWebviewLobby);
            Engine.RegisterScene("epic-webview-game", BuildWebviewGame);
            SampleScenes.RegisterGame();
            FishScenes.Register();
        }

        static void BuildStart()
        {
            // The holder is inactive and survives scene loads, so the popup prefab under it stays
            // dormant and available after epic-start is gone.
            var prefabs = PrefabHolder();

            // The core object holds the persistent managers; games find their helper by its tag.
            var core = Add("Core");
            core.tag = "GameMetadata";
            // Each Wire call fills that manager's empty fields with new children of Core, named
            // after the fields.
            Wire(core.AddComponent<LobbyCoreManager>());
            Wire(core.AddComponent<LobbyP8GameManager>());
            Wire(core.AddComponent<LobbySceneManager>());
            Wire(core.AddComponent<LobbyStreamContentManager>());
            core.AddComponent<AudioSource>();
            // Wire returns the component it was given, so the click sound is set on the wired
            // controller; the clip is a silent 0.2-second placeholder.
            Wire(core.AddComponent<ButtonSfxController>()).sfxButtonClick = Clip("button-click", 0.2f);

            var popups = Wire(core.AddComponent<LobbyPopupManager>());
            // This is set after Wire, so it replaces whatever the field held with the PopupLayer
            // object.
            popups.parent = Add("PopupLayer", core.transform).transform;
            popups.popupPrefab = Prefab("PopupPanel", prefabs);
            popups.popupPrefab.AddComponent<RectTransform>();
            // Alpha 0 makes the prefab, and every copy made from it, count as hidden until
            // something fades it in.
            popups.popupPrefab.AddComponent<CanvasGroup>().alpha = 0;
            // The button's label sits on the button, so `show` names it after the button.
            Wire(popups.popupPrefab.AddComponent<PopupPanelController>()).btnOkay.gameObject.AddComponent<Text>();

            // This component is not wired, so it gets only the fields set by hand below.
            var loading = core.AddComponent<LobbyLoadingManager>();
            loading.defaultHorizontalTexture = new Texture2D(16, 9);
            loading.defaultVerticalTexture = new Texture2D(9, 16);
            loading.CG_NetworkLoading = new List<CanvasGroup>();
            loading.loadingPages = new List<LoadingPageComponent>();
            // One network overlay and one loading page per orientation, added in this order, so
            // index 0 is landscape and index 1 is portrait in both lists.
            foreach (var orientation in new[] { "Landscape", "Portrait" })
            {
                var network = Add("NetworkLoading" + orientation, core.transform).AddComponent<CanvasGroup>();
                network.alpha = 0;
                Add<LoadingRotater>("Spinner", network.transform);
                loading.CG_NetworkLoading.Add(network);

                var page = new LoadingPageComponent();
                page.CG_Loading = Add("LoadingPage" + orientation, core.transform).AddComponent<CanvasGroup>();
                page.CG_Loading.alpha = 0;
                // The page is a plain data object, so WireFields fills its fields with children of
                // the page's own CanvasGroup rather than of Core.
                WireFields(page, page.CG_Loading.transform);
                page.CG_Confirmation.alpha = 0;
                // Moving the two buttons under the confirmation group makes them fade with it, so
                // they count as hidden while its alpha is 0.
                page.btnBackLobby.transform.SetParent(page.CG_Confirmation.transform, false);
                page.btnNo.transform.SetParent(page.CG_Confirmation.transform, false);
                // Inactive objects are skipped by SceneKit.Find, so the `tap` command cannot reach
                // the cancel button.
                page.btnCancel.gameObject.SetActive(false);
                loading.loadingPages.Add(page);
            }

            var view = Wire(core.AddComponent<LobbyViewController>());
            view.designResolution = new Vector2(1920, 1080);

            var canvas = Add("StartCanvas");
            // Add<T> wires the controller, which creates CG_Splash and updateController as
            // children before they are used below.
            var start = Add<LobbyStartController>("Start", canvas.transform);
            start.CG_Splash.alpha = 0;
            // The update download panel stays hidden, its install button off, until an update runs.
            start.updateController.GetComponentInChildren<CanvasGroup>().alpha = 0;
            start.updateController.GetComponentInChildren<Button>().gameObject.SetActive(false);
            Add<SM_RotateManager>("Logo", canvas.transform);
            Add<ResizeHandler>("SafeArea", canvas.transform);
        }

        static void BuildLogin()
        {
            var canvas = Add("LoginCanvas");
            var loginObj = Add("Login", canvas.transform);
            var login = loginObj.AddComponent<LobbyLoginController>();
            // CG_Login and registerControl are assigned before Wire(login), so Wire skips them and
            // does not create duplicates.
            login.CG_Login = loginObj.AddComponent<CanvasGroup>();
            var register = login.registerControl = Add<LobbyRegisterController>("Register", canvas.transform);
            Wire(login);
            // This replaces the dropdown's options, so `pick DROPDOWN_Language 1` selects the
            // second entry.
            Options(login.DROPDOWN_Language, "English", "中文", "ไทย", "Tiếng Việt");
            login.CG_Login.alpha = 0;
            login.visibleObj.AddComponent<Image>().sprite = Sprite("eye-open");
            login.invisibleObj.AddComponent<Image>().sprite = Sprite("eye-closed");

            // The register screen's three panels, each holding its own inputs and buttons.
            Panel(register.CG_Register, register.IF_PhoneNumber, register.IF_Password, register.IF_ConfirmPassword,
                register.Nudge_PhoneNumber, register.Nudge_Password, register.Nudge_ConfirmPassword,
                register.passwordVisibleObj, register.passwordInvisibleObj, register.confirmPasswordVisibleObj, register.confirmPasswordInvisibleObj,
                register.BTN_PasswordVisibility, register.BTN_ConfirmPasswordVisibility, register.BTN_Next, register.BTN_Login);
            // The bank panel takes the bank-details inputs, their nudges, the back and continue
            // buttons, the bonus toggle and the bank dropdown.
            Panel(register.CG_AddBank, register.IF_AccountNumber, register.IF_FirstName, register.IF_LastName,
                register.Nudge_AccountNumber, register.Nudge_FirstName, register.Nudge_LastName,
                register.BTN_Back, register.BTN_Continue, register.TG_Bonus, register.DD_Banks);
            // The done panel holds only components, so its parts are moved under it but get no
            // image.
            Panel(register.CG_Done, register.TXT_Username, register.TXT_Password, register.BTN_Deposit, register.BTN_Enter);

            var title = Add("Title", loginObj.transform).AddComponent<Text>();
            // The localizer holds an English, a Chinese and a Thai title; the dropdown offers a
            // fourth language that has no string here.
            var localize = title.gameObject.AddComponent<UITextLocalize>();
            localize.en_string = "LOGIN";
            localize.zh_string = "登录";
            localize.th_string = "เข้าสู่ระบบ";

            var logo = Add("Logo", loginObj.transform).AddComponent<UISpriteLocalize>();
            logo.def_en_sprite = Sprite("logo-en");
            logo.def_zh_sprite = Sprite("logo-zh");
            logo.def_th_sprite = Sprite("logo-th");
        }

        // Moves a panel's parts under it (hidden, as the panel starts); nudges and eye icons are images.
        static void Panel(CanvasGroup panel, params Object[] parts)
        {
            panel.alpha = 0;
            foreach (var part in parts)
            {
                if (part is GameObject icon)
                {
                    // The icon is chosen by field name: "Nudge_Password" gets "nudge",
                    // "passwordInvisibleObj" gets "eye-closed", and any other GameObject gets
                    // "eye-open".
                    icon.AddComponent<Image>().sprite = Sprite(icon.name.StartsWith("Nudge") ? "nudge" : icon.name.Contains("Invisible") ? "eye-closed" : "eye-open");
                }
                (part as GameObject ?? ((Component)part).gameObject).transform.SetParent(panel.transform, false);
            }
        }

        static void BuildWebviewLobby()
        {
            var canvas = Add("LobbyCanvas");
            canvas.AddComponent<AudioSource>();
            canvas.AddComponent<LobbyAudioManager>();
            Add<LobbyWebviewManager>("Lobby", canvas.transform);
        }

        static void BuildWebviewGame()
        {
            // The GameWebviewManager object is named "Game" and placed under a canvas of its own.
            Add<GameWebviewManager>("Game", Add("GameCanvas").transform);
        }
    }
}
