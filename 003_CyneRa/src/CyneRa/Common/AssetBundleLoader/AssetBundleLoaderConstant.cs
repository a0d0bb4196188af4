/*
 * Event name strings for asset bundle loading. Each value comes from nameof, so renaming a
 * constant changes its event string.
 */
namespace CyneRa.Common.AssetBundleLoader
{
    public static class AssetBundleLoaderConstant
    {
        public const string InstantiateGameObjectAsync = nameof(InstantiateGameObjectAsync);

        public const string LoadTextureAsync = nameof(LoadTextureAsync);

        public const string InstantiateGameObjectAsyncFinish = nameof(InstantiateGameObjectAsyncFinish);

        public const string LoadTextureAsyncFinish = nameof(LoadTextureAsyncFinish);
    }
}
