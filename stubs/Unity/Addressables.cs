// Stand-in for Unity's Addressables: a catalog that the host fills (key to primary key path and
// asset). Location look-ups complete at once; asset loads complete on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation { string PrimaryKey { get; } }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        internal sealed class Op
        {
            public T Result;
            public bool Done;
            public Action<AsyncOperationHandle<T>> Completed;
            public Action Finish;
        }
        internal readonly Op op;
        internal AsyncOperationHandle(Op op) { this.op = op; }

        public T Result => op.Result;
        public T WaitForCompletion() { op.Finish?.Invoke(); return op.Result; }
        public event Action<AsyncOperationHandle<T>> Completed
        {
            add { if (op.Done) value(this); else op.Completed += value; }
            remove { op.Completed -= value; }
        }

        internal static AsyncOperationHandle<T> Start(Func<T> work, bool now)
        {
            var op = new Op();
            var handle = new AsyncOperationHandle<T>(op);
            op.Finish = () =>
            {
                if (op.Done) return;
                T result = work();
                op.Result = result;
                op.Done = true;
                op.Completed?.Invoke(handle);
            };
            if (now) op.Finish(); else Engine.nextFrame.Add(op.Finish);
            return handle;
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public class AssetReference
    {
        public AssetReference(string guid) { AssetGUID = guid; }
        public string AssetGUID { get; }
        public object RuntimeKey => AssetGUID;
        public bool RuntimeKeyIsValid() => Guid.TryParseExact(AssetGUID ?? "", "N", out _);
        public override string ToString() => "[" + AssetGUID + "]";
    }

    public class AssetReferenceT<T> : AssetReference where T : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }
    }

    public static class Addressables
    {
        sealed class Location : IResourceLocation { public string PrimaryKey { get; set; } }
        static readonly Dictionary<string, (string path, object asset)> catalog = new Dictionary<string, (string, object)>();

        /// <summary>The host's side: puts an asset in the catalog under its key and its path.</summary>
        public static void Register(string key, string path, object asset)
        {
            catalog[key] = (path, asset);
            catalog[path] = (path, asset);
        }

        /// <summary>The asset stored under a key, an AssetReference or a path, or null.</summary>
        public static object Lookup(object key)
        {
            string k = key is AssetReference r ? r.AssetGUID : key as string;
            return k != null && catalog.TryGetValue(k, out var e) ? e.asset : null;
        }

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key) =>
            AsyncOperationHandle<IList<IResourceLocation>>.Start(() =>
            {
                string k = key is AssetReference r ? r.AssetGUID : key as string;
                var list = new List<IResourceLocation>();
                if (k != null && catalog.TryGetValue(k, out var e)) list.Add(new Location { PrimaryKey = e.path });
                return list;
            }, false);

        /// <summary>
        /// A key that is not in the catalog, or an asset that is not a T, completes with default
        /// here, whereas Addressables fails the operation instead.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) => AsyncOperationHandle<T>.Start(() => Lookup(key) is T t ? t : default, false);

        /// <summary>
        /// Does nothing in this stub, whereas Addressables' Release lowers the handle's reference
        /// count and can unload the asset.
        /// </summary>
        public static void Release<T>(AsyncOperationHandle<T> handle) { }
    }
}
