// Stand-in for AssetBundles.AssetBundleLoadAssetOperation (Unity's AssetBundle Manager sample): an asset load from a bundle; no bundle is served here, so the asset is missing (null).
namespace AssetBundles
{
    public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        public T GetAsset<T>() where T : UnityEngine.Object { return null; }
    }
}
