// Stand-in for AssetBundles.AssetBundleLoadManifestOperation (Unity's AssetBundle Manager sample): the bundle manifest load; there are no bundles here, so it ends at once with an empty manifest and no error.
namespace AssetBundles
{
    public class AssetBundleLoadManifestOperation : AssetBundleLoadOperation
    {
        public bool WasError() { return false; }
    }
}
