/*
 * Rests the game's controls while a device is open. Install puts Harmony prefixes on the Rewired
 * Player reads that the game's character makes (its movement axes and its buttons). While Active,
 * a read by the player whose id is PlayerId answers 0 or false and skips the original; other
 * players, and everyone while no device is open, read as usual. A read that can't be patched
 * logs a warning and the others still go in.
 */
using System;
using BepInEx.Logging;
using HarmonyLib;
using Rewired;

namespace WobblyLifePlus
{
    internal static class PhoneBlock
    {
        public static bool Active;
        public static int PlayerId;

        public static void Install(Harmony harmony, ManualLogSource log)
        {
            Patch(harmony, log, "GetAxis", nameof(AxisPrefix));
            Patch(harmony, log, "GetButton", nameof(ButtonPrefix));
        }

        private static void Patch(Harmony harmony, ManualLogSource log, string read, string prefix)
        {
            try { harmony.Patch(AccessTools.Method(typeof(Player), read, new[] { typeof(string) }), new HarmonyMethod(typeof(PhoneBlock), prefix)); }
            catch (Exception e) { log.LogWarning("phone block " + read + ": " + e.Message); }
        }

        private static bool Blocks(Player p) { return Active && p != null && p.id == PlayerId; }

        private static bool AxisPrefix(Player __instance, ref float __result)
        {
            if (!Blocks(__instance)) return true;
            __result = 0f;
            return false;
        }

        private static bool ButtonPrefix(Player __instance, ref bool __result)
        {
            if (!Blocks(__instance)) return true;
            __result = false;
            return false;
        }
    }
}
