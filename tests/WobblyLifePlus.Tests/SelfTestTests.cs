// The in-game self-test, both routes (issue: the in-game self-test runs in the host).
using System.IO;
using BepInEx;
using Host;
using Xunit;

namespace WobblyLifePlus.Tests
{
    public sealed class SelfTestTests : GameTest
    {
        [Theory]
        [InlineData("", "50-home")]
        [InlineData("v2", "68-home")]
        public void The_self_test_runs_to_test_done(string route, string lastShot)
        {
            // World.Load runs before the route file is written so that Paths.ConfigPath names this
            // game's folder; Start loads the world again.
            World.Load(Folder);
            // An empty route file runs the first route and "v2" the second, which end on different
            // last shots.
            File.WriteAllText(Path.Combine(Paths.ConfigPath, "plus-test.txt"), route);
            Start();
            Do(route == "" ? "goto -400 0 400 0" : "goto 400 0 -400 0");
            string log = Path.Combine(Paths.ConfigPath, "plus-test-log.txt");
            // The log is read once per game second, for at most 150 seconds, until it says test
            // done.
            for (int i = 0; i < 150 && !File.ReadAllText(log).Contains("test done"); i++) Wait(1f);
            string text = File.ReadAllText(log);
            Assert.Contains("test done", text);
            Assert.DoesNotContain("failed", text);
            Assert.True(File.Exists(Path.Combine(Paths.ConfigPath, "plus-shots", "00-world.png")));
            Assert.True(File.Exists(Path.Combine(Paths.ConfigPath, "plus-shots", lastShot + ".png")));
        }
    }
}
