/*
 * Stand-in for the one HarmonyX member that Lib.Harmony lacks: PatchAll(Type) applies the patches
 * that one annotated class declares.
 */
using System;

namespace HarmonyLib
{
    public static class HarmonyX
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
