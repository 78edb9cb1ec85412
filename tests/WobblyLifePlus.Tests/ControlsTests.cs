// The game's controls rest while a device is open; the apps' list base; Xbox pads (issues:
// PhoneBlock, App/ListApp, XPads).
using Host;
using UnityEngine;
using Xunit;

namespace WobblyLifePlus.Tests
{
    /// <summary>
    /// Checks that keys and pads go either to the game or to the open device, never both. W walks
    /// only while the device is closed. A block holds back only its own player. Shop lists go in
    /// and out with Enter and Backspace. Xbox pads open the phone and tablet and work the home
    /// screen.
    /// </summary>
    public sealed class ControlsTests : GameTest
    {
        [Fact]
        public void W_walks_while_closed_and_moves_the_selection_while_the_phone_is_open()
        {
            Start();
            Do("hold W 0.5");
            float z = Feet.z;
            Assert.True(z > 1.5f);
            // DownArrow moves one row of four, from 0 to 4, and a short W press while open acts as
            // Up and takes it back to 0.
            Do("press P", "wait 0.2", "press DownArrow");
            Assert.Equal(4, Mod.Ui.HomeSel);
            Do("hold W 0.1");
            Assert.Equal(0, Mod.Ui.HomeSel);
            // A longer W while open must not move the player at all, and after P closes the phone,
            // W walks again.
            Do("hold W 0.5");
            Assert.Equal(z, Feet.z);
            Do("press P", "hold W 0.5");
            Assert.True(Feet.z > z + 1.5f);
        }

        [Fact]
        public void The_block_is_only_for_the_player_whose_id_it_holds()
        {
            Start();
            PhoneBlock.PlayerId = 1;
            PhoneBlock.Active = true;
            Input.SetKey(KeyCode.W, true);
            // The block names player 1, so player 0's vertical axis must still read 1 while W is
            // held.
            float axis = Rewired.ReInput.players.GetPlayer(0).GetAxis("Move Vertical");
            // The key and block are undone before the assert, so they are reset even when it
            // fails.
            Input.SetKey(KeyCode.W, false);
            PhoneBlock.Active = false;
            Wait(World.Step);
            Assert.Equal(1f, axis);
        }

        [Fact]
        public void Arrows_and_Enter_open_Shop_and_its_first_aisle_and_Backspace_goes_back_twice()
        {
            Start();
            // Right then Left lands back on the first home item, which Return opens as Shop, and
            // Return again opens its first aisle, Hats.
            Do("press P", "wait 0.2", "press RightArrow", "press LeftArrow", "press Return");
            var shop = Assert.IsType<ShopApp>(Mod.Current);
            Do("press Return");
            Assert.Contains("Hats", Screen);
            Assert.Equal(new[] { "Cowboy Hat", "Party Hat" }, shop.Rows.ConvertAll(r => r.Label));
            Do("press Backspace");
            Assert.Same(shop, Mod.Current);
            Assert.Equal("Hats", shop.Rows[0].Label);
            Do("press Backspace");
            Assert.Null(Mod.Current);
        }

        [Fact]
        public void Holding_Dpad_Down_fills_the_ring_then_opens_the_phone_and_A_and_B_work_the_home_screen_and_Up_the_tablet()
        {
            Start();
            Commands.XInputStandInSetState(0, 2, 0, 0);
            // Holding the pad state for 0.5 s fills the ring past half without opening, and after
            // 0.4 s more the release opens the phone.
            Wait(0.5f);
            Assert.False(Mod.IsOpen);
            Assert.True(Mod.HoldProgress > 0.5f);
            Assert.Contains("Phone", Screen);
            Wait(0.4f);
            Commands.XInputStandInSetState(0, 0, 0, 0);
            Wait(World.Step);
            Assert.True(Mod.IsOpen);
            Assert.Equal(PhoneMod.Phone, Mod.Dev);
            Do("pad 0 right 0.05");
            Assert.Equal(1, Mod.Ui.HomeSel);
            Do("pad 0 a 0.05");
            Assert.Equal("Games", Mod.Current.Name);
            Do("pad 0 b 0.05", "pad 0 b 0.05");
            Assert.False(Mod.IsOpen);
            // A second pad also works: holding up for 1 s opens the tablet at its first app.
            Do("pad 1 up 1");
            Assert.Equal(PhoneMod.Tablet, Mod.Dev);
            Assert.Equal(0, Mod.Ui.HomeSel);
            Do("pad 1 a 0.1");
            Assert.Equal("Summon", Mod.Current.Name);
        }
    }
}
