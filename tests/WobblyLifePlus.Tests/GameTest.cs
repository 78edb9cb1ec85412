// The tests' way into the stand-in game: the host's world in a fresh game folder, the plug-in
// added as BepInEx adds it, frames run and commands typed as a person types them in the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("WobblyLifePlus.Tests.HelloFirst", "WobblyLifePlus.Tests")]

namespace WobblyLifePlus.Tests
{
    /// <summary>The friend's hello waits for 40 s on the engine's clock, which only runs forward: its test goes first.</summary>
    public sealed class HelloFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
            collections.OrderBy(c => c.DisplayName.EndsWith(".FriendHelloTests") ? 0 : 1).ThenBy(c => c.DisplayName);
    }

    public abstract class GameTest : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "wlp-" + Guid.NewGuid().ToString("N"));
        readonly StringWriter log = new StringWriter();
        readonly TextWriter console = Console.Out;
        GameObject plugins;

        protected GameTest() { Console.SetOut(log); }

        internal static PhoneMod Mod => PhoneMod.Instance;
        protected string Log => log.ToString();
        protected string ConfigFile => Path.Combine(Folder, "BepInEx", "config", Plugin.Id + ".cfg");

        /// <summary>Builds the world, writes any settings lines first, loads the plug-in and lets G find the player.</summary>
        protected void Start(string settings = null)
        {
            World.Load(Folder);
            if (settings != null) File.WriteAllText(ConfigFile, settings);
            plugins = World.LoadPlugins();
            World.Run(1.2f);
        }

        /// <summary>Ends this run of the game, as quitting does, keeping the game folder.</summary>
        protected void Stop()
        {
            if (Mod.IsOpen) Mod.Close();
            if (PlusWorld.Away) PlusWorld.GoHome();
            UnityEngine.Object.Destroy(plugins);
            World.Run(World.Step);
        }

        protected void Do(params string[] lines) { foreach (string l in lines) Commands.Run(l, log); }
        protected static void Wait(float seconds) { World.Run(seconds); }

        protected static string Screen => string.Join("\n", GUI.Screen.Select(d => d.Text));
        protected static GUI.Drawn Label(string text) => GUI.Screen.FirstOrDefault(d => d.Text == text)
            ?? throw new XunitException("no \"" + text + "\" on screen:\n" + Screen);

        /// <summary>Clicks the middle of the label that says text.</summary>
        protected void Click(string text)
        {
            Vector2 c = Label(text).Rect.center;
            Do("click " + c.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + c.y.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        protected static int Money => World.Player.GetPlayerControllerEmployment().GetLocalMoney();
        protected static Vector3 Feet => World.Character.GetCenterFeetPosition();

        /// <summary>Opens a device's app the way the program does it from its home screen.</summary>
        internal static T OpenApp<T>(int device) where T : App
        {
            if (!Mod.IsOpen) Mod.OpenDevice(device);
            T app = Mod.Apps.OfType<T>().First();
            Mod.OpenApp(app);
            World.Run(World.Step);
            return app;
        }

        /// <summary>Puts the list's selection on the row labelled label and presses Enter.</summary>
        internal void Pick(ListApp app, string label)
        {
            int i = app.Rows.FindIndex(r => r.Label == label);
            Assert.True(i >= 0, "no row " + label + " in " + string.Join(", ", app.Rows.Select(r => r.Label)));
            app.Sel = i;
            Do("press Return");
        }

        public virtual void Dispose()
        {
            if (plugins) Stop();
            Console.SetOut(console);
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
