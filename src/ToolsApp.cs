/*
 * Builds the Tools list of phone rows: launching or dashing the player by setting their ragdoll
 * velocity, a toggled low-gravity zone, a host-only money-bag spawn on a five-minute cooldown, and
 * a return to an earlier spot. The gravity object and the cooldown time are static, so they
 * outlive the app and its rows. The row subtitles read them when Build runs. The static Tick must
 * run every frame for the gravity zone to follow the player.
 */
using System;
using HarmonyLib;
using Rewired;
using UnityEngine;

namespace WobblyLifePlus
{
    // Fun tools: launch, dash, moon gravity, money rain and go back.
    internal sealed class ToolsApp : ListApp
    {
        public ToolsApp(PhoneMod mod) : base(mod, "Tools", "tools") { }

        protected override void Build()
        {
            // Launches straight up at 34 units per second, through Kick.
            Rows.Add(new Row("Rocket jump", "boing!", () =>
            {
                Kick(Vector3.up * 34f, "Rocket jump!");
            }) { Chip = new Color(1, 0.5f, 0.2f) });

            Rows.Add(new Row("Dash forward", "zoom!", () =>
            {
                PlayerCharacter pc = G.Char();
                if (pc)
                {
                    // Zeroing y before normalising keeps the dash speed the same whatever the tilt
                    // of the character's forward direction. A small upward push is then added.
                    Vector3 f = pc.transform.forward; f.y = 0;
                    Kick(f.normalized * 30f + Vector3.up * 6f, "Zoom!");
                }
            }) { Chip = new Color(0.3f, 0.8f, 1) });

            // The subtitle shows the gravity state as it was when this list was built.
            Rows.Add(new Row("Moon gravity on me", moon ? "ON" : "OFF", ToggleMoon) { Chip = new Color(0.8f, 0.8f, 0.9f) });

            // For the host, the subtitle shows the remaining cooldown. For example, 100 s after
            // the last rain it reads "wait 200s".
            Rows.Add(new Row("Money bag rain", G.IsHost() ? (Time.time - moneyAt < 300 ? "wait " + Mathf.CeilToInt(300 - (Time.time - moneyAt)) + "s" : "ready") : "host only", MoneyRain) { Chip = new Color(1, 0.85f, 0.2f) });

            Rows.Add(new Row("Go back to where I was", null, () =>
            {
                // Back returns null on success, and then the phone closes. Otherwise its text is
                // shown and the phone stays open.
                string msg = G.Back();
                Mod.Notify("Tools", msg ?? "Back again!", "tools");
                if (msg == null) Mod.Close();
            }) { Chip = new Color(0.5f, 1, 0.6f) });
        }

        private void Kick(Vector3 v, string done)
        {
            PlayerCharacter pc = G.Char();
            // Refuses when there is no character or the player is in a vehicle.
            if (!pc || G.InVehicle()) { Mod.Notify("Tools", "Get out of your vehicle first!", "tools"); return; }
            // The phone closes before the push is applied. Any failure after that is only logged.
            Mod.Close();
            try
            {
                pc.GetPlayerBody().SetRagdollVelocity(v);
                Mod.Sfx("whoosh");
                Mod.Notify("Tools", done, "tools");
            }
            catch (Exception e) { PhoneMod.Warn("kick: " + e.Message); }
        }

        private void ToggleMoon()
        {
            if (moon)
            {
                UnityEngine.Object.Destroy(moon);
                moon = null;
                Mod.Notify("Tools", "Normal gravity again.", "tools");
            }
            else
            {
                // Builds a 5x7x5 trigger box with a kinematic Rigidbody, carrying a GravityArea
                // set to -5 on y. Its priority field is set to 20 through Traverse.
                moon = new GameObject("PLUS moon gravity");
                BoxCollider bc = moon.AddComponent<BoxCollider>();
                bc.isTrigger = true;
                bc.size = new Vector3(5, 7, 5);
                moon.AddComponent<Rigidbody>().isKinematic = true;
                GravityArea g = moon.AddComponent<GravityArea>();
                g.SetGravity(new Vector3(0, -5, 0));
                Traverse.Create(g).Field("priority").SetValue(20);
                Mod.Notify("Tools", "Moon gravity! Jump really high.", "tools");
            }
        }

        public static void Tick()
        {
            if (!moon) return;
            PlayerCharacter pc = G.Char();
            // Centres the box 1.5 above the feet, so the 7-tall box covers the whole body.
            if (pc) moon.transform.position = pc.GetCenterFeetPosition() + Vector3.up * 1.5f;
        }

        private void MoneyRain()
        {
            if (!G.IsHost()) { Mod.Notify("Tools", "Only the host can make it rain.", "tools"); return; }
            // The 300 s cooldown uses scaled Time.time. moneyAt starts at -999, so the first use
            // is always allowed.
            if (Time.time - moneyAt < 300f) { Mod.Notify("Tools", "The clouds are empty. Wait a bit!", "tools"); return; }
            // The cooldown starts before spawning, so it is used up even if every spawn fails.
            moneyAt = Time.time;
            for (int i = 0; i < 6; i++)
            {
                // Each bag's InFront arguments grow by 0.8 and 1 per bag, with up to 2 units of
                // random scatter on x and z.
                Vector3 p = Plus.InFront(2f + i * 0.8f, 6f + i) + new Vector3(UnityEngine.Random.Range(-2f, 2f), 0f, UnityEngine.Random.Range(-2f, 2f));
                try
                {
                    // Each spawn has its own try block, so one failure doesn't stop the rest.
                    NetworkPrefab.SpawnNetworkPrefab("Game/Prefabs/Props/MoneyBag.prefab", null, p, Quaternion.identity, null, true, false, false, true);
                }
                catch (Exception e) { PhoneMod.Warn("money: " + e.Message); }
            }
            Mod.Notify("Tools", "It's raining money bags!", "tools");
            Mod.Close();
        }

        private static GameObject moon;
        private static float moneyAt = -999f;
    }
}
