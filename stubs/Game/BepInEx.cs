/*
 * Stand-in for the mod loader (BepInEx): plugin attributes, PluginInfo, a logger writing to stdout,
 * and Chainloader.LoadPlugin, the loader's step that starts one plugin from its file.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1
        }

        /// <summary>
        /// Both arguments are dropped and LoadPlugin checks no dependencies, so a missing hard
        /// dependency never stops a plugin here; BepInEx's loader skips such a plugin.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
        }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }

        protected ManualLogSource Logger { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public BaseUnityPlugin Instance { get; set; }
        public string Location { get; set; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static GameObject manager;

        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>Registers the plugin read from the file at location, then adds it to the manager object, which runs its Awake.</summary>
        public static PluginInfo LoadPlugin<T>(string location) where T : BaseUnityPlugin, new()
        {
            PluginInfo info = new PluginInfo { Metadata = typeof(T).GetCustomAttribute<BepInPlugin>(), Location = location };
            // A second plugin with the same GUID replaces the first entry here; BepInEx loads only
            // one plugin per GUID.
            PluginInfos[info.Metadata.GUID] = info;
            manager ??= new GameObject("BepInEx_Manager");
            info.Instance = manager.AddComponent<T>();
            return info;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level}:{sourceName}] {data}");
    }
}
