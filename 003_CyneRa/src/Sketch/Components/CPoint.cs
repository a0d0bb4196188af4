/*
 * Shows one sketch graph node in the scene: it holds the node's data, scales itself to the
 * top-down camera zoom, and raises static events when it is moved or destroyed. Start subscribes
 * SwitchCPointSizes to the camera zoom event and applies the size once, and OnDestroy
 * unsubscribes. OnDestroy also raises OnPointDestroyed with the node id. Assigning RefNodeData is
 * the only thing that runs the clone check, which can hide the interactable visual.
 */
using System;
using DG.Tweening;
using Sketch.Core;
using Sketch.Core.Cam;
using Sketch.Helper;
using Sketch.UI;
using Sketch.UI.ContextWheel;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Splines;

namespace Sketch.Components
{
    public class CPoint : MonoBehaviour
    {
        /// <summary>
        /// Static, so every subscriber is told about every CPoint, identified by its node UniqueID.
        /// </summary>
        public static Action<string> OnPointDestroyed;
        public static Action<string, Vector3> OnPointMoved;

        [Header("Components")]
        [SerializeField]
        private GameObject _nodeVisualGO;

        [SerializeField] private SketchInteractableElement _visualInteractable;
        [SerializeField] private MeshRenderer _localMeshRenderer;
        [SerializeField] private SphereCollider _localMeshCollider;

        [Header("Status Info")] public int knotIndex = -1;
        [Obsolete] public int splineIndex = -1;


        private GraphSketchNode _refNodeData;

        /// <summary>
        /// Read through RefNodeData, so node data must be assigned before this is used, including
        /// in OnDestroy.
        /// </summary>
        public string UniqueNodeId => RefNodeData.UniqueID;

        /// <summary>
        /// A node counts as a dummy when its CloneParentUniqueId is non-empty.
        /// </summary>
        public bool IsDummyNode => !string.IsNullOrEmpty(RefNodeData.CloneParentUniqueId);

        public int CPointCloneId { get; set; }

        public GraphSketchNode RefNodeData
        {
            get => _refNodeData;
            set
            {
                _refNodeData = value;
                // The check runs on every assignment, but it can only hide the interactable and
                // never shows it again.
                SyncCloneStatus();
            }
        }
        
        public bool IsReferencedBySolidShape
        {
            get
            {
                // With no node data there is no id to look up, so the answer is false.
                if (RefNodeData == null) return false;
                
                // Only the boolean result is used; the out value is discarded.
                var _ = int.MinValue;
                return DrawingManager.SketchDesignDataHandler.IsDirectlyReferencedBySolidShapes(
                    UniqueNodeId, out _);
            }
        }

        public SketchInteractableElement LocalInteractable => _visualInteractable;


        private void Start()
        {
            if (_localMeshRenderer != null)
                _localMeshRenderer.material.renderQueue = (int)RenderQueue.Transparent + 10;

            // Removing before adding keeps the handler from being registered twice.
            SketchCameraManager.OnZoomChanged -= SwitchCPointSizes;
            SketchCameraManager.OnZoomChanged += SwitchCPointSizes;
            SwitchCPointSizes();
        }

        private void OnDestroy()
        {
            CleanUp();

            OnPointDestroyed?.Invoke(UniqueNodeId);

            SketchCameraManager.OnZoomChanged -= SwitchCPointSizes;
        }

        public void SwitchCPointSizes()
        {
            // Only the top-down camera state changes the scale. Under any other camera state the
            // last scale is kept.
            var currentCam = (SketchCameraManager.Instance.CamController.CurrentCamState);
            switch (currentCam)
            {
                case SketchTopDownCameraState:
                {
                    var zLinear = ((SketchTopDownCameraState)currentCam).GetLinearZoomValue(0.2f, 4);
                    // Scales uniformly on all three axes.
                    gameObject.transform.localScale = Vector3.one * zLinear;
                }
                    break;
            }
        }

        void SyncCloneStatus()
        {
            if (_refNodeData != null && !string.IsNullOrEmpty(_refNodeData.CloneParentUniqueId))
            {
                // Clones keep their marker, but the interactable child is switched off so it can't
                // be picked through it.
                _visualInteractable.gameObject.SetActive(false);
            }
        }

        public void MoveTo(Vector3 pos)
        {
            // Listeners receive the world position passed in, the same value just written to the
            // transform.
            transform.position = pos;

            // Fire event
            OnPointMoved?.Invoke(UniqueNodeId, pos);
        }
        
        public void CleanUp()
        {
        }
    }
}
