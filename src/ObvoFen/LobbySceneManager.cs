/*
 * Moves between scenes by name through one coroutine and keeps the app state in step with the
 * loaded scene. Each GoTo method calls LoadScene, which can show the loading screen first.
 * LoadSceneJob then waits half a second, loads the scene in Single mode, reports progress while it
 * loads and runs the completion callback. The sceneLoaded handler maps the four known scene names
 * to their app states and treats any other name as a Unity game, and every unload frees unused
 * assets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ObvoFen
{
    public class LobbySceneManager : Singleton<LobbySceneManager>
    {
        private const string startSceneName = "epic-start";
        private const string loginSceneName = "epic-login";
        private const string lobbySceneName = "epic-webview-lobby";
        private const string gameSceneName = "epic-webview-game";

        #region Traditional Scene Management

        private string curSceneName;
        private LoadingType curLoadingType;
        public float sceneActivateDelay = 1f;

        private List<Scene> loadedScenes = new List<Scene>();

        protected override void Awake()
        {
            base.Awake();
            // Subscribed here and removed in OnDestroy, so a destroyed manager receives no further
            // scene events.
            SceneManager.sceneLoaded += OnSceneLoaded;
            SceneManager.sceneUnloaded += OnSceneUnloaded;
        }

        protected void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
        }

        private void OnSceneLoaded(Scene arg0, LoadSceneMode arg1)
        {
            curSceneName = arg0.name;
            switch (curSceneName)
            {
                case startSceneName:
                    Singleton<LobbyCoreManager>.Instance.AppState = AppState.Init;
                    break;
                case loginSceneName:
                    Singleton<LobbyCoreManager>.Instance.AppState = AppState.Login;
                    break;
                case lobbySceneName:
                    Singleton<LobbyCoreManager>.Instance.AppState = AppState.Lobby;
                    break;
                case gameSceneName:
                    Singleton<LobbyCoreManager>.Instance.AppState = AppState.WebGame;
                    break;
                default:
                    // Any scene not named above, such as a game scene opened through
                    // GoToUnityGame, sets the UnityGame state.
                    Singleton<LobbyCoreManager>.Instance.AppState = AppState.UnityGame;
                    break;
            }
        }

        private void OnSceneUnloaded(Scene arg0)
        {
            // Runs for every unloaded scene, including each one replaced by a Single-mode load.
            Resources.UnloadUnusedAssets();
        }

        public void GoToStartScene(System.Action onComplete = null)
        {
            LoadScene(startSceneName, onComplete: onComplete);
        }

        public void GoToLogin(System.Action onComplete = null)
        {
            LoadScene(loginSceneName, onComplete: onComplete);
        }

        public void GoToLobby(System.Action onComplete = null)
        {
            LoadScene(lobbySceneName, onComplete: onComplete);
        }

        public void GoToGame(bool requireLoading = false, System.Action onComplete = null)
        {
            LoadScene(gameSceneName, isLoadingRequired: requireLoading, onComplete: onComplete);
        }

        public void GoToUnityGame(string sceneName)
        {
            // LoadScene shows the loading screen, and this callback hides it only after the game
            // scene has finished loading.
            LoadScene(sceneName, isLoadingRequired: true, onComplete: () =>
            {
                Singleton<LobbyLoadingManager>.Instance.HideLoading(null);
            });
        }

        private void LoadScene(string sceneName, LoadingType loadingType = LoadingType.SCENE, bool isLoadingRequired = false, System.Action onComplete = null)
        {
            curLoadingType = loadingType;
            if (isLoadingRequired)
            {
                // Every caller in this class keeps the default SCENE type, so the second argument
                // is false here; the connection loading indicator is hidden as well.
                Singleton<LobbyLoadingManager>.Instance.ShowLoading(LobbyPropertiesManager.Instance.IsPortrait, loadingType == LoadingType.ASSET ? true : false, null);
                Singleton<LobbyLoadingManager>.Instance.HideConnectionLoading();
            }
            StartCoroutine(LoadSceneJob(sceneName, LoadSceneMode.Single, isLoadingRequired, onComplete, 0));
        }

        private IEnumerator LoadSceneJob(string sceneName, LoadSceneMode mode, bool isLoadingRequired = false, System.Action onComplete = null, float delayTime = 0f)
        {
            // The half-second wait comes before each load, so code that runs right after a GoTo
            // call still sees the old scene active.
            yield return new WaitForSeconds(0.5f);
            AsyncOperation async = SceneManager.LoadSceneAsync(sceneName, mode);
            while (!async.isDone)
            {
                if (isLoadingRequired)
                {
                    // Progress goes to the bar only for loads that showed it, and once the load is
                    // done the bar is set to 1 before onComplete runs.
                    Singleton<LobbyLoadingManager>.Instance.UpdateProgress(async.progress);
                }
                yield return null;
            }

            if (async.isDone)
            {
                if (isLoadingRequired)
                {
                    Singleton<LobbyLoadingManager>.Instance.UpdateProgress(1);
                }

                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }

        #endregion Traditional Scene Management
    }
}
