/*
 * Helpers shared by the outfit loader states. One method collects the standard references from a
 * state's blackboard and fails the state through its event notifier when any is missing. The
 * others walk transform hierarchies: one groups all descendants by GameObject name, one destroys
 * direct children and one applies a layer to a whole subtree.
 */
using System.Collections.Generic;
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.Common.OutfitLoader
{
    public static class OutfitLoaderHelper
    {
        /// <summary>
        /// Returns true only when all seven keys exist; on a false result the caller has already
        /// been sent a failing "OnStateComplete", so it should simply return.
        /// </summary>
        public static bool GetDefaultRuntimeReferences(in DataBlackboard localDataBlackBoard,
            in EventNotifier localEventNotifier,
            out string targetOutfitID,
            out Transform avatarRootTransform, out SkinnedMeshRenderer baseSkinnedMeshRenderer,
            out GameObject designDisplayFSMTemplate, out OutfitPartKeys_Scriptable outfitPartKeys,
            out MeshTypeToStringSerializableDictionary localMeshTypeToStringDict,
            out OutfitLoaderFSMSettings localSettings)
        {
            // Every out value is reset up front, so callers get empty values, never stale ones,
            // when the method returns early.
            targetOutfitID = string.Empty;
            avatarRootTransform = null;
            baseSkinnedMeshRenderer = null;
            designDisplayFSMTemplate = null;
            outfitPartKeys = null;
            localMeshTypeToStringDict = null;
            localSettings = null;

            object tempOutfitIDObj;
            // Keys are checked in a fixed order, and only the first missing key is logged and
            // reported.
            if (!localDataBlackBoard.TryGetData("OutfitLoader_OutfitId", out tempOutfitIDObj))
            {
                Debug.LogError("[OutfitLoaderHelper]: outfit ID data not found...");
                localEventNotifier.NotifyEvent("OnStateComplete", false);
                return false;
            }



            object avatarRootTransformObj;
            if (!localDataBlackBoard.TryGetData("OutfitLoader_AvatarRootTransform",
                    out avatarRootTransformObj))
            {
                Debug.LogError("[OutfitLoaderHelper]: avatar root not found...");
                localEventNotifier.NotifyEvent("OnStateComplete", false);
                return false;
            }


            object baseSkinnedMeshRendererObj;
            if (!localDataBlackBoard.TryGetData("OutfitLoader_BaseSkinnedMeshRenderer",
                    out baseSkinnedMeshRendererObj))
            {
                Debug.LogError("[OutfitLoaderHelper]: skinned mesh renderer not found...");
                localEventNotifier.NotifyEvent("OnStateComplete", false);
                return false;
            }


            object designDisplayFSMTemplateObj;
            if (!localDataBlackBoard.TryGetData("OutfitLoader_DesignDisplayFSMTemplate",
                    out designDisplayFSMTemplateObj))
            {
                Debug.LogError("[OutfitLoaderHelper]: design display FSM template not found...");
                localEventNotifier.NotifyEvent("OnStateComplete", false);
                return false;
            }


            object outfitPartKeysObj;
            if (!localDataBlackBoard.TryGetData("OutfitLoader_OutfitPartKeysScriptable",
                    out outfitPartKeysObj))
            {
                Debug.LogError("[OutfitLoaderHelper]: outfit part keys not found...");
                localEventNotifier.NotifyEvent("OnStateComplete", false);
                return false;
            }

            object localMeshTypeToStringDictObj;
            if (!localDataBlackBoard.TryGetData("OutfitLoader_MeshTypeToStringDictionary",
                    out localMeshTypeToStringDictObj))
            {
                Debug.LogError("[OutfitLoaderHelper]: meshTypeToString dictionary not found...");
                localEventNotifier.NotifyEvent("OnStateComplete", false);
                return false;
            }

            object settingsObj;
            if (!localDataBlackBoard.TryGetData("OutfitLoader_Settings",
                    out settingsObj))
            {
                Debug.LogError("[OutfitLoaderHelper]: meshTypeToString dictionary not found...");
                localEventNotifier.NotifyEvent("OnStateComplete", false);
                return false;
            }

            // The ID uses a hard cast, so a non-string value throws, while the other values use
            // `as` and become null when the stored type doesn't match.
            targetOutfitID = (string)tempOutfitIDObj;
            baseSkinnedMeshRenderer = baseSkinnedMeshRendererObj as SkinnedMeshRenderer;
            avatarRootTransform = avatarRootTransformObj as Transform;
            designDisplayFSMTemplate = designDisplayFSMTemplateObj as GameObject;
            outfitPartKeys = outfitPartKeysObj as OutfitPartKeys_Scriptable;
            localMeshTypeToStringDict = localMeshTypeToStringDictObj as MeshTypeToStringSerializableDictionary;
            localSettings = settingsObj as OutfitLoaderFSMSettings;
            return true;
        }

        /// <summary>
        /// Walks every descendant of rootParent depth first, excluding rootParent itself, and
        /// groups them by GameObject name; a null dictionary or root does nothing.
        /// </summary>
        public static void RecursiveFindAllNestedChildTransforms(Transform rootParent,
            ref Dictionary<string, List<Transform>> childCollection)
        {
            if (childCollection == null)
            {
                return;
            }

            if (rootParent == null)
            {
                return;
            }

            if (rootParent.childCount == 0)
            {
                return;
            }

            for (int childIndex = 0; childIndex < rootParent.childCount; childIndex++)
            {
                var child = rootParent.GetChild(childIndex);
                // Duplicate names share one list in traversal order: a root with children "Top"
                // and "Shoes", where "Top" has its own child "Top", gives "Top" → [child,
                // grandchild] and "Shoes" → [child].
                if (childCollection.ContainsKey(child.gameObject.name))
                {
                    childCollection[child.gameObject.name].Add(child);
                }
                else
                {
                    childCollection.Add(child.gameObject.name, new List<Transform>() { child });
                }

                RecursiveFindAllNestedChildTransforms(child, ref childCollection);
            }
        }

        /// <summary>
        /// Removes only direct children; Object.Destroy is deferred to the end of the frame, so
        /// childCount and GetChild still see them during the loop.
        /// </summary>
        public static void DestroyAllChildren(Transform targetRoot)
        {
            for (int index = targetRoot.childCount - 1; index >= 0; index--)
            {
                Object.Destroy(targetRoot.GetChild(index).gameObject);
            }
        }

        /// <summary>
        /// Sets the layer on target and on every descendant, recursing through each child's own
        /// transform.
        /// </summary>
        public static void SetLayerRecursive(GameObject target, int layer)
        {
            target.layer = layer;
            foreach (Transform child in target.transform)
            {
                SetLayerRecursive(child.gameObject, layer);
            }
        }
    }
}
