/*
 * Gathers live game state for phone features by scanning scene objects and game singletons, and
 * caches the results where a scan is costly. Me() finds the local player and caches it, and the
 * character, money, teleport and garage helpers all go through it. Places() merges map icons and
 * teleport handles into one named list. TeleportTo() saves the current feet position in LastSpot
 * before each move, and Back() reads it. The garage keeps the list of rides for 120 seconds and
 * remembers only the most recently spawned vehicle. Action methods return null on success or a
 * short message explaining the refusal.
 */
using System;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace WobblyLifePlus
{
    /// <summary>Small helpers that work out what is going on in the world right now.</summary>
    static class G
    {
        /// <summary>
        /// Cached local player, reused while it still has a character.
        /// </summary>
        static PlayerController me;
        /// <summary>
        /// Unscaled time before which Me() will not rescan the scene, so a missing player costs at
        /// most one search per second.
        /// </summary>
        static float nextFind;
        /// <summary>
        /// Feet position from just before the latest teleport; nothing is stored until a teleport
        /// succeeds its checks.
        /// </summary>
        public static Vector3? LastSpot;
        /// <summary>
        /// Feet position recorded the first time Me() finds a player; nothing here clears it
        /// afterward.
        /// </summary>
        public static Vector3? StartSpot;

        /// <summary>
        /// Returns every loaded scene object of type T; the Unity bool check drops entries that are
        /// already destroyed.
        /// </summary>
        public static List<T> FindAll<T>() where T : UnityEngine.Object
        {
            var list = new List<T>();
            foreach (var o in UnityEngine.Object.FindObjectsOfType<T>())
            {
                if (o) list.Add(o);
            }
            return list;
        }

        // ---------------- Our player and world ----------------
        public static PlayerController Me()
        {
            // While the cached player still has a character, no search runs.
            if (me && me.GetPlayerCharacter()) return me;
            if (Time.unscaledTime < nextFind) return null;
            nextFind = Time.unscaledTime + 1f;
            me = null;
            foreach (var pc in FindAll<PlayerController>())
            {
                if (!pc.IsLocal() || !pc.GetPlayerCharacter()) continue;
                // Among local players with a character, the one with local id 0 wins at once;
                // otherwise the first one found is kept.
                if (pc.GetLocalPlayerid() == 0) { me = pc; break; }
                if (!me) me = pc;
            }
            if (me && StartSpot == null) StartSpot = me.GetPlayerCharacter().GetCenterFeetPosition();
            return me;
        }
        public static PlayerCharacter Char() { var p = Me(); return p ? p.GetPlayerCharacter() : null; }
        /// <summary>
        /// Falls back to 0 both when there is no character and when it has no Rewired player.
        /// </summary>
        public static int RewiredId() { var ch = Char(); return ch ? (ch.GetRewiredPlayer() != null ? ch.GetRewiredPlayer().id : 0) : 0; }
        public static bool InVehicle() { var ch = Char(); return ch && ch.HasEnteredAction(); }

        public static bool IsHost()
        {
            var n = HawkNetworkManager.DefaultInstance;
            return n && n.IsServer();
        }

        public static bool HasMoney() { var p = Me(); return p && p.GetPlayerControllerEmployment(); }
        /// <summary>
        /// Reports 0 when there is no player or no employment component, so 0 alone does not mean a
        /// zero balance.
        /// </summary>
        public static int Money() { var p = Me(); var e = p ? p.GetPlayerControllerEmployment() : null; return e ? e.GetLocalMoney() : 0; }
        /// <summary>
        /// Returns false when no employment component exists; otherwise it passes amount unchanged
        /// to UpdateMoney and returns true.
        /// </summary>
        public static bool AddMoney(int amount)
        {
            var p = Me();
            var e = p ? p.GetPlayerControllerEmployment() : null;
            if (!e) return false;
            e.UpdateMoney(amount);
            return true;
        }

        // ---------------- Places ----------------
        static string Tidy(string s) { return (s ?? "").Replace('\n', ' ').Replace('\r', ' ').Trim(); }

        /// <summary>
        /// Builds the place list keyed by exact title, so an icon and a handle with the same title
        /// become one entry. Each source sits in its own try, so if one source fails the other
        /// still contributes. The final list is sorted by name, ignoring case.
        /// </summary>
        public static List<Place> Places(Vector3 from)
        {
            var map = new Dictionary<string, Place>();
            try
            {
                foreach (var ic in FindAll<MinimapIcon>())
                {
                    string title = null;
                    // A title that throws is treated as missing, and the icon is skipped.
                    try { var inf = ic.GetInfoData(); if (inf != null) title = Tidy(inf.GetTitle()); } catch (Exception) { }
                    // Titles that are empty or longer than 28 characters are dropped.
                    if (string.IsNullOrEmpty(title) || title.Length > 28) continue;
                    Add(map, title, ic.transform.position, from);
                }
            }
            catch (Exception e) { PhoneMod.Warn("Places (map icons): " + e.Message); }
            try
            {
                foreach (var th in FindAll<DeveloperTeleportHandle>())
                {
                    var title = Tidy(th.GetTitle());
                    if (string.IsNullOrEmpty(title) || title.Length > 28) continue;
                    Add(map, title, th.transform.position, from);
                }
            }
            catch (Exception e) { PhoneMod.Warn("Places (teleport handles): " + e.Message); }

            var list = new List<Place>(map.Values);
            list.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
            return list;
        }
        static void Add(Dictionary<string, Place> map, string title, Vector3 p, Vector3 from)
        {
            // Rejects points with NaN x and points within 0.1 units of the world origin.
            if (float.IsNaN(p.x) || p.sqrMagnitude < 0.01f) return;
            Place old;
            if (!map.TryGetValue(title, out old)) { map[title] = new Place { Name = title, Pos = p }; return; }
            // For a repeated title, the new point replaces the stored one only when it is strictly
            // nearer to from.
            if (Vector3.Distance(from, p) < Vector3.Distance(from, old.Pos)) old.Pos = p;
        }

        // ---------------- Moving ----------------
        public static string TeleportTo(Vector3 spot) { return TeleportTo(spot, null); }
        /// <summary>
        /// Refuses with a message when there is no character, when it is in a vehicle, in a
        /// cutscene or dead. None of these refusals touches LastSpot.
        /// </summary>
        public static string TeleportTo(Vector3 spot, Vector3? lookAt)
        {
            var p = Me();
            var ch = p ? p.GetPlayerCharacter() : null;
            if (!ch) return "Load into your world first!";
            if (ch.HasEnteredAction()) return "Hop out of your vehicle first!";
            if (ch.IsInCutscene() || ch.IsDead()) return "Not right now!";

            // Saved before moving, so Back() itself overwrites LastSpot; calling Back twice swings
            // the player between the same two spots.
            LastSpot = ch.GetCenterFeetPosition();
            Vector3 target = spot;
            RaycastHit hit;
            // First looks for ground near the spot, from 4 units above to 10 below. If that
            // misses, it casts from 120 above to 140 below. If both miss, the raw spot is used.
            // The mask ~4 hits every layer except layer 2, and trigger colliders are ignored.
            if (Physics.Raycast(spot + Vector3.up * 4f, Vector3.down, out hit, 14f, ~4, QueryTriggerInteraction.Ignore))
                target = hit.point;
            else if (Physics.Raycast(spot + Vector3.up * 120f, Vector3.down, out hit, 260f, ~4, QueryTriggerInteraction.Ignore))
                target = hit.point;

            // Keeps the current facing unless lookAt gives a usable horizontal direction.
            var rot = ch.GetPlayerRotation();
            if (lookAt != null)
            {
                var d = lookAt.Value - target; d.y = 0f;
                // If lookAt lies almost straight above or below the target, the direction is
                // shorter than 0.1 and is ignored.
                if (d.sqrMagnitude > 0.01f) rot = Quaternion.LookRotation(d.normalized);
            }
            // Places the character 1.3 units above the ground hit so it does not start inside the
            // surface.
            ch.SetPlayerPositionAndRotation(target + Vector3.up * 1.3f, rot, true);
            return null;
        }

        public static string Back()
        {
            // Refuses until at least one teleport has run.
            if (LastSpot == null) return "Nowhere to go back to yet!";
            return TeleportTo(LastSpot.Value);
        }

        // ---------------- Garage ----------------
        // Every ride that can be spawned, named from the prefab asset.
        public static List<Ride> Rides()
        {
            // Reuses the list for 120 seconds, but an empty list is rebuilt on every call.
            if (rides != null && rides.Count > 0 && Time.unscaledTime - ridesAt < 120f) return rides;
            rides = new List<Ride>();
            ridesAt = Time.unscaledTime;

            // Duplicates are detected by asset GUID, so the same prefab listed in several
            // reference sets appears once.
            var seen = new HashSet<string>();
            var counts = new Dictionary<string, int>();
            try
            {
                int n = 0;
                // FindObjectsOfTypeAll also returns loaded assets that are not in any scene.
                foreach (var a in Resources.FindObjectsOfTypeAll<AllVehiclesAssetReferences>())
                {
                    if (!a) continue;
                    foreach (var vr in a.GetAllVehicleReferences())
                    {
                        if (vr == null || vr.prefab == null) continue;
                        var key = vr.prefab.AssetGUID;
                        if (string.IsNullOrEmpty(key) || !seen.Add(key)) continue;
                        // Counts unique prefabs, so an unnamed third prefab becomes "Ride 3".
                        n++;
                        var nm = NameOf(vr);
                        if (string.IsNullOrEmpty(nm)) nm = "Ride " + n;
                        int dup; counts.TryGetValue(nm, out dup); counts[nm] = dup + 1;
                        // Repeated names get a number, so two prefabs named Car become "Car" and
                        // "Car 2".
                        if (dup > 0) nm = nm + " " + (dup + 1);
                        rides.Add(new Ride { Name = nm, Ref = vr });
                    }
                }
                rides.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
                PhoneMod.Info("Garage: " + rides.Count + " vehicles found: " +
                    string.Join(", ", rides.ConvertAll(r => r.Name).ToArray()));
            }
            catch (Exception e) { PhoneMod.Warn("Garage list: " + e); }
            return rides;
        }
        static float ridesAt = -999f;

        // The prefab's own file name, tidied up by Pretty below.
        static string NameOf(VehicleAssetReference vr)
        {
            try
            {
                // WaitForCompletion blocks until the location lookup finishes. Only the first
                // location's primary key is used.
                var loc = Addressables.LoadResourceLocationsAsync(vr.prefab.RuntimeKey);
                var list = loc.WaitForCompletion();
                string path = null;
                if (list != null) { try { path = list[0].PrimaryKey; } catch (Exception) { } }
                Addressables.Release(loc);
                if (string.IsNullOrEmpty(path)) return null;
                int slash = path.LastIndexOfAny(new[] { '/', '\\' });
                var file = slash >= 0 ? path.Substring(slash + 1) : path;
                int dot = file.LastIndexOf('.');
                // Requiring dot > 0 keeps a name that begins with a dot intact.
                if (dot > 0) file = file.Substring(0, dot);
                return Pretty(file);
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Removes the words PlayerVehicle, Vehicle and Prefab, turns _ and - into spaces, and
        /// inserts a space before a capital letter that follows a lowercase letter. For example,
        /// "SportsCarPlayerVehicle_Red" becomes "SportsCar Red" and then "Sports Car Red". Runs of
        /// capitals stay joined, so "ABCTruck" is left unchanged.
        /// </summary>
        public static string Pretty(string file)
        {
            file = file.Replace("PlayerVehicle", "").Replace("Vehicle", "").Replace("Prefab", "")
                       .Replace("_", " ").Replace("-", " ");
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < file.Length; i++)
            {
                var c = file[i];
                if (i > 0 && char.IsUpper(c) && file[i - 1] != ' ' && !char.IsUpper(file[i - 1])) sb.Append(' ');
                sb.Append(c);
            }
            var s = sb.ToString().Trim();
            while (s.Contains("  ")) s = s.Replace("  ", " ");
            return s;
        }

        public static string SpawnRide(Ride ride)
        {
            var ch = Char();
            if (!ch) return "Load into your world first!";
            if (ch.HasEnteredAction()) return "Hop out of your vehicle first!";
            if (!IsHost()) return "Only the host can use the Garage.";

            // The forward vector is flattened so the ride sits level. If the player faces straight
            // up or down, world forward is used instead.
            var fwd = ch.GetPlayerForward();
            fwd.y = 0f;
            fwd = fwd.sqrMagnitude < 0.01f ? Vector3.forward : fwd.normalized;
            var pos = ch.GetCenterFeetPosition() + fwd * 6f;
            RaycastHit hit;
            // Looks for ground 6 units ahead, from 5 units above to 11 below, and lifts the ride
            // 1.2 units above whatever is hit.
            if (Physics.Raycast(pos + Vector3.up * 5f, Vector3.down, out hit, 16f, ~4, QueryTriggerInteraction.Ignore))
                pos = hit.point;
            pos += Vector3.up * 1.2f;
            var rotation = Quaternion.LookRotation(fwd);

            try
            {
                // Only one spawned ride is kept: the previous one is emptied of riders and then
                // removed. A failure here is logged, and the spawn still goes ahead.
                if (lastVehicle)
                {
                    var old = lastVehicle.GetComponent<PlayerVehicle>();
                    if (old) old.EvacuateAll();
                    VanishComponent.VanishAndDestroy(lastVehicle);
                    lastVehicle = null;
                }
            }
            catch (Exception e) { PhoneMod.Warn("Garage: could not remove the old ride: " + e.Message); }

            // lastVehicle is only assigned in the completion callback, so it refers to the ride
            // once the spawn reports back.
            NetworkPrefab.SpawnNetworkPrefab(ride.Ref.prefab,
                delegate (HawkNetworkBehaviour x) { if (x) lastVehicle = x.gameObject; },
                pos, rotation, null, true, false, false, true);
            return null;
        }
        static GameObject lastVehicle;
        static List<Ride> rides;

        // ---------------- The clock and the sky ----------------
        public static bool HasClock() { return DayNightCycle.InstanceExists; }

        public static string ClockText()
        {
            try
            {
                if (DayNightCycle.InstanceExists)
                {
                    var t = DayNightCycle.Instance.GetTimeString();
                    if (!string.IsNullOrEmpty(t)) return t.Trim();
                }
            }
            catch (Exception) { }
            // With no usable game clock, falls back to the machine's local time, e.g. 14:05 shows
            // as "2:05pm".
            return DateTime.Now.ToString("h:mm") + (DateTime.Now.Hour < 12 ? "am" : "pm");
        }

        public static int DayNumber()
        {
            // Returns 0 when there is no cycle or the call throws.
            try { if (DayNightCycle.InstanceExists) return DayNightCycle.Instance.GetDayNum(); }
            catch (Exception) { }
            return 0;
        }

        public static string SetTime(int which)
        {
            try
            {
                if (!DayNightCycle.InstanceExists) return "No sky to change here.";
                var dn = DayNightCycle.Instance;
                // 0 sets morning, 1 midday and 2 evening; any other value, including negatives,
                // sets midnight.
                if (which == 0) dn.SetMorning();
                else if (which == 1) dn.SetMidday();
                else if (which == 2) dn.SetEvening();
                else dn.SetMidnight();
                return null;
            }
            catch (Exception e) { PhoneMod.Warn("Time: " + e.Message); return "The sky would not change."; }
        }

        /// <summary>
        /// Names are listed in the system's own order, so a list index can be passed straight to
        /// SetWeather. current stays -1 when no entry matches.
        /// </summary>
        public static List<string> WeatherNames(out int current)
        {
            current = -1;
            var list = new List<string>();
            try
            {
                if (!WeatherSystem.InstanceExists) return list;
                var ws = WeatherSystem.Instance;
                var cur = ws.GetCurrentWeatherData();
                int i = 0;
                foreach (var w in ws.GetAllWeatherData())
                {
                    // Entries without data, or with a blank title, are named by their 1-based
                    // position, e.g. "Weather 3".
                    var nm = (w != null && w.data != null) ? Tidy(w.data.title) : "Weather " + (i + 1);
                    if (string.IsNullOrEmpty(nm)) nm = "Weather " + (i + 1);
                    list.Add(nm);
                    // The current weather is matched by reference to its data object, not by name.
                    if (cur != null && w != null && w.data == cur.data) current = i;
                    i++;
                }
            }
            catch (Exception e) { PhoneMod.Warn("Weather list: " + e.Message); }
            return list;
        }

        public static string SetWeather(int index)
        {
            try
            {
                if (!WeatherSystem.InstanceExists) return "No weather here.";
                var ws = WeatherSystem.Instance;
                var all = ws.GetAllWeatherData();
                // Out-of-range indices are refused before the array is read.
                if (index < 0 || index >= all.Length) return "Unknown weather.";
                ws.SetWeather(all[index]);
                return null;
            }
            catch (Exception e) { PhoneMod.Warn("Weather: " + e.Message); return "The weather would not change."; }
        }
    }
}
