/*
 * Runs the disposal stage of a design object. On entry it either tears everything down straight
 * away, when the entry data is true, or first plays a shrink-and-rotate tween on the LOD object
 * and tears down when that sequence completes. Teardown disposes the spawned particle, unloads and
 * destroys the DesignDisplayFSM, destroys the LOD object's meshes, materials and GameObject,
 * empties the local blackboard, and finally announces Event_OnPlanetObjectDisposed on the local
 * notifier.
 */
using Custom.PriorityEventService;
using Custom.Editor;
using DG.Tweening;
using MEC;
using CyneRa.PlanetCollabScene.PlanetParticleSystem;
using CyneRa.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    public class PlanetDesignObject_Dispose : PlanetDesignObject_Base
    {
        #region Unity Defined

        public const string StateName = "PlanetDesignObject_Dispose";

        [Header("Runtime")]
        [InspectorReadOnly, SerializeField]
        protected GameObject _lodObject;

        [Header("Settings")]
        [SerializeField]
        float _tweenDuration = 1.5f;
        
        #endregion

        #region Plain Members

        /// <summary>
        /// GUID of the particle spawned when the shrink finishes; DisposeLocalFX uses it to dispose
        /// that particle.
        /// </summary>
        string _particleRequestId;

        #endregion

        #region Implementation

        public override string GetStateName => StateName;

        public override void Enter(object dataObj)
        {
            Debug.Log($"[<color=blue>PlanetDesignObject</color>]: <color=green>entering PlanetDesignObject_Dispose</color>");
            base.Enter(dataObj);

            bool isQuickDispose = false;
            // Only a boxed true selects the quick path; false, null or any other type plays the
            // animation.
            if (dataObj is bool quickFlag && quickFlag)
            {
                isQuickDispose = quickFlag;
            }

            ParseExternalComponents();

            if (isQuickDispose)
            {
                // The quick path skips the animation and hands teardown to the base's
                // DelayInitProcess.
                DelayInitProcess(DisposeAllComponents);
                return;
            }

            if (!_localDataBlackBoard.TryGetData("DataKey_LODObject", out object lodObject))
            {
                Debug.LogError($"[PlanetDesignObject_Dispose]: LOD object not found...");
                // Without an LOD object there is nothing to animate, so teardown runs at once.
                DisposeAllComponents();
                return;
            }

            GameObject lodObj = lodObject as GameObject;
            // The animation runs as a MEC coroutine, not a Unity coroutine.
            Timing.RunCoroutine(PlayDisposeAnimation(lodObj, lodObj.transform.position, _tweenDuration));
        }

        protected override void ParseExternalComponents()
        {
            base.ParseExternalComponents();
            
            if (!_localDataBlackBoard.TryGetData("DataKey_LODObject", out object lodObject))
            {
                Debug.LogError($"[DesignDisplayState_Dispose]: unable to parse external data blackboard...");
                return;
            }
            _lodObject = lodObject as GameObject;
        }

        public override void Dispose()
        {
            base.Dispose();
            
            _externalEventNotifier = null;
            _externalDataBlackboard = null;
            _planetDesignInfo = null;
        }

        #endregion
        
        #region Utility

        System.Collections.Generic.IEnumerator<float> PlayDisposeAnimation(GameObject target, Vector3 position, float duration)
        {
            yield return Timing.WaitForOneFrame;
            
            // Colliders are disabled before shrinking, so physics queries and selection no longer
            // hit the object while it vanishes.
            Collider[] colliders = target.GetComponentsInChildren<Collider>();
            if (colliders != null && colliders.Length != 0)
            {
                foreach (var eachCollider in colliders)
                {
                    eachCollider.enabled = false;
                }
            }
            
            // The sequence scales to zero and then rotates to identity, each step taking duration
            // seconds (1.5 by default), so the whole sequence lasts twice that long.
            Sequence sequence = DOTween.Sequence();
            sequence
                .Append(target.transform.DOScale(Vector3.zero, duration)
                    .SetEase(Ease.InBack)
                    .OnComplete(() =>
                    {
                        // The particle spawns only once the shrink has finished, at the target's
                        // position at that moment.
                        _particleRequestId = Guid.NewGuid().ToString();
                        _externalEventNotifier.NotifyEvent("RequestToSpawnParticle", new ParticleGenerateRequest
                        {
                            requestId = _particleRequestId,
                            particleName = "ParticleName_DisposingDesign",
                            position = new Vector3(target.transform.position.x, target.transform.position.y,
                                target.transform.position.z),
                            rotation = Quaternion.identity
                        });
                    }))
                .Append(target.transform.DORotate(Vector3.zero, duration, RotateMode.Fast)
                    .SetEase(Ease.InBack));
            // Removing the handler before adding it keeps DisposeAllComponents from being attached
            // twice to this sequence.
            sequence.onComplete -= DisposeAllComponents;
            sequence.onComplete += DisposeAllComponents;
        
            sequence.Play();
        }
        
        void DisposeAllComponents()
        {
            // Order matters: each step before DisposeLocalDataBlackboard reads its object from the
            // local blackboard, which is emptied afterward.
            DisposeLocalFX();
            DisposeLocalDesignDisplayFSM();
            DisposeLocalLODObject(destroyMeshes: true, destroyMats: true);
            DisposeLocalDataBlackboard();
            // Announced last, after all owned objects have been queued for destruction.
            _localEventNotifier.NotifyEvent("Event_OnPlanetObjectDisposed", null);
        }
        
        void DisposeLocalDesignDisplayFSM()
        {
            if (!_localDataBlackBoard.TryGetData("DataKey_DesignDisplayFSM", out object result))
            {
                return;
            }

            DesignDisplayFSM localDesignDisplayFSM = result as DesignDisplayFSM;
            if (localDesignDisplayFSM == null)
            {
                return;
            }
            
            // The FSM unloads its design before its GameObject is destroyed.
            localDesignDisplayFSM.UnloadDesign();
            UnityEngine.Object.Destroy(localDesignDisplayFSM.gameObject);
        }
        
        void DisposeLocalLODObject(bool destroyMeshes, bool destroyMats)
        {
            if (!_localDataBlackBoard.TryGetData("DataKey_LODObject", out object result))
            {
                return;
            }

            var lodObj = result as GameObject;
            if (lodObj == null)
            {
                return;
            }

            var meshCollider = lodObj.GetComponentInChildren<MeshCollider>();
            if (meshCollider != null)
            {
                // Selection is released using the collider's transform while it still exists,
                // before the destroys below.
                _externalEventNotifier.NotifyEvent("PlanetCollab_OnUnselectObject", meshCollider.transform);
            }
            
            if (destroyMeshes)
            {
                MeshFilter[] filters = lodObj.GetComponentsInChildren<MeshFilter>();
                if (filters is {Length: not 0})
                {
                    foreach (var item in filters)
                    {
                        // Each filter's shared mesh and instance mesh are both destroyed, along
                        // with each renderer's shared material below, so these assets do not
                        // outlive the GameObject.
                        UnityEngine.Object.Destroy(item.sharedMesh);
                        UnityEngine.Object.Destroy(item.mesh);
                    }
                }
            }

            if (destroyMats)
            {
                MeshRenderer[] renderers = lodObj.GetComponentsInChildren<MeshRenderer>();
                if (renderers is {Length: not 0 })
                {
                    foreach (var item in renderers)
                    {
                        UnityEngine.Object.Destroy(item.sharedMaterial);
                    }
                }
            }

            UnityEngine.Object.Destroy(lodObj);
        }
        
        void DisposeLocalDataBlackboard()
        {
            _localDataBlackBoard.RemoveAll();
        }

        void DisposeLocalFX()
        {
            // Disposes the particle whose id was recorded when the shrink finished.
            _externalEventNotifier.NotifyEvent("DisposeParticleEffect", new CustomEventData(_particleRequestId));
        }

        #endregion
    }
}
