using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using OneSDK.StarterPack;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SampleP8Lobby
{
    /// <summary>
    /// Lobby object kept across scenes. It signs in, gets a game ticket and loads the game scene.
    /// It then serves the game's IGameHelper calls with settings.
    /// </summary>
    public class SampleLobbyManager : MonoBehaviour, IGameHelper
    {
        // Other enviroment may add here first, don't remove old 
        public GameEnviroment enviroment = GameEnviroment.UAT;

        // Which game referred to this SDK
        public AppType appType = AppType.THAI_AGENT;

        // The login id and password required to call lobby
        public InputField playerid;
        public InputField password;

        // Support Game ID that you can login
        public List<GameInfo> gameInfo = new List<GameInfo>();
        public Dropdown selectGame;

        // Login Response from Lobby, will use it to call lobby endgame api.
        private LobbyLoginResponse loginResponse;

        // UI Status Text
        public Text txtStatus;

        // 0 : English
        // 1 : Chinese
        public int languageCode = 0;

        private LobbyGameLoginResponse gameLoginResponse;

        private string lobbyScene = "login-scene";

        private string lobbyServiceUrl = string.Empty;
        private string lobbyLoginUrl = "MobileLobby/Login";
        private string lobbyGameLoginUrl = "MobileLobby/GameLogin";

        // Default player platform
        private int clientType = 2;

        // Application Key provided from Lobby
        // Which referred to currently your app
        private string appKey = "obvofen";

        // Default flag display
        // true  : using fullscreen
        // false : using windowed
        private bool isFullScreen = true;

        // Show current game session 
        private IGame currentGameSession = null;

        // An UUID provided from Lobby GameLogin API
        private string gameTicket = string.Empty;

        // Currently selected game id
        private string currentGameId = string.Empty;

        // Game session re load;
        private bool isReloadScene = false;

        // SampleLobby instance
        private SampleLobbyManager mInstance = null;

        //
        // Lobby BGM volume
        //
        // 0 - 1 : Sound
        // 0 : Sound Off
        public float musicVolume = 1f;

        //
        // Lobby SFX Volume
        //
        // 0 - 1 : Sound
        // 0 : Sound Off
        public float sfxVolume = 1f;

        void Awake()
        {
            // Awake runs again whenever the login scene reloads. The count includes this copy, so
            // more than one means an earlier manager survived the load.
            SampleLobbyManager[] managers = FindObjectsOfType(typeof(SampleLobbyManager)) as SampleLobbyManager[];

            if (managers.Length > 1)
            {
                // The return stops this copy from adding the dropdown options a second time.
                Destroy(gameObject);
                return;
            }

            mInstance = this;
            // Kept alive so the loaded game scene can still call Init and the getters on it.
            DontDestroyOnLoad(mInstance.gameObject);

            ResolveClientType();

            // Register support game
            List<string> temp = new List<string>();
            // Dropdown index equals gameInfo index. Login, game login and scene load all read
            // gameInfo[selectGame.value], so keep both lists in the same order.
            gameInfo.ForEach(info => temp.Add(info.GameSceneName));
            selectGame.AddOptions(temp);
        }

        void Start()
        {
            // Basic lobby initialize here
            switch (this.appType)
            {
                // An unknown appType only logs, and appKey keeps its field default "obvofen".
                case AppType.THAI_AGENT:
                appKey = "obvofen";
                break;

                case AppType.MALAYSIA_CASH:
                appKey = "obvofenc";
                break;

                default:
                Debug.LogError("Invalid app type: " + this.appType);
                break;
            }

            // An unknown environment leaves lobbyServiceUrl empty. Request URIs would then hold
            // only the relative path.
            switch(this.enviroment)
            {
                case GameEnviroment.UAT:
                // Keep the trailing slash, because the API paths are appended by plain
                // concatenation.
                lobbyServiceUrl = "https://uat.lobby-service.example/";
                break;

                case GameEnviroment.PROD:
                lobbyServiceUrl = "https://prod.lobby-service.example/";
                break;

                default:
                Debug.LogError("Invalid enviroment: " + this.enviroment);
                break;
            }
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        protected void ResolveClientType()
        {
            // Currently only support:
            // 2 : Web
            clientType = 2;
        }

        /// <summary>
        /// Performs the on login button clicked action.
        /// </summary>
        public void OnLoginButtonClicked()
        {
            // With an empty id or password no request is sent and the status text stays unchanged.
            if (string.IsNullOrEmpty(playerid.text) || string.IsNullOrEmpty(password.text))
            {
                Debug.LogError("{Login} Login Failed !\n Cannot provide null player id or password");
                return;
            }

            // Stored at click time so GetGameIdFromLobby reports the game picked for this login.
            currentGameId = gameInfo[selectGame.value].GameCode;

            // Do lobby login
            DoLobbyLogin();
        }

        private void DoLobbyLogin()
        {
            txtStatus.text = "Prepare to login";

            // Create request params
            LobbyLoginRequest rqArgs = new LobbyLoginRequest();
            rqArgs.LoginId = playerid.text;
            rqArgs.Password = password.text;
            rqArgs.ClientType = clientType;
            rqArgs.AppKey = appKey;

            HTTPRequest rq = new HTTPRequest(new Uri(lobbyServiceUrl + lobbyLoginUrl), HTTPMethods.Post, OnLobbyLoginCompleted);
            rq.Tag = "lobby-login";
            // Both the connect and the overall timeout are 10 seconds.
            rq.Timeout = TimeSpan.FromSeconds(10);
            rq.ConnectTimeout = TimeSpan.FromSeconds(10);
            rq.Priority = 1;

            // The body and JSON header are attached only when the method is POST, as set just
            // above.
            if (rq.MethodType == HTTPMethods.Post)
            {
                rq.SetHeader("Content-Type", "application/json; charset=UTF-8");
                Debug.Log("Lobby login request: " + rqArgs.LoginId);
                rq.RawData = System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(rqArgs));
            }
            rq.Send();

            txtStatus.text = "Sending login request";
        }

        private void DoGameLogin()
        {
            txtStatus.text = "Prepare to game login";

            // Create request params
            LobbyGameLoginRequest rqArgs = new LobbyGameLoginRequest();
            // loginResponse is set here, because this runs only from the status 200 branch of the
            // lobby login.
            rqArgs.Token = loginResponse.Token;
            rqArgs.Game = gameInfo[selectGame.value].GameCode; //Make sure you have add game ID to Dropdown    
            // languageCode 0 sends "en-us", every other value "zh-cn".
            rqArgs.Language = (languageCode == 0 ? "en-us" : "zh-cn");
            rqArgs.TargetPlatform = (int) TARGET_PLATFORM.BROWSER;

            HTTPRequest rq = new HTTPRequest(new Uri(lobbyServiceUrl + lobbyGameLoginUrl), HTTPMethods.Post, OnLobbyGameLoginCompleted);
            rq.Tag = "lobby-game-login";
            rq.Timeout = TimeSpan.FromSeconds(10);
            rq.ConnectTimeout = TimeSpan.FromSeconds(10);
            rq.Priority = 1;

            if (rq.MethodType == HTTPMethods.Post)
            {
                rq.SetHeader("Content-Type", "application/json; charset=UTF-8");
                Debug.Log("Lobby game login request: " + rqArgs.Game);
                rq.RawData = System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(rqArgs));
            }
            rq.Send();   

            txtStatus.text = "Sending game login request";
        }

        /// <summary>
        /// Raises the lobby login completed event.
        /// </summary>
        /// <param name="originalRequest">Original request.</param>
        /// <param name="response">Response.</param>
        private void OnLobbyLoginCompleted(HTTPRequest originalRequest, HTTPResponse response)
        {
            // A failed request ends the flow here, and the player has to press login again.
            if (response == null || !response.IsSuccess)
            {
                txtStatus.text = "Lobby Login Error";
                Debug.LogError("<color=red>{ERROR}" +
                               "Lobby Service Request Tag: " + originalRequest.Tag +
                               " Failed: " +
                               (response != null ? response.StatusCode : -1) + "(" +
                               (response != null ? response.Message : "no response") + ")</color>");

                return;
            }

            txtStatus.text = "Lobby Login Completed";
            string strResponseData = System.Text.Encoding.UTF8.GetString(response.Data);
            // An empty body stops here, before JsonUtility parses it.
            if (string.Compare(strResponseData, string.Empty) == 0)
            {
                Debug.LogError("Login failed with null response");
                return;
            }

            loginResponse = JsonUtility.FromJson<LobbyLoginResponse>(strResponseData);
            // This is the status in the JSON body, not the HTTP status. Only 200 goes on to the
            // game login.
            switch(loginResponse.Status)
            {
            case 200:
                this.DoGameLogin();
                Debug.Log("Successfully login");
                break;

            case 4001:
                Debug.LogError("Incorrect player id or password");
                break;

            default:
                Debug.LogError("Login with error: " + loginResponse.Status);
                break;
            }
        }

        /// <summary>
        /// On lobby game login completed.
        /// </summary>
        /// <param name="originalRequest">Original request.</param>
        /// <param name="response">Response.</param>
        private void OnLobbyGameLoginCompleted(HTTPRequest originalRequest, HTTPResponse response)
        {
            if (response == null || !response.IsSuccess)
            {
                txtStatus.text = "Game login error";
                Debug.LogError("<color=red>{ERROR}" +
                               "Lobby Service Request Tag: " + originalRequest.Tag +
                               " Failed: " +
                               (response != null ? response.StatusCode : -1) + "(" +
                               (response != null ? response.Message : "no response") + ")</color>");

                return;
            }

            txtStatus.text = "Game login completed";
            string strResponseData = System.Text.Encoding.UTF8.GetString(response.Data);
            gameLoginResponse = JsonUtility.FromJson<LobbyGameLoginResponse>(strResponseData);

	    // Only 4002 and 4000 stop with an on-screen message. Any other status goes on and uses
	    // GameTicket.
	    if(gameLoginResponse.Status == 4002)
	    {
		txtStatus.text = "Error 4002 : Invalid Game Id";
		
		return;	
	    }

	    if(gameLoginResponse.Status == 4000)	
	    {
		txtStatus.text = "Error 4000 : Session Expired";        
		return;
   	    } 

            // Init hands this ticket to the game once its scene has loaded.
            gameTicket = gameLoginResponse.GameTicket;
            Debug.Log("Successfully login game: " + originalRequest.Tag + ", " + gameLoginResponse.GameTicket);
            // Started by name, so renaming LoadGameScene needs this string changed too.
            StartCoroutine ("LoadGameScene");
        }

        /// <summary>
        /// Load the game scene according to user selection on login scene.
        /// </summary>
        /// <returns>The game scene.</returns>
        IEnumerator LoadGameScene()
        {
            txtStatus.text = "Loading game scene";
            // The scene is read from the dropdown now, not at click time, so changing it mid-login
            // changes which scene loads.
            AsyncOperation async = SceneManager.LoadSceneAsync(gameInfo[selectGame.value].GameSceneName);

            while (!async.isDone)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Init the specified gameId and session.
        /// </summary>
        /// <param name="gameId">Game identifier.</param>
        /// <param name="game">Game.</param>
        public void Init(string gameId, IGame game)
        {
            // Called by the loaded game. It clears the reload flag and always reports code 200
            // with the stored ticket.
            this.currentGameSession = game;
            this.isReloadScene = false;

            this.currentGameSession.OnInitialize
            (
                code: 200,
                gameTicket: gameTicket,
                musicVolume: this.GetMusicVolume(),
                sfxVolume: this.GetSfxVolume(),
                language: languageCode,
                enviroment: EnvironmentCode()
            );

            Debug.Log("<color=green>" +
                "{SampleLobbyManager} " +
                "IGame intialized, Code: " + 200 +
                ", Game Ticket: " + gameTicket +
                ", Music Volume: " + GetMusicVolume() +
                ", Sfx Volume: " + GetSfxVolume() +
                ", Language: " + languageCode +
                ", Environment: " + EnvironmentCode() + "</color>");
        }

        /// <summary>
        /// Backs to application start.
        /// </summary>
        public void BackToAppStart()
        {
            // This loads "login-scene", and the new scene's manager copy destroys itself in Awake.
            SceneManager.LoadSceneAsync(lobbyScene);
        }

        /// <summary>
        /// Backs to lobby.
        /// Use this function if you are integrated with Lobby
        /// </summary>
        public void BackToLobby()
        {
            SceneManager.LoadSceneAsync(lobbyScene);
        }

        public void ChangeLanguage(int languageCode)
        {
            this.languageCode = languageCode;
        }

        /// <summary>
        /// Environments the code.
        /// </summary>
        /// <returns>The code.</returns>
        public int EnvironmentCode()
        {
            // Sends the enum's underlying int, so reordering GameEnviroment changes the code the
            // game receives.
            return (int)enviroment;
        }

        /// <summary>
        /// Re-Play Reload Scene.
        /// </summary>
        public void ReloadScene()
        {
            // currentGameSession is null when Init never ran. Cleanup runs before the ticket is
            // cleared and a new game login runs.
            if (currentGameSession != null)
            {
                currentGameSession.OnCleanup();
            }

            // Cleared so the reloaded game gets no old ticket: the new game login sets a fresh one
            // and then loads the game scene again.
            gameTicket = string.Empty;
            DoGameLogin();
        }

        /// <summary>
        /// Reports the error.
        /// </summary>
        /// <param name="code">Code.</param>
        /// <param name="message">Message.</param>
        /// <param name="gameId">Game identifier.</param>
        public void ReportError(int code, string message, string gameId)
        {
            Debug.Log("<color=red>" + "{SampleLobbyManager} " + "Received Error :" + code + "[" + message + "]</color>");
        }

        /// <summary>
        /// Requests the game ticket when time is out
        /// </summary>
        public void RequestGameTicket()
        {
            Debug.Log("<color=yellow>" + "{SampleLobbyManager} " + "Request Game Ticket</color>");
        }

        /// <summary>
        /// Sets the full screen.
        /// <para>fullscreen = current resolution</para>
        /// <para>windowmode = 1024 * 576</para>
        /// <param name="isFull">screen mode</param>
        /// </summary>
        public void SetFullScreen(bool isFull)
        {
            isFullScreen = isFull;
            if (isFull)
            {

                // Fullscreen uses the monitor's current resolution.
                int width = Screen.currentResolution.width;
                int height = Screen.currentResolution.height;
                Screen.SetResolution(width, height, true);
            }
            else
            {
                // Windowed mode is always 1024x576, a 16:9 size.
                Screen.SetResolution(1024, 576, false);
            }
        }

        /// <summary>
        /// Sets the music volume.
        /// </summary>
        /// <param name="musicValue">Music value.</param>
        public void SetMusicVolume(float musicValue)
        {
            // Any positive value becomes 1, and zero or less becomes 0. For example, 0.4 gives 1,
            // so volume is on or off only.
            this.musicVolume = (musicValue > 0 ? 1 : 0);
        }

        /// <summary>
        /// Sets the sfx volume.
        /// </summary>
        /// <param name="sfxValue">Sfx value.</param>
        public void SetSfxVolume(float sfxValue)
        {
            // Same on/off rule as music: 0.2 gives 1, and 0 gives 0.
            this.sfxVolume = (sfxValue > 0 ? 1 : 0);
        }

        /// <summary>
        /// Gets the full screen.
        /// <returns><c>true</c>, if full screen was gotten, <c>false</c> otherwise.</returns>
        /// </summary>
        public bool GetFullScreen()
        {
            return isFullScreen;
        }

        /// <summary>
        /// Gets the game identifier from lobby.
        /// </summary>
        /// <returns>The game identifier from lobby.</returns>
        public string GetGameIdFromLobby()
        {
            return currentGameId;
        }

        /// <summary>
        /// Gets the language code.
        /// </summary>
        /// <returns>The language code.</returns>
        public int GetLanguageCode()
        {
            return languageCode;
        }

        /// <summary>
        /// Gets the music volume.
        /// </summary>
        /// <returns>The music volume.</returns>
        public float GetMusicVolume()
        {
            return musicVolume;
        }

        /// <summary>
        /// Gets the sfx volume.
        /// </summary>
        /// <returns>The sfx volume.</returns>
        public float GetSfxVolume()
        {
            return sfxVolume;
        }
    }
}
