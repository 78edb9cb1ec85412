// Loading, the four devices by key and the home screen (issue: loading, devices, home screen).
using System.IO;
using System.Linq;
using BepInEx;
using Host;
using UnityEngine;
using Xunit;

namespace WobblyLifePlus.Tests
{
    /// <summary>
    /// Checks loading and the device layer: the loaded log line with its configured key, and the
    /// plugin disabling itself when Awake fails. It also checks keys opening and closing each
    /// device with a short guard, the PC and arcade opened where they stand, home screen moves and
    /// key repeat, cursor release and notice banners. Each test starts the game through GameTest
    /// and reads Mod, Screen and Log.
    /// </summary>
    public sealed class DevicesTests : GameTest
    {
        [Fact]
        public void Loading_logs_the_loaded_line_with_the_open_key()
        {
            Start("[Keys]\nOpenKey = O\n");
            Assert.Contains("Wobbly Life PLUS 1.0.0 loaded. O = phone", Log);
            Do("press O");
            Assert.True(Mod.IsOpen);
        }

        [Fact]
        public void A_failing_Awake_disables_the_plugin_and_logs_why()
        {
            World.Load(Folder);
            // Replacing the config folder with a plain file makes the plugin's Awake fail, which
            // must leave it disabled and log an error.
            Directory.Delete(Paths.ConfigPath, true);
            File.WriteAllText(Paths.ConfigPath, "not a folder");
            GameObject manager = World.LoadPlugins();
            Assert.False(manager.GetComponent<Plugin>().enabled);
            Assert.Contains("[Error  :Wobbly Life PLUS]", Log);
            Object.Destroy(manager);
            Wait(World.Step);
        }

        [Fact]
        public void P_opens_and_closes_the_phone_and_T_the_tablet()
        {
            Start();
            Do("press P");
            Assert.True(Mod.IsOpen);
            Assert.Equal(PhoneMod.Phone, Mod.Dev);
            Assert.Contains("Wobbly Day 1", Screen);
            Assert.Contains("Settings", Screen);
            // The clock text is drawn twice while the phone is open.
            Assert.Equal(2, GUI.Screen.Count(d => d.Text == G.ClockText()));
            Do("wait 0.2", "press P");
            Assert.False(Mod.IsOpen);
            Do("press T");
            Assert.Equal(PhoneMod.Tablet, Mod.Dev);
            Assert.Contains("Summon", Screen);
            Assert.Contains("Tools", Screen);
        }

        [Fact]
        public void The_opening_key_cannot_close_the_device_within_its_first_015_s()
        {
            Start();
            // A second P at once is ignored, and after 0.15 s P closes the phone, so the guard
            // lasts no longer than that.
            Do("press P", "press P");
            Assert.True(Mod.IsOpen);
            Do("wait 0.15", "press P");
            Assert.False(Mod.IsOpen);
        }

        /// <summary>Stands at a spot, places a thing there from Tablet > Build and closes the tablet.</summary>
        void PlaceAt(string spot, string row)
        {
            Do("goto " + spot);
            Pick(OpenApp<BuildApp>(PhoneMod.Tablet), row);
            // The 0.2 s wait passes the opening guard, so T closes the tablet.
            Do("wait 0.2", "press T", "wait 0.1");
        }

        [Fact]
        public void Standing_at_your_PC_or_the_arcade_P_opens_it_and_a_hint_shows()
        {
            Start();
            PlaceAt("300 0 300 0", "My PC");
            Assert.Contains("Press P: use your PC", Screen);
            Do("press P");
            Assert.Equal(PhoneMod.Pc, Mod.Dev);
            Assert.Contains("WobbleOS", Screen);
            Assert.Contains("Welcome to your PC!", Screen);
            Do("wait 0.2", "press P");

            PlaceAt("-300 0 300 0", "Arcade machine");
            Assert.Contains("Press P: play the arcade", Screen);
            Do("press P");
            Assert.Equal(PhoneMod.Arcade, Mod.Dev);
            Assert.IsType<GamesApp>(Mod.Current);
            Assert.Contains("PLUS ARCADE", Screen);
            Assert.Contains("Coin Catch", Screen);
        }

        [Fact]
        public void The_home_screen_moves_opens_goes_back_and_closes()
        {
            Start();
            Do("press P", "press RightArrow", "press DownArrow");
            // Home items run in rows of four, so Right then Down from 0 gives 1 + 4 = 5, which is
            // the Garage.
            Assert.Equal(5, Mod.Ui.HomeSel);
            Do("press Return");
            Assert.Equal("Garage", Mod.Current.Name);
            Do("press Backspace");
            Assert.Null(Mod.Current);
            Do("press Escape");
            Assert.False(Mod.IsOpen);

            Do("press P");
            Click("Bank");
            Assert.IsType<BankApp>(Mod.Current);
            Rect s = Mod.Ui.Screen;
            // This point sits at the middle of the device screen, 2 U above its bottom edge;
            // clicking it goes home from an app, and clicking again closes the device.
            string bar = s.center.x + " " + (s.yMax - 2f * Mod.Ui.U);
            Do("click " + bar);
            Assert.True(Mod.IsOpen);
            Assert.Null(Mod.Current);
            Do("click " + bar);
            Assert.False(Mod.IsOpen);
        }

        [Fact]
        public void HomeNav_wraps_sideways_through_the_list_and_up_and_down_by_column()
        {
            Start();
            Mod.OpenDevice(PhoneMod.Phone);
            Wait(0.1f);
            int total = Mod.Apps.Count;
            Mod.Ui.HomeNav(new Nav { Dx = -1 });
            Assert.Equal(total - 1, Mod.Ui.HomeSel);
            Mod.Ui.HomeSel = 1;
            Mod.Ui.HomeNav(new Nav { Dy = -1 });
            // Left from 0 wraps to the last app. Up from column 1 wraps to that column's lowest
            // row, for example 1 + 9 / 4 * 4 = 9 with 10 apps, and Down from there wraps back to
            // 1.
            Assert.Equal(1 + (total - 1) / 4 * 4, Mod.Ui.HomeSel);
            Mod.Ui.HomeNav(new Nav { Dy = 1 });
            Assert.Equal(1, Mod.Ui.HomeSel);
        }

        [Fact]
        public void A_held_arrow_steps_at_once_then_after_038_s_then_every_011_s()
        {
            Start();
            Do("press P", "wait 0.2", "hold DownArrow 0.3");
            // The first step comes at once and the next at 0.38 s, so holding 0.3 s gives one
            // step, to 4. Holding 0.45 s gives two steps, to 8, because the third would come at
            // 0.49 s.
            Assert.Equal(4, Mod.Ui.HomeSel);
            Mod.Ui.HomeSel = 0;
            Do("hold DownArrow 0.45");
            Assert.Equal(8, Mod.Ui.HomeSel);
        }

        [Fact]
        public void The_cursor_is_freed_while_open_and_given_back_on_close()
        {
            Start();
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
            Do("press P");
            Assert.True(Cursor.visible);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Do("wait 0.2", "press P");
            Assert.False(Cursor.visible);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            // The cursor state is put back so that later tests start with a free cursor.
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        [Fact]
        public void A_notice_shows_as_a_banner_and_leaves_after_36_s()
        {
            Start();
            Mod.Notify("Bank", "A test notice", "bank");
            // At 3.4 s the banner still shows and at 3.7 s it is gone, which brackets its 3.6 s
            // life.
            Wait(3.4f);
            Assert.Contains("A test notice", Screen);
            Wait(0.3f);
            Assert.DoesNotContain("A test notice", Screen);
        }
    }
}
