/*
 * Names the events, data slots and shared object keys of an outfit loader as strings. Every value
 * comes from nameof, so each string equals its constant's name. Renaming a constant changes the
 * key that all code sharing it must match.
 */
namespace CyneRa.Common.OutfitLoader
{
    public static class OutfitLoaderConstants
    {
        // Events

        public const string OutfitLoader_Event_InitLoad = nameof(OutfitLoader_Event_InitLoad);

        public const string OutfitLoader_Event_DisposeAll = nameof(OutfitLoader_Event_DisposeAll);

        public const string OutfitLoader_Event_ThrowError = nameof(OutfitLoader_Event_ThrowError);

        public const string OutfitLoader_Event_OnOutfitLoadFinish =
            nameof(OutfitLoader_Event_OnOutfitLoadFinish);

        // Data

        public const string OutfitLoader_OutfitId = nameof(OutfitLoader_OutfitId);
        /// <summary>
        /// OutfitId, DesignInfo and SerializedDesignInfo are three distinct keys, so storing under
        /// one leaves the others unset.
        /// </summary>
        public const string OutfitLoader_DesignInfo = nameof(OutfitLoader_DesignInfo);
        public const string OutfitLoader_SerializedDesignInfo = nameof(OutfitLoader_SerializedDesignInfo);
        public const string OutfitLoader_OutfitPartKeysScriptable = nameof(OutfitLoader_OutfitPartKeysScriptable);
        public const string OutfitLoader_MeshTypeToStringDictionary = nameof(OutfitLoader_MeshTypeToStringDictionary);
        public const string OutfitLoader_DesignDisplayFSMTemplate = nameof(OutfitLoader_DesignDisplayFSMTemplate);
        public const string OutfitLoader_BaseSkinnedMeshRenderer = nameof(OutfitLoader_BaseSkinnedMeshRenderer);
        public const string OutfitLoader_AvatarRootTransform = nameof(OutfitLoader_AvatarRootTransform);
        public const string OutfitLoader_Settings = nameof(OutfitLoader_Settings);

        // Common gameObjects

        public const string OutfitLoader_DesignRoot = nameof(OutfitLoader_DesignRoot);
        public const string OutfitLoader_ShapeCanvas = nameof(OutfitLoader_ShapeCanvas);
        public const string OutfitLoader_OptimizeRoot = nameof(OutfitLoader_OptimizeRoot);

        /// <summary>
        /// These two keys pair by name: a flag for random outfits and a minimum loaded part count
        /// for turning it on. The types of their values are set by the code that stores them.
        /// </summary>
        public const string OutfitLoader_EnableRandomOutfit = nameof(OutfitLoader_EnableRandomOutfit);

        public const string OutfitLoader_MinLoadPartCountToActiveRandomOutfit =
            nameof(OutfitLoader_MinLoadPartCountToActiveRandomOutfit);
    }
}
