// Stands in for AssetBundles.AssetBundleLoadAssetOperation (Unity's AssetBundleManager sample): an operation to
// yield on, already done, holding the loaded asset.
using System.Collections;

namespace AssetBundles
{
    public class AssetBundleLoadAssetOperation : IEnumerator
    {
        private readonly UnityEngine.Object asset;

        public AssetBundleLoadAssetOperation(UnityEngine.Object asset)
        {
            this.asset = asset;
        }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return false;
        }

        public void Reset()
        {
        }

        public T GetAsset<T>() where T : UnityEngine.Object
        {
            return asset as T;
        }
    }
}
