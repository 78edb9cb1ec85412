// Stand-in host: the small world the plug-in is loaded into. Load sets BepInEx's folders under a
// game folder and builds the scene: the local player, who hosts the session, with $1,000; named
// places from 50 to 600 units away; three rides, clothes of every kind, two pets, a prop shop, an
// NPC and a money bag as Addressables prefabs; three weathers, the clock and the save manager.
// LoadPlugins adds every [BepInPlugin] class of WobblyLifePlus.dll as a component, as BepInEx's
// chainloader does, and Run runs frames at a fixed 1/60 s step.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using BepInEx;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class World
    {
        public const float Step = 1f / 60f;
        public static PlayerController Player { get; private set; }
        public static PlayerCharacter Character => Player.GetPlayerCharacter();

        public static readonly (string title, Vector3 at)[] Places =
        {
            ("Town Hall", new Vector3(50, 0, 0)), ("Fire Station", new Vector3(0, 0, 130)), ("Beach", new Vector3(-250, 0, 0)),
            ("Space Base", new Vector3(300, 0, -300)), ("Lighthouse", new Vector3(0, 0, -600)),
        };
        public const string TeleportHandle = "Mountain Top";
        public static readonly Vector3 TeleportHandleAt = new Vector3(-200, 40, 200);
        public const string MoneyBag = "Game/Prefabs/Props/MoneyBag.prefab";

        /// <summary>The same key for the same path in every run, as a saved game's references are.</summary>
        public static string Key(string path) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(path))).ToLowerInvariant();

        public static void Load(string gameFolder)
        {
            Paths.ConfigPath = Path.Combine(gameFolder, "BepInEx", "config");
            Paths.PluginPath = Path.Combine(gameFolder, "BepInEx", "plugins");
            // Unity's Application.persistentDataPath is read-only and set by the player; here the
            // host points it at the game folder's data directory instead.
            Application.persistentDataPath = Path.Combine(gameFolder, "data");
            Directory.CreateDirectory(Paths.ConfigPath);
            Directory.CreateDirectory(Paths.PluginPath);
            Directory.CreateDirectory(Application.persistentDataPath);
            SceneManager.LoadScene("Wobbly Island");

            var game = new GameObject("Game");
            game.AddComponent<HawkNetworkManager>();
            game.AddComponent<GameInstance>();
            game.AddComponent<SaveGameManager>();
            game.AddComponent<DayNightCycle>();
            game.AddComponent<PlayerAmbientManager>();
            var weather = game.AddComponent<WeatherSystem>();
            foreach (string w in new[] { "Sunny", "Rainy", "Snowy" })
                weather.All.Add(new WeatherInstance { data = new WeatherData { name = w, title = w } });

            var clothes = game.AddComponent<ClothingManager>();
            foreach (var (icon, kind) in new[] {
                ("Wardrobe_Icon_CowboyHat", ClothingSelectionType.Hat), ("Wardrobe_Icon_PartyHat", ClothingSelectionType.Hat),
                ("Wardrobe_Icon_StripedShirt", ClothingSelectionType.Top), ("Wardrobe_Icon_Hoodie", ClothingSelectionType.Top),
                ("Wardrobe_Icon_Jeans", ClothingSelectionType.Bottoms), ("Wardrobe_Icon_AstronautSuit", ClothingSelectionType.Individual),
                ("Wardrobe_Icon_DinoCostume", ClothingSelectionType.Individual), ("Wardrobe_Icon_Bald", ClothingSelectionType.None) })
            {
                Addressables.Register(Key(icon), "Game/UI/Wardrobe/" + icon + ".png", Icon(icon));
                clothes.All.Add(new ClothingAssetReference { clothingGuid = Key("cloth " + icon), selectionType = kind, clothingIcon = new ClothingIconReference(Key(icon)) });
            }

            var pets = game.AddComponent<PetManager>();
            foreach (string pet in new[] { "Pet_Dog_Golden", "PetCatTabby" })
                pets.All.Add(new PetAssetReference { petName = pet, prefab = new AssetReference(Prefab("Game/Prefabs/Pets/" + pet + ".prefab", typeof(HawkNetworkBehaviour))) });

            var vehicles = new AllVehiclesAssetReferences { name = "All Vehicles" };
            foreach (string ride in new[] { "SportsCarPlayerVehicle_Red", "MonsterTruckVehicle", "Ice_Cream-VanPrefab" })
                vehicles.Vehicles.Add(new VehicleAssetReference { vehicleGuid = Key("vehicle " + ride),
                    prefab = new AssetReference(Prefab("Game/Prefabs/Vehicles/" + ride + ".prefab", typeof(PlayerVehicle), typeof(HawkNetworkBehaviour))) });

            var shop = new GameObject("Prop Shop").AddComponent<PropShop>();
            shop.Catalog = new ShopPropCatalog { name = "Prop Shop Catalog" };
            foreach (string prop in new[] { "BeachUmbrella", "TrafficCone" })
            {
                string key = Key("item " + prop);
                var item = new ShopPropItem { name = "PropShop_" + prop, iconSprite = Icon("Prop_Shop_Icons_" + prop),
                    propPrefabRef = new AssetReference(Prefab("Game/Prefabs/Props/" + prop + ".prefab", typeof(HawkNetworkBehaviour))) };
                Addressables.Register(key, "Game/Shop/" + prop + ".asset", item);
                shop.Catalog.Items.Add(new AssetReferenceT<ShopPropItem>(key));
            }
            shop.transform.position = new Vector3(60, 0, 20);

            string npc = Prefab("Game/Prefabs/NPC/NPC_Townsperson.prefab", typeof(DynamicObject), typeof(CharacterCustomize), typeof(HawkNetworkBehaviour));
            game.AddComponent<PersistentContentManager>().NpcPrefab = ((GameObject)Addressables.Lookup(npc)).GetComponent<DynamicObject>();
            Prefab(MoneyBag, typeof(HawkNetworkBehaviour));

            foreach (var (title, at) in Places)
            {
                var icon = new GameObject("Map icon " + title).AddComponent<MinimapIcon>();
                icon.Info.title = title;
                icon.transform.position = at;
            }
            var handle = new GameObject("Teleport " + TeleportHandle).AddComponent<DeveloperTeleportHandle>();
            handle.Title = TeleportHandle;
            handle.transform.position = TeleportHandleAt;

            var player = new GameObject("Player");
            Player = player.AddComponent<PlayerController>();
            player.AddComponent<PlayerControllerEmployment>().UpdateMoney(1000);
            player.AddComponent<PlayerControllerUnlocker>();
            player.AddComponent<PlayerControllerPet>();
            var body = new GameObject("Player Character");
            Player.Character = body.AddComponent<PlayerCharacter>();
            body.AddComponent<PlayerBody>();
            body.AddComponent<CharacterCustomize>();
        }

        /// <summary>An inactive prefab object with the given parts, put in the catalog under its path's key.</summary>
        static string Prefab(string path, params Type[] parts)
        {
            var g = new GameObject(Path.GetFileNameWithoutExtension(path));
            foreach (Type t in parts) g.AddComponent(t);
            g.SetActive(false);
            Addressables.Register(Key(path), path, g);
            return Key(path);
        }

        static Sprite Icon(string name)
        {
            var s = Sprite.Create(new Texture2D(64, 64, TextureFormat.RGBA32, false), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }

        /// <summary>Adds every [BepInPlugin] class of WobblyLifePlus.dll to one kept object, as BepInEx does.</summary>
        public static GameObject LoadPlugins()
        {
            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            // BepInEx scans every DLL in the plugins folder and orders plug-ins by their declared
            // dependencies; this loads only the WobblyLifePlus assembly by name and adds its
            // plug-ins in GetTypes order.
            Assembly add = Assembly.Load("WobblyLifePlus");
            foreach (Type t in add.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
                manager.AddComponent(t);
            return manager;
        }

        /// <summary>When set, frames keep to the wall clock, as a game's do; the tests leave it off.</summary>
        public static bool Paced;
        static readonly System.Diagnostics.Stopwatch wall = System.Diagnostics.Stopwatch.StartNew();

        public static void Run(float seconds)
        {
            // Unity frames last as long as they take; here each advances exactly Step, so
            // Run(0.5f) runs 30 frames and Run(0) still runs one.
            for (int i = Mathf.Max(1, Mathf.RoundToInt(seconds / Step)); i > 0; i--)
            {
                Engine.Frame(Step);
                double ahead = Time.unscaledTime - wall.Elapsed.TotalSeconds;
                // When Paced, the loop sleeps off any lead the simulated clock has over the
                // stopwatch; it does nothing when the clock lags behind.
                if (Paced && ahead > 0) System.Threading.Thread.Sleep((int)(ahead * 1000));
            }
        }
    }
}
