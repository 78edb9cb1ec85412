/*
 * Runs a scripted self-test as a coroutine. Start polls until G.Char() returns something, pressing
 * the save-player selector along the way and, after 25 seconds, loading a save slot itself. It
 * then waits 12 seconds and takes the first log and screenshot. The Flag file's text picks the
 * route: with "v2" only the V2 sequence runs. Otherwise it cycles three phone devices, plays the
 * games app, builds, optionally summons, tours every island and returns home. Each step writes a
 * timestamped log line, and the numbered screenshot names follow the order of the steps.
 */
using System;
using System.Collections;
using System.IO;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace WobblyLifePlus
{
    internal sealed class PlusTest : MonoBehaviour
    {
        /// <summary>
        /// Start reads this file with no existence check, so a missing file throws there and ends
        /// the coroutine before the first log line is written.
        /// </summary>
        public static string Flag => Path.Combine(Paths.ConfigPath, "plus-test.txt");
        private static string Shots => Path.Combine(Paths.ConfigPath, "plus-shots");
        private static string LogFile => Path.Combine(Paths.ConfigPath, "plus-test-log.txt");

        /// <summary>
        /// Set once the fallback slot load has been requested, so the wait loop asks for it at most
        /// once even though loading spans several polls.
        /// </summary>
        private bool starting;
        /// <summary>
        /// Earliest realtime at which a selector may be pressed again. It starts at zero, so the
        /// first visible selector is pressed at once, and each press pushes it 6 seconds ahead.
        /// </summary>
        private float pickAt;

        private static void Log(string s)
        {
            // Appends rather than overwrites; Start empties the file first, so each run's log
            // starts clean. Each line gets a 24-hour timestamp and a CRLF ending.
            File.AppendAllText(LogFile, DateTime.Now.ToString("HH:mm:ss ") + s + "\r\n");
        }

        private static void Shot(string name)
        {
            // Callers yield a frame or more after this before moving on, so the capture is taken
            // before the scene changes.
            ScreenCapture.CaptureScreenshot(Path.Combine(Shots, name + ".png"));
            Log("shot " + name);
        }

        private IEnumerator Start()
        {
            // Must exist before any screenshot is requested; CreateDirectory does nothing if the
            // folder is already there.
            Directory.CreateDirectory(Shots);
            File.WriteAllText(LogFile, "");
            // The trimmed text is tested with Contains, so one file can carry several switches
            // such as "v2", "noload" and "summon" together.
            string what = File.ReadAllText(Flag).Trim();
            Log("test started: " + what);

            var mod = PhoneMod.Instance;

            // wait for the player to actually be in the world
            float t0 = Time.realtimeSinceStartup;
            // Polls every 2 real seconds; realtime waits do not depend on the game's time scale.
            while (G.Char() == null)
            {
                yield return new WaitForSecondsRealtime(2f);
                // After 240 seconds the whole test stops, and nothing after this loop runs.
                if (Time.realtimeSinceStartup - t0 > 240f) { Log("never got into the world"); yield break; }
                // Checked again after the wait so no picker is pressed once the character has
                // appeared.
                if (G.Char() != null) break;

                // click the game's character picker if present (and again if it reappears)
                foreach (var sel in FindObjectsOfType<UISavePlayerSelector>())
                    if (sel && sel.gameObject.activeInHierarchy && Time.realtimeSinceStartup >= pickAt)
                    {
                        // A negative slot is clamped to 0, and any exception also leaves 0.
                        int slot = 0;
                        try { slot = Mathf.Max(0, SaveGameManager.InstanceRaw.GetLastSelectedPlayerSlot()); } catch (Exception) { }
                        Log("picking player " + slot);
                        // Set before the press, so even a failed press is not retried for 6
                        // seconds. If two selectors are visible, only the first one in this pass
                        // is pressed.
                        pickAt = Time.realtimeSinceStartup + 6f;
                        // OnPressed is reached by reflection, so a missing or changed method shows
                        // up only as a logged exception.
                        try { AccessTools.Method(typeof(UISavePlayerSelector), "OnPressed").Invoke(sel, new object[] { slot }); }
                        catch (Exception e) { Log("pick failed " + e.Message); }
                    }

                // if it still hasn't started after a while, start it ourselves through the game's own api
                var gi = UnitySingleton<GameInstance>.InstanceExists ? UnitySingleton<GameInstance>.Instance : null;
                // The fallback runs only if both singletons exist, the flag lacks "noload", no
                // load has started, and at least 25 seconds have passed. For example, a poll at 26
                // s fires it, and one at 28 s is blocked by starting.
                if (gi != null && SaveGameManager.InstanceExists && !what.Contains("noload")
                    && !starting && Time.realtimeSinceStartup - t0 >= 25f)
                {
                    starting = true;
                    // Defaults to slot 1. The private saveInfoData field, read through Traverse,
                    // overrides this when its lastLoadedSlot is above zero.
                    int slot = 1;
                    try
                    {
                        var info = Traverse.Create(SaveGameManager.InstanceRaw).Field("saveInfoData").GetValue<SaveInfoData>();
                        if (info != null && info.lastLoadedSlot > 0) slot = info.lastLoadedSlot;
                    }
                    catch (Exception e) { Log("slot? " + e.Message); }
                    Log("loading slot " + slot);
                    try
                    {
                        // Play is called only from this callback, after the slot is active;
                        // meanwhile the loop keeps polling.
                        SaveGameManager.InstanceRaw.SetActiveSlot(delegate (SaveSlotInfoData x)
                        {
                            Log("slot loaded, playing");
                            try { gi.Play(false); } catch (Exception e) { Log("play failed " + e); }
                        }, slot);
                    }
                    catch (Exception e) { Log("slot failed " + e); }
                }
            }
            Log("in the world after " + (Time.realtimeSinceStartup - t0).ToString("0") + "s");
            yield return new WaitForSecondsRealtime(12f);
            // One line of counters; pets shows -1 when Plus.Pets() returns null.
            Log("shader: " + PlusWorld.Mat(Color.red, false).shader.name
                + "  clothes " + Plus.Clothes().Count + "  pets " + (Plus.Pets() != null ? Plus.Pets().Length : -1)
                + "  rides " + G.Rides().Count + "  host " + G.IsHost() + "  money " + G.Money());
            Plus.Props();
            Shot("00-world");

            // With "v2" in the flag only V2 runs, and the device, build, summon and island steps
            // below are skipped.
            if (what.Contains("v2"))
            {
                yield return null;   // the world shot is taken at the end of this frame, before V2 opens the tablet
                yield return StartCoroutine(V2(mod));
                Log("test done");
                yield break;
            }

            // each device, closed and open
            yield return null;
            yield return null;
            // Devices 0 to 2 each get a home-screen shot and a shot of their first app, so
            // PhoneMod.DevNames needs at least three entries.
            for (int d = 0; d < 3; d++)
            {
                mod.OpenDevice(d);
                yield return new WaitForSecondsRealtime(4f);
                Shot("1" + d + "-" + PhoneMod.DevNames[d] + "-home");
                yield return null;
                yield return null;
                var app = mod.Apps[0];
                mod.OpenApp(app);
                // A ShopApp also gets an Ok tick right after opening; every app then gets an empty
                // Nav tick before its shot.
                if (app is ShopApp) app.Tick(new Nav { Ok = true });
                yield return new WaitForSecondsRealtime(2.5f);
                app.Tick(new Nav());
                yield return new WaitForSecondsRealtime(3.5f);
                Shot("1" + d + "-" + PhoneMod.DevNames[d] + "-" + app.Name);
                yield return null;
                yield return null;
                mod.Close();
                yield return new WaitForSecondsRealtime(0.6f);
            }
            Log("props found " + Plus.Props().Count);

            // the coin game, playing for a second
            mod.OpenDevice(PhoneMod.Phone);
            // Find returns null when no app is a GamesApp; the calls below assume one exists.
            var games = mod.Apps.Find(a => a is GamesApp);
            mod.OpenApp(games);
            games.Tick(new Nav { Ok = true });
            yield return new WaitForSecondsRealtime(6f);
            Shot("20-coin-catch");
            yield return null;
            yield return null;
            mod.Close();
            games.OnBack();

            // build stuff at the player, and put up a portable pc
            {
                // A null result is logged as "ok" and any other string as it is; the later
                // placement, summon and travel calls are logged the same way.
                string trampoline = PlusBuild.Place(5, new Color(1f, 0.4f, 0.7f));
                Log("build trampoline: " + (trampoline ?? "ok"));
                yield return new WaitForSecondsRealtime(0.5f);
                var pc = G.Char();
                // Lifts the character 0.2 units and turns it 120 degrees about Y before PlaceHere,
                // so the pc is placed from the new heading.
                pc.SetPlayerPositionAndRotation(pc.GetCenterFeetPosition() + new Vector3(0f, 0.2f, 0f),
                    Quaternion.Euler(0f, pc.transform.eulerAngles.y + 120f, 0f), true);
                yield return new WaitForSecondsRealtime(0.5f);
                Log("pc: " + (PlusPc.PlaceHere() ?? "placed"));
                yield return new WaitForSecondsRealtime(2f);
                Shot("30-build-and-pc");
                yield return null;
                yield return null;
                Log("near pc " + PlusPc.Near());
            }
            // non-build-mode summons
            if (what.Contains("summon"))
            {
                Log("npc: " + (Plus.SummonNpc() ?? "ok"));
                // Only the first entry of Plus.Props() is summoned, and only when the list is not
                // empty.
                if (Plus.Props().Count > 0) Log("prop: " + (Plus.SummonProp(Plus.Props()[0]) ?? "ok " + Plus.Props()[0].Name));
                yield return new WaitForSecondsRealtime(3f);
                Shot("31-summons");
                yield return null;
                yield return null;
            }
            // tour the islands, shooting each
            foreach (var isle in PlusWorld.Isles)
            {
                string err = PlusWorld.Go(isle);
                Log("go " + isle.Name + ": " + (err ?? "ok"));
                yield return new WaitForSecondsRealtime(5f);
                // IndexOf gives the position in Isles, so shots are named 40, 41 and so on in list
                // order; spaces in the name become underscores.
                Shot("4" + PlusWorld.Isles.IndexOf(isle) + "-" + isle.Name.Replace(' ', '_'));
                yield return null;
                yield return null;
                // Fetched again after each trip instead of reusing the earlier reference.
                var pc2 = G.Char();
                Log("  feet " + pc2.GetCenterFeetPosition().ToString("0.0")
                    + " here=" + (PlusWorld.Here != null ? PlusWorld.Here.Name : "none") + " dead=" + pc2.IsDead());
            }
            Log("home: " + (PlusWorld.GoHome() ?? "ok"));
            yield return new WaitForSecondsRealtime(4f);
            Shot("50-home");
            yield return null;
            yield return null;
            Log("test done");
        }

        /// <summary>
        /// Takes the shot, then waits three frames; callers yield on this, so they move on only
        /// after those frames.
        /// </summary>
        private IEnumerator ShotThenWait(string n)
        {
            Shot(n);
            yield return null;
            yield return null;
            yield return null;
        }

        private IEnumerator V2(PhoneMod mod)
        {
            // This reference is reused by the steps below and refreshed only after the island
            // trip.
            var c = G.Char();
            // the tablet's first app
            mod.OpenDevice(PhoneMod.Tablet);
            var first = mod.Apps[0];
            mod.OpenApp(first);
            // Thirty frames plus two real seconds pass before the tablet shot.
            for (int i = 0; i < 30; i++) yield return null;
            yield return new WaitForSecondsRealtime(2f);
            yield return StartCoroutine(ShotThenWait("60-tablet-summon"));

            // build toys
            mod.Close();

            // toys, placed off in front of the player
            for (int t = 0; t < PlusBuild.Toys.Length; t++)
                Log("toy " + PlusBuild.Toys[t] + ": " + (PlusBuild.Toy(t) ?? "ok"));
            // a crowd of npcs
            Log("crowd: " + (Plus.SummonNpc() ?? "ok") + " " + (Plus.SummonNpc() ?? "ok"));
            yield return new WaitForSecondsRealtime(4f);
            yield return StartCoroutine(ShotThenWait("61-toys"));

            // a real arcade machine for the arcade screen. park it in front
            c.SetPlayerPositionAndRotation(c.GetCenterFeetPosition() + Vector3.up * 0.3f,
                Quaternion.Euler(0f, c.transform.eulerAngles.y + 180f, 0f), true);
            // The 180-degree turn above gets one real second to apply before PlaceHere places the
            // arcade from the new heading.
            yield return new WaitForSecondsRealtime(1f);
            Log("arcade: " + (PlusArcade.PlaceHere() ?? "placed"));
            yield return new WaitForSecondsRealtime(2f);
            Log("near arcade " + PlusArcade.Near());
            yield return StartCoroutine(ShotThenWait("62-arcade-machine"));
            // the arcade's games list
            mod.OpenDevice(PhoneMod.Arcade);
            yield return new WaitForSecondsRealtime(2f);
            yield return StartCoroutine(ShotThenWait("63-arcade-list"));
            var games = mod.Apps[0];
            // Three Dy = 1 ticks, a frame apart, followed by an Ok tick, which acts on whichever
            // entry the list has reached.
            for (int i = 0; i < 3; i++) { games.Tick(new Nav { Dy = 1 }); yield return null; }
            games.Tick(new Nav { Ok = true });
            yield return new WaitForSecondsRealtime(3f);
            yield return StartCoroutine(ShotThenWait("64-snake"));
            mod.GoBack();
            yield return null;
            mod.Close();

            // the world hub portal
            yield return new WaitForSecondsRealtime(0.5f);
            c.SetPlayerPositionAndRotation(c.GetCenterFeetPosition() + Vector3.up * 0.3f,
                Quaternion.Euler(0f, c.transform.eulerAngles.y + 90f, 0f), true);
            yield return new WaitForSecondsRealtime(1f);
            Log("portal: " + (PlusPortal.PlaceHere() ?? "placed"));
            yield return new WaitForSecondsRealtime(2f);
            yield return StartCoroutine(ShotThenWait("65-portal"));
            // stand at it: it should open the hub screen on the phone
            var portal = GameObject.Find("PLUS worlds portal");
            // GameObject.Find needs the exact name of an active object. If none is found the
            // player is not moved, and the next log line reports the phone's state unchanged.
            if (portal) c.SetPlayerPositionAndRotation(portal.transform.position + Vector3.up * 0.5f, c.GetPlayerRotation(), true);
            yield return new WaitForSecondsRealtime(2f);
            Log("portal opened phone: " + mod.IsOpen + " app " + (mod.Current != null ? mod.Current.Name : "none"));
            yield return StartCoroutine(ShotThenWait("66-portal-worlds"));
            mod.Close();

            // Lava Island, and its home portal to come back
            var isle = PlusWorld.Isles[2];
            // Indexing at 2 requires at least three entries in PlusWorld.Isles.
            Log("go " + isle.Name + ": " + (PlusWorld.Go(isle) ?? "ok"));
            yield return new WaitForSecondsRealtime(5f);
            yield return StartCoroutine(ShotThenWait("67-lava-map"));
            // step onto the freestanding return portal
            c = G.Char();
            // Teleports 0.2 units above HomePortal. The log three seconds later prints "home" when
            // PlusWorld.Here is null.
            c.SetPlayerPositionAndRotation(isle.HomePortal + Vector3.up * 0.2f, c.GetPlayerRotation(), true);
            yield return new WaitForSecondsRealtime(3f);
            Log("after home portal: here=" + (PlusWorld.Here != null ? PlusWorld.Here.Name : "home"));
            yield return StartCoroutine(ShotThenWait("68-home"));
        }
    }
}
