/*
 * Tears down a loaded outfit over several frames. On entry it reads the avatar root and part keys
 * from the blackboard. It then runs one coroutine that first clears loading indicators, then
 * unloads design displays, then destroys the part children, with a frame's pause between each
 * step. Finally it reports a successful "OnStateComplete".
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Custom.Editor;
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.Common.OutfitLoader
{
    public class OutfitLoaderState_Dispose : OutfitLoaderState_Base
    {
        public new const string StateName = nameof(OutfitLoaderState_Dispose);
        public override string GetStateName => StateName;

        [Header("Runtime")]
        [InspectorReadOnly, SerializeField] private Transform _avatarRootTransform;
        [InspectorReadOnly, SerializeField] private OutfitPartKeys_Scriptable _outfitPartKeys;

        /// <summary>
        /// Holds the running teardown, so Dispose or a new entry can stop it before it finishes.
        /// </summary>
        private Coroutine _disposeCoroutine;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            Debug.Log("[<color=blue>OutfitLoaderFSM</color>]: <color=green>entering state - dispose</color>");
            // On failure the helper has already sent a failing "OnStateComplete", so the state
            // only returns.
            if (!GetEssentialComponents())
            {
                return;
            }

            InitDisposeProcess();
        }

        public override void Dispose()
        {
            base.Dispose();

            // The coroutine is stopped before the references are cleared, so it never runs on with
            // null fields.
            DisposeLocalCoroutine();
            DisposeRuntimeDatas();
        }

        private void DisposeRuntimeDatas()
        {
            _avatarRootTransform = null;
            _outfitPartKeys = null;
        }

        private void DisposeLocalCoroutine()
        {
            if (_disposeCoroutine == null)
            {
                return;
            }

            StopCoroutine(_disposeCoroutine);
            _disposeCoroutine = null;
        }

        private void InitDisposeProcess()
        {
            // Stopping any earlier run first keeps at most one teardown coroutine active.
            DisposeLocalCoroutine();
            _disposeCoroutine = StartCoroutine(InitDisposeProcessIEum());
        }

        private IEnumerator InitDisposeProcessIEum()
        {
            // Indicator parents come from GetCombinedFromDictionaryValues over the loading-name
            // dictionary; only their children are destroyed, and the parents stay.
            CleanUpLoadingIndicators(_outfitPartKeys.GetCombinedFromDictionaryValues(_outfitPartKeys
                .partLoadingNamesToTransformDict.Values
                .ToList()));
            yield return null;

            List<Transform> tempPartNameTransforms = _outfitPartKeys.GetCombinedFromDictionaryValues(_outfitPartKeys
                .partNamesToTransformDict.Values
                .ToList());

            // UnloadDesign is called a frame before the part children are destroyed, so the
            // display FSMs still exist when they are asked to unload.
            UnloadDesignDisplayFSMs(tempPartNameTransforms);
            yield return null;

            CleanUpDesignDisplayFSMs(tempPartNameTransforms);
            yield return null;
            _localEventNotifier.NotifyEvent("OnStateComplete", true);
        }

        private bool GetEssentialComponents()
        {
            return OutfitLoaderHelper.GetDefaultRuntimeReferences(in _localDataBlackBoard, in _localEventNotifier,
                out _,
                out _avatarRootTransform, out _,
                out _,
                out _outfitPartKeys,
                out _,
                out _);
        }

        private void CleanUpLoadingIndicators(List<Transform> loadingIndicatorParents)
        {
            foreach (Transform loadingIndicatorParent in loadingIndicatorParents)
            {
                OutfitLoaderHelper.DestroyAllChildren(loadingIndicatorParent);
            }
        }

        private void UnloadDesignDisplayFSMs(List<Transform> partParents)
        {
            foreach (Transform partParent in partParents)
            {
                // GetComponentInChildren also checks partParent itself, skips inactive objects and
                // returns only the first match, so each parent has at most one display unloaded.
                DesignDisplayFSM targetFSM = partParent.GetComponentInChildren<DesignDisplayFSM>();
                if (targetFSM == null)
                {
                    continue;
                }

                targetFSM.UnloadDesign();
            }
        }

        private void CleanUpDesignDisplayFSMs(List<Transform> partParents)
        {
            foreach (Transform partParent in partParents)
            {
                // Destroys the part parent's direct children, including any design display objects
                // under them.
                OutfitLoaderHelper.DestroyAllChildren(partParent);

            }
        }
    }
}
