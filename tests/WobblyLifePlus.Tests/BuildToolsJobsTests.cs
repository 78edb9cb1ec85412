// Build, Tools and Jobs (issue: build, tools, jobs, the PC, the arcade and more players).
using System.IO;
using System.Linq;
using HarmonyLib;
using HawkNetworking;
using Host;
using UnityEngine;
using Xunit;

namespace WobblyLifePlus.Tests
{
    /// <summary>
    /// Drives the loaded mod through the shared GameTest helpers. Each test starts the game, moves
    /// the player with command strings such as goto x y z with an optional turn, press, hold and
    /// wait, then opens an app on the tablet, phone or PC and picks rows by label. It checks the
    /// results through built objects, ragdoll speeds, gravity zones, money, the config file and
    /// screen text. Because many picks close the device, later steps open the app again.
    /// </summary>
    public sealed class BuildTests : GameTest
    {
        /// <summary>
        /// Counts only objects that are live and active in the hierarchy, because FindObjectsOfType
        /// skips the rest, so after Clear this must be empty.
        /// </summary>
        static GameObject[] Built => Object.FindObjectsOfType<GameObject>().Where(g => g.name.StartsWith("PLUS build ")).ToArray();

        [Fact]
        public void Pieces_go_3_ahead_in_the_chosen_colour_a_trampoline_launches_and_Clear_removes_them()
        {
            Start();
            Do("goto 200 0 -100 0");
            var build = OpenApp<BuildApp>(PhoneMod.Tablet);
            // The arrows change the colour on the first row and Return confirms it, and every
            // piece placed afterwards must carry that Blue of 0.3, 0.6, 1.
            Do("press LeftArrow");
            Assert.Equal("Black   < >", build.Rows[0].Detail);
            Do("press RightArrow", "press Return");
            Assert.Equal("Blue   < >", build.Rows[0].Detail);
            foreach (string piece in PlusBuild.Names)
            {
                Pick(build, piece);
                GameObject root = GameObject.Find("PLUS build " + piece);
                // The player stands at z -100 facing turn 0, so a piece three ahead lands at z -97
                // with x and y unchanged.
                Assert.Equal(new Vector3(200, 0, -97), root.transform.position);
                Assert.Equal(new Color(0.3f, 0.6f, 1f), root.GetComponentInChildren<Renderer>().sharedMaterial.color);
            }
            Assert.Equal(PlusBuild.Names.Length, Built.Length);
            Assert.Contains("Bridge placed!", Screen);

            // Takes a point on the trampoline's top, given in its own local space, into world
            // space so the player can be sent onto it.
            Vector3 top = GameObject.Find("PLUS build Trampoline").transform.TransformPoint(new Vector3(0, 0.6f, 1f));
            // The 0.2 s wait passes the guard after opening, so T closes the tablet, and landing
            // on that point must set an upward ragdoll speed of 26.
            Do("wait 0.2", "press T", "goto " + top.x + " " + top.y + " " + top.z, "wait 0.1");
            Assert.Equal(26f, World.Character.GetPlayerBody().RagdollVelocity.y);

            Pick(OpenApp<BuildApp>(PhoneMod.Tablet), "Clear my building");
            Assert.Empty(Built);
            Assert.Contains("All cleared!", Screen);
        }

        [Fact]
        public void The_arcade_portal_and_PC_are_saved_as_x_y_z_turn_and_built_there_again_after_a_restart()
        {
            Start();
            Do("goto 200 0 200 0");
            var build = OpenApp<BuildApp>(PhoneMod.Tablet);
            Pick(build, "Arcade machine");
            Pick(build, "Worlds portal");
            Pick(build, "My PC");
            // Each spot is saved as x,y,z,turn with two decimals. From a stand at z 200 facing
            // turn 0, the arcade goes 1.6 ahead, the portal 4 and the PC 1.8.
            string cfg = File.ReadAllText(ConfigFile);
            Assert.Contains("[Arcade]\n\n## Where your arcade machine stands (x,y,z,turn). Set with Tablet > Build > Arcade machine.\nSpot = 200.00,0.00,201.60,0", cfg);
            Assert.Contains("Spot = 200.00,0.00,204.00,0", cfg);
            Assert.Contains("Spot = 200.00,0.00,201.80,0", cfg);
            // Restarting makes the mod read the saved spots and build all three again in the same
            // places.
            Stop();
            Start();
            Assert.Equal(new Vector3(200, 0, 201.6f), GameObject.Find("PLUS Arcade").transform.position);
            Assert.Equal(new Vector3(200, 0, 204), GameObject.Find("PLUS worlds portal").transform.position);
            Assert.Equal(new Vector3(200, 0, 201.8f), GameObject.Find("PLUS My PC").transform.position);
            foreach (string name in new[] { "PLUS Arcade", "PLUS My PC" })
            {
                // The screen and controls sit on the local -z front, on the side where the player stood.
                Vector3 stood = GameObject.Find(name).transform.InverseTransformPoint(new Vector3(200, 0, 200));
                // A negative local z means the player's stand lies in front of the machine, not
                // behind it.
                Assert.True(stood.z < 0, name + " turns its back");
            }
        }
    }

    public sealed class ToolsTests : GameTest
    {
        [Fact]
        public void Rocket_jump_and_Dash_push_the_ragdoll_and_close_the_tablet()
        {
            Start();
            Pick(OpenApp<ToolsApp>(PhoneMod.Tablet), "Rocket jump");
            Assert.Equal(new Vector3(0, 34, 0), World.Character.GetPlayerBody().RagdollVelocity);
            Assert.False(Mod.IsOpen);
            Assert.Contains("Rocket jump!", Screen);
            // Turn 90 faces along +x, so a dash speed of (30, 6, 0) means 30 forward and 6 upward.
            Do("goto 0 0 0 90");
            Pick(OpenApp<ToolsApp>(PhoneMod.Tablet), "Dash forward");
            Assert.Equal(new Vector3(30, 6, 0), World.Character.GetPlayerBody().RagdollVelocity);
        }

        [Fact]
        public void Moon_gravity_toggles_a_zone_that_follows_the_player()
        {
            Start();
            var tools = OpenApp<ToolsApp>(PhoneMod.Tablet);
            Pick(tools, "Moon gravity on me");
            GameObject moon = GameObject.Find("PLUS moon gravity");
            GravityArea zone = moon.GetComponent<GravityArea>();
            Assert.Equal(new Vector3(0, -5, 0), zone.GetGravity());
            Assert.Equal(20, Traverse.Create(zone).Field("priority").GetValue<int>());
            Assert.Equal("ON", tools.Rows[2].Detail);
            // Closing the tablet and walking right for half a second checks that the zone stays
            // 1.5 above the feet as the player moves.
            Do("wait 0.2", "press T", "hold D 0.5");
            Assert.Equal(Feet + Vector3.up * 1.5f, moon.transform.position);
            Pick(OpenApp<ToolsApp>(PhoneMod.Tablet), "Moon gravity on me");
            // The destroyed zone converts to false through the engine object's bool check.
            Assert.False(moon);
            Assert.Contains("Normal gravity again.", Screen);
        }

        [Fact]
        public void Money_bag_rain_is_for_the_host_and_then_waits_five_minutes()
        {
            Start();
            HawkNetworkManager.DefaultInstance.Server = false;
            var tools = OpenApp<ToolsApp>(PhoneMod.Tablet);
            // Row 3 is the rain row, and with the server flag off it reads host only and the pick
            // is refused.
            Assert.Equal("host only", tools.Rows[3].Detail);
            Pick(tools, "Money bag rain");
            Assert.Contains("Only the host can make it rain.", Screen);
            HawkNetworkManager.DefaultInstance.Server = true;
            Pick(tools, "Money bag rain");
            Assert.Equal(6, Object.FindObjectsOfType<GameObject>().Count(g => g.name == "MoneyBag"));
            Assert.False(Mod.IsOpen);
            tools = OpenApp<ToolsApp>(PhoneMod.Tablet);
            // After a rain the row counts down from 300 s, a second pick is refused and no more
            // bags appear, and 301 s later it reads ready.
            Assert.Equal("wait 300s", tools.Rows[3].Detail);
            Pick(tools, "Money bag rain");
            Assert.Contains("The clouds are empty. Wait a bit!", Screen);
            Assert.Equal(6, Object.FindObjectsOfType<GameObject>().Count(g => g.name == "MoneyBag"));
            Wait(301f);
            Assert.Equal("ready", tools.Rows[3].Detail);
        }

        [Fact]
        public void Go_back_returns_to_the_spot_before_the_last_teleport()
        {
            Start();
            Do("goto 5 0 5");
            Pick(OpenApp<TaxiApp>(PhoneMod.Phone), "Town Hall");
            Pick(OpenApp<ToolsApp>(PhoneMod.Tablet), "Go back to where I was");
            Assert.Equal(new Vector3(5, 1.3f, 5), Feet);
            Assert.False(Mod.IsOpen);
            Assert.Contains("Back again!", Screen);
        }
    }

    public sealed class JobsTests : GameTest
    {
        [Fact]
        public void Places_120_or_more_away_are_offered_paid_by_distance()
        {
            Start();
            var jobs = OpenApp<JobsApp>(PhoneMod.Pc);
            // Rows come out sorted by place name, with label and price joined by a space.
            Assert.Equal(new[] { "Package to Beach $90", "Package to Fire Station $60", "Package to Lighthouse $210",
                                 "Package to Mountain Top $100", "Package to Space Base $150" },
                         jobs.Rows.Select(r => r.Label + " " + r.Detail));
        }

        [Fact]
        public void Arriving_pays_once_half_when_quicker_than_8_s_and_Cancel_drops_the_job_and_its_taxi_ride()
        {
            Start();
            Pick(OpenApp<JobsApp>(PhoneMod.Pc), "Package to Beach");
            Assert.False(Mod.IsOpen);
            Assert.Contains("Go to Beach!", Screen);
            // Waiting 8.5 s before arriving is past the 8 s limit, so the full $90 is paid and the
            // money reaches 1090.
            Do("wait 8.5", "goto -225 0 0", "wait 1");
            Assert.Equal(1090, Money);
            Assert.Contains("Delivered to Beach! +$90", Screen);

            Pick(OpenApp<JobsApp>(PhoneMod.Pc), "Package to Fire Station");
            // The reward is worked out from where the player now stands at the beach, so it reads
            // 90 rather than the 60 listed at the start.
            Assert.Equal(90, JobsApp.Reward);
            // Arriving 0.1 s after the pick is quicker than 8 s, so only half of 90 is paid, which
            // is 45.
            Do("goto 0 0 125", "wait 0.1");
            Assert.Equal(1090 + 45, Money);

            Pick(OpenApp<JobsApp>(PhoneMod.Pc), "Package to Space Base");
            Pick(OpenApp<TaxiApp>(PhoneMod.Phone), "Town Hall");
            var jobs = OpenApp<JobsApp>(PhoneMod.Pc);
            Assert.Contains("Deliver to Space Base for $" + JobsApp.Reward + ". Use Taxi = only half pay!", Screen);
            Pick(jobs, "Cancel this job");
            Assert.Null(JobsApp.Target);

            // A fresh pick after Cancel, reached with a 9 s wait and a goto rather than a taxi,
            // must pay the whole reward, which shows the earlier taxi ride was dropped with the
            // job.
            Pick(OpenApp<JobsApp>(PhoneMod.Pc), "Package to Space Base");
            Do("wait 9", "goto 300 0 -300", "wait 0.1");
            Assert.Contains("Delivered to Space Base! +$" + JobsApp.Reward, Screen);
        }
    }
}
