/*
 * Takes a selfie through PhoneMod: A, Enter or a click starts StartSelfie, which counts in for
 * three seconds, hides the device for the shot and saves it. While counting the app shows the
 * count large; once a photo is saved it shows its file name.
 */
using System.IO;
using UnityEngine;

namespace WobblyLifePlus
{
    internal sealed class SelfieApp : App
    {
        public SelfieApp(PhoneMod mod) : base(mod, "Selfie", "selfie") { }

        public override void Tick(Nav n)
        {
            if (n.Ok) Mod.StartSelfie();
        }

        public override void Draw(PhoneUi ui, Rect r)
        {
            Event e = Event.current;
            if (e.type == EventType.MouseUp && e.button == 0 && r.Contains(e.mousePosition)) { Mod.StartSelfie(); e.Use(); }
            if (Mod.SelfieCountdown > 0)
            {
                ui.Text(r, Mod.SelfieCountdown.ToString(), 40f, Color.white, TextAnchor.MiddleCenter, true);
                return;
            }
            ui.Text(new Rect(r.x, r.y + r.height * 0.3f, r.width, 10f * ui.U), "Smile! Press A / Enter or click to take a selfie.", 3.4f, Color.white, TextAnchor.MiddleCenter, true, true);
            if (Mod.LastPhoto != null)
                ui.Text(new Rect(r.x, r.y + r.height * 0.6f, r.width, 8f * ui.U), "Saved: " + Path.GetFileName(Mod.LastPhoto), 2.8f, new Color(1f, 1f, 1f, 0.85f), TextAnchor.MiddleCenter, false, true);
        }
    }
}
