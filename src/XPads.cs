/*
 * Reads up to four Xbox pads through XInput (XInputGetState in xinput1_4.dll). Poll takes this
 * frame's state of every pad: Held answers from it, Pressed is down now and not at the poll
 * before, and StickX/StickY give the left stick from -1 to 1. A pad that isn't connected reads all
 * zero; where the driver isn't there at all, no pad is read again and nothing throws.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace WobblyLifePlus
{
    internal sealed class XPads
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct State
        {
            public uint Packet;
            public ushort Buttons;
            public byte LeftTrigger, RightTrigger;
            public short LeftX, LeftY, RightX, RightY;
        }

        [DllImport("xinput1_4.dll")]
        private static extern uint XInputGetState(uint pad, out State state);

        private readonly int[] now = new int[4], before = new int[4];
        private readonly float[] stickX = new float[4], stickY = new float[4];
        private bool noDriver;

        public void Poll()
        {
            for (int i = 0; i < 4; i++)
            {
                before[i] = now[i];
                now[i] = 0;
                stickX[i] = stickY[i] = 0f;
                if (noDriver) continue;
                State s;
                uint result;
                try { result = XInputGetState((uint)i, out s); }
                catch (Exception e) { noDriver = true; PhoneMod.Warn("No controller driver: " + e.Message); continue; }
                if (result != 0) continue;          // not connected
                now[i] = s.Buttons;
                stickX[i] = Mathf.Clamp(s.LeftX / 32767f, -1f, 1f);
                stickY[i] = Mathf.Clamp(s.LeftY / 32767f, -1f, 1f);
            }
        }

        public bool Held(int pad, int mask) { return (now[pad] & mask) != 0; }
        public bool Pressed(int pad, int mask) { return (now[pad] & mask) != 0 && (before[pad] & mask) == 0; }
        public float StickX(int pad) { return stickX[pad]; }
        public float StickY(int pad) { return stickY[pad]; }
    }
}
