/*
 * A generic MonoBehaviour singleton. Instance reuses a scene object of type T or creates one,
 * renames it "~" plus the type name, and keeps it across scene loads. DestroySingleton removes
 * both the object and the component.
 */
using UnityEngine;

namespace ObvoFen
{
    /// <summary>
    /// Usage:
    /// class MyGame: Singleton<MyGame> {}
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        private static T _instance;
        public static T Instance
        {
            get
            {
                // Unity's bool test treats a destroyed object as missing, so a new instance is
                // looked up after destruction.
                if (!_instance)
                {
                    _instance = FindObjectOfType(typeof(T)) as T;

                    if (_instance == null)
                    {
                        var obj = new GameObject(typeof(T).Name, typeof(T));
                        _instance = obj.GetComponent<T>();
                    }

                    // The rename also applies to an object found in the scene.
                    _instance.gameObject.name = "~" + _instance.GetType();
                    DontDestroyOnLoad(_instance.gameObject);
                }

                return _instance;
            }
        }

        public static bool IsAlive
        {
            get { return _instance != null; }
        }

        public static void DestroySingleton()
        {
            if (IsAlive)
            {
                Destroy(_instance.gameObject);
                Destroy(_instance);
            }
        }

        protected virtual void Awake()
        {
        }
    }
}
