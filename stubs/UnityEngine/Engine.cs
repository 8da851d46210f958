// Stand-in for the Unity engine's player loop (Unity engine): StandIn.Engine, the host API that registers scenes and runs frames.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandIn
{
    public static class Engine
    {
        internal sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float due;
        }

        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<(UnityEngine.Object target, float due)> destroyQueue = new List<(UnityEngine.Object, float)>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> loads = new List<(string, LoadSceneMode, AsyncOperation)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static Dictionary<(int, int), (Collider2D, Collider2D)> touching = new Dictionary<(int, int), (Collider2D, Collider2D)>();
        static List<MonoBehaviour> pendingAwake;
        static string persistentDataPath;
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static int frame;

        public static event Action Frame;
        public static event Action<string, string> Logged;

        public static bool QuitRequested { get; set; }

        public static string PersistentDataPath
        {
            get
            {
                if (persistentDataPath == null)
                {
                    persistentDataPath = Path.GetFullPath(System.Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? "player-data");
                }
                return persistentDataPath;
            }
            set
            {
                persistentDataPath = Path.GetFullPath(value);
                PlayerPrefs.Forget();
            }
        }

        public static IEnumerable<GameObject> AllGameObjects
        {
            get { return Snapshot(); }
        }

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        public static void Post(Action action)
        {
            posted.Enqueue(action);
        }

        public static void Step(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            while (posted.TryDequeue(out Action action))
            {
                Guard(action);
            }
            while (loads.Count > 0)
            {
                var load = loads[0];
                loads.RemoveAt(0);
                LoadNow(load.name, load.mode, load.op);
            }
            GameObject[] all = Snapshot();
            foreach (MonoBehaviour mb in Behaviours(all))
            {
                if (mb.live && !mb.started && !mb.destroyed)
                {
                    mb.started = true;
                    object result = Send(mb, "Start");
                    if (result is IEnumerator routine && mb.gameObject.activeInHierarchy)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }
            // FixedUpdate runs exactly once per Step, with the frame's own deltaTime. Unity
            // instead runs it zero or more times per frame on its fixed timestep.
            RunMessage(all, "FixedUpdate");
            RunMessage(all, "Update");
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!co.done && co.lastFrame != frame && Ready(co))
                {
                    Advance(co);
                }
            }
            coroutines.RemoveAll(co => co.done || co.owner.destroyed);
            foreach (Invocation call in invokes.ToArray())
            {
                if (call.due <= Time.time && invokes.Remove(call) && !call.owner.destroyed)
                {
                    MethodInfo m = FindMethod(call.owner.GetType(), call.method, 0);
                    if (m == null)
                    {
                        UnityEngine.Debug.LogError("Trying to Invoke method: " + call.owner.GetType().Name + "." + call.method + " couldn't be called.");
                    }
                    else
                    {
                        Guard(() => m.Invoke(call.owner, null));
                    }
                }
            }
            Action frameHandlers = Frame;
            if (frameHandlers != null)
            {
                foreach (Action handler in frameHandlers.GetInvocationList())
                {
                    Guard(handler);
                }
            }
            CheckTriggers();
            FlushDestroyQueue();
        }

        public static void Run(Func<bool> stop)
        {
            var watch = Stopwatch.StartNew();
            double last = 0;
            while (!stop())
            {
                double now = watch.Elapsed.TotalSeconds;
                float dt = (float)Math.Min(Math.Max(now - last, 0.001), 1.0 / 3.0);
                last = now;
                Step(dt);
                double wait = now + 1.0 / 60.0 - watch.Elapsed.TotalSeconds;
                if (wait > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
            }
        }

        public static void Reset(string persistentDataPath)
        {
            pendingAwake = null;
            for (int pass = 0; pass < 3 && objects.Count > 0; pass++)
            {
                foreach (GameObject go in Snapshot())
                {
                    if (go.transform.parent == null)
                    {
                        DestroyNow(go);
                    }
                }
            }
            objects.Clear();
            scenes.Clear();
            while (posted.TryDequeue(out _))
            {
            }
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            loads.Clear();
            touching.Clear();
            frame = 0;
            Time.time = 0f;
            Time.deltaTime = 0f;
            clock.Restart();
            SceneManager.Reset();
            Screen.Reset();
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            QuitRequested = false;
            PersistentDataPath = persistentDataPath;
        }

        internal static void Log(string level, string message)
        {
            Console.WriteLine("[" + level + "] " + message);
            Logged?.Invoke(level, message);
        }

        // ---- objects and messages ----

        internal static GameObject[] Snapshot()
        {
            return objects.ToArray();
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        static IEnumerable<MonoBehaviour> Behaviours(GameObject[] all)
        {
            foreach (GameObject go in all)
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                    {
                        yield return mb;
                    }
                }
            }
        }

        static void RunMessage(GameObject[] all, string message)
        {
            foreach (MonoBehaviour mb in Behaviours(all))
            {
                if (mb.live && mb.started && !mb.destroyed)
                {
                    Send(mb, message);
                }
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name, parameters), out MethodInfo found))
                {
                    return found;
                }
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length == parameters && !m.ContainsGenericParameters)
                        {
                            found = m;
                            break;
                        }
                    }
                    if (found != null)
                    {
                        break;
                    }
                }
                methods[(type, name, parameters)] = found;
                return found;
            }
        }

        internal static object Send(MonoBehaviour mb, string message, params object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), message, args.Length);
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
                return null;
            }
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        static void LogException(Exception e)
        {
            Log("Error", e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        // A component was added: Awake (+OnEnable) now, or after the scene build, or when its object becomes active.
        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (pendingAwake != null)
                {
                    pendingAwake.Add(mb);
                }
                else if (mb.gameObject.activeInHierarchy)
                {
                    Activate(mb);
                }
            }
        }

        internal static void Awaken(GameObject root)
        {
            foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                Added(mb);
            }
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.live && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.live = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (!mb.gameObject.activeInHierarchy && nowActive)
                {
                    continue;
                }
                if (nowActive)
                {
                    if (pendingAwake == null || !pendingAwake.Contains(mb))
                    {
                        Activate(mb);
                    }
                }
                else if (mb.live)
                {
                    mb.live = false;
                    Send(mb, "OnDisable");
                    foreach (Coroutine co in coroutines)
                    {
                        if (co.owner == mb)
                        {
                            co.done = true;
                        }
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b is MonoBehaviour mb && mb.awoken && mb.gameObject.activeInHierarchy)
            {
                if (mb.enabled && !mb.live)
                {
                    mb.live = true;
                    Send(mb, "OnEnable");
                }
                else if (!mb.enabled && mb.live)
                {
                    mb.live = false;
                    Send(mb, "OnDisable");
                }
            }
        }

        // ---- destruction ----

        internal static void QueueDestroy(UnityEngine.Object target, float delay)
        {
            destroyQueue.Add((target, Time.time + Math.Max(delay, 0f)));
        }

        static void FlushDestroyQueue()
        {
            while (true)
            {
                int i = destroyQueue.FindIndex(d => d.due <= Time.time);
                if (i < 0)
                {
                    return;
                }
                UnityEngine.Object target = destroyQueue[i].target;
                destroyQueue.RemoveAt(i);
                DestroyNow(target);
            }
        }

        internal static void DestroyNow(UnityEngine.Object target)
        {
            if (target == null)
            {
                return;
            }
            if (target is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component c in go.components.ToArray())
                {
                    Departing(c);
                }
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.parentTransform = null;
                objects.Remove(go);
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
                go.destroyed = true;
            }
            else if (target is Transform)
            {
                UnityEngine.Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (target is Component component)
            {
                Departing(component);
                component.gameObject.components.Remove(component);
                component.destroyed = true;
            }
            else
            {
                target.destroyed = true;
            }
        }

        static void Departing(Component c)
        {
            if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
            {
                if (mb.live)
                {
                    mb.live = false;
                    Send(mb, "OnDisable");
                }
                Send(mb, "OnDestroy");
            }
        }

        // ---- coroutines ----

        internal static void Advance(Coroutine co)
        {
            co.lastFrame = frame;
            while (co.stack.Count > 0 && !co.done)
            {
                IEnumerator routine = co.stack.Peek();
                bool more;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    co.done = true;
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                object y = routine.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.wait = y;
                if (y is WaitForSeconds w)
                {
                    co.resumeTime = Time.time + w.seconds;
                }
                return;
            }
            co.done = true;
        }

        static bool Ready(Coroutine co)
        {
            switch (co.wait)
            {
                case WaitForSeconds _:
                    return Time.time >= co.resumeTime;
                case Coroutine other:
                    return other.done;
                case AsyncOperation op:
                    return op.isDone;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                default:
                    return true;
            }
        }

        // ---- 2D triggers ----

        static void CheckTriggers()
        {
            // Any two enabled Collider2D boxes on different objects raise trigger messages here,
            // and OnTriggerStay2D is never sent. Unity sends trigger messages only when one of the
            // colliders is a trigger and a Rigidbody2D is involved, and it sends Stay while the
            // overlap lasts.
            var colliders = new List<Collider2D>();
            foreach (GameObject go in objects)
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component c in go.components)
                    {
                        if (c is Collider2D col && col.enabled)
                        {
                            colliders.Add(col);
                        }
                    }
                }
            }
            colliders.Sort((a, b) => a.id.CompareTo(b.id));
            var now = new Dictionary<(int, int), (Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    if (colliders[i].gameObject != colliders[j].gameObject && colliders[i].Overlaps(colliders[j]))
                    {
                        now[(colliders[i].id, colliders[j].id)] = (colliders[i], colliders[j]);
                    }
                }
            }
            Dictionary<(int, int), (Collider2D, Collider2D)> before = touching;
            touching = now;
            foreach (var pair in now)
            {
                if (!before.ContainsKey(pair.Key))
                {
                    Trigger(pair.Value.Item1, pair.Value.Item2, "OnTriggerEnter2D");
                    Trigger(pair.Value.Item2, pair.Value.Item1, "OnTriggerEnter2D");
                }
            }
            foreach (var pair in before)
            {
                if (!now.ContainsKey(pair.Key))
                {
                    Trigger(pair.Value.Item1, pair.Value.Item2, "OnTriggerExit2D");
                    Trigger(pair.Value.Item2, pair.Value.Item1, "OnTriggerExit2D");
                }
            }
        }

        static void Trigger(Collider2D self, Collider2D other, string message)
        {
            if (self.destroyed || self.gameObject == null)
            {
                return;
            }
            foreach (Component c in self.gameObject.components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                {
                    Send(mb, message, other);
                }
            }
        }

        // ---- scenes ----

        internal static bool HasScene(string name)
        {
            return scenes.ContainsKey(name);
        }

        internal static void QueueLoad(string name, LoadSceneMode mode, AsyncOperation op)
        {
            loads.Add((name, mode, op));
        }

        static void LoadNow(string name, LoadSceneMode mode, AsyncOperation op)
        {
            var scene = new Scene(name);
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in Snapshot())
                {
                    if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad)
                    {
                        DestroyNow(go);
                    }
                }
                destroyQueue.RemoveAll(d => d.target.destroyed);
                Scene old = SceneManager.GetActiveScene();
                if (old.name != null)
                {
                    SceneManager.RaiseUnloaded(old);
                }
                SceneManager.active = scene;
            }
            pendingAwake = new List<MonoBehaviour>();
            try
            {
                Guard(scenes[name]);
            }
            finally
            {
                List<MonoBehaviour> built = pendingAwake;
                pendingAwake = null;
                foreach (MonoBehaviour mb in built)
                {
                    if (!mb.destroyed && mb.gameObject.activeInHierarchy)
                    {
                        Activate(mb);
                    }
                }
            }
            op.done = true;
            SceneManager.RaiseLoaded(scene, mode);
        }
    }
}
