/*
 * Loads the phone add-on as a BepInEx plugin and connects it to Unity and Harmony. Awake builds
 * the PhoneMod from the plugin's config and logger, then sets up Harmony patching under the plugin
 * Id. Unity's Update, LateUpdate and OnGUI callbacks are passed straight on to that mod object,
 * and OnDestroy removes the patches again.
 */
using System.IO;
using BepInEx;

namespace WobblyLifePlus
{
    [BepInPlugin(Id, "Wobbly Life PLUS", "1.0.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Used both as the plugin id and as the Harmony id, so UnpatchSelf in OnDestroy removes
        /// only patches made under this id.
        /// </summary>
        public const string Id = "dratetec.wobblylifeplus";
        private PhoneMod mod;
        private HarmonyLib.Harmony harmony;

        private void Awake()
        {
            try
            {
                mod = new PhoneMod(Config, Logger);
                harmony = new HarmonyLib.Harmony(Id);
                PhoneBlock.Install(harmony, Logger);
                // The PlusTest component is only added when a file exists at PlusTest.Flag.
                if (File.Exists(PlusTest.Flag)) gameObject.AddComponent<PlusTest>();
                // Its own try block means a failure in this one patch only logs a warning and the
                // rest of the add-on still loads.
                try { harmony.PatchAll(typeof(MorePlayersPatch)); }
                catch (System.Exception e) { Logger.LogWarning("more players patch: " + e.Message); }
                Logger.LogInfo("Wobbly Life PLUS 1.0.0 loaded. " + mod.OpenKeyName
                               + " = phone (or your PC when you stand at it), T = tablet. Controller: hold D-pad Down / Up.");
            }
            catch (System.Exception e)
            {
                Logger.LogError(e);
                // Disabling the plugin stops Unity calling its update and GUI callbacks. Mod can
                // still be null if its constructor threw, which is why those callbacks check it.
                enabled = false;
            }
        }

        private void Update()
        {
            if (mod != null) mod.Update();
        }

        private void LateUpdate()
        {
            if (mod != null) mod.LateUpdate();
        }

        private void OnGUI()
        {
            if (mod != null) mod.OnGUI();
        }

        private void OnDestroy()
        {
            // Harmony is null if Awake failed before creating it.
            if (harmony != null) harmony.UnpatchSelf();
        }
    }
}
