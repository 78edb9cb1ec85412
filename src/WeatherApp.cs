/*
 * Sets the time of day and the weather through G: a row for each time of day (morning, midday,
 * evening, midnight) and one for each weather, the current one marked. A tap shows G's refusal as
 * a notice, or a short notice when it worked. The header shows the clock.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WobblyLifePlus
{
    internal sealed class WeatherApp : ListApp
    {
        private static readonly string[] Times = { "Morning", "Midday", "Evening", "Midnight" };

        public WeatherApp(PhoneMod mod) : base(mod, "Weather", "weather") { }

        protected override float HeaderHeight(PhoneUi ui) { return 8f * ui.U; }

        protected override void DrawHeader(PhoneUi ui, Rect r)
        {
            ui.Text(r, G.HasClock() ? "It is " + G.ClockText() : "No sky here right now.", 4f, Color.white, TextAnchor.MiddleLeft, true, false);
        }

        protected override void Build()
        {
            for (int t = 0; t < Times.Length; t++)
            {
                int which = t;
                Rows.Add(new Row(Times[t], "time", () => Did(G.SetTime(which), Times[which] + "!")) { Chip = Color.HSVToRGB(0.1f + t * 0.2f, 0.5f, 1f) });
            }
            int current;
            List<string> names = G.WeatherNames(out current);
            for (int w = 0; w < names.Count; w++)
            {
                int index = w;
                string name = names[w];
                Rows.Add(new Row(name, w == current ? "now" : null, () => Did(G.SetWeather(index), name + "!")) { Chip = new Color(0.5f, 0.75f, 1f) });
            }
        }

        private void Did(string problem, string done)
        {
            Mod.Notify("Weather", problem ?? done, "weather");
        }
    }
}
