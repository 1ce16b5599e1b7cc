// Stand-in for the one member that the loader's Harmony build has and the Lib.Harmony package lacks:
// PatchAll for a single patch class.
using System;

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        // Applies the patches that one [HarmonyPatch] class declares.
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
