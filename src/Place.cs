/*
 * A named spot in the world, from the map icons and teleport handles that G.Places gathers. A
 * class, so G.Add can move a stored place nearer in place.
 */
using UnityEngine;

namespace WobblyLifePlus
{
    internal sealed class Place
    {
        public string Name;
        public Vector3 Pos;
    }
}
