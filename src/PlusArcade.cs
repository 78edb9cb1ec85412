/*
 * Keeps one arcade cabinet at a spot the player chooses, stored in the BepInEx config as
 * "x,y,z,turn". Init must run first because it binds the config entry that PlaceHere writes; it
 * also restores the spot when all four numbers parse. PlaceHere moves the spot and destroys the
 * current cabinet, and Tick rebuilds the cabinet whenever a spot exists, a player character is
 * present and the player is not away. Near reports whether the player stands within 2.8 units of
 * the spot.
 */
using BepInEx.Configuration;
using System;
using System.Globalization;
using UnityEngine;

namespace WobblyLifePlus
{
    // ---- A little arcade cabinet you can place and stand at. ----
    internal static class PlusArcade
    {
        private static ConfigEntry<string> saved;
        private static GameObject cab;               // the cabinet (local; world-managed)
        private static Vector3? spot; private static float yaw;

        public static void Init(ConfigFile cfg)
        {
            saved = cfg.Bind("Arcade", "Spot", "", "Where your arcade machine stands (x,y,z,turn). Set with Tablet > Build > Arcade machine.");
            // An unset or bad value does not give exactly four parsed numbers, so spot stays null
            // and Placed is false.
            string[] p = (saved.Value ?? "").Split(',');
            // Invariant culture matches the format PlaceHere writes, so a comma decimal separator
            // on the system cannot break the split.
            if (p.Length == 4 && float.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
             && float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)
             && float.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float z)
             && float.TryParse(p[3], NumberStyles.Float, CultureInfo.InvariantCulture, out float turn))
            {
                spot = new Vector3(x, y, z);
                yaw = turn;
            }
        }
        public static bool Placed { get { return spot.HasValue; } }
        public static bool Near()
        {
            if (!spot.HasValue || PlusWorld.Away) return false;
            PlayerCharacter pc = G.Char();
            // 7.84 is 2.8 squared, so no square root is needed.
            return pc && (pc.GetCenterFeetPosition() - spot.Value).sqrMagnitude < 7.84f;
        }

        public static string PlaceHere()
        {
            PlayerCharacter pc = G.Char(); if (!pc) return "Load into your world first!";
            if (PlusWorld.Away) return "Put the arcade on the real island.";
            Vector3 fwd = pc.transform.forward; fwd.y = 0f;
            if (fwd.sqrMagnitude < 0.01f) fwd = Vector3.forward;
            fwd.Normalize();
            spot = pc.GetCenterFeetPosition() + fwd * 1.6f;
            // The yaw keeps the forward direction, so the cabinet's local -z front, where the
            // screen and controls sit, points back at the player.
            yaw = Quaternion.LookRotation(fwd).eulerAngles.y;            // screen faces the player
            // Position is saved to two decimals and yaw to whole degrees, so a yaw of 123.6
            // reloads as 124.
            saved.Value = string.Format(CultureInfo.InvariantCulture, "{0:0.00},{1:0.00},{2:0.00},{3:0}", spot.Value.x, spot.Value.y, spot.Value.z, yaw);
            // The old cabinet is only destroyed here; a later Tick sees it gone and builds a new
            // one at the new spot.
            if (cab) UnityEngine.Object.Destroy(cab);
            return null;
        }

        public static void Tick()
        {
            // Returns early while a cabinet already exists, so the parts are built once per
            // cabinet.
            if (!spot.HasValue || cab || !G.Char() || PlusWorld.Away) return;
            cab = new GameObject("PLUS Arcade");
            cab.transform.position = spot.Value; cab.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            Transform t = cab.transform;
            Color body = new Color(0.45f, 0.2f, 0.85f), dark = new Color(0.1f, 0.08f, 0.15f);
            PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(0f, 0.9f, 0.1f), new Vector3(0.9f, 1.8f, 0.8f), body, 0f, true, false);     // cabinet
            PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(0f, 1.95f, 0.05f), new Vector3(0.9f, 0.35f, 0.9f), new Color(1f, 0.8f, 0.15f), 0f, true, true); // marquee top
            // The screen sits at local z -0.31, just in front of the cabinet's front face at -0.3.
            PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(0f, 1.4f, -0.31f), new Vector3(0.7f, 0.55f, 0.02f), new Color(0.2f, 0.9f, 1f), 0f, false, true); // screen
            PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(0f, 1.0f, -0.45f), new Vector3(0.9f, 0.08f, 0.35f), dark, 0f, true, false);     // angled panel
            PlusWorld.Part(t, PrimitiveType.Cylinder, new Vector3(-0.2f, 1.1f, -0.5f), new Vector3(0.05f, 0.08f, 0.05f), dark, 0f, false, false);
            PlusWorld.Part(t, PrimitiveType.Sphere, new Vector3(-0.2f, 1.2f, -0.5f), Vector3.one * 0.09f, new Color(1f, 0.2f, 0.2f), 0f, false, true); // joystick
            PlusWorld.Part(t, PrimitiveType.Cylinder, new Vector3(0.12f, 1.06f, -0.5f), new Vector3(0.08f, 0.02f, 0.08f), new Color(0.2f, 1f, 0.3f), 0f, false, true); // buttons
            PlusWorld.Part(t, PrimitiveType.Cylinder, new Vector3(0.27f, 1.06f, -0.5f), new Vector3(0.08f, 0.02f, 0.08f), new Color(1f, 0.9f, 0.2f), 0f, false, true);
        }
    }
}
