// Stand-in for the Unity engine: only what the plug-in calls and what a host needs to drive it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Only null counts as false here; Unity also treats a destroyed object as false.
        /// </summary>
        public static implicit operator bool(Object obj) => obj != null;

        // Unity calls a message such as Awake or Start by name, private or public.
        internal static void Send(object target, string message)
        {
            target.GetType().GetMethod(message, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(target, null);
        }
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Send(component, "Awake");
            // Start runs at once here; Unity calls it later, just before the component's first
            // frame update.
            Send(component, "Start");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// includeInactive is ignored here; Unity leaves out inactive children when it is false.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) => components.OfType<T>()
            .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public void SetParent(Transform parent) => parent.children.Add(this);
    }

    public class MonoBehaviour : Component
    {
    }

    public class Renderer : Component
    {
    }

    public class Material : Object
    {
        public Shader shader;
    }

    public class Shader : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Mesh : Object
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            var instance = new T();
            Send(instance, "Awake");
            return instance;
        }
    }

    // Reads a bundle that names one asset a line and gives a blank asset for each name.
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            foreach (var line in new StreamReader(stream).ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                bundle.assets[line] = null;
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object, new()
        {
            if (!assets.TryGetValue(name, out var asset))
            {
                return null;
            }
            return (T)(assets[name] = asset ?? new T { name = name });
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        // Host: the game's content by key.
        public static readonly Dictionary<object, Object> content = new Dictionary<object, Object>();

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
        {
            return new AsyncOperationHandle<T> { Result = content.GetValueOrDefault(key) as T };
        }
    }

    public class AsyncOperationHandle<T>
    {
        public T Result;

        public T WaitForCompletion() => Result;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        /// <summary>
        /// Only On is defined here; Unity's enum also has Off, TwoSided and ShadowsOnly.
        /// </summary>
        On
    }
}
