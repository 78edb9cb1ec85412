// Stand-in for the game's catalogues: clothes, pets, vehicles and prop-shop items, each named by
// an Addressables reference.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

public enum ClothingSelectionType { None, Hat, Top, Bottoms, Individual }

public class ClothingIconReference : AssetReferenceT<Sprite>
{
    public ClothingIconReference(string guid) : base(guid) { }
    /// <summary>Loads the sprite and hands it to the callback once the load completes.</summary>
    public void Load(Action<Sprite> callback) { Addressables.LoadAssetAsync<Sprite>(this).Completed += h => callback(h.Result); }
}

public class ClothingAssetReference
{
    public string clothingGuid;
    public ClothingSelectionType selectionType;
    public ClothingIconReference clothingIcon;
}

public class PetAssetReference
{
    public AssetReference prefab;
    public string petName;
    public string GetPetName() => petName;
    public string GetGuid() => prefab.AssetGUID;
}

public class VehicleAssetReference
{
    public AssetReference prefab;
    public string vehicleGuid;
}

public class AllVehiclesAssetReferences : ScriptableObject
{
    public readonly List<VehicleAssetReference> Vehicles = new List<VehicleAssetReference>();
    public VehicleAssetReference[] GetAllVehicleReferences() => Vehicles.ToArray();
}

public class ShopPropItem : ScriptableObject
{
    public AssetReference propPrefabRef;
    public Sprite iconSprite;
}

public class ShopPropCatalog : ScriptableObject
{
    public readonly List<AssetReferenceT<ShopPropItem>> Items = new List<AssetReferenceT<ShopPropItem>>();
    public List<AssetReferenceT<ShopPropItem>> GetPropItems() => Items;
}

public class PropShop : MonoBehaviour
{
    public ShopPropCatalog Catalog;
    public ShopPropCatalog GetPropCatalog() => Catalog;
}

public class DynamicObject : MonoBehaviour { }

public class PlayerVehicle : MonoBehaviour
{
    public bool Evacuated;
    public void EvacuateAll() { Evacuated = true; }
}

public static class VanishComponent
{
    public static void VanishAndDestroy(GameObject g) { UnityEngine.Object.Destroy(g); }
}
