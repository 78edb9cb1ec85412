/*
 * Keeps a walk-in portal ring at a saved home spot and watches the player each Tick to act as a
 * doorway. The spot is stored in config as "x,y,z,turn" and restored in Init, the same way the
 * arcade's is. Tick builds the ring when it is missing. At home, standing inside it opens the
 * worlds app; while away, standing near the current island's home portal point calls
 * PlusWorld.GoHome. A shared cooldown stops either trigger from firing again while the player is
 * still standing there.
 */
using BepInEx.Configuration;
using System;
using System.Globalization;
using UnityEngine;

namespace WobblyLifePlus
{
    // ---- A portal ring you can stand IN: step through and the worlds app opens.
    //      Away from home, the home portal takes you back. ----
    internal static class PlusPortal
    {
        private static ConfigEntry<string> saved;
        private static GameObject home;               // the ring at YOUR place
        private static Vector3? spot; private static float yaw;
        /// <summary>
        /// Time.time before which Tick ignores portal entry.
        /// </summary>
        private static float cool;

        public static void Init(ConfigFile cfg)
        {
            saved = cfg.Bind("Portal", "Spot", "", "Where your worlds portal stands (x,y,z,turn). Set with Tablet > Build > Worlds portal.");
            string[] p = (saved.Value ?? "").Split(',');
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

        // Stand a ring right where the player is facing.
        public static string PlaceHere()
        {
            PlayerCharacter pc = G.Char(); if (!pc) return "Load into your world first!";
            if (PlusWorld.Away) return "Put the portal on the real island.";
            Vector3 fwd = pc.transform.forward; fwd.y = 0f;
            if (fwd.sqrMagnitude < 0.01f) fwd = Vector3.forward;
            fwd.Normalize();
            // The ring stands 4 units ahead and keeps the player's heading, so its opening faces
            // the player and they walk through it along local +z.
            spot = pc.GetCenterFeetPosition() + fwd * 4f;
            yaw = Quaternion.LookRotation(fwd).eulerAngles.y;
            saved.Value = string.Format(CultureInfo.InvariantCulture, "{0:0.00},{1:0.00},{2:0.00},{3:0}", spot.Value.x, spot.Value.y, spot.Value.z, yaw);
            // The ring goes with the object that holds it; Tick rebuilds both at the new spot once
            // they are gone.
            if (home) UnityEngine.Object.Destroy(home.transform.parent.gameObject);   // rebuild at the new spot
            return null;
        }

        // A glowing doorway you can walk into.
        public static GameObject Ring(Transform parent, Vector3 local, Color col)
        {
            GameObject g = new GameObject("PLUS portal"); g.transform.SetParent(parent, false); g.transform.localPosition = local;
            const int seg = 20;
            // Twenty spheres lie on an ellipse 1.8 wide and 2.1 tall around height 2.1, so the
            // bottom touches the ground and the top reaches 4.2; i = 5 gives angle π/2 and the
            // sphere at (0, 4.2).
            for (int i = 0; i < seg; i++)
            {
                float ang = (float)i / seg * Mathf.PI * 2f;
                PlusWorld.Part(g.transform, PrimitiveType.Sphere, new Vector3(Mathf.Cos(ang) * 1.8f, 2.1f + Mathf.Sin(ang) * 2.1f, 0f),
                    Vector3.one * 0.55f, col, 0f, false, true);
            }
            // A thin cylinder turned 90 degrees about X stands upright as the glowing fill inside
            // the ring; rebuilding the colour from r, g and b sets alpha to 1.
            PlusWorld.Part(g.transform, PrimitiveType.Cylinder, new Vector3(0f, 2.1f, 0f), new Vector3(3.2f, 0.02f, 3.8f), new Color(col.r, col.g, col.b), 0f, false, true).transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            PlusWorld.Part(g.transform, PrimitiveType.Cylinder, new Vector3(0f, 0.08f, 0f), new Vector3(4.6f, 0.08f, 4.6f), new Color(0.3f, 0.3f, 0.38f), 0f, true, false);
            return g;
        }
        private static bool Inside(GameObject ring, Vector3 p)
        {
            if (!ring) return false;
            Vector3 lp = ring.transform.InverseTransformPoint(p);
            // The test uses the ring's local space: 1.6 to either side, 1.2 in front or behind,
            // and from 1 below to 4 above the base.
            return Mathf.Abs(lp.x) < 1.6f && Mathf.Abs(lp.z) < 1.2f && lp.y > -1f && lp.y < 4f;
        }

        public static void Tick(PhoneMod mod)
        {
            PlayerCharacter pc = G.Char(); if (!pc) return;
            // The home ring goes up before the cooldown check, so it reappears even during a
            // cooldown or while the phone is open.
            if (spot.HasValue && !home && !PlusWorld.Away)
                home = Ring(new GameObject("PLUS worlds portal") { transform = { position = spot.Value, rotation = Quaternion.Euler(0, yaw, 0) } }.transform, Vector3.zero, new Color(0.75f, 0.45f, 1f));
            if (Time.time < cool || mod.IsOpen) return;
            // The test point is one unit above the feet, roughly the body's middle.
            Vector3 p = pc.GetCenterFeetPosition() + Vector3.up;
            if (PlusWorld.Away)
            {
                PlusIsle isle = PlusWorld.Here;
                if ((p - isle.HomePortal).sqrMagnitude < 2.2f * 2.2f)
                {
                    // The cooldown starts before GoHome is called, so a failed trip also waits 3
                    // seconds; the feedback plays only when GoHome returns null.
                    cool = Time.time + 3f;
                    if (PlusWorld.GoHome() == null) { mod.Ui.Flash(new Color(0.4f, 1f, 0.6f), 1f, true); mod.Sfx("whoosh"); mod.Notify("Portal", "Welcome home!", "worlds"); }
                }
            }
            else if (Inside(home, p))
            {
                cool = Time.time + 4f;
                // The device is opened even if no WorldsApp is found, in which case no app is
                // opened.
                mod.OpenDevice(PhoneMod.Phone); App worlds = mod.Apps.Find(a => a is WorldsApp); if (worlds != null) mod.OpenApp(worlds);
                mod.Sfx("whoosh");
            }
        }
    }
}
