// Stand-in for the game's player: the controller with its money, unlocks, pets and saved data,
// and the character that walks from its Rewired player's movement axes each frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

public struct SerializableColor
{
    public float r, g, b, a;
    public static explicit operator SerializableColor(Color c) => new SerializableColor { r = c.r, g = c.g, b = c.b, a = c.a };
    public static explicit operator Color(SerializableColor c) => new Color(c.r, c.g, c.b, c.a);
}

public struct ClothingPieceData
{
    public string clothingPrefabGUID;
    public SerializableColor clothingPrimaryColor;
}

public class PlayerClothesData
{
    public ClothingPieceData ClothingHat, ClothingTop, ClothingBottom, ClothingOutfit;
    public PlayerClothesData Copy() => (PlayerClothesData)MemberwiseClone();
}

public class CharacterCustomize : MonoBehaviour
{
    PlayerClothesData clothes = new PlayerClothesData();
    public PlayerClothesData GetClothesData() => clothes.Copy();
    public void SetClothesData(PlayerClothesData data) { clothes = data.Copy(); }
}

public class PlayerBody : MonoBehaviour
{
    public Vector3 RagdollVelocity;
    public void SetRagdollVelocity(Vector3 v) { RagdollVelocity = v; }
    public void SetRagdollVelocityY(float y) { RagdollVelocity.y = y; }
}

public class PlayerCharacter : MonoBehaviour
{
    public int RewiredId;
    public bool InVehicle, InCutscene, Dead;
    public float WalkSpeed = 4f;

    public Vector3 GetCenterFeetPosition() => transform.position;
    public Quaternion GetPlayerRotation() => transform.rotation;
    public Vector3 GetPlayerForward() => transform.forward;
    public void SetPlayerPositionAndRotation(Vector3 position, Quaternion rotation, bool resetVelocity)
    {
        transform.position = position;
        transform.rotation = rotation;
        if (resetVelocity && GetPlayerBody()) GetPlayerBody().RagdollVelocity = Vector3.zero;
    }
    public bool HasEnteredAction() => InVehicle;
    public bool IsInCutscene() => InCutscene;
    public bool IsDead() => Dead;
    public PlayerBody GetPlayerBody() => GetComponent<PlayerBody>();
    public Rewired.Player GetRewiredPlayer() => Rewired.ReInput.players.GetPlayer(RewiredId);
    public CharacterCustomize GetPlayerCharacterCustomize() => GetComponent<CharacterCustomize>();

    // Walks on the ground plane from the movement axes and turns to face the way it goes.
    void Update()
    {
        if (InVehicle || Dead) return;
        Rewired.Player input = GetRewiredPlayer();
        var move = new Vector3(input.GetAxis("Move Horizontal"), 0f, input.GetAxis("Move Vertical"));
        if (move.sqrMagnitude < 0.01f) return;
        float speed = WalkSpeed * (input.GetButton("Run") ? 2f : 1f);
        transform.position += move.normalized * speed * Time.deltaTime;
        transform.rotation = Quaternion.LookRotation(move);
    }
}

public class PlayerControllerEmployment : MonoBehaviour
{
    int money;
    public int GetLocalMoney() => money;
    public void UpdateMoney(int amount) { money += amount; }
}

public class PlayerControllerUnlocker : MonoBehaviour
{
    public readonly HashSet<string> Clothing = new HashSet<string>(), Vehicles = new HashSet<string>();
    public bool IsClothingUnlocked(ClothingAssetReference r) => Clothing.Contains(r.clothingGuid);
    public void UnlockClothing(object sender, ClothingAssetReference r) { Clothing.Add(r.clothingGuid); }
    public bool IsVehicleUnlocked(string guid) => Vehicles.Contains(guid);
    /// <summary>Only the host unlocks vehicles; anyone else is refused.</summary>
    public void UnlockVehicle(VehicleAssetReference v)
    {
        var net = HawkNetworking.HawkNetworkManager.DefaultInstance;
        if (!net || !net.IsServer()) throw new InvalidOperationException("only the host can unlock vehicles");
        Vehicles.Add(v.vehicleGuid);
    }
}

public struct PetData
{
    public string guid;
    public string petName;
    public SerializableColor petColor;
}

public class PlayerControllerPet : MonoBehaviour
{
    public readonly HashSet<string> Unlocked = new HashSet<string>();
    public readonly PetData?[] Slots = new PetData?[3];
    public int ActiveSlot = -1;
    public bool IsPetUnlocked(PetAssetReference p) => Unlocked.Contains(p.GetGuid());
    public void UnlockPet(AssetReference prefab) { Unlocked.Add(prefab.AssetGUID); }
    public PetData? GetPetInSlot(int slot) => Slots[slot];
    public void SetPetSlot(int slot, PetAssetReference pet, PetData data) { Slots[slot] = data; }
    public void SetActivePet(int slot) { ActiveSlot = slot; }
}

public class PlayerPersistentData
{
    public PlayerClothesData CurrentClothes;
}

public class PlayerController : MonoBehaviour
{
    public bool Local = true;
    public int LocalId;
    public PlayerCharacter Character;
    readonly PlayerPersistentData persistent = new PlayerPersistentData();

    public bool IsLocal() => Local;
    public int GetLocalPlayerid() => LocalId;
    public PlayerCharacter GetPlayerCharacter() => Character;
    public PlayerControllerEmployment GetPlayerControllerEmployment() => GetComponent<PlayerControllerEmployment>();
    public PlayerControllerUnlocker GetPlayerControllerUnlocker() => GetComponent<PlayerControllerUnlocker>();
    public PlayerControllerPet GetPlayerControllerPet() => GetComponent<PlayerControllerPet>();
    public PlayerPersistentData GetPlayerPersistentData() => persistent;
    public void ClientUpdateClothes(PlayerClothesData data) { Character.GetPlayerCharacterCustomize().SetClothesData(data); }
}
