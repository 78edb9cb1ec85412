/*
 * Short names for Unity's key reads: Down is true on the frame a key goes down, Held while it is
 * held.
 */
using UnityEngine;

namespace WobblyLifePlus
{
    internal static class K
    {
        public static bool Down(KeyCode k) { return Input.GetKeyDown(k); }
        public static bool Held(KeyCode k) { return Input.GetKey(k); }
    }
}
