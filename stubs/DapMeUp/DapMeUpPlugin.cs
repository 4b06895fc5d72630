/*
 * Stand-in for the DapMeUp plugin that DapMeUp_Fix repairs: its Awake applies one Harmony patch of
 * its own on GUIManager.Grasp, which writes a line on each grab.
 */
using System;
using BepInEx;
using HarmonyLib;

namespace DapMeUp
{
    [BepInPlugin("com.calsato.dapmeup", "DapMeUp", "1.0.0")]
    public class DapMeUpPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            new Harmony("com.calsato.dapmeup").PatchAll(typeof(GraspPatch));
        }

        [HarmonyPatch(typeof(GUIManager), "Grasp")]
        private static class GraspPatch
        {
            private static void Postfix() => Console.WriteLine("[DapMeUp] Dap on grab");
        }
    }
}
