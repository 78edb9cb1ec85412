/*
 * The device's settings, held by PhoneMod: wallpaper and size cycle both ways (a tap or Right to
 * the next, Left to the previous), sounds toggle, and rows that only show the keys and the
 * version.
 */
using UnityEngine;

namespace WobblyLifePlus
{
    internal sealed class SettingsApp : ListApp
    {
        public SettingsApp(PhoneMod mod) : base(mod, "Settings", "settings") { }

        protected override void Build()
        {
            Rows.Add(new Row("Wallpaper", Gfx.Themes[Mod.ThemeIndex].Name + "   < >", () => Mod.CycleTheme(1))
            { Chip = Mod.Accent, Left = () => Mod.CycleTheme(-1), Right = () => Mod.CycleTheme(1) });
            Rows.Add(new Row("Size", Mod.SizeName + "   < >", () => Mod.CycleSize(1))
            { Chip = new Color(0.6f, 0.8f, 1f), Left = () => Mod.CycleSize(-1), Right = () => Mod.CycleSize(1) });
            Rows.Add(new Row("Sounds", Mod.SoundOn ? "ON" : "OFF", Mod.ToggleSound) { Chip = Mod.SoundOn ? new Color(0.4f, 1f, 0.5f) : new Color(0.6f, 0.6f, 0.6f) });
            Rows.Add(new Row("Phone / PC key: " + Mod.OpenKeyName));
            Rows.Add(new Row("Tablet key: " + Mod.TabletKeyName));
            Rows.Add(new Row("Version " + PhoneMod.Version));
        }
    }
}
