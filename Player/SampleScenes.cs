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
            lobby.gameInfo.Add(new GameInfo { GameCode = "1009", GameSceneName = "SampleGame" });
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
