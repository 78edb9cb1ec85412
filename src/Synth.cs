/*
 * Builds every phone sound from oscillators at run time and plays it through two hidden Unity
 * audio sources. PlayTune parses a tune's melody and bass note strings, mixes them into one mono
 * buffer and wraps that buffer in a looping clip. Sfx builds small effect clips from blip, sweep
 * or noise generators. Both kinds of clip are built on first use, cached, and rebuilt if Unity has
 * destroyed them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace WobblyLifePlus
{
    // Everything on the phone makes a sound of its own: four original tunes you can
    // switch between, plus little UI sounds.  Synthesised from
    // oscillators, so there are no audio files to ship.
    internal sealed class Synth
    {
        public sealed class Tune
        {
            public string Name;
            public int Bpm;
            public int Wave;             // 0 sine, 1 triangle, 2 pulse, 3 narrow pulse
            /// <summary>
            /// Each token is "name:beats". A token with no colon lasts one beat, and "-" is a rest.
            /// </summary>
            public string Melody;        // "C5:1 E5:1 G5:2 -:1"  (note or rest, length in beats)
            /// <summary>
            /// Uses the same token format as Melody, but MakeTune always renders it as a sine.
            /// </summary>
            public string Bass;
            public Tune(string n, int bpm, int wave, string melody, string bass)
            {
                Name = n;
                Bpm = bpm;
                Wave = wave;
                Melody = melody;
                Bass = bass;
            }
        }

        /// <summary>
        /// The position of a tune in this array is the index that PlayTune takes and that Playing
        /// reports.
        /// </summary>
        public static readonly Tune[] Tunes =
        {
            new Tune("Sunny Skip", 124, 1,
                "C5:1 E5:1 G5:1 E5:1 A5:1 G5:1 E5:1 C5:1  " +
                "D5:1 F5:1 A5:1 F5:1 G5:2 E5:1 -:1  " +
                "C5:1 E5:1 G5:1 C6:1 A5:1 G5:1 E5:1 D5:1  " +
                "C5:2 G4:2 C5:4",
                "C3:4 F3:4 G3:4 C3:4  C3:4 F3:4 G3:2 G2:2 C3:4"),

            new Tune("Moon Lullaby", 72, 0,
                "A4:2 C5:2 E5:3 D5:1 C5:2 A4:2  " +
                "G4:2 B4:2 D5:3 C5:1 B4:4  " +
                "A4:2 C5:2 E5:2 A5:2 G5:2 E5:2  " +
                "D5:2 C5:2 A4:4",
                "A2:4 A2:4 G2:4 G2:4 A2:4 A2:4 D3:4 A2:4"),

            new Tune("Robot Disco", 132, 2,
                "E4:.5 G4:.5 B4:.5 E5:.5 B4:.5 G4:.5 E4:.5 G4:.5  " +
                "D4:.5 F4:.5 A4:.5 D5:.5 A4:.5 F4:.5 D4:.5 F4:.5  " +
                "C4:.5 E4:.5 G4:.5 C5:.5 G4:.5 E4:.5 C4:.5 E4:.5  " +
                "B3:.5 D4:.5 F4:.5 B4:.5 F4:.5 D4:.5 B3:.5 D4:.5",
                "E2:1 E2:1 E2:1 E2:1 D2:1 D2:1 D2:1 D2:1 C2:1 C2:1 C2:1 C2:1 B1:1 B1:1 B1:1 B1:1"),

            new Tune("Pirate Sea", 138, 3,
                "D4:1 D4:.5 D4:.5 F4:1 E4:1 D4:1 A3:1 D4:2  " +
                "G4:1 G4:.5 G4:.5 A4:1 G4:1 F4:1 E4:1 D4:2  " +
                "F4:1 F4:.5 F4:.5 A4:1 G4:1 F4:1 E4:1 D4:1 A3:1 D4:3 -:1",
                "D2:2 A2:2 D2:2 A2:2 G2:2 D3:2 G2:2 A2:2 D2:2 A2:2 D2:2 A2:2 A2:2 A2:2 D2:4")
        };

        public int Playing = -1;      // -1 = off
        /// <summary>
        /// Applied to the music source by PlayTune and SetVolume, but not to effects, which play at
        /// a fixed level.
        /// </summary>
        public float Volume = 0.6f;

        /// <summary>
        /// Every clip is mono at this sample rate, and all time-to-sample conversions below divide
        /// or multiply by it.
        /// </summary>
        private const int Rate = 22050;
        /// <summary>
        /// Runs parallel to Tunes. A slot stays empty until that tune is first played.
        /// </summary>
        private readonly AudioClip[] tuneClips = new AudioClip[Tunes.Length];
        private readonly Dictionary<string, AudioClip> sfx = new Dictionary<string, AudioClip>();
        private AudioSource music;
        private AudioSource effects;

        private void EnsureSources()
        {
            // Unity's overloaded bool is false for destroyed objects, so this also rebuilds the
            // sources after either one is destroyed.
            if (music && effects) return;
            var go = new GameObject("WobblyPhoneAudio");
            UnityEngine.Object.DontDestroyOnLoad(go);
            // Together with DontDestroyOnLoad, this keeps one audio object alive across scene
            // loads and out of the hierarchy.
            go.hideFlags = HideFlags.HideAndDontSave;
            music = go.AddComponent<AudioSource>();
            music.loop = true;
            music.playOnAwake = false;
            // A spatialBlend of 0 makes both sources play as flat 2D sound, unaffected by where
            // the listener is.
            music.spatialBlend = 0f;
            effects = go.AddComponent<AudioSource>();
            effects.loop = false;
            effects.playOnAwake = false;
            effects.spatialBlend = 0f;
        }

        public void PlayTune(int index)
        {
            // This runs before the range check, so an out-of-range index still creates the sources
            // but changes nothing else.
            EnsureSources();
            if (index < 0 || index >= Tunes.Length) return;
            // The clip is synthesised on the first play only. Later plays reuse the cached clip
            // unless Unity has destroyed it.
            if (!tuneClips[index]) tuneClips[index] = MakeTune(Tunes[index]);
            music.clip = tuneClips[index];
            music.volume = Volume;
            music.Play();
            Playing = index;
        }

        public void StopTune()
        {
            // StopTune never creates sources, so calling it before anything has played only resets
            // Playing.
            if (music) music.Stop();
            Playing = -1;
        }

        public void SetVolume(float v)
        {
            Volume = Mathf.Clamp01(v);
            if (music) music.volume = Volume;
        }

        public void Sfx(string name)
        {
            EnsureSources();
            // An unknown name falls through to MakeSfx's default blip, and that blip is cached
            // under the unknown name too.
            if (!sfx.TryGetValue(name, out var clip) || !clip)
            {
                clip = MakeSfx(name);
                sfx[name] = clip;
            }
            // PlayOneShot lets effects overlap one another at a fixed 0.55 volume, separate from
            // the music source.
            if (clip) effects.PlayOneShot(clip, 0.55f);
        }

        // ---- clip construction -------------------------------------------------------------

        private static AudioClip MakeClip(string name, float[] data)
        {
            // Creates a mono clip that is not streamed, with one sample per array element, at
            // Rate.
            var clip = AudioClip.Create(name, data.Length, 1, Rate, false);
            clip.SetData(data, 0);
            Gfx.Keep(clip);
            return clip;
        }

        // "C#5"-style note to frequency.
        private static float Hz(string note)
        {
            // Only the letter, an optional '#' and a single octave digit are read. The default
            // case covers 'B'. A missing octave means octave 4.
            var n = note.ToUpperInvariant();
            int semi;
            switch (n[0])
            {
                case 'C': semi = 0; break;
                case 'D': semi = 2; break;
                case 'E': semi = 4; break;
                case 'F': semi = 5; break;
                case 'G': semi = 7; break;
                case 'A': semi = 9; break;
                default: semi = 11; break;
            }
            int i = 1;
            if (n.Length > i && n[i] == '#') { semi++; i++; }
            int octave = n.Length > i ? n[i] - '0' : 4;
            // Converts to a MIDI number and then to equal-tempered pitch around A4. "A4" gives
            // 12*5+9=69, which is 440 Hz. "C5" gives 72, which is 440*2^(3/12), about 523 Hz.
            int midi = 12 * (octave + 1) + semi;
            return 440f * Mathf.Pow(2f, (midi - 69) / 12f);
        }

        private static float Wave(int kind, float phase)
        {
            // Phase is counted in cycles, and only its fractional part u in [0,1) shapes the wave.
            float u = phase - Mathf.Floor(phase);
            switch (kind)
            {
                // At u=0 the triangle is 1, at u=0.5 it is -1, and at u=1 it is back to 1.
                case 1: return 4f * Mathf.Abs(u - 0.5f) - 1f;        // triangle
                case 2: return u < 0.5f ? 0.55f : -0.55f;            // square
                case 3: return u < 0.25f ? 0.6f : -0.6f;             // narrow pulse
                default: return Mathf.Sin(u * 2f * Mathf.PI);        // sine
            }
        }

        /// <summary>
        /// Returns one entry per sounding note as {frequency, start beat, length in beats}. A rest
        /// only moves the start of the next note forward. If the beat count fails to parse,
        /// TryParse leaves it at 0, so that note has no length and does not advance time.
        /// </summary>
        private static List<float[]> Parse(string text)
        {
            var notes = new List<float[]>();
            float start = 0f;
            foreach (var tok in text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = tok.IndexOf(':');
                string name = colon > 0 ? tok.Substring(0, colon) : tok;
                float beats = 1f;
                if (colon > 0) float.TryParse(tok.Substring(colon + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out beats);
                if (name != "-") notes.Add(new[] { Hz(name), start, beats });
                start += beats;
            }
            return notes;
        }

        private static AudioClip MakeTune(Tune t)
        {
            var melody = Parse(t.Melody);
            var bass = Parse(t.Bass);
            float total = 0f;
            // The clip ends at the latest note end across both voices. Sunny Skip sums to 32 beats
            // in each voice, so at 124 bpm it lasts 32*60/124, about 15.48 s, which is 341420
            // samples.
            foreach (var n in melody) total = Mathf.Max(total, n[1] + n[2]);
            foreach (var n in bass) total = Mathf.Max(total, n[1] + n[2]);

            float secPerBeat = 60f / t.Bpm;
            int samples = Mathf.CeilToInt(total * secPerBeat * Rate);
            var data = new float[samples];

            AddNotes(data, melody, secPerBeat, t.Wave, 0.32f);
            AddNotes(data, bass, secPerBeat, 0, 0.30f);

            // Melody and bass are added together and can exceed 1, so the mix is clamped to ±0.95.
            for (int i = 0; i < samples; i++) data[i] = Mathf.Clamp(data[i], -0.95f, 0.95f);
            return MakeClip(t.Name, data);
        }

        private static void AddNotes(float[] data, List<float[]> notes, float secPerBeat, int wave, float volume)
        {
            foreach (var n in notes)
            {
                int start = Mathf.RoundToInt(n[1] * secPerBeat * Rate);
                // Each note sounds for 96% of its slot, which leaves a short gap before the next
                // note.
                int length = Mathf.RoundToInt(n[2] * secPerBeat * Rate * 0.96f);
                float freq = n[0];
                for (int i = 0; i < length && start + i < data.Length; i++)
                {
                    // Time restarts at 0 for each note, so every note begins at phase 0.
                    float t = i / (float)Rate;
                    float release = (length - i) / (float)Rate;
                    // Short attack, slow-ish decay/release so the notes bleed into each other.
                    float env = Mathf.Min(1f, t / 0.012f) * Mathf.Min(1f, release / 0.05f) * Mathf.Exp(-t * 1.4f);
                    data[start + i] += Wave(wave, freq * t) * env * volume;
                }
            }
        }

        // ---- little sound effects ----------------------------------------------------------

        private static AudioClip MakeSfx(string name)
        {
            switch (name)
            {
                case "tap": return Blips(name, new[] { 900f }, 0.04f, 0.5f);
                case "ding": return Blips(name, new[] { 880f, 1320f }, 0.11f, 0.6f);
                case "coin": return Blips(name, new[] { 988f, 1319f }, 0.09f, 0.6f);
                case "vroom": return Sweep(name, 90f, 260f, 0.5f, 0.5f);
                case "whoosh": return Sweep(name, 1400f, 200f, 0.55f, 0.55f);
                case "shutter":
                    {
                        // A little click with a breath after it.
                        var data = new float[Mathf.RoundToInt(Rate * 0.16f)];
                        // A fixed seed means the shutter noise is the same every time the clip is
                        // built.
                        var rng = new System.Random(5);
                        for (int i = 0; i < data.Length; i++)
                        {
                            float t = i / (float)Rate;
                            float env = Mathf.Exp(-t * 28f);
                            // Decaying noise is layered over a short sine click that lasts 600
                            // samples, about 27 ms.
                            data[i] = ((float)rng.NextDouble() * 2f - 1f) * env * 0.6f + (i < 600 ? 0.2f * Mathf.Sin(i * 0.15f) : 0f);
                        }
                        return MakeClip(name, data);
                    }
                default: return Blips(name, new[] { 660f }, 0.06f, 0.5f);
            }
        }

        /// <summary>
        /// Plays the frequencies one after another, each for `each` seconds, and adds 600 samples
        /// of silent tail. For "tap" that is 882 + 600 = 1482 samples.
        /// </summary>
        private static AudioClip Blips(string name, float[] freqs, float each, float vol)
        {
            int per = Mathf.RoundToInt(each * Rate);
            var data = new float[per * freqs.Length + 600];
            for (int n = 0; n < freqs.Length; n++)
                for (int i = 0; i < per; i++)
                {
                    float t = i / (float)Rate;
                    // The attack is 4 ms, followed by a fast exponential decay. Each blip's
                    // envelope restarts at its own t=0.
                    float env = Mathf.Min(1f, t / 0.004f) * Mathf.Exp(-t * 18f);
                    data[n * per + i] += Mathf.Sin(2f * Mathf.PI * freqs[n] * t) * vol * env;
                }
            return MakeClip(name, data);
        }

        private static AudioClip Sweep(string name, float from, float to, float seconds, float vol)
        {
            var data = new float[Mathf.RoundToInt(seconds * Rate)];
            float phase = 0f;
            for (int i = 0; i < data.Length; i++)
            {
                float u = i / (float)data.Length;
                float freq = Mathf.Lerp(from, to, u);
                // Phase is accumulated sample by sample, so the glide stays continuous while the
                // frequency changes.
                phase += freq / Rate;
                // A half-sine envelope over the whole clip, scaled down linearly to 70% by the
                // end, fades the sweep in and out.
                data[i] = Mathf.Sin(phase * 2f * Mathf.PI) * vol * Mathf.Sin(u * Mathf.PI) * (1f - 0.3f * u);
            }
            return MakeClip(name, data);
        }
    }
}
