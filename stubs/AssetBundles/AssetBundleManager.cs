// Stand-in for AssetBundles.AssetBundleManager (Unity's AssetBundle Manager sample): bundles come from the update CDN, which is not called; the manifest is empty and every bundle load finds nothing.
using System;

namespace AssetBundles
{
    public static class AssetBundleManager
    {
        static bool initialized;

        public static void SetSourceAssetBundleDirectoryBase() { }

        public static AssetBundleLoadManifestOperation Initialize()
        {
            initialized = true;
            return new AssetBundleLoadManifestOperation();
        }

        public static bool IsInitialized() { return initialized; }

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            return new AssetBundleLoadAssetOperation();
        }

        public static AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive = false)
        {
            return new AssetBundleLoadAssetOperation();
        }
    }
}
