// Settings read from and written to BepInEx's .cfg file, and the more-players patch (issue:
// BepInEx stand-in; more players).
using System.IO;
using Xunit;

namespace WobblyLifePlus.Tests
{
    public sealed class SettingsFileTests : GameTest
    {
        [Fact]
        public void MaxOnlinePlayers_answers_while_loaded_and_4_again_after_OnDestroy()
        {
            Start("[Players]\nMaxOnlinePlayers = 12\n");
            Assert.Equal(12, GameInstance.Instance.GetMaxAllowedPlayers());
            Stop();
            Assert.Equal(4, GameInstance.Instance.GetMaxAllowedPlayers());
        }

        [Fact]
        public void A_setting_changed_in_one_run_is_read_back_in_the_next()
        {
            Start();
            Mod.CycleSize(1);
            Stop();
            Assert.Contains("Size = 2", File.ReadAllText(ConfigFile));
            Start();
            Assert.Equal("Large", Mod.SizeName);
        }
    }
}
