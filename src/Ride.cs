/*
 * A vehicle that the garage can spawn and the shop can sell: its readable name and the game's
 * reference to its prefab.
 */
namespace WobblyLifePlus
{
    internal sealed class Ride
    {
        public string Name;
        public VehicleAssetReference Ref;
    }
}
