/*
 * Holds one frame of UI input: a step direction plus confirm and back flags.
 */
using HawkNetworking;
using UnityEngine;

namespace WobblyLifePlus
{
    // One game input in the shape the UI wants: a direction and whether you confirmed/backed.
    internal struct Nav
    {
        public int Dx;
        public int Dy;
        public bool Ok;
        public bool Back;
    }
}
