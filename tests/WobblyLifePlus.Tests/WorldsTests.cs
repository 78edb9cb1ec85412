// Worlds, the islands' rules and the portals (issue: worlds, islands and portals).
using System.IO;
using System.Linq;
using HarmonyLib;
using Host;
using UnityEngine;
using Xunit;

namespace WobblyLifePlus.Tests
{
    public sealed class WorldsTests : GameTest
    {
        /// <summary>
        /// Looks up an island by its exact Name in PlusWorld.Isles; the tests use the result's
        /// members directly, so the name must match one of the Worlds entries.
        /// </summary>
        static PlusIsle Isle(string name) => PlusWorld.Isles.Find(i => i.Name == name);

        /// <summary>
        /// Opens WorldsApp on the phone and picks the entry with this label, which can be an island
        /// name or "Go home".
        /// </summary>
        void Go(string isle) { Pick(OpenApp<WorldsApp>(PhoneMod.Phone), isle); }

        [Fact]
        public void Each_island_is_built_once_lands_the_player_at_its_spawn_and_home_returns_to_the_start()
        {
            Start();
            // The return home in this test is checked against this x and z, with feet expected at
            // 3.3 rather than the 0 given here.
            Do("goto 10 0 20 0");
            Go("Candy Island");
            PlusIsle candy = Isle("Candy Island");
            GameObject root = candy.Root;
            Assert.True(root.transform.childCount > 20);
            // Arrival puts the feet 1.3 above the island's Spawn, the same offset the respawn
            // checks in the pad test expect.
            Assert.Equal(candy.Spawn + Vector3.up * 1.3f, Feet);
            Assert.Equal((true, candy.Fog), DayNightCycle.Instance.Fog[World.Player]);
            Assert.Equal(candy.Ambient, PlayerAmbientManager.Instance.Ambient[World.Player]);
            Assert.False(Mod.IsOpen);
            Assert.Contains("Welcome to Candy Island!", Screen);

            Go("Ice Island");
            Go("Candy Island");
            // The same root object after visiting another island shows that returning to an island
            // reuses it instead of rebuilding it.
            Assert.Same(root, candy.Root);
            Go("Go home");
            Assert.Equal(new Vector3(10, 3.3f, 20), Feet);
            Assert.False(PlusWorld.Away);
            Assert.False(DayNightCycle.Instance.Fog[World.Player].use);
            Assert.Null(PlayerAmbientManager.Instance.Ambient[World.Player]);
            Assert.Contains("Welcome home!", Screen);
        }

        [Fact]
        public void Going_is_refused_at_home_in_a_vehicle_and_without_a_player()
        {
            Start();
            // GoHome returns the refusal text as a string instead of showing it through the app.
            Assert.Equal("You are already home!", PlusWorld.GoHome());
            World.Character.InVehicle = true;
            Go("Ice Island");
            Assert.Contains("Get out of your vehicle first. Cars can't fly that far!", Screen);
            // A refused trip leaves the phone open, whereas a successful one closes it.
            Assert.True(Mod.IsOpen);
            World.Character.InVehicle = false;
            Object.Destroy(World.Player.gameObject);
            // Unity's Object.Destroy takes effect later, so the wait lets the player really be
            // gone before Go is tried.
            Wait(1.1f);
            Assert.Equal("Load into your world first!", PlusWorld.Go(Isle("Ice Island")));
        }

        [Fact]
        public void Coins_spin_pay_25_and_come_back_after_90_s()
        {
            Start();
            Go("Ice Island");
            PlusIsle ice = Isle("Ice Island");
            GameObject coin = ice.Coins[0];
            Quaternion before = coin.transform.rotation;
            Wait(0.2f);
            Assert.NotEqual(before, coin.transform.rotation);
            // Coordinates are formatted with the invariant culture so the command always gets dots
            // as decimal points; the y is 1 below the coin to touch it.
            Do("goto " + string.Join(" ", new[] { coin.transform.position.x, coin.transform.position.y - 1f, coin.transform.position.z }
                .Select(v => v.ToString(System.Globalization.CultureInfo.InvariantCulture))));
            Assert.False(coin.activeSelf);
            // 1025 is the 1000 starting money plus the 25 coin.
            Assert.Equal(1025, Money);
            Wait(0.2f);
            Assert.Contains("+$25 coin!", Screen);
            Do("goto -6000 45 -6020");
            // 89 s and then 1.2 s more fall on either side of the 90 s respawn, so the coin is
            // inactive before it and active after it.
            Wait(89f);
            Assert.False(coin.activeSelf);
            Wait(1.2f);
            Assert.True(coin.activeSelf);
        }

        [Fact]
        public void A_pad_bounces_a_fall_or_a_stray_goes_back_to_the_spawn_and_far_away_leaves()
        {
            Start();
            Go("Sky Islands");
            PlusIsle sky = Isle("Sky Islands");
            Do("goto 6010 400.5 6000", "wait 0.2");
            // Touching the pad sets the ragdoll's upward velocity to exactly 42.
            Assert.Equal(42f, World.Character.GetPlayerBody().RagdollVelocity.y);
            // At y 350 the player is below the islands, and in the next step at x 6450 beside
            // them. Both cases send the player back to the spawn.
            Do("goto 6000 350 6000", "wait 0.6");
            Assert.Equal(sky.Spawn + Vector3.up * 1.3f, Feet);
            Assert.Contains("Whoops! Back to the start.", Screen);
            Do("goto 6450 400 6000", "wait 0.2");
            Assert.Equal(sky.Spawn + Vector3.up * 1.3f, Feet);
            // At x 7300 the player is far enough to leave: Away clears and the position is kept
            // rather than reset.
            Do("goto 7300 400 6000", "wait 0.2");
            Assert.False(PlusWorld.Away);
            Assert.Equal(new Vector3(7300, 400, 6000), Feet);
        }

        [Fact]
        public void The_map_shows_while_the_device_is_closed_and_Sky_Islands_has_low_gravity()
        {
            Start();
            Go("Sky Islands");
            Label("Sky Islands");
            Do("press P");
            Assert.DoesNotContain(GUI.Screen, d => d.Text == "Sky Islands");
            GravityArea zone = Isle("Sky Islands").Root.GetComponentInChildren<GravityArea>();
            Assert.Equal(new Vector3(0, -6, 0), zone.GetGravity());
            // Traverse reads the private priority field, which is expected to be 10.
            Assert.Equal(10, Traverse.Create(zone).Field("priority").GetValue<int>());
            // Ice Island's root may not exist. Unity's object-to-bool check guards the lookup, so
            // either way no gravity area is found.
            Assert.Null(Isle("Ice Island").Root ? Isle("Ice Island").Root.GetComponentInChildren<GravityArea>() : null);
        }

        [Fact]
        public void The_worlds_portal_opens_Worlds_and_an_islands_home_portal_takes_the_player_home()
        {
            Start();
            Do("goto -300 0 -300 90");
            Pick(OpenApp<BuildApp>(PhoneMod.Tablet), "Worlds portal");
            // Placing the portal stores a Spot 4 units along x from the player, with the heading
            // 90.
            Assert.Contains("Spot = -296.00,0.00,-300.00,90", File.ReadAllText(ConfigFile));
            Do("wait 0.2", "press T", "wait 5");
            Assert.NotNull(GameObject.Find("PLUS worlds portal"));
            Do("hold D 0.9");
            Assert.True(Mod.IsOpen);
            Assert.IsType<WorldsApp>(Mod.Current);

            Pick((WorldsApp)Mod.Current, "Lava Island");
            PlusIsle lava = Isle("Lava Island");
            // The home portal sits 76 units toward -z from the island's Center.
            Assert.Equal(lava.Center + new Vector3(0, 0, -76), lava.HomePortal);
            Do("wait 5", "goto " + lava.HomePortal.x + " " + lava.HomePortal.y + " " + lava.HomePortal.z, "wait 0.2");
            Assert.False(PlusWorld.Away);
            Assert.Contains("Welcome home!", Screen);
        }
    }
}
