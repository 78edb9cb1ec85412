// Stand-in for the game's world: its singletons (clock, weather, saves, the game instance, the
// managers of clothes, pets and content), places on the map, gravity areas and the save picker.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class UnitySingleton<T> : MonoBehaviour where T : UnitySingleton<T>
{
    static T instance;
    public static T Instance => instance ? instance : null;
    public static T InstanceRaw => instance;
    public static bool InstanceExists => instance;
    protected void Awake() { instance = (T)this; }
}

public class DayNightCycle : UnitySingleton<DayNightCycle>
{
    /// <summary>Hours since midnight; the clock runs one game hour a minute.</summary>
    public float Hours = 8f;
    public int Day = 1;
    public readonly Dictionary<PlayerController, (bool use, Color color)> Fog = new Dictionary<PlayerController, (bool, Color)>();

    void Update()
    {
        Hours += Time.deltaTime / 60f;
        if (Hours >= 24f) { Hours -= 24f; Day++; }
    }
    public string GetTimeString()
    {
        int h = (int)Hours, m = (int)((Hours - h) * 60f);
        return (h % 12 == 0 ? 12 : h % 12) + ":" + m.ToString("00") + (h < 12 ? " AM" : " PM");
    }
    public int GetDayNum() => Day;
    public void SetMorning() { Hours = 7f; }
    public void SetMidday() { Hours = 12f; }
    public void SetEvening() { Hours = 18f; }
    public void SetMidnight() { Hours = 0f; }
    public void SetUseOverrideFogColor(PlayerController pc, bool use) { Fog.TryGetValue(pc, out var f); Fog[pc] = (use, f.color); }
    public void SetOverrideFogColor(PlayerController pc, Color c) { Fog.TryGetValue(pc, out var f); Fog[pc] = (f.use, c); }
}

public class WeatherData : ScriptableObject { public string title; }
public class WeatherInstance { public WeatherData data; }

public class WeatherSystem : UnitySingleton<WeatherSystem>
{
    public readonly List<WeatherInstance> All = new List<WeatherInstance>();
    WeatherInstance current;
    public WeatherInstance[] GetAllWeatherData() => All.ToArray();
    public WeatherInstance GetCurrentWeatherData() => current ?? (All.Count > 0 ? All[0] : null);
    public void SetWeather(WeatherInstance w) { current = w; }
}

public class SaveInfoData { public int lastLoadedSlot; }
public class SaveSlotInfoData { public int slot; }

public class SaveGameManager : UnitySingleton<SaveGameManager>
{
    SaveInfoData saveInfoData = new SaveInfoData();
    public int Saves;
    public void SaveAll() { Saves++; }
    public int GetLastSelectedPlayerSlot() => saveInfoData.lastLoadedSlot;
    public void SetActiveSlot(Action<SaveSlotInfoData> done, int slot)
    {
        saveInfoData.lastLoadedSlot = slot;
        done(new SaveSlotInfoData { slot = slot });
    }
}

public class GameInstance : UnitySingleton<GameInstance>
{
    public bool Playing;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetMaxAllowedPlayers() => 4;
    public void Play(bool online) { Playing = true; }
}

public class PlayerAmbientManager : UnitySingleton<PlayerAmbientManager>
{
    public readonly Dictionary<PlayerController, Color?> Ambient = new Dictionary<PlayerController, Color?>();
    public void Show(PlayerController pc, Color c) { Ambient[pc] = c; }
    public void ShowDefault(PlayerController pc) { Ambient[pc] = null; }
}

public class ClothingManager : UnitySingleton<ClothingManager>
{
    public readonly List<ClothingAssetReference> All = new List<ClothingAssetReference>();
    public ClothingAssetReference[] GetAllClothingReferences() => All.ToArray();
}

public class PetManager : UnitySingleton<PetManager>
{
    public readonly List<PetAssetReference> All = new List<PetAssetReference>();
    public PetAssetReference[] GetAllPets() => All.ToArray();
}

public class PersistentContentManager : UnitySingleton<PersistentContentManager>
{
    public DynamicObject NpcPrefab;
    public DynamicObject GetNPCDynamicVehiclePrefab() => NpcPrefab;
}

public class GravityArea : MonoBehaviour
{
    Vector3 gravity;
    int priority;
    public void SetGravity(Vector3 g) { gravity = g; }
    public Vector3 GetGravity() => gravity;
}

public class MinimapInfoData
{
    public string title;
    public string GetTitle() => title;
}

public class MinimapIcon : MonoBehaviour
{
    public MinimapInfoData Info = new MinimapInfoData();
    public MinimapInfoData GetInfoData() => Info;
}

public class DeveloperTeleportHandle : MonoBehaviour
{
    public string Title;
    public string GetTitle() => Title;
}

public class UISavePlayerSelector : MonoBehaviour
{
    public int Pressed = -1;
    void OnPressed(int slot) { Pressed = slot; }
}
