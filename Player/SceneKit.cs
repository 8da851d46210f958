using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Helpers the scene builders use to lay out objects as the Unity scenes would hold them.
    /// </summary>
    public static class SceneKit
    {
        public static GameObject Add(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            return go;
        }

        public static T Add<T>(string name, Transform parent = null) where T : Component
        {
            return Wire(Add(name, parent).AddComponent<T>());
        }

        /// <summary>
        /// Fills every empty inspector field of a game component (public or [SerializeField]) that
        /// holds a GameObject or a component with a child object named after the field; game
        /// components created that way are wired in turn.
        /// </summary>
        public static T Wire<T>(T component) where T : Component
        {
            WireFields(component, component.transform);
            return component;
        }

        /// <summary>
        /// The same for a [Serializable] data object (e.g. a loading page), under the given parent.
        /// </summary>
        public static void WireFields(object target, Transform parent)
        {
            for (var type = target.GetType(); type != null && IsGameType(type); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool inspector = field.IsPublic || field.IsDefined(typeof(SerializeField));
                    if (!inspector || field.IsDefined(typeof(NonSerializedAttribute)) || IsSet(field.GetValue(target)))
                    {
                        continue;
                    }
                    if (field.FieldType == typeof(GameObject))
                    {
                        field.SetValue(target, Add(field.Name, parent));
                    }
                    else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract)
                    {
                        var child = Add(field.Name, parent).AddComponent(field.FieldType);
                        if (IsGameType(field.FieldType))
                        {
                            WireFields(child, child.transform);
                        }
                        field.SetValue(target, child);
                    }
                }
            }
        }

        static bool IsSet(object value)
        {
            return value is UnityEngine.Object obj ? obj != null : value != null;
        }

        static bool IsGameType(Type type)
        {
            return type.Assembly.GetName().Name == "Assembly-CSharp";
        }

        public static Dropdown Options(Dropdown dropdown, params string[] texts)
        {
            dropdown.ClearOptions();
            dropdown.AddOptions(texts.ToList());
            return dropdown;
        }

        /// <summary>
        /// A placeholder for art the scene would reference.
        /// </summary>
        public static Sprite Sprite(string name)
        {
            return new Sprite { name = name };
        }

        /// <summary>
        /// A silent placeholder for a sound the scene would reference.
        /// </summary>
        public static AudioClip Clip(string name, float seconds)
        {
            return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
        }

        /// <summary>
        /// A prefab: kept under an inactive holder so it stays dormant while its copies live.
        /// </summary>
        public static GameObject Prefab(string name, Transform holder)
        {
            return Add(name, holder);
        }

        public static Transform PrefabHolder()
        {
            var holder = Add("Prefabs");
            holder.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(holder);
            return holder.transform;
        }

        /// <summary>
        /// The live objects with the given name, active in the hierarchy, newest last.
        /// </summary>
        public static List<GameObject> Find(string name)
        {
            return StandIn.Engine.AllGameObjects.Where(go => go.name == name && go.activeInHierarchy).ToList();
        }
    }
}
