/*
 * Keeps one desk-computer spot for the player. Init restores it from the config entry, PlaceHere
 * sets it in front of the character and writes it back, and Tick builds the desk from primitive
 * parts whenever no desk object exists. Near and DrawHint use the stored spot to decide when to
 * show the on-screen prompt. Nothing is placed, built or reported near while PlusWorld.Away is
 * set.
 */
using System.Globalization;
using BepInEx.Configuration;
using UnityEngine;

namespace WobblyLifePlus
{
    // Place it from the tablet and walk up to it to use your PC.
    internal static class PlusPc
    {
        private static ConfigEntry<string> saved;
        private static GameObject pc;
        private static Vector3? spot;
        private static float yaw;

        public static void Init(ConfigFile cfg)
        {
            // The stored text is "x,y,z,turn" written in invariant culture.
            saved = cfg.Bind("PC", "Spot", "", "Where your PC stands (x,y,z,turn). Set with the tablet: Build > My PC.");
            if (string.IsNullOrEmpty(saved.Value)) return;
            string[] p = saved.Value.Split(',');
            float x, y, z, t;
            // Only exactly four parseable numbers set the spot; anything else leaves it unset, as
            // if nothing had been placed. Example: "10.50,2.00,-3.25,90" gives spot (10.5, 2,
            // -3.25) and yaw 90.
            if (p.Length == 4 && float.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y) && float.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z) && float.TryParse(p[3], NumberStyles.Float, CultureInfo.InvariantCulture, out t)) { spot = new Vector3(x, y, z); yaw = t; }
        }

        public static bool Placed { get { return spot.HasValue; } }
        // true if you're near your PC
        public static bool Near()
        {
            if (!spot.HasValue || PlusWorld.Away) return false;
            PlayerCharacter me = G.Char();
            // Compares the squared distance with 3.2 squared (10.24), which avoids a square root.
            return me && (me.GetCenterFeetPosition() - spot.Value).sqrMagnitude < (3.2f * 3.2f);
        }
        public static string PlaceHere()
        {
            PlayerCharacter me = G.Char();
            if (!me) return "Load into your world first!";
            if (PlusWorld.Away) return "Put your PC on the real island.";
            Vector3 fwd = me.transform.forward; fwd.y = 0f;
            if (fwd.sqrMagnitude < 0.01f) fwd = Vector3.forward;
            fwd.Normalize();
            // The desk goes 1.8 units ahead along the flattened facing, and yaw keeps that facing,
            // so the desk's local -z front, with the screen and keyboard, faces the player.
            spot = me.GetCenterFeetPosition() + fwd * 1.8f;
            yaw = Quaternion.LookRotation(fwd).eulerAngles.y;
            // The spot is saved with two decimals and the yaw in whole degrees, so a restored spot
            // can differ slightly from the placed one.
            saved.Value = string.Format(CultureInfo.InvariantCulture, "{0:0.00},{1:0.00},{2:0.00},{3:0}", spot.Value.x, spot.Value.y, spot.Value.z, yaw);
            // Destroying the old desk lets the next Tick rebuild it at the new spot.
            if (pc) Object.Destroy(pc);
            return null;
        }

        public static void Tick()
        {
            // Builds only when a spot exists, no desk object is alive and a character is loaded.
            // Otherwise it returns at once, so repeated calls cost little.
            if (!spot.HasValue || pc || !G.Char() || PlusWorld.Away) return;
            pc = new GameObject("PLUS My PC");
            pc.transform.position = spot.Value;
            pc.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            Transform t = pc.transform;
            Color wood = new Color(0.62f, 0.42f, 0.25f), dark = new Color(0.12f, 0.12f, 0.15f);
            // desk + legs
            PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(0f, 0.75f, 0f), new Vector3(1.8f, 0.10f, 0.9f), wood, 0f, true, false);
            foreach (float lx in new[] { -0.8f, 0.8f }) foreach (float lz in new[] { -0.38f, 0.38f })
                PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(lx, 0.37f, lz), new Vector3(0.08f, 0.74f, 0.08f), wood, 0f, true, false);
            // monitor: stand, neck and bezel
            PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(0f, 0.84f, 0.15f), new Vector3(0.35f, 0.06f, 0.25f), dark, 0f, true, false);
            PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(0f, 1.00f, 0.18f), new Vector3(0.08f, 0.32f, 0.06f), dark, 0f, true, false);
            PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(0f, 1.35f, 0.15f), new Vector3(1.10f, 0.65f, 0.06f), dark, 0f, true, false);
            // glowing screen
            PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(0f, 1.35f, 0.115f), new Vector3(1.00f, 0.56f, 0.02f), new Color(0.25f, 0.6f, 1f), 0f, false, true);
            // keyboard + mouse
            PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(0f, 0.82f, -0.2f), new Vector3(0.7f, 0.03f, 0.22f), new Color(0.85f, 0.85f, 0.9f), 0f, true, false);
            PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(0.6f, 0.82f, -0.2f), new Vector3(0.1f, 0.04f, 0.15f), new Color(0.85f, 0.85f, 0.9f), 0f, true, false);
            // tower PC
            PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(-0.7f, 1.1f, 0.15f), new Vector3(0.28f, 0.6f, 0.5f), dark, 0f, true, false);
            PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(-0.7f, 1.25f, -0.101f), new Vector3(0.05f, 0.05f, 0.01f), new Color(0.3f, 1f, 0.5f), 0f, false, true);   // glowing power light
        }

        // HUD prompt when near your PC or the arcade.
        public static void DrawHint(PhoneMod mod)
        {
            bool arcadeNear = PlusArcade.Near();
            // The prompt is hidden while the phone is open.
            if ((!Near() && !arcadeNear) || mod.IsOpen) return;
            float w = 300f, h = 44f;
            // The box is 300 by 44, centred horizontally, with its top at 72% of the screen
            // height.
            Rect r = new Rect((Screen.width - w) / 2f, Screen.height * 0.72f, w, h);
            Gfx.Panel(r, new Color(0.05f, 0.08f, 0.2f, 0.85f), 14f);
            GUIStyle ss = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 20, fontStyle = FontStyle.Bold };
            ss.normal.textColor = Color.white;
            // When both are in range, the PC text wins.
            string what = arcadeNear && !Near() ? "play the arcade" : "use your PC";
            GUI.Label(r, mod.PadMode ? ("Hold D-pad Down: " + what) : ("Press " + mod.OpenKeyName + ": " + what), ss);
        }
    }
}
