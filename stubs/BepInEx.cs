// Stand-in for BepInEx, the mod loader: only what the plug-in calls.
using System;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// GUID and Version are dropped here, unlike BepInEx, which keeps both on the attribute.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.Name = Name;
        }

        public string Name { get; }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Logger = new Logging.ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }

        protected Logging.ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogWarning(object data) => Console.WriteLine($"[Warning: {sourceName}] {data}");

        public void LogError(object data) => Console.WriteLine($"[Error: {sourceName}] {data}");
    }
}
