/*
 * Runs once at startup to find the dependency's plugin entry, strip every Harmony patch its
 * assembly declares, load the .ogg clips beside its file into the shared Clips array and only then
 * patch GUIManager.Grasp. The grasp postfix adds a DapSound to the local character on first use
 * and calls it on every grab. An empty Clips array makes the postfix do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Networking;

namespace DapMeUpFix
{
    [BepInPlugin(Id, Name, Version)]
    [BepInDependency(DapMeUpId, BepInDependency.DependencyFlags.HardDependency)]
    public class DapMeUpFixPlugin : BaseUnityPlugin
    {
        public const string Id = "zalsalix.dapmeup.fix";
        public const string Name = "DapMeUp_Fix";
        public const string Version = "1.0.1";
        public const string DapMeUpId = "com.calsato.dapmeup";

        internal static ManualLogSource Log;
        /// <summary>
        /// Starts empty rather than null so the postfix's Length check works when loading never ran
        /// or found nothing; LoadClips replaces it in one assignment.
        /// </summary>
        internal static AudioClip[] Clips = Array.Empty<AudioClip>();

        private void Awake()
        {
            Log = Logger;

            // If the dependency is absent, nothing is patched and Clips stays empty.
            if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(DapMeUpId, out PluginInfo dap))
            {
                Log.LogError("DapMeUp is not loaded, so there is nothing to fix.");
                return;
            }

            int removed = RemovePatchesFrom(FindAssembly(dap));
            // Clips are loaded before the grasp patch is applied, so no grab runs before loading
            // has finished.
            LoadClips(Path.Combine(Path.GetDirectoryName(dap.Location), "assets"));
            new Harmony(Id).PatchAll(typeof(GraspPatch));

            Log.LogInfo($"{Name} {Version} loaded: removed {removed} DapMeUp patch(es), {Clips.Length} sound(s), DapMeUp {dap.Metadata.Version}");
        }

        /// <summary>
        /// DapMeUp's plugin instance, or failing that the assembly loaded from its file.
        /// </summary>
        private static Assembly FindAssembly(PluginInfo dap)
        {
            // When Instance is null, the assembly is matched by comparing full file paths
            // case-insensitively; dynamic assemblies and those without a location are skipped, and
            // null comes back if none match.
            if (dap.Instance != null)
            {
                return dap.Instance.GetType().Assembly;
            }

            string location = Path.GetFullPath(dap.Location);
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a =>
                !a.IsDynamic && !string.IsNullOrEmpty(a.Location) &&
                string.Equals(Path.GetFullPath(a.Location), location, StringComparison.OrdinalIgnoreCase));
        }

        // DapMeUp's own patches are removed by the assembly that declares them.
        private int RemovePatchesFrom(Assembly assembly)
        {
            if (assembly == null)
            {
                Log.LogWarning("DapMeUp's assembly was not found; its patches stay in place.");
                return 0;
            }

            Harmony harmony = new Harmony(Id);
            int removed = 0;
            // ToList takes a snapshot so unpatching inside the loop does not change the collection
            // being iterated.
            foreach (MethodBase method in Harmony.GetAllPatchedMethods().ToList())
            {
                Patches info = Harmony.GetPatchInfo(method);
                if (info == null)
                {
                    continue;
                }
                // All four patch kinds are checked, and a patch counts when its method's declaring
                // type lives in the given assembly, whichever Harmony id applied it.
                foreach (Patch patch in info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers).Concat(info.Finalizers).ToList())
                {
                    if (patch.PatchMethod.DeclaringType?.Assembly == assembly)
                    {
                        // Unpatching by patch method removes only that patch, so other mods'
                        // patches on the same method stay.
                        harmony.Unpatch(method, patch.PatchMethod);
                        Log.LogInfo("Removed DapMeUp patch " + patch.PatchMethod.DeclaringType.Name + " on " + method.DeclaringType?.Name + "." + method.Name);
                        removed++;
                    }
                }
            }
            return removed;
        }

        private void LoadClips(string folder)
        {
            if (!Directory.Exists(folder))
            {
                Log.LogError("DapMeUp's assets folder was not found: " + folder);
                return;
            }

            List<AudioClip> clips = new List<AudioClip>();
            foreach (string file in Directory.GetFiles(folder, "*.ogg"))
            {
                try
                {
                    using UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip("file://" + file, AudioType.OGGVORBIS);
                    // The loop polls until the request is done, so each file loads synchronously
                    // and Awake blocks until every clip has been read.
                    request.SendWebRequest();
                    while (!request.isDone)
                    {
                    }
                    // A failed request, a null clip or an exception skips only that file, and the
                    // other files still load.
                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        Log.LogWarning("Skipped " + Path.GetFileName(file) + ": " + request.error);
                        continue;
                    }
                    AudioClip clip = DownloadHandlerAudioClip.GetContent(request);
                    if (clip != null)
                    {
                        clips.Add(clip);
                    }
                }
                catch (Exception e)
                {
                    Log.LogWarning("Skipped " + Path.GetFileName(file) + ": " + e.Message);
                }
            }
            Clips = clips.ToArray();
        }

        [HarmonyPatch(typeof(GUIManager), "Grasp")]
        private static class GraspPatch
        {
            /// <summary>
            /// Starts far in the past so the first error is always logged.
            /// </summary>
            private static float lastErrorLogTime = -999f;

            private static void Postfix()
            {
                if (Clips.Length == 0)
                {
                    return;
                }
                try
                {
                    Character character = Character.localCharacter;
                    if (character == null)
                    {
                        return;
                    }
                    // The component is added once per character object and reused afterwards; its
                    // Awake copies the clips at that point.
                    DapSound dap = character.GetComponent<DapSound>();
                    if (dap == null)
                    {
                        dap = character.gameObject.AddComponent<DapSound>();
                        Log.LogInfo("Dap sound added to " + character.gameObject.name);
                    }
                    dap.Dap(character);
                }
                catch (Exception e)
                {
                    // Errors are logged at most once every five seconds of unscaled time, so a
                    // failure that repeats on every grab does not flood the log.
                    if (Time.unscaledTime - lastErrorLogTime > 5f)
                    {
                        lastErrorLogTime = Time.unscaledTime;
                        Log.LogError("Dap failed: " + e);
                    }
                }
            }
        }
    }
}
