/*
 * Builds four themed islands out of Unity primitives at runtime, moves the player between them and
 * home, and runs their per-frame rules. PlusWorld keeps the isle the player is on in Here, and
 * every other step reads it. Go calls Ensure before it teleports, because a builder may change the
 * isle's Spawn and ReturnPortal places the home ring from that Spawn. Tick must be called every
 * frame for coin spinning, pickup and respawn, falling off the edge and bounce pads. DrawMap reads
 * the MapBits and MapCols that Part records while an isle is being built, so the minimap depends
 * on those lists having been filled during Ensure.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace WobblyLifePlus
{
    internal static class PlusWorld
    {
        /// <summary>
        /// Fixed order of the four isles, filled once by the static constructor.
        /// </summary>
        public static readonly List<PlusIsle> Isles = new List<PlusIsle>();
        /// <summary>
        /// Null while the player is home; otherwise the isle they are on. Away, Tick and DrawMap
        /// all key off it.
        /// </summary>
        public static PlusIsle Here;
        /// <summary>
        /// Remembered only when leaving from home, so hopping from one isle to another still
        /// returns to the first departure point.
        /// </summary>
        private static Vector3? homeSpot;
        /// <summary>
        /// Time.time before which Tick skips its edge and bounce checks; shared by both the 0.1 s
        /// throttle and the 0.5 s cooldown after a bounce.
        /// </summary>
        private static float nextCheck;
        /// <summary>
        /// Only Sky Islands sets a non-zero Gravity, so it alone gets a low-gravity zone. Every
        /// Spawn defaults to 4 units above Center, and Candy, Lava and Ice builders move theirs
        /// later.
        /// </summary>
        static PlusWorld()
        {
            Isles.Add(new PlusIsle { Name = "Sky Islands", Icon = "sky",
                Blurb = "Floating islands in the clouds. Low gravity: jump SO high!",
                Center = new Vector3(6000, 400, 6000),
                Fog = new Color(0.72f, 0.86f, 1f), Ambient = new Color(0.85f, 0.92f, 1f), Gravity = -6f,
                Build = BuildSky });
            Isles.Add(new PlusIsle { Name = "Candy Island", Icon = "candy",
                Blurb = "Lollipop trees, candy canes and a chocolate river.",
                Center = new Vector3(-6000, 40, 6000),
                Fog = new Color(1f, 0.78f, 0.90f), Ambient = new Color(1f, 0.88f, 0.95f),
                Build = BuildCandy });
            Isles.Add(new PlusIsle { Name = "Lava Island", Icon = "lava",
                Blurb = "A volcano! The lava is bouncy, not hot. Boing!",
                Center = new Vector3(6000, 40, -6000),
                Fog = new Color(0.45f, 0.2f, 0.15f), Ambient = new Color(1f, 0.6f, 0.45f),
                Build = BuildLava });
            Isles.Add(new PlusIsle { Name = "Ice Island", Icon = "ice",
                Blurb = "Snowy hills, ice pillars and a giant snowman.",
                Center = new Vector3(-6000, 40, -6000),
                Fog = new Color(0.85f, 0.93f, 1f), Ambient = new Color(0.9f, 0.95f, 1f),
                Build = BuildIce });
            foreach (var i in Isles) i.Spawn = i.Center + new Vector3(0, 4, 0);
        }

        /// <summary>
        /// Returns null on success or a message for the player. The order matters: the home spot is
        /// captured first, then the isle is built, then the teleport, and the isle is entered only
        /// if G.TeleportTo returned null.
        /// </summary>
        public static string Go(PlusIsle isle)
        {
            var pc = G.Char();
            if (!pc) return "Load into your world first!";
            if (G.InVehicle()) return "Get out of your vehicle first. Cars can't fly that far!";
            // Skipped when already away, so the stored home is never overwritten with an island
            // position.
            if (Here == null) homeSpot = pc.GetCenterFeetPosition();
            Ensure(isle);
            var err = G.TeleportTo(isle.Spawn, isle.Center);
            if (err != null) return err;
            Enter(isle);
            return null;
        }

        /// <summary>
        /// Falls back to G.StartSpot when no spot was stored and gives up with a message if that is
        /// also null. The target is lifted 2 units above the stored spot, and Leave runs only after
        /// a teleport that returned no error.
        /// </summary>
        public static string GoHome()
        {
            if (Here == null) return "You are already home!";
            if (homeSpot == null) homeSpot = G.StartSpot;
            if (homeSpot == null) return "Use Taxi to get home!";
            var err = G.TeleportTo(homeSpot.Value + Vector3.up * 2f);
            if (err != null) return err;
            Leave();
            return null;
        }

        public static bool Away { get { return Here != null; } }

        /// <summary>
        /// Sets Here, then tints fog and ambient light for the local player. Each effect sits in
        /// its own try block so a failure in one still lets the other apply; fog failures are
        /// logged, ambient failures are ignored.
        /// </summary>
        private static void Enter(PlusIsle isle)
        {
            Here = isle;
            var me = G.Me();
            try
            {
                var day = DayNightCycle.InstanceExists ? DayNightCycle.Instance : null;
                if (day && me) { day.SetUseOverrideFogColor(me, true); day.SetOverrideFogColor(me, isle.Fog); }
            }
            catch (Exception e) { PhoneMod.Warn("fog: " + e.Message); }
            try
            {
                if (me && UnitySingleton<PlayerAmbientManager>.Instance)
                    UnitySingleton<PlayerAmbientManager>.Instance.Show(me, isle.Ambient);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Clears Here first, so the isle counts as left even if restoring fog or ambient light
        /// throws.
        /// </summary>
        private static void Leave()
        {
            Here = null;
            var me = G.Me();
            try
            {
                var day = DayNightCycle.InstanceExists ? DayNightCycle.Instance : null;
                if (day && me) day.SetUseOverrideFogColor(me, false);
            }
            catch (Exception) { }
            try
            {
                if (me && UnitySingleton<PlayerAmbientManager>.Instance)
                    UnitySingleton<PlayerAmbientManager>.Instance.ShowDefault(me);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Per-frame work, all skipped when home. Coins are handled every frame so they spin
        /// smoothly, while the edge and bounce checks below run at most every 0.1 s.
        /// </summary>
        public static void Tick(PhoneMod mod)
        {
            if (Here == null) return;
            var pc = G.Char();
            if (!pc) return;
            var isle = Here;
            // A destroyed Root is treated as unbuilt, so the isle is rebuilt and the rest of this
            // frame is skipped.
            if (!isle.Root) { Ensure(isle); return; }
            Vector3 p = pc.GetCenterFeetPosition();

            float spin = Time.time * 120f;
            for (int i = 0; i < isle.Coins.Count; i++)
            {
                var c = isle.Coins[i];
                if (!c) continue;
                // Hidden coins reappear once Time.time passes their CoinBack entry; Coins and
                // CoinBack share indices, which Ensure keeps aligned by clearing both together.
                if (!c.activeSelf) { if (Time.time > isle.CoinBack[i]) c.SetActive(true); continue; }
                // Tips the flat cylinder onto its edge and turns it about the vertical axis at 120
                // degrees per second.
                c.transform.rotation = Quaternion.Euler(90, spin, 0);
                // The pickup point is 1 unit above the feet, and a squared distance under 2.6
                // means closer than about 1.61 units.
                if ((c.transform.position - (p + Vector3.up * 1f)).sqrMagnitude < 2.6f)
                {
                    c.SetActive(false);
                    isle.CoinBack[i] = Time.time + 90f;
                    // The sound and notice play only when G.AddMoney returns true; the coin hides
                    // and starts its 90 s timer either way.
                    if (G.AddMoney(25)) { mod.Sfx("coin"); mod.Notify(isle.Name, "+$25 coin!", "bank"); }
                }
            }

            if (Time.time < nextCheck) return;
            nextCheck = Time.time + 0.1f;

            float flat = new Vector2(p.x - isle.Center.x, p.z - isle.Center.z).magnitude;
            // Out of bounds means more than 45 below Center or more than 400 away horizontally.
            // Sky Islands, at y 400, resets the player once they drop below y 355.
            if (p.y < isle.Center.y - 45f || flat > 400f)
            {
                // Beyond 1200 units the player is no longer on this isle at all, so the away state
                // and fog are cleared without teleporting back.
                if (flat > 1200f) { Leave(); return; }
                G.TeleportTo(isle.Spawn, isle.Center);
                mod.Notify(isle.Name, "Whoops! Back to the start.", "worlds");
                return;
            }
            foreach (var r in isle.BouncePads)
            {
                // A pad fires when the feet are inside its XZ rectangle and within 1.6 of BounceY.
                // The 0.5 s cooldown that follows stops the same jump from being pushed again on
                // the next check.
                if (r.Contains(new Vector2(p.x, p.z)) && Mathf.Abs(p.y - isle.BounceY) < 1.6f)
                {
                    try { pc.GetPlayerBody().SetRagdollVelocityY(isle.BouncePower); mod.Sfx("whoosh"); } catch (Exception) { }
                    nextCheck = Time.time + 0.5f;
                    return;
                }
            }
        }

        // ------------------------------------------------------------ building
        private static void Ensure(PlusIsle isle)
        {
            // Does nothing once built. Otherwise it clears every per-isle list so indices start
            // fresh, sets building so Part records minimap shapes, and resets building even if the
            // builder throws. After that it adds the return ring and, when Gravity is non-zero,
            // the gravity zone.
            if (isle.Root) return;
            isle.Coins.Clear(); isle.CoinBack.Clear(); isle.BouncePads.Clear();
            isle.MapBits.Clear(); isle.MapCols.Clear();
            building = isle;
            isle.Root = new GameObject("PLUS World - " + isle.Name);
            isle.Root.transform.position = isle.Center;
            try { isle.Build(isle, isle.Root.transform); }
            catch (Exception e) { PhoneMod.Warn("build " + isle.Name + ": " + e); }
            building = null;
            ReturnPortal(isle);
            if (isle.Gravity != 0f) LowGravity(isle);
            PhoneMod.Info("Built world " + isle.Name + " (" + isle.Root.transform.childCount + " parts).");
        }

        /// <summary>
        /// -2 means not looked up yet, since NameToLayer returns -1 for a missing layer.
        /// </summary>
        private static int worldLayer = -2;
        private static int WorldLayer
        {
            get
            {
                if (worldLayer == -2)
                {
                    worldLayer = LayerMask.NameToLayer("World");
                    // Falls back to layer 0 when no "World" layer exists.
                    if (worldLayer < 0) worldLayer = 0;
                }
                return worldLayer;
            }
        }

        private static readonly Dictionary<int, Material> mats = new Dictionary<int, Material>();
        /// <summary>
        /// Caches one material per colour and glow flag. The "&amp;&amp; m" check rebuilds an entry
        /// whose material was destroyed. Glow turns on emission at 1.6 times the colour, and
        /// DontUnloadUnusedAsset keeps cached materials alive across unused-asset cleanups.
        /// </summary>
        public static Material Mat(Color c, bool glow = false)
        {
            int k = c.GetHashCode() ^ (glow ? 7 : 0);
            Material m;
            if (mats.TryGetValue(k, out m) && m) return m;
            m = new Material(Shader.Find("Standard") ?? Shader.Find("Legacy Shaders/Diffuse")
                             ?? Shader.Find("Diffuse") ?? Shader.Find("Unlit/Color"));
            m.color = c;
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", 0.15f);
            if (glow && m.HasProperty("_EmissionColor"))
            {
                m.EnableKeyword("_EMISSION");
                m.SetColor("_EmissionColor", c * 1.6f);
            }
            m.hideFlags = HideFlags.DontUnloadUnusedAsset;
            mats[k] = m;
            return m;
        }

        private static PlusIsle building;
        /// <summary>
        /// Creates a primitive under root with position, yaw and scale in root's local space
        /// (SetParent with false keeps them local). Only solid cylinders and spheres at least 8
        /// wide, placed directly under the isle being built, go onto the minimap as (x, z, radius,
        /// colour index). The 46-wide Sky base becomes a disc of radius 23.
        /// </summary>
        public static GameObject Part(Transform root, PrimitiveType type, Vector3 local,
            Vector3 scale, Color col, float yaw = 0f, bool solid = true, bool glow = false)
        {
            var o = GameObject.CreatePrimitive(type);
            o.name = type.ToString();
            o.layer = WorldLayer;
            o.transform.SetParent(root, false);
            o.transform.localPosition = local;
            o.transform.localRotation = Quaternion.Euler(0, yaw, 0);
            o.transform.localScale = scale;
            o.GetComponent<Renderer>().sharedMaterial = Mat(col, glow);
            if (building != null && root == building.Root.transform && solid
                && (type == PrimitiveType.Cylinder || type == PrimitiveType.Sphere)
                && scale.x >= 8f)
            {
                building.MapCols.Add(col);
                // The w component is the index of the colour just added, so MapBits and MapCols
                // must only grow together.
                building.MapBits.Add(new Vector4(local.x, local.z, scale.x / 2f, building.MapCols.Count - 1));
            }

            var collider = o.GetComponent<Collider>();
            // Non-solid parts lose their collider entirely, which makes clouds and coins
            // pass-through.
            if (!solid)
            {
                if (collider) UnityEngine.Object.Destroy(collider);
            }
            else if (type == PrimitiveType.Cylinder && collider)
            {
                // Unity's cylinder primitive comes with a capsule collider, which is rounded at
                // the ends; a mesh collider on the cylinder mesh gives flat tops to stand on.
                UnityEngine.Object.Destroy(collider);
                var mc = o.AddComponent<MeshCollider>();
                mc.sharedMesh = o.GetComponent<MeshFilter>().sharedMesh;
            }
            return o;
        }

        private static void Coin(PlusIsle isle, Transform root, Vector3 local)
        {
            // A thin glowing, non-solid disc 1.1 wide; being under 8 wide, it never lands on the
            // shape list.
            var o = Part(root, PrimitiveType.Cylinder, local, new Vector3(1.1f, 0.08f, 1.1f),
                new Color(1f, 0.82f, 0.10f), 0f, false, true);
            o.name = "PLUS coin";
            isle.Coins.Add(o);
            // The starting respawn time of 0 keeps CoinBack aligned with Coins; coins start
            // active, so it is not read until the first pickup.
            isle.CoinBack.Add(0f);
        }

        /// <summary>
        /// Adds a glowing cube and records its world XZ square for Tick. BounceY, set to the pad's
        /// centre height plus 0.2, and BouncePower are single values that each call overwrites, so
        /// an isle keeps only the last pad's numbers; every builder here calls Pad once.
        /// </summary>
        private static void Pad(PlusIsle isle, Transform root, Vector3 local, float size, Color col, float power)
        {
            Part(root, PrimitiveType.Cube, local, new Vector3(size, 0.4f, size), col, 0f, true, true);
            var w = isle.Center + local;
            isle.BouncePads.Add(new Rect(w.x - size / 2f, w.z - size / 2f, size, size));
            isle.BounceY = w.y + 0.2f;
            isle.BouncePower = power;
        }

        /// <summary>
        /// A trigger box 820 by 300 by 820 centred 60 above Center covers x and z within 410 and y
        /// from 90 below to 210 above. The GravityArea priority is written through its "priority"
        /// field by reflection.
        /// </summary>
        private static void LowGravity(PlusIsle isle)
        {
            try
            {
                var go = new GameObject("PLUS gravity");
                go.transform.SetParent(isle.Root.transform, false);
                var box = go.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(820f, 300f, 820f);
                box.center = new Vector3(0f, 60f, 0f);
                var a = go.AddComponent<GravityArea>();
                a.SetGravity(new Vector3(0f, isle.Gravity, 0f));
                Traverse.Create(a).Field("priority").SetValue(10);
            }
            catch (Exception e) { PhoneMod.Warn("gravity: " + e.Message); }
        }

        // ------------------------------------------------------------ islands
        private static Vector3 Ring(float angle, float radius, float y)
        {
            // Angle is in degrees and the point lies on a circle in the XZ plane at height y;
            // Ring(90, 44, 3) is about (0, 3, 44).
            float a = angle * Mathf.Deg2Rad;
            return new Vector3(Mathf.Cos(a) * radius, y, Mathf.Sin(a) * radius);
        }

        /// <summary>
        /// A grass disc over rock with a non-solid rock sphere beneath, so the minimap shows the
        /// grass and rock discs but not the sphere.
        /// </summary>
        private static void BuildSky(PlusIsle isle, Transform r)
        {
            var grass = new Color(0.45f, 0.85f, 0.35f);
            var rock = new Color(0.55f, 0.38f, 0.22f);
            Part(r, PrimitiveType.Cylinder, new Vector3(0, -1, 0), new Vector3(46, 1, 46), grass, 0, true, false);
            Part(r, PrimitiveType.Cylinder, new Vector3(0, -5, 0), new Vector3(40, 3, 40), rock, 0, true, false);
            Part(r, PrimitiveType.Sphere, new Vector3(0, -12, 0), new Vector3(28, 14, 28), rock, 0, false, false);

            // floating islands with coins
            for (int i = 0; i < 8; i++)
            {
                // Eight small islands every 45 degrees at radius 44, with heights cycling 3, 7,
                // 11.
                var p = Ring(i * 45f, 44f, 3f + (i % 3) * 4f);
                Part(r, PrimitiveType.Cylinder, p, new Vector3(12, 1, 12), grass, 0, true, false);
                Part(r, PrimitiveType.Cylinder, p + new Vector3(0, -3, 0), new Vector3(9, 2.5f, 9), rock, 0, true, false);
                Coin(isle, r, p + new Vector3(0, 2.2f, 0));
            }
            // platform up high
            Part(r, PrimitiveType.Cylinder, new Vector3(0, 38, 0), new Vector3(16, 1, 16), grass, 0, true, false);
            // 1.57 radians is about 90 degrees, so four coins sit at the compass points 4 units
            // from the centre of the high platform.
            for (int i = 0; i < 4; i++)
                Coin(isle, r, new Vector3(Mathf.Cos(i * 1.57f) * 4f, 40.5f, Mathf.Sin(i * 1.57f) * 4f));

            Pad(isle, r, new Vector3(10, 0, 0), 4f, new Color(1f, 0.9f, 0.2f), 42f);

            // little trees on the main island
            for (int i = 0; i < 6; i++)
            {
                var p = Ring(i * 60f + 20f, 14f, 0f);
                Part(r, PrimitiveType.Cylinder, p + new Vector3(0, 2.5f, 0), new Vector3(1, 2.5f, 1), new Color(0.5f, 0.32f, 0.18f), 0, true, false);
                Part(r, PrimitiveType.Sphere, p + new Vector3(0, 6.5f, 0), new Vector3(5, 5, 5), new Color(0.3f, 0.75f, 0.3f), 0, true, false);
            }
            // clouds
            for (int i = 0; i < 22; i++)
            {
                // Clouds are non-solid, so they have no collider and stay off the minimap.
                var p = Ring(i * 33f, 70f + (i % 4) * 18f, -20f + (i % 5) * 9f);
                Part(r, PrimitiveType.Sphere, p, new Vector3(16, 7, 11), Color.white, (i * 17) % 360, false, false);
                Part(r, PrimitiveType.Sphere, p + new Vector3(5, 2, 2), new Vector3(10, 6, 9), Color.white, 0, false, false);
            }
        }

        /// <summary>
        /// Fourteen decorations at 25.7 degrees apart (about 360/14) on radii cycling 22, 33, 44
        /// and 55. Even slots get lollipops and odd slots get striped canes, each with a coin 3
        /// units to the side.
        /// </summary>
        private static void BuildCandy(PlusIsle isle, Transform r)
        {
            var pink = new Color(1f, 0.62f, 0.8f);
            var brown = new Color(0.45f, 0.25f, 0.12f);
            Part(r, PrimitiveType.Cylinder, new Vector3(0, -1, 0), new Vector3(150, 1, 150), pink, 0, true, false);
            Part(r, PrimitiveType.Cylinder, new Vector3(0, -4, 0), new Vector3(146, 3, 146), new Color(0.98f, 0.92f, 0.8f), 0, true, false);
            // chocolate river
            Part(r, PrimitiveType.Cube, new Vector3(0, 0.05f, 30), new Vector3(140, 0.3f, 10), brown, 10, true, false);

            var swirls = new Color[] { new Color(1f, 0.3f, 0.35f), new Color(0.35f, 0.75f, 1f), new Color(0.6f, 1f, 0.4f), new Color(1f, 0.85f, 0.2f), new Color(0.8f, 0.45f, 1f) };
            for (int i = 0; i < 14; i++)
            {
                // Radii cycle through 22, 33, 44 and 55 from i % 4.
                var p = Ring(i * 25.7f, 22f + (i % 4) * 11f, 0f);
                if (i % 2 == 0)
                {
                    // lollipop stick
                    Part(r, PrimitiveType.Cylinder, p + new Vector3(0, 4, 0), new Vector3(0.6f, 4, 0.6f), Color.white, 0, true, false);
                    Part(r, PrimitiveType.Sphere, p + new Vector3(0, 9, 0), new Vector3(5, 5, 1.2f), swirls[i % swirls.Length], (i * 30) % 360, true, false);
                }
                else
                {
                    // candy cane
                    for (int j = 0; j < 6; j++)
                        Part(r, PrimitiveType.Cylinder, p + new Vector3(0, 1 + j * 2f, 0),
                            new Vector3(1.2f, 1f, 1.2f), (j % 2 == 0) ? new Color(0.95f, 0.15f, 0.2f) : Color.white, 0, true, false);
                    Part(r, PrimitiveType.Sphere, p + new Vector3(0.8f, 12.5f, 0), new Vector3(2.2f, 1.6f, 1.4f), new Color(0.95f, 0.15f, 0.2f), 0, true, false);
                }
                Coin(isle, r, p + new Vector3(3, 1.4f, 0));
            }
            // candy mountains
            for (int i = 0; i < 6; i++)
                Part(r, PrimitiveType.Sphere, Ring(i * 60f + 30f, 52f, 0f), new Vector3(14, 10, 14), swirls[i % swirls.Length], 0, true, false);

            // great tree castle
            Part(r, PrimitiveType.Cylinder, new Vector3(0, 3, 0), new Vector3(16, 3, 16), new Color(0.55f, 0.32f, 0.18f), 0, true, false);
            Part(r, PrimitiveType.Cylinder, new Vector3(0, 6.5f, 0), new Vector3(11, 0.6f, 11), Color.white, 0, true, false);
            Pad(isle, r, new Vector3(0, 6.9f, 0), 3f, new Color(1f, 0.4f, 0.7f), 34f);
            // Spawn moves 20 units south of the castle, so ReturnPortal, which runs after this
            // builder, places the ring at local (0, 0, -26).
            isle.Spawn = isle.Center + new Vector3(0, 4, -20f);
        }

        /// <summary>
        /// The volcano is seven cylinder steps shrinking from 60 to 15 wide and rising 3 units
        /// each.
        /// </summary>
        private static void BuildLava(PlusIsle isle, Transform r)
        {
            var dark = new Color(0.28f, 0.25f, 0.27f);
            var lava = new Color(1f, 0.42f, 0.05f);
            Part(r, PrimitiveType.Cylinder, new Vector3(0, -1, 0), new Vector3(150, 1, 150), dark, 0, true, false);
            // volcano cone (ring steps)
            for (int i = 0; i < 7; i++)
            {
                // Steps 0 to 6 give widths 60, 52.5, 45, 37.5, 30, 22.5 and 15.
                float size = 60f - i * 7.5f;
                Part(r, PrimitiveType.Cylinder, new Vector3(0, 1 + i * 3, 0), new Vector3(size, 1.6f, size),
                    Color.Lerp(dark, new Color(0.4f, 0.22f, 0.18f), i / 7f), 0, true, false);
            }
            // lava pool on top
            Part(r, PrimitiveType.Cylinder, new Vector3(0, 21.8f, 0), new Vector3(10, 0.3f, 10), lava, 0, true, true);
            // lava rivers
            for (int i = 0; i < 6; i++)
            {
                var p = Ring(i * 60f, 52f, 0.05f);
                Part(r, PrimitiveType.Cylinder, p, new Vector3(12, 0.2f, 12), lava, 0, true, true);
                // Each river coin is offset 9 units sideways, 90 degrees around from its pool's
                // angle.
                Coin(isle, r, p + new Vector3(0, 1.5f, 0) + Ring(i * 60f + 90f, 9f, 0));
                Part(r, PrimitiveType.Cube, Ring(i * 60f + 30f, 62f, 3f),
                    new Vector3(4, 6 + (i % 3) * 3, 4), dark, (i * 20) % 360, true, false);
            }
            // coins spiralling up the volcano
            for (int i = 0; i < 6; i++)
                Coin(isle, r, Ring(i * 60, 20f - i * 0.5f, 3.2f + i * 3f));
            // the lava pool on top is a bounce pad
            Pad(isle, r, new Vector3(0, 21.8f, 0), 9f, lava, 48f);
            // The spawn sits outside the 60-wide cone so players start on flat ground facing it.
            isle.Spawn = isle.Center + new Vector3(0, 4, -70);
        }

        /// <summary>
        /// Snow disc with seven hills, twelve ice pillars topped with coins, a three-ball snowman
        /// and a single bounce pad.
        /// </summary>
        private static void BuildIce(PlusIsle isle, Transform r)
        {
            var snow = new Color(0.95f, 0.97f, 1f);
            var ice = new Color(0.6f, 0.85f, 1f);
            Part(r, PrimitiveType.Cylinder, new Vector3(0, -1, 0), new Vector3(150, 1, 150), snow, 0, true, false);
            // snow hills
            for (int i = 0; i < 7; i++)
                Part(r, PrimitiveType.Sphere, Ring(i * 51, 40f + (i % 2) * 18f, -2), new Vector3(22, 12 + (i % 3) * 4, 22), snow, 0, true, false);
            // ice pillars with coins on top
            for (int i = 0; i < 12; i++)
            {
                var p = Ring(i * 30f + 15f, 25f + (i % 3) * 8f, 0f);
                // Pillar height 6, 8, 10 or 12 from i % 4, with the centre raised so the base
                // stays on the ground; the coin above uses the same i % 4 steps.
                Part(r, PrimitiveType.Cube, p + new Vector3(0, 3 + (i % 4), 0), new Vector3(2.4f, 6 + (i % 4) * 2, 2.4f), ice, i * 22 % 360, true, false);
                Coin(isle, r, p + new Vector3(0, 8.5f + (i % 4) * 2f, 0));
            }
            // snowman
            Part(r, PrimitiveType.Sphere, new Vector3(0, 4, 0), new Vector3(10, 10, 10), snow, 0, true, false);
            Part(r, PrimitiveType.Sphere, new Vector3(0, 11, 0), new Vector3(7, 7, 7), snow, 0, true, false);
            Part(r, PrimitiveType.Sphere, new Vector3(0, 16, 0), new Vector3(5, 5, 5), snow, 0, true, false);
            // The nose is rotated after Part returns so it points out horizontally; Part only
            // applies yaw.
            Part(r, PrimitiveType.Cylinder, new Vector3(0, 16, -2.8f), new Vector3(0.6f, 1.2f, 0.6f), new Color(1f, 0.5f, 0.1f), 0, false, false).transform.localRotation = Quaternion.Euler(90, 0, 0);
            Part(r, PrimitiveType.Cylinder, new Vector3(0, 19.2f, 0), new Vector3(4, 1.6f, 4), new Color(0.1f, 0.1f, 0.12f), 0, true, false);

            Pad(isle, r, new Vector3(12, 0, 0), 4f, ice, 36f);
            isle.Spawn = isle.Center + new Vector3(0, 4, -22);
        }

        // return portal: a ring back to where you came from
        private static void ReturnPortal(PlusIsle isle)
        {
            // Puts the ring 4 below and 6 south of the spawn in local space. For Lava, spawn (0,
            // 4, -70) gives (0, 0, -76), and HomePortal stores the world position for the minimap.
            var local = isle.Spawn - isle.Center + new Vector3(0, -4, -6);
            PlusPortal.Ring(isle.Root.transform, local, new Color(0.4f, 1f, 0.6f));
            isle.HomePortal = isle.Center + local;
        }

        // -------------------------------------------------------------- map
        public static void DrawMap()
        {
            // Draws nothing at home, without pc, or while the phone is open. All sizes scale from
            // Screen.height; at 1080 the disc radius is about 163 px, and 95 world units reach its
            // edge (about 1.72 px per unit).
            var isle = Here;
            var pc = G.Char();
            if (isle == null || !pc || PhoneMod.Instance.IsOpen) return;
            float sh = Screen.height;
            float rad = sh * 0.151f;
            var mid = new Vector2(sh * 0.171f, sh * 0.782f);
            var box = new Rect(mid.x - rad, mid.y - rad, rad * 2, rad * 2);
            GUI.color = new Color(0.20f, 0.55f, 0.90f, 1f);
            GUI.DrawTexture(box, Gfx.Disc);
            GUI.color = Color.white;
            const float range = 95f;
            float k = rad / range;
            Vector3 p = pc.GetCenterFeetPosition() - isle.Center;

            // GUI y grows downward, so world z is subtracted to keep north at the top.
            Func<float, float, Vector2> map = (x, z) => new Vector2(mid.x + x * k, mid.y - z * k);
            foreach (var b in isle.MapBits)
            {
                var w = map(b.x, b.y);
                float sz = Mathf.Max(2f, b.z * k);
                // A shape is skipped only when it lies entirely outside the disc; the minimum 2 px
                // radius keeps small shapes visible.
                if ((w - mid).magnitude - sz > rad) continue;
                var c = isle.MapCols[(int)b.w];
                GUI.color = new Color(c.r, c.g, c.b, 1f);
                GUI.DrawTexture(new Rect(w.x - sz, w.y - sz, sz * 2, sz * 2), Gfx.Disc);
            }
            GUI.color = new Color(1f, 0.85f, 0.10f);
            foreach (var c in isle.Coins)
                if (c && c.activeSelf)
                {
                    Vector3 q = c.transform.position - isle.Center;
                    var w = map(q.x, q.z);
                    // Only active coins are drawn, and a coin is drawn only when it sits fully 3
                    // px inside the rim.
                    if ((w - mid).magnitude < rad - 3f) GUI.DrawTexture(new Rect(w.x - 3, w.y - 3, 6, 6), Gfx.Disc);
                }
            // the way home
            Vector3 homeLocal = isle.HomePortal - isle.Center;
            var homeAt = map(homeLocal.x, homeLocal.z);
            GUI.color = new Color(0.4f, 1f, 0.6f);
            GUI.DrawTexture(new Rect(homeAt.x - 5, homeAt.y - 5, 10, 10), Gfx.Ring);
            // you are here
            var me = map(p.x, p.z);
            // A player beyond the map's range is pinned to the rim in their direction, 6 px in, so
            // the marker never leaves the disc.
            if ((me - mid).magnitude > rad - 6f) me = mid + (me - mid).normalized * (rad - 6f);
            GUI.color = Color.white;
            GUI.DrawTexture(new Rect(me.x - 7, me.y - 7, 14, 14), Gfx.Disc);
            GUI.color = new Color(0.9f, 0.2f, 0.3f);
            GUI.DrawTexture(new Rect(me.x - 4, me.y - 4, 8, 8), Gfx.Disc);
            GUI.color = Color.white;
            var name = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter,
                fontSize = Mathf.RoundToInt(sh * 0.020f), fontStyle = FontStyle.Bold };
            // The name panel sits just above the disc and spans its width.
            var nameBox = new Rect(mid.x - rad, mid.y - rad - sh * 0.04f, rad * 2, sh * 0.035f);
            Gfx.Panel(nameBox, new Color(0, 0, 0, 0.55f), 8f);
            GUI.Label(nameBox, isle.Name, name);
        }
    }
}
