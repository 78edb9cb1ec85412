/*
 * Holds one island's data: position, spawn point, fog, ambient colour and gravity, plus its coins,
 * bounce pads, map pieces with their colours, a Build callback and a home-portal position.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace WobblyLifePlus
{
    /// <summary>A small island somewhere under the map that the player can visit for a while.</summary>
    internal sealed class PlusIsle
    {
        public string Name;
        public string Blurb;
        public string Icon;
        public Vector3 Center;
        public Vector3 Spawn;
        public Color Fog, Ambient;
        public float Gravity;
        public readonly List<GameObject> Coins = new List<GameObject>();
        public readonly List<float> CoinBack = new List<float>();
        public System.Action<PlusIsle, Transform> Build;
        public GameObject Root;
        public float BounceY;
        public float BouncePower;
        public readonly List<Rect> BouncePads = new List<Rect>();
        public readonly List<Vector4> MapBits = new List<Vector4>();
        public readonly List<Color> MapCols = new List<Color>();
        /// <summary>
        /// The self-test teleports onto this point to return from the island.
        /// </summary>
        public Vector3 HomePortal;
    }
}
