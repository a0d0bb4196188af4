/*
 * State that sizes a loaded design against a reference skinned mesh renderer. On Enter it parses
 * the base inputs plus the LOD object and a normalize scale, computes a limited scale with
 * DesignScaleHelper, sets the owning PlanetDesignObject's local scale and signals completion. The
 * "DataKey_IsRequestAdd" blackboard key decides whether the stored design scale is kept.
 */
using Custom.Editor;
using DG.Tweening;
using CyneRa.Common;
using UnityEngine;
using UnityEngine.Serialization;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    public class PlanetDesignObject_ConstraintSize : PlanetDesignObject_Base
    {
        public new const string StateName = "PlanetDesignObject_ConstraintSize";
        
        [Header("Runtime")]
        [Custom.Editor.InspectorReadOnly]
        [SerializeField] protected GameObject _lodObject;
        [Custom.Editor.InspectorReadOnly]
        [SerializeField] protected float _designNormalizeScale;
        
        
        public override string GetStateName => StateName;

        public override void Enter(object dataObj)
        {
            Debug.Log(
                "[<color=blue>PlanetDesignObject</color>]: <color=green>entering PlanetDesignObject_ConstraintSize</color>");
            base.Enter(dataObj);
            ParseExternalComponents();
            ApplyConstraintSize();
        }

        public override void Exit(object dataObj) => base.Exit(dataObj);

        /// <summary>
        /// Drops the external references copied in by ParseExternalComponents.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this._externalEventNotifier = null;
            this._externalDataBlackboard = null;
            this._planetDesignInfo = null;
        }

        protected override void ParseExternalComponents()
        {
            // Relies on the base call having set _externalDataBlackboard, which is read below.
            base.ParseExternalComponents();
           if (!this._localDataBlackBoard.TryGetData("DataKey_LODObject", out var dataLODObject))
            {
                Debug.LogError("[PlanetDesignObject_ConstraintSize]: unable to parse external data blackboard...");
                return;
            }
            if (!this._externalDataBlackboard.TryGetData("PlanetCollab_DesignNormalizeScale", out var dataDesignNormalizeScale))
            {
                Debug.LogError("[PlanetDesignObject_ConstraintSize]: unable to get the design normalize scale value...");
                return;
            }
            this._lodObject = dataLODObject as GameObject;
            // This is an unboxing cast, so the blackboard value must be a boxed float; a boxed int
            // or double throws InvalidCastException.
            this._designNormalizeScale = (float)dataDesignNormalizeScale;
        }

        private void ApplyConstraintSize()
        {
            MeshFilter meshFilter = this._lodObject.GetComponentInChildren<MeshFilter>();
            this._externalDataBlackboard.TryGetData("PlanetCollab_ScaleReferenceObjectRenderer",
                out object dataScaleRenderer);
            // Hard cast: a stored object of another type throws, while a null value passes
            // through.
            SkinnedMeshRenderer skinnedMeshRenderer = (SkinnedMeshRenderer)dataScaleRenderer;
            // The LOD object must sit under a PlanetDesignObject, and that object's transform is
            // the one scaled.
            PlanetDesignObject planetDesignObject = this._lodObject.GetComponentInParent<PlanetDesignObject>();
            Vector3 limitResultScale = DesignScaleHelper.LimitObjectScaleWithReferenceObjectWithStandardScale(
                meshFilter, skinnedMeshRenderer, this._designNormalizeScale, this._designNormalizeScale);
            Vector3 overridingPreviousScale = Vector3.one;
            // Without the key, the stored scale is kept. For example, with scale 2 and
            // limitResultScale 4 on an axis, overriding is 2*10/4 = 5 and the final value is
            // 4*0.1*5 = 2, equal to PlanetDesignInfo.scale whenever limitResultScale is non-zero.
            // With the key present, overriding stays 1 and the result is limitResultScale*0.1,
            // here 0.4.
            if (!this._localDataBlackBoard.TryGetData("DataKey_IsRequestAdd", out var isRequestAddData))
            {
                overridingPreviousScale = new Vector3(
                    planetDesignObject.PlanetDesignInfo.scale.x * 10f / limitResultScale.x,
                    planetDesignObject.PlanetDesignInfo.scale.y * 10f / limitResultScale.y,
                    planetDesignObject.PlanetDesignInfo.scale.z * 10f / limitResultScale.z);
            }
            planetDesignObject.transform.localScale = Vector3.Scale(limitResultScale * 0.1f, overridingPreviousScale);
            // Completion is signalled with true after the scale is applied.
            this._localEventNotifier.NotifyEvent("OnStateComplete", true);
        }
    }
}
