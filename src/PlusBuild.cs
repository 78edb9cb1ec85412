/*
 * Places building pieces and physics toys a few units ahead of the player and keeps every root
 * object it makes in one list, so they can be counted or removed together. Place and Toy both
 * flatten the player's facing onto the ground, create an empty root at that heading, and hang
 * primitives off it in local space, so each layout turns with the player. Trampoline roots also go
 * into a second list that Tick checks every call to launch the player upward. Clear empties both
 * lists, and other features can add their own objects with Track.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WobblyLifePlus
{
    // ---- Shared physical world builder. Built pieces are real objects in the scene
    //      (physics toys settle and stay). ----
    internal static class PlusBuild
    {
        /// <summary>
        /// Holds roots only, each with its parts as children, so destroying a root removes the
        /// whole piece or toy.
        /// </summary>
        private static readonly List<GameObject> built = new List<GameObject>();   // parts + toys we count
        /// <summary>
        /// Holds trampoline roots; Tick measures against a point in each root's local space, so the
        /// pad's turn and position carry over.
        /// </summary>
        private static readonly List<Transform> pads = new List<Transform>();      // launch pads
        public static readonly string[] Names = { "Block", "Big platform", "Ramp", "Stairs", "Wall", "Trampoline", "Tower", "Bridge" };
        public static readonly string[] Toys = { "Beach ball", "GIANT ball", "Box tower", "Dominoes", "Bowling", "Bouncy balls" };

        /// <summary>
        /// Destroyed objects compare false under Unity's bool conversion, so anything removed
        /// elsewhere drops out before counting.
        /// </summary>
        public static int Count { get { built.RemoveAll(g => !g); return built.Count; } }

        // A structural part, placed just ahead of the player. Returns an error string or null.
        public static string Place(int what, Color col)
        {
            // Player-facing errors come back as strings and success as null, so the caller can
            // show whatever is returned.
            PlayerCharacter pc = G.Char(); if (!pc) return "Load into your world first!";
            Vector3 fwd = pc.transform.forward; fwd.y = 0f;
            // Looking straight up or down leaves almost no horizontal component; world forward
            // stands in so Normalize and LookRotation never get a zero vector.
            if (fwd.sqrMagnitude < 0.01f) fwd = Vector3.forward;
            fwd.Normalize();
            Vector3 basePt = pc.GetCenterFeetPosition() + fwd * 3f;
            // Only the yaw is kept, so pieces stand level whatever the camera pitch.
            float yaw = Quaternion.LookRotation(fwd).eulerAngles.y;

            // Names[what] is read before the switch, so what must be a valid index (0 to 7); 7 is
            // the only value that reaches the default case.
            GameObject root = new GameObject("PLUS build " + Names[what]);
            root.transform.position = basePt;
            root.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            Transform t = root.transform;

            switch (what)
            {
                case 0: // Block
                    PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(0, 0.5f, 0), Vector3.one, col, 0f, true, false);
                    break;
                case 1: // Big platform (walk on it)
                    PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(0, 0.25f, 2f), new Vector3(6f, 0.5f, 6f), col, 0f, true, false);
                    break;
                case 2: // Ramp
                    // The slab is tilted 20 degrees about its local X axis after creation to turn
                    // it into a slope.
                    PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(0, 1f, 2.5f), new Vector3(3f, 0.3f, 6f), col, 0f, true, false)
                        .transform.localRotation = Quaternion.Euler(-20f, 0, 0);
                    break;
                case 3: // Stairs
                    // Each step is taller than the last and sits 0.6 further forward; its centre
                    // is set to half its height so its bottom is at ground level, e.g. k = 5 gives
                    // height 4.4, centre y 2.2, z 3.0.
                    for (int k = 0; k < 6; k++)
                        PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(0, 0.2f + k * 0.4f, k * 0.6f), new Vector3(2.5f, 0.4f + k * 0.8f, 0.6f), col, 0f, true, false)
                            .transform.localPosition = new Vector3(0, (0.4f + k * 0.8f) / 2f, k * 0.6f);
                    break;
                case 4: // Wall
                    PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(0, 1.5f, 0.5f), new Vector3(5f, 3f, 0.4f), col, 0f, true, false);
                    break;
                case 5: // Trampoline (real bounce pad - jump on it)
                    PlusWorld.Part(t, PrimitiveType.Cylinder, new Vector3(0, 0.3f, 1f), new Vector3(3f, 0.3f, 3f), col, 0, true, true);
                    pads.Add(t);
                    break;
                case 6: // Tall tower you can stack up then hop off
                    // Each block is 0.15 narrower and lighter than the one below, e.g. k = 4 is
                    // 1.0 wide at centre y 4.5, with its colour 48 percent of the way to white.
                    for (int k = 0; k < 5; k++)
                        PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(0, 0.5f + k * 1f, 0.5f), new Vector3(1.6f - k * 0.15f, 1f, 1.6f - k * 0.15f), Color.Lerp(col, Color.white, k * 0.12f), 0f, true, false);
                    break;
                default: // Bridge you can walk across (wide gap)
                    PlusWorld.Part(t, PrimitiveType.Cube, new Vector3(0, 0.6f, 5f), new Vector3(2.4f, 0.3f, 10f), col, 0f, true, false);
                    break;
            }
            built.Add(root);
            return null;
        }

        // Other features can count what they build.
        public static void Track(GameObject g) { built.Add(g); }

        // ---- Physical toys you can grab, kick and send flying - with bounce. ----
        public static string Toy(int what)
        {
            PlayerCharacter pc = G.Char(); if (!pc) return "Load into your world first!";
            Vector3 fwd = pc.transform.forward; fwd.y = 0f;
            if (fwd.sqrMagnitude < 0.01f) fwd = Vector3.forward;
            fwd.Normalize();
            GameObject root = new GameObject("PLUS toy " + Toys[what]);
            // Toys start half a unit further out than building pieces and keep the flattened
            // heading, so layouts run away from the player.
            root.transform.position = pc.GetCenterFeetPosition() + fwd * 3.5f;
            root.transform.rotation = Quaternion.LookRotation(fwd);
            Transform t = root.transform;

            switch (what)
            {
                case 0: // Beach ball
                    Body(t, PrimitiveType.Sphere, new Vector3(0, 2f, 0), Vector3.one * 1.2f, new Color(1f, 0.35f, 0.35f), 0.6f, 0.85f);
                    break;
                case 1: // Giant ball
                    Body(t, PrimitiveType.Sphere, new Vector3(0, 4f, 2f), Vector3.one * 5f, new Color(0.3f, 0.6f, 1f), 30f, 0.5f);
                    break;
                case 2: // Box tower to knock over
                    // Twelve cubes form two columns six high: k % 2 picks x -0.5 or 0.55, k / 2
                    // picks the row, e.g. k = 7 is at x 0.55, y 3.56. The 0.02 gaps keep the unit
                    // cubes from overlapping when they spawn.
                    for (int k = 0; k < 12; k++)
                        Body(t, PrimitiveType.Cube, new Vector3((k % 2) * 1.05f - 0.5f, 0.5f + (k / 2) * 1.02f, 0f), Vector3.one, Color.HSVToRGB(k / 12f, 0.55f, 1f), 1.5f, 0.05f);
                    break;
                case 3: // Dominoes in a wave
                    // Dominoes step 0.9 forward along a sine curve, e.g. k = 4 sits about 1.97 to
                    // the side, and alternate white and dark.
                    for (int k = 0; k < 16; k++)
                        Body(t, PrimitiveType.Cube, new Vector3(Mathf.Sin(k * 0.35f) * 2f, 1f, k * 0.9f), new Vector3(0.9f, 2f, 0.2f),
                            k % 2 == 0 ? Color.white : new Color(0.15f, 0.15f, 0.2f), 1f, 0f);
                    break;
                case 4: // Bowling set
                    {
                        // Rows of 1 to 4 pins give ten pins, centred on each row: row 3 has x from
                        // -1.05 to 1.05. The ball sits at the root, 6 units short of the head pin.
                        for (int row = 0; row < 4; row++)
                            for (int k = 0; k <= row; k++)
                                Body(t, PrimitiveType.Cylinder, new Vector3((k - row / 2f) * 0.7f, 0.75f, 6f + row * 0.6f), new Vector3(0.35f, 0.75f, 0.35f), Color.white, 0.8f, 0.1f);
                        Body(t, PrimitiveType.Sphere, new Vector3(0, 0.6f, 0f), Vector3.one * 1.1f, new Color(0.2f, 0.2f, 0.7f), 6f, 0.1f);
                    }
                    break;
                default: // Bouncy balls to pop off walls
                    for (int k = 0; k < 12; k++)
                        Body(t, PrimitiveType.Sphere, new Vector3(UnityEngine.Random.Range(-2f, 2f), 3f + k * 0.6f, UnityEngine.Random.Range(-1f, 2f)),
                            Vector3.one * 0.6f, Color.HSVToRGB(UnityEngine.Random.value, 0.7f, 1f), 0.3f, 0.95f);
                    break;
            }
            Track(root);
            return null;
        }

        /// <summary>
        /// One shared material per bounce tier, created on first use and reused by every toy in
        /// that tier.
        /// </summary>
        private static PhysicMaterial[] bounce = new PhysicMaterial[3];   // rubbery toys
        // A dynamic physics toy (rigidbody). Bouncy ones get a hard bouncy surface.
        private static void Body(Transform parent, PrimitiveType t, Vector3 local, Vector3 scale, Color col, float mass, float bounciness)
        {
            GameObject o = GameObject.CreatePrimitive(t);
            o.transform.SetParent(parent, false);
            o.transform.localPosition = local;
            o.transform.localScale = scale;
            o.GetComponent<Renderer>().sharedMaterial = PlusWorld.Mat(col, false);
            Collider collider = o.GetComponent<Collider>();
            // The requested bounciness only chooses a tier, and the tier sets the real value:
            // above 0.7 gives 0.9 (beach ball 0.85), above 0.3 gives 0.5 (giant ball 0.5),
            // anything else gives 0.05 (dominoes 0).
            int tier = bounciness > 0.7f ? 2 : bounciness > 0.3f ? 1 : 0;
            // Unity's bool check also treats a destroyed material as missing, so it is made again.
            if (!bounce[tier])
                bounce[tier] = new PhysicMaterial("PLUS toy")
                {
                    bounciness = tier == 2 ? 0.9f : tier == 1 ? 0.5f : 0.05f,
                    bounceCombine = PhysicMaterialCombine.Maximum,
                    dynamicFriction = 0.4f, staticFriction = 0.5f
                };
            collider.sharedMaterial = bounce[tier];
            Rigidbody rb = o.AddComponent<Rigidbody>();
            rb.mass = mass;
            // Interpolation smooths the rendered motion between physics steps.
            rb.interpolation = RigidbodyInterpolation.Interpolate;
        }

        // Remove everything the player built.
        public static void Clear()
        {
            // Destroying a root also takes its children with it, including trampolines, toys and
            // anything added through Track.
            foreach (GameObject g in built) if (g) UnityEngine.Object.Destroy(g);
            built.Clear();
            pads.Clear();
        }

        // Launch pads: stepping onto one sends you flying.
        private static float nextPad;
        public static void Tick(PhoneMod mod)
        {
            // The cooldown is checked first so a player standing on a pad is launched only once
            // per half second.
            if (pads.Count == 0 || Time.time < nextPad) return;
            PlayerCharacter pc = G.Char(); if (!pc) return;
            Vector3 p = pc.GetCenterFeetPosition();
            pads.RemoveAll(t => !t);
            foreach (Transform t in pads)
            {
                // Local (0, 0.6, 1) is the top centre of the trampoline disc, which is centred at
                // y 0.3 and is 0.6 tall.
                Vector3 d = p - t.TransformPoint(new Vector3(0, 0.6f, 1f));
                // The player must be within 1.2 vertically and about 1.48 horizontally (squared
                // 2.2), roughly the pad's 1.5 radius.
                if (Mathf.Abs(d.y) < 1.2f && new Vector2(d.x, d.z).sqrMagnitude < 2.2f)
                {
                    // Failures from the launch call are swallowed, and the cooldown below is still
                    // set; only the first matching pad fires.
                    try { pc.GetPlayerBody().SetRagdollVelocityY(26f); mod.Sfx("whoosh"); } catch (Exception) { }
                    nextPad = Time.time + 0.5f;
                    return;
                }
            }
        }
    }
}
