/*
 * Plays the synth's tunes: a row for each tune, the playing one marked; a tap plays it, and a tap
 * on the playing one stops it. The volume row steps by a tenth with Left/Right (a tap steps up)
 * through PhoneMod.SetVolume, which saves it. With sounds off in Settings a tap only says so.
 */
using UnityEngine;

namespace WobblyLifePlus
{
    internal sealed class MusicApp : ListApp
    {
        public MusicApp(PhoneMod mod) : base(mod, "Music", "music") { }

        protected override void Build()
        {
            Synth s = Mod.Synth;
            for (int i = 0; i < Synth.Tunes.Length; i++)
            {
                int tune = i;
                Rows.Add(new Row(Synth.Tunes[i].Name, s.Playing == i ? "playing" : null, () => Play(tune))
                { Chip = s.Playing == i ? new Color(0.4f, 1f, 0.5f) : Color.HSVToRGB(i / 4f, 0.5f, 1f) });
            }
            Rows.Add(new Row("Volume", Mathf.RoundToInt(s.Volume * 100f) + "%   < >", () => Mod.SetVolume(s.Volume + 0.1f))
            {
                Chip = new Color(0.8f, 0.8f, 0.9f),
                Left = () => Mod.SetVolume(s.Volume - 0.1f),
                Right = () => Mod.SetVolume(s.Volume + 0.1f)
            });
        }

        private void Play(int tune)
        {
            if (!Mod.SoundOn) { Mod.Notify("Music", "Sounds are off. Turn them on in Settings!", "music"); return; }
            if (Mod.Synth.Playing == tune) Mod.Synth.StopTune();
            else Mod.Synth.PlayTune(tune);
        }
    }
}
