using SampleP8Lobby;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneKit;

namespace Player
{
    /// <summary>
    /// The sample lobby program (login-scene) and the sample game's scene.
    /// </summary>
    public static class SampleScenes
    {
        public static void Register()
        {
            Engine.RegisterScene("login-scene", BuildLogin);
            RegisterGame();
            FishScenes.Register();
        }

        /// <summary>
        /// The sample game's scene, as a game bundle or the sample lobby's build would bring it.
        /// </summary>
        public static void RegisterGame()
        {
            Engine.RegisterScene("SampleGame", BuildGame);
        }

        static void BuildLogin()
        {
            var lobbyObj = Add("SampleLobby");
            lobbyObj.tag = "GameMetadata";
            var lobby = lobbyObj.AddComponent<SampleLobbyManager>();
            // 9999 is a game the lobby service does not know (it answers 4002).
            foreach (var code in new[] { "1009", "1011", "9999" })
            {
                lobby.gameInfo.Add(new GameInfo { GameCode = code, GameSceneName = "SampleGame" });
            }
            lobby.gameInfo.Add(new GameInfo { GameCode = "1005", GameSceneName = "Fish5" });
            lobby.gameInfo.Add(new GameInfo { GameCode = "1010", GameSceneName = "Fish10" });
            Wire(lobby);
            var login = Add<Button>("btnLogin", lobbyObj.transform);
            login.onClick.AddListener(lobby.OnLoginButtonClicked);
        }

        static void BuildGame()
        {
            Add<SampleGameImpl>("Game");
        }
    }
}
