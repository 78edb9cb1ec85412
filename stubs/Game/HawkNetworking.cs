// Stand-in for the game's networking: the session (who hosts) and spawning network prefabs, which
// makes a scene object from the prefab at the given spot and hands its network behaviour back.
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using HawkNetworking;

namespace HawkNetworking
{
    public class HawkConnection { }

    public class HawkNetworkBehaviour : MonoBehaviour { }

    public class HawkNetworkManager : MonoBehaviour
    {
        public static HawkNetworkManager DefaultInstance { get; private set; }
        public bool Server = true;
        void Awake() { DefaultInstance = this; }
        public bool IsServer() => Server;
    }
}

public static class NetworkPrefab
{
    public static void SpawnNetworkPrefab(AssetReference prefab, Action<HawkNetworkBehaviour> done, Vector3 position, Quaternion rotation,
        HawkConnection owner, bool a, bool b, bool c, bool d) => Spawn(Addressables.Lookup(prefab) as GameObject, done, position, rotation);

    public static void SpawnNetworkPrefab(string path, Action<HawkNetworkBehaviour> done, Vector3 position, Quaternion rotation,
        HawkConnection owner, bool a, bool b, bool c, bool d) => Spawn(Addressables.Lookup(path) as GameObject, done, position, rotation);

    public static void SpawnNetworkPrefab(GameObject prefab, Action<HawkNetworkBehaviour> done, Vector3 position, Quaternion rotation,
        HawkConnection owner, bool a, bool b, bool c, bool d) => Spawn(prefab, done, position, rotation);

    // A copy of the prefab: its name and the kinds of its components, placed at the spot.
    static void Spawn(GameObject prefab, Action<HawkNetworkBehaviour> done, Vector3 position, Quaternion rotation)
    {
        if (!prefab) throw new ArgumentException("no such network prefab");
        var g = new GameObject(prefab.name);
        g.transform.position = position;
        g.transform.rotation = rotation;
        foreach (Component part in prefab.GetComponents<Component>())
            if (!(part is Transform)) g.AddComponent(part.GetType());
        HawkNetworkBehaviour net = g.GetComponent<HawkNetworkBehaviour>() ?? g.AddComponent<HawkNetworkBehaviour>();
        done?.Invoke(net);
    }
}
