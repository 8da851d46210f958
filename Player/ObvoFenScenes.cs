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
            Engine.RegisterScene("epic-start", BuildStart);
            Engine.RegisterScene("epic-login", BuildLogin);
            Engine.RegisterScene("epic-webview-lobby", BuildWebviewLobby);
            Engine.RegisterScene("epic-webview-game", BuildWebviewGame);
            SampleScenes.RegisterGame();
        }

        static void BuildStart()
        {
            var prefabs = PrefabHolder();

            // The core object holds the persistent managers; games find their helper by its tag.
            var core = Add("Core");
            core.tag = "GameMetadata";
            Wire(core.AddComponent<LobbyCoreManager>());
            Wire(core.AddComponent<LobbyP8GameManager>());
            Wire(core.AddComponent<LobbySceneManager>());
            Wire(core.AddComponent<LobbyStreamContentManager>());
            core.AddComponent<AudioSource>();
            Wire(core.AddComponent<ButtonSfxController>()).sfxButtonClick = Clip("button-click", 0.2f);

            var popups = Wire(core.AddComponent<LobbyPopupManager>());
            popups.parent = Add("PopupLayer", core.transform).transform;
            popups.popupPrefab = Prefab("PopupPanel", prefabs);
            popups.popupPrefab.AddComponent<CanvasGroup>();
            Wire(popups.popupPrefab.AddComponent<PopupPanelController>());

            var loading = core.AddComponent<LobbyLoadingManager>();
            loading.defaultHorizontalTexture = new Texture2D(16, 9);
            loading.defaultVerticalTexture = new Texture2D(9, 16);
            loading.CG_NetworkLoading = new List<CanvasGroup>();
            loading.loadingPages = new List<LoadingPageComponent>();
            foreach (var orientation in new[] { "Landscape", "Portrait" })
            {
                var network = Add("NetworkLoading" + orientation, core.transform).AddComponent<CanvasGroup>();
                network.alpha = 0;
                Add<LoadingRotater>("Spinner", network.transform);
                loading.CG_NetworkLoading.Add(network);

                var page = new LoadingPageComponent();
                page.CG_Loading = Add("LoadingPage" + orientation, core.transform).AddComponent<CanvasGroup>();
                page.CG_Loading.alpha = 0;
                WireFields(page, page.CG_Loading.transform);
                page.CG_Confirmation.alpha = 0;
                loading.loadingPages.Add(page);
            }

            var view = Wire(core.AddComponent<LobbyViewController>());
            view.designResolution = new Vector2(1920, 1080);

            var canvas = Add("StartCanvas");
            var start = Add<LobbyStartController>("Start", canvas.transform);
            start.CG_Splash.alpha = 0;
            Add<SM_RotateManager>("Logo", canvas.transform);
            Add<ResizeHandler>("SafeArea", canvas.transform);
        }

        static void BuildLogin()
        {
            var canvas = Add("LoginCanvas");
            var loginObj = Add("Login", canvas.transform);
            var login = loginObj.AddComponent<LobbyLoginController>();
            login.CG_Login = loginObj.AddComponent<CanvasGroup>();
            login.registerControl = Add<LobbyRegisterController>("Register", canvas.transform);
            Wire(login);
            Options(login.DROPDOWN_Language, "English", "中文", "ไทย", "Tiếng Việt");
            login.registerControl.CG_Register.alpha = 0;
            login.registerControl.CG_AddBank.alpha = 0;
            login.registerControl.CG_Done.alpha = 0;
            login.CG_Login.alpha = 0;

            var title = Add("Title", loginObj.transform).AddComponent<Text>();
            var localize = title.gameObject.AddComponent<UITextLocalize>();
            localize.en_string = "LOGIN";
            localize.zh_string = "登录";
            localize.th_string = "เข้าสู่ระบบ";

            var logo = Add("Logo", loginObj.transform).AddComponent<UISpriteLocalize>();
            logo.def_en_sprite = Sprite("logo-en");
            logo.def_zh_sprite = Sprite("logo-zh");
            logo.def_th_sprite = Sprite("logo-th");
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
            Add<GameWebviewManager>("Game", Add("GameCanvas").transform);
        }
    }
}
