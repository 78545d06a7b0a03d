// Stand-in for the Unity engine (UnityEngine), which the plug-in runs inside. Not the engine:
// only the members that the plug-in and the start call, doing what the engine does for them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
        internal bool removed;

        public static implicit operator bool(Object obj) => !(obj is null) && !obj.removed;

        /// <summary>
        /// Removes the object; for a GameObject each component's OnDestroy runs first, as the
        /// engine does.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                foreach (Component component in gameObject.components.ToArray())
                {
                    SendMessage(component, "OnDestroy");
                    component.removed = true;
                }
            }
            obj.removed = true;
        }

        /// <summary>
        /// Copies the object; a GameObject's copy gets copies of its components.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var copy = (T)original.MemberwiseClone();
            if (original is GameObject source && copy is GameObject target)
            {
                target.components = new List<Component>();
                foreach (Component component in source.components)
                {
                    var componentCopy = (Component)component.MemberwiseClone();
                    componentCopy.gameObject = target;
                    target.components.Add(componentCopy);
                }
            }
            return copy;
        }

        internal static void SendMessage(object target, string method) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        public GameObject() { }
        public GameObject(string name) { this.name = name; }

        /// <summary>
        /// Adds the component and runs its Awake at once, as the engine does.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this, name = name };
            components.Add(component);
            SendMessage(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault(c => (c as Object));

        public bool TryGetComponent<T>(out T component) where T : class
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponentsInChildren<T>() where T : class => components.OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Sprite : Object { }

    public class Material : Object { }

    public class Renderer : Component
    {
        public Material material { get; set; }
    }

    public struct Color
    {
        public float r, g, b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public static Color white => new Color(1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);

        /// <summary>
        /// Halves round to the even neighbour, e.g. 4.5 gives 4 and 5.5 gives 6.
        /// </summary>
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);

        public static float Clamp01(float value) => Math.Max(0f, Math.Min(1f, value));
    }

    /// <summary>
    /// The placeholder bundle is a text file with one asset path a line; a listed path gives a
    /// blank asset named after its file, any other gives null.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly HashSet<string> paths = new HashSet<string>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0) bundle.paths.Add(line.Trim());
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object, new()
        {
            if (!paths.Contains(name)) return null;
            return new T { name = Path.GetFileNameWithoutExtension(name) };
        }
    }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        /// <summary>
        /// True once the host has started the game as its server.
        /// </summary>
        public static bool active { get; set; }
    }
}
