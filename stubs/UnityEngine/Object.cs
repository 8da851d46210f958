// Stand-in for UnityEngine.Object (Unity engine): null semantics of destroyed objects, Destroy, Instantiate, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using StandIn;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;

        [NonSerialized] internal readonly int id = Interlocked.Increment(ref lastId);
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName = "";

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return id;
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn)
            {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
            {
                Engine.QueueDestroy(obj, t);
            }
        }

        /// <summary>
        /// The allowDestroyingAssets argument is ignored in this stub, so any object is destroyed,
        /// unlike Unity, which refuses to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // This stub marks the root of the object's hierarchy, unlike Unity, which works only
            // on root GameObjects or their components and only warns for anything deeper.
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.dontDestroyOnLoad = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in Find(type, true))
            {
                return o;
            }
            return null;
        }

        // Unity makes components without calling a constructor that takes arguments.
        internal static Component NewComponent(Type type)
        {
            bool plain = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
            return (Component)(plain ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type));
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>(Find(type, false));
            var result = (Object[])Array.CreateInstance(type, found.Count);
            found.CopyTo(result);
            return result;
        }

        static IEnumerable<Object> Find(Type type, bool first)
        {
            foreach (GameObject go in Engine.Snapshot())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (type.IsInstanceOfType(c) && !c.destroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null);
        }

        // Clones the GameObject hierarchy with its components; serialized fields are copied and references
        // to objects inside the clone point at their copies. Awake runs on the copies.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Any Object that is neither a GameObject nor a Component throws ArgumentException in
            // this stub, unlike Unity, which also clones other objects such as ScriptableObjects.
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (IsNull(source))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (!(pair.Key is GameObject))
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                }
            }
            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
            }
            Engine.Awaken(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            go.activeSelfValue = source.activeSelf;
            go.tag = source.tag;
            if (source.transform is RectTransform)
            {
                go.ReplaceTransform(new RectTransform());
            }
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components)
            {
                if (!(c is Transform))
                {
                    var copy = NewComponent(c.GetType());
                    go.Attach(copy);
                    map[c] = copy;
                }
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.parentTransform = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || !(engineType || f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                    {
                        continue;
                    }
                    if (CloneValue(f.GetValue(source), map, depth, out object value))
                    {
                        f.SetValue(target, value);
                    }
                }
            }
        }

        static bool CloneValue(object v, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = v;
            if (v == null || v is string || v.GetType().IsValueType)
            {
                return true;
            }
            if (v is Object o)
            {
                result = map.TryGetValue(o, out Object mapped) ? mapped : o;
                return true;
            }
            if (depth > 10 || v is Delegate)
            {
                return false;
            }
            Type type = v.GetType();
            if (v is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    CloneValue(array.GetValue(i), map, depth + 1, out object e);
                    copy.SetValue(e, i);
                }
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)v)
                {
                    CloneValue(item, map, depth + 1, out object e);
                    copy.Add(e);
                }
                result = copy;
                return true;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) || type.Assembly == typeof(Object).Assembly)
            {
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(v, copy, map, depth + 1);
                result = copy;
                return true;
            }
            return false;
        }
    }
}
