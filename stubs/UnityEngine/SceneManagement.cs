// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes come from StandIn.Engine.RegisterScene and load at the next frame.
using StandIn;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        /// <summary>
        /// Only Single exists in this stub; Unity also has Additive.
        /// </summary>
        Single = 0
    }

    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    public static class SceneManager
    {
        internal static Scene active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        public static Scene GetActiveScene()
        {
            return active;
        }

        public static void LoadScene(string sceneName)
        {
            LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (sceneName == null || !Engine.HasScene(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation();
            Engine.QueueLoad(sceneName, mode, op);
            return op;
        }

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode)
        {
            sceneLoaded?.Invoke(scene, mode);
        }

        internal static void RaiseUnloaded(Scene scene)
        {
            sceneUnloaded?.Invoke(scene);
        }

        internal static void Reset()
        {
            active = default(Scene);
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}
