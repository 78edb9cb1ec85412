// Stand-in for the two HarmonyX calls that BepInEx's Harmony offers and Lib.Harmony lacks; both
// hand on to Lib.Harmony. They sit in BepInEx's namespace, which the plug-in imports.
using HarmonyLib;

namespace BepInEx
{
    public static class HarmonyXShim
    {
        /// <summary>Applies the [HarmonyPatch] attributes of one class.</summary>
        public static void PatchAll(this Harmony harmony, System.Type type) { harmony.CreateClassProcessor(type).Patch(); }
        /// <summary>Removes every patch made under this instance's id.</summary>
        public static void UnpatchSelf(this Harmony harmony) { harmony.UnpatchAll(harmony.Id); }
    }
}
