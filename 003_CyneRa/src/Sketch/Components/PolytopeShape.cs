/*
 * Base for sketch shapes. It holds the id, surface id, bounds and mesh components, and announces
 * every spawn and destruction through static events shared by all shapes. It also places a child
 * pivot at the mesh bounds center.
 */
using System;
using Sketch.Components.UI;
using Sketch.UI.ContextWheel;
using UnityEngine;

namespace Sketch.Components {
    public abstract class PolytopeShape : VisualEntity {
        [Header("Basic Info")]
        public int UniqueId;
        public string SurfaceId;
        public Bounds meshBounds;
        
        [Header("Settings")]
        public Color defaultColor;
        public Color hoveringColor;

        [Header("Components")]
        [SerializeField] protected MeshCollider _meshCollider;
        [SerializeField] protected MeshFilter   _meshFilter;

        /// <summary>
        /// Static, so subscribers hear about every shape of any subclass.
        /// </summary>
        public static Action<PolytopeShape>    OnShapeDestroyed;
        protected static Action<PolytopeShape> OnShapeSpawned;

        protected MeshCollider AttachedMeshCollider => _meshCollider;
        public MeshFilter AttachedMeshFilter => _meshFilter;
        public GameObject PivotPoint { get; private set; }

        protected virtual void Start() {

            OnShapeSpawned?.Invoke(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            OnShapeDestroyed?.Invoke(this);
        }

        /// <summary>
        /// Creates the pivot once, at 0.1 scale and as a child, then on every call moves it to the
        /// local bounds center.
        /// </summary>
        protected void UpdateMeshBoundsToPivot() {
            meshBounds = _meshFilter.mesh.bounds;

            if (PivotPoint == null) {
                PivotPoint = Instantiate(SketchDrawingResourceManager.PivotPoint, Vector3.zero,
                    transform.rotation);
                PivotPoint.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                PivotPoint.transform.parent     = transform;
                PivotPoint.transform.position   = Vector3.zero;
                PivotPoint.name                 = nameof(PivotPoint);
            }

            PivotPoint.transform.localPosition = meshBounds.center;
        }

        /// <summary>
        /// Forwards to SketchInteractableElement.DeselectObjects with null and false.
        /// </summary>
        public static void Deselect() {
            SketchInteractableElement.DeselectObjects(null, false);
        }
    }
}
