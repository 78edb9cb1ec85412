// Stand-in for the game's input library, Rewired: players whose movement axes and run button come
// from the Unity stand-in's keys. Player 0 has the keyboard; other players read nothing.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        internal Player(int id) { this.id = id; }
        public readonly int id;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetAxis(string actionName)
        {
            if (id != 0) return 0f;
            if (actionName == "Move Horizontal") return (Input.GetKey(KeyCode.D) ? 1f : 0f) - (Input.GetKey(KeyCode.A) ? 1f : 0f);
            if (actionName == "Move Vertical") return (Input.GetKey(KeyCode.W) ? 1f : 0f) - (Input.GetKey(KeyCode.S) ? 1f : 0f);
            return 0f;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetButton(string actionName) => id == 0 && actionName == "Run" && Input.GetKey(KeyCode.LeftShift);
    }

    public static class ReInput
    {
        public sealed class PlayerHelper
        {
            readonly Dictionary<int, Player> all = new Dictionary<int, Player>();
            public Player GetPlayer(int id)
            {
                if (!all.TryGetValue(id, out Player p)) all[id] = p = new Player(id);
                return p;
            }
        }
        public static readonly PlayerHelper players = new PlayerHelper();
    }
}
