/*
 * Builds and manages an extruded solid in a Unity sketch scene. A base-face mesh in world space is
 * cloned and baked into this object's local space, then extruded along a reference surface's up
 * vector by ExtrudedHeight. The result goes to the mesh filter, the collider and, optionally, a
 * ProBuilder mesh. The class also keeps user-driven and tool-driven visibility apart, registers
 * the renderer with the screen-space outline effect, adds and removes gizmo targets on selection,
 * and records transform and height changes for undo. VisualEntity subscribes every instance to the
 * global select and deselect events and swaps highlight profiles when selection changes. Call
 * InitComponents and LoadExtrudeShapeInfo before extruding, because later steps read
 * LocalSketchViewShape, BaseFaceSourceMesh and ExtrudeRefSurfaceTransform.
 */
using System.Collections.Generic;
using System.Linq;
using HighlightPlus;
using CyneRa.Extensions;
using RuntimeGizmos;
using Sketch.Components.UI;
using Sketch.Core;
using Sketch.Helper;
using Sketch.Rendering;
using Sketch.UI.ContextWheel;
using UnityEngine;
using UnityEngine.ProBuilder;
using UnityEngine.ProBuilder.MeshOperations;

namespace Sketch.Components
{
    public class SolidShape : PolytopeShape
    {
        /// <summary>
        /// Raised from Update whenever the transform has changed, both while a gizmo drag is in
        /// progress and once after it ends.
        /// </summary>
        public System.Action<SolidShape> OnSolidShapeTransformChanged = null;
        /// <summary>
        /// Raised on every assignment to ExtrudedHeight, including the clamping writes and
        /// assignments that leave the value unchanged.
        /// </summary>
        public System.Action<float> OnExtrudeHeightChanged = null;
        /// <summary>
        /// Raised by ToggleProBuilderMesh with the requested state, whether or not a ProBuilder
        /// component existed.
        /// </summary>
        public System.Action<bool> OnProBuilderSettingsChanged = null;

        /// <summary>
        /// Clone of the mesh passed to LoadExtrudeShapeInfo. BakeBaseFaceMesh treats its vertices
        /// as world-space points and converts them with worldToLocalMatrix.
        /// </summary>
        public Mesh BaseFaceSourceMesh { get; private set; }
        /// <summary>
        /// Its up vector sets the extrusion direction in UpdateExtrudeStatus and the axis for the
        /// base and top points in RebuildMeshCollider.
        /// </summary>
        public Transform ExtrudeRefSurfaceTransform { get; private set; }
        public SketchViewShape LocalSketchViewShape { get; private set; }
        /// <summary>
        /// Set only by LoadExtrudeShapeInfo. While it is false, BakeBaseFaceMesh returns at once,
        /// so no extrusion can be produced.
        /// </summary>
        public bool IsExtrudedShape { get; private set; } = false;

        // Cached top and base positions in collider/local space, used by the per-frame
        // height dimension display. Computed once in RebuildMeshCollider so Update doesn't
        // recompute them every frame.
        private Vector3 _basePosition;
        private Vector3 _topPosition;
        /// <summary>
        /// Offset handed, multiplied by 1.2, to the dimension display. It is 1.3 times the larger
        /// of the base face's x and z extents, so extents (2, _, 0.5) give 2.6 and the display
        /// receives 3.12.
        /// </summary>
        private float _boundHeight;

        /// <summary>
        /// Backing field. Writes go through ExtrudedHeight so that OnExtrudeHeightChanged fires.
        /// </summary>
        private float _extrudeHeight = 0f;

        private Mesh _bakedBaseFaceSource;       // base-face mesh baked to local space
        /// <summary>
        /// Rebuilt on every bake and passed, together with the baked mesh, to
        /// MeshExtrusion.ExtrudeMesh. A null value makes UpdateExtrudeStatus try to rebake before
        /// it gives up.
        /// </summary>
        private MeshExtrusion.Edge[] _cachedManifoldEdges;
        private Mesh _extrudedMesh;               // reused output mesh — avoids per-frame alloc
        /// <summary>
        /// True only for extruded shapes with identity local rotation and unit local scale,
        /// matching the identity-rotation, unit-scale cap matrices that UpdateExtrudeStatus builds.
        /// </summary>
        public bool IsReExtrudable => IsExtrudedShape
                                           && transform.localRotation == Quaternion.identity
                                           && transform.localScale    == Vector3.one;
        /// <summary>
        /// No clamping happens here. TryToExtrudeShape and UpdateExtrudeStatus replace non-positive
        /// heights with 0.01.
        /// </summary>
        public float ExtrudedHeight
        {
            get => _extrudeHeight;
            set
            {
                _extrudeHeight = value;
                OnExtrudeHeightChanged?.Invoke(_extrudeHeight);
            }
        }
        /// <summary>
        /// Filled after a MeshImporter import in RebuildMeshCollider or ToggleProBuilderMesh. After
        /// the component is destroyed, it compares equal to null under Unity's overloaded equality.
        /// </summary>
        public UnityEngine.ProBuilder.ProBuilderMesh AttachedProBuilderMesh { get; private set; }

        /// <summary>User-driven visibility toggle (UI eye icon). Distinct from tool-driven hide
        /// (e.g. solid-tools overlay sets visible=false on all previous solids while a tool is active).</summary>
        public bool IsHiddenByUser { get; private set; } = false;

        /// <summary>
        /// Loaded by VisualEntity.ApplySelectionProfile the first time this shape becomes selected.
        /// </summary>
        [SerializeField] private HighlightProfile _selectionProfile;
        protected override HighlightProfile SelectionHighlightProfile => _selectionProfile;

        /// <summary>
        /// During a gizmo drag, Update raises the change event and returns without clearing
        /// transform.hasChanged. The flag stays set, so the rebake and the reset run on the first
        /// frame after the drag ends.
        /// </summary>
        public void Update()
        {
            TransformGizmo3D transformGizmo = SketchCameraManager.TransformGizmo3D;
            if (transformGizmo != null && transformGizmo.IsTransforming)
            {
                if (transform.hasChanged)
                {
                    OnSolidShapeTransformChanged?.Invoke(this);
                }
                return;
            }

            // Dimensions show only when the shape is selected and not being dragged.
            // DisplayDimensions also requires the Extrude sketch state.
            if (IsSelected)
            {
                DisplayDimensions();
            }

            if (transform.hasChanged)
            {
                // The baked mesh holds the world-space base face in local coordinates, so any
                // move, rotation or scale makes it stale. Unity never clears hasChanged on its
                // own, so the reset below makes this run once per change.
                BakeBaseFaceMesh();
                OnSolidShapeTransformChanged?.Invoke(this);
                transform.hasChanged = false;
            }
        }

        /// <summary>
        /// Destroys the previous baked mesh first, because a Mesh created with new persists until
        /// it is destroyed. It then rebuilds the mesh from the transformed vertices with the source
        /// triangles and UVs, and recomputes the manifold edges from the result.
        /// </summary>
        private void BakeBaseFaceMesh()
        {
            if (!IsExtrudedShape) return;

            if (_bakedBaseFaceSource != null) Destroy(_bakedBaseFaceSource);
            _bakedBaseFaceSource = new Mesh();

            Vector3[] srcVertices = BaseFaceSourceMesh.vertices;
            Matrix4x4 transformMatrix = transform.worldToLocalMatrix;
            Vector3[] newVertices = new Vector3[srcVertices.Length];
            // MultiplyPoint3x4 applies the affine part of the matrix, which is all a transform's
            // worldToLocalMatrix contains.
            for (int i = 0; i < srcVertices.Length; i++)
                newVertices[i] = transformMatrix.MultiplyPoint3x4(srcVertices[i]);

            _bakedBaseFaceSource.SetVertices(newVertices);
            _bakedBaseFaceSource.SetTriangles(BaseFaceSourceMesh.triangles, 0);
            _bakedBaseFaceSource.SetUVs(0, BaseFaceSourceMesh.uv);
            _bakedBaseFaceSource.RecalculateBounds();
            _bakedBaseFaceSource.RecalculateNormals();

            _cachedManifoldEdges = MeshExtrusion.BuildManifoldEdges(_bakedBaseFaceSource);
        }

        /// <summary>
        /// The same mesh feeds both collider and filter. Base and top are placed half the height
        /// either side of the bounds centre, so centre (0,1,0), up (0,1,0) and height 2 give base
        /// (0,0,0) and top (0,2,0). DisplayDimensions converts both points with TransformPoint.
        /// </summary>
        public void RebuildMeshCollider (Mesh collisionMesh, bool skipProbuilderUpdate = false)
        {
            AttachedMeshCollider.sharedMesh = collisionMesh;
            AttachedMeshFilter.sharedMesh = collisionMesh;
            meshBounds = collisionMesh.bounds;

            _basePosition = meshBounds.center - ExtrudeRefSurfaceTransform.up * (ExtrudedHeight * 0.5f);
            _topPosition  = meshBounds.center + ExtrudeRefSurfaceTransform.up * (ExtrudedHeight * 0.5f);

            Vector3 baseExtents = BaseFaceSourceMesh != null ? BaseFaceSourceMesh.bounds.extents : Vector3.zero;
            float maxBaseExtent = Mathf.Max(baseExtents.x, baseExtents.z);
            // Covers a missing base face or one with zero horizontal extent: 0.1 gives a
            // _boundHeight of 0.13.
            if (maxBaseExtent <= 0f) maxBaseExtent = 0.1f;
            _boundHeight = maxBaseExtent * 1.3f;

            // UpdateExtrudeStatus passes true, so per-drag re-extrusion skips this import. Other
            // callers get a fresh ProBuilder component whose ToMesh and Refresh regenerate the
            // Unity mesh from it.
            if (!skipProbuilderUpdate)
            {
                MeshImporter importer = new MeshImporter(_meshCollider.gameObject);
                importer.Import();
                
                AttachedProBuilderMesh = _meshCollider.gameObject.GetComponent<UnityEngine.ProBuilder.ProBuilderMesh>();
                AttachedProBuilderMesh.ToMesh();
                AttachedProBuilderMesh.Refresh();
            }
            
            // The mesh has just been replaced, so the highlight effect must refresh to draw around
            // the new geometry.
            AttachedHighlightEffect.Refresh(false);
        }

        /// <summary>
        /// Does nothing until InitComponents has found a SketchViewShape, so transforms made before
        /// that are not recorded.
        /// </summary>
        private void SaveTransformChanges (DataModel.UndoRedoType changeType)
        {
            if (LocalSketchViewShape != null)
            {
                LocalSketchViewShape.SaveTransformChanges(changeType);
            }
        }
        
        /// <summary>
        /// ToggleInActiveVisual replaces the material. Reapplying the outline setup afterwards
        /// keeps the shader's own outline zeroed and the renderer registered.
        /// </summary>
        public override void SetInteractableMode(bool isInteractable)
        {
            base.SetInteractableMode(isInteractable);
            ToggleInActiveVisual(isInteractable);

            EnableAlwaysOnOutline();
        }

        /// <summary>
        /// Active shapes get the default material tinted with the first keyframe's primary colour,
        /// which needs LocalSketchViewShape and at least one keyframe. Inactive shapes get a grey
        /// inactive material. Mesh edges are outlined only while inactive. Reading .material gives
        /// this renderer its own material copy, so tinting does not affect other shapes.
        /// </summary>
        public override void ToggleInActiveVisual(bool isActive)
        {
            AttachedMeshRenderer.material = isActive
                ? SketchDrawingResourceManager.SolidDefaultShapeMaterial
                : SketchDrawingResourceManager.SolidInactiveShapeMaterial;
            AttachedMeshRenderer.material.color = isActive
                ? (Color)LocalSketchViewShape.dataModelShape.modelBase.keyframes[0].colorPrimary.SerializableColorToColor32()
                : Color.grey;

            if (isActive)
            {
                ScreenSpaceOutlineEffect.UnregisterMeshEdges(AttachedMeshRenderer);
            }
            else
            {
                ScreenSpaceOutlineEffect.RegisterMeshEdges(AttachedMeshRenderer);
            }

            EnableAlwaysOnOutline();
        }
        
        /// <summary>
        /// The measured value is the distance between the cached base and top, which equals the
        /// height used at the last rebuild when the reference up is a unit vector. UpdateDimensions
        /// is passed as the callback for edits made through the dimension display.
        /// </summary>
        private void DisplayDimensions()
        {
            if (DrawingManager.CurrentSketchState != SketchStateType.Extrude) return;

            float extrusionValue = Vector3.Distance(_basePosition, _topPosition);
            VisualDimensionsManager.Instance.UpdateDimensions(
                transform.TransformPoint(_basePosition),
                transform.TransformPoint(_topPosition),
                extrusionValue,
                ExtrudeRefSurfaceTransform,
                _boundHeight * 1.2f,
                1f,
                UpdateDimensions
            );
        }
        
        /// <summary>
        /// Receives an absolute height rather than a delta and re-extrudes without saving to undo.
        /// It then shows the draggable arrow and attaches it to this shape.
        /// </summary>
        private void UpdateDimensions(float extrusionValue)
        {
            ExtrudedHeight = extrusionValue;
            UpdateExtrudeStatus();
            SketchDrawingResourceManager.DraggableArrow.gameObject.SetActive(true);
            SketchDrawingResourceManager.DraggableArrow.AttachSolidShape(this);
        }

        /// <summary>
        /// Returns early when the shape is already in the requested state. Hiding deselects first
        /// and drops the gizmo target so that no hidden object stays selected, then unregisters
        /// every outline and disables the renderer and collider so the shape cannot be hit.
        /// </summary>
        public void SetUserVisibility(bool visible)
        {
            if (visible == !IsHiddenByUser) return;

            IsHiddenByUser = !visible;

            if (visible)
            {
                _meshRenderer.enabled = true;
                AttachedSketchInteractable.attachedMeshCollider.enabled = true;

                ScreenSpaceOutlineEffect.Register(AttachedMeshRenderer);
                ScreenSpaceOutlineEffect.UnregisterMeshEdges(AttachedMeshRenderer);
                ScreenSpaceOutlineEffect.UnregisterSelectionOutline(AttachedMeshRenderer);
            }
            else
            {
                if (IsSelected)
                {
                    SketchCameraManager.TransformGizmo3D.RemoveTarget(transform, true);
                    SketchInteractableElement.DeselectObjects(new List<SketchInteractableElement> { AttachedSketchInteractable });
                }

                ScreenSpaceOutlineEffect.Unregister(AttachedMeshRenderer);
                ScreenSpaceOutlineEffect.UnregisterMeshEdges(AttachedMeshRenderer);
                ScreenSpaceOutlineEffect.UnregisterSelectionOutline(AttachedMeshRenderer);
                _meshRenderer.enabled = false;
                AttachedSketchInteractable.attachedMeshCollider.enabled = false;
            }
        }

        /// <summary>
        /// Apply visibility from solid-tools overlay (which owns the bulk visibility decisions while a tool is active).
        /// Skips silently if the user has user-hidden this shape — user intent wins over tool-driven visibility.
        /// On hide, deselects + unregisters outline + disables physics.
        /// </summary>
        public void SetToolHidden(bool hidden)
        {
            if (IsHiddenByUser) return;

            if (hidden)
            {
                if (IsSelected)
                {
                    SketchCameraManager.TransformGizmo3D.RemoveTarget(transform, true);
                    SketchInteractableElement.DeselectObjects(new List<SketchInteractableElement> { AttachedSketchInteractable });
                }

                ScreenSpaceOutlineEffect.Unregister(AttachedMeshRenderer);
                ScreenSpaceOutlineEffect.UnregisterMeshEdges(AttachedMeshRenderer);
                ScreenSpaceOutlineEffect.UnregisterSelectionOutline(AttachedMeshRenderer);
                _meshRenderer.enabled = false;
                AttachedSketchInteractable.attachedMeshCollider.enabled = false;
            }
            else
            {
                // Unlike SetUserVisibility, this branch does not check the current state, so every
                // show call re-registers the outline.
                _meshRenderer.enabled = true;
                AttachedSketchInteractable.attachedMeshCollider.enabled = true;

                ScreenSpaceOutlineEffect.Register(AttachedMeshRenderer);
                ScreenSpaceOutlineEffect.UnregisterMeshEdges(AttachedMeshRenderer);
                ScreenSpaceOutlineEffect.UnregisterSelectionOutline(AttachedMeshRenderer);
            }
        }

        /// <summary>
        /// Any select event that does not include this shape, or a null set, removes its gizmo
        /// target. This override does not call the base handler, and deselection is announced only
        /// from OnInteractableDeselectChanged. In the AddPrimitiveSolid state, selection switches
        /// the tool to Move3DShape and turns on the blue outline, which SetVisuals also turns into
        /// a yellow highlight.
        /// </summary>
        protected override void OnInteractableSelectChanged(IEnumerable<SketchInteractableElement> selectedInteractables)
        {
            if (selectedInteractables != null && selectedInteractables.Contains(AttachedSketchInteractable))
            {
                UpdateMeshBoundsToPivot();
                SketchCameraManager.TransformGizmo3D.AddTarget(transform, true);

                NotifySelectionChanged(true);

                if (DrawingManager.CurrentSketchState == SketchStateType.AddPrimitiveSolid)
                {
                    SetVisuals(false, true);
                    DrawingManager.Instance.ToggleStereoViewToolMode(true, SketchStateType.Move3DShape);
                }
            }
            else
            {
                SketchCameraManager.TransformGizmo3D.RemoveTarget(transform, true);
            }
        }
        
        /// <summary>
        /// Null sets and sets without this shape are ignored. Otherwise the gizmo target is removed
        /// and listeners are told the shape was deselected.
        /// </summary>
        protected override void OnInteractableDeselectChanged(IEnumerable<SketchInteractableElement> unselectedInteractables)
        {
            if (unselectedInteractables == null) return;
            
            if (!unselectedInteractables.Contains(AttachedSketchInteractable)) return;
            
            SketchCameraManager.TransformGizmo3D.RemoveTarget(transform, true);
            NotifySelectionChanged(false);
        }

        /// <summary>
        /// Must run before any call that reads LocalSketchViewShape, such as the active branch of
        /// ToggleInActiveVisual or SaveExtrudeShapeData.
        /// </summary>
        public void InitComponents ()
        {
            LocalSketchViewShape = GetComponent<SketchViewShape>();
            EnableAlwaysOnOutline();
        }
        
        /// <summary>
        /// Zeroes the material's own outline colour and width when the shader defines them, leaving
        /// outline drawing to ScreenSpaceOutlineEffect, to which the renderer is then registered.
        /// </summary>
        private void EnableAlwaysOnOutline()
        {
            if (AttachedMeshRenderer.material.HasProperty("_OutlineColor"))
            {
                AttachedMeshRenderer.material.SetColor("_OutlineColor", Color.clear);
            }

            if (AttachedMeshRenderer.material.HasProperty("_Outline"))
            {
                AttachedMeshRenderer.material.SetFloat("_Outline", 0f);
            }
            
            ScreenSpaceOutlineEffect.Register(AttachedMeshRenderer);
        }

        /// <summary>
        /// The base call unsubscribes from the selection events. The renderer is then removed from
        /// all three outline registrations.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            ScreenSpaceOutlineEffect.Unregister(AttachedMeshRenderer);
            ScreenSpaceOutlineEffect.UnregisterMeshEdges(AttachedMeshRenderer);
            ScreenSpaceOutlineEffect.UnregisterSelectionOutline(AttachedMeshRenderer);
        }

        /// <summary>
        /// Turning on with no component imports one from the collider's object and builds its mesh.
        /// A component that already exists is only re-enabled. Turning off uses DestroyImmediate,
        /// so the returned value already tests as null and the next call with true imports again.
        /// </summary>
        public UnityEngine.ProBuilder.ProBuilderMesh ToggleProBuilderMesh (bool isOn)
        {
            if (isOn)
            {
                if (AttachedProBuilderMesh == null)
                {
                    MeshImporter importer = new MeshImporter(AttachedMeshCollider.gameObject);
                    importer.Import();
                    
                    AttachedProBuilderMesh = AttachedMeshCollider.gameObject.GetComponent<UnityEngine.ProBuilder.ProBuilderMesh>();
                    AttachedProBuilderMesh.enabled = true;
                    AttachedProBuilderMesh.ToMesh();
                    AttachedProBuilderMesh.Refresh();
                }
                else
                {
                    AttachedProBuilderMesh.enabled = true;
                }
            }
            else
            {
                if (AttachedProBuilderMesh != null)
                {
                    DestroyImmediate(AttachedProBuilderMesh);
                }
            }
            
            OnProBuilderSettingsChanged?.Invoke(isOn);
            return AttachedProBuilderMesh;
        }

        /// <summary>
        /// The base face is cloned so the caller's mesh is never changed by this shape. A unique id
        /// of 0 is replaced by a newly generated solid id. Baking comes last because
        /// BakeBaseFaceMesh needs IsExtrudedShape and BaseFaceSourceMesh to be set.
        /// </summary>
        public void LoadExtrudeShapeInfo(int solidShapeUniqueId, Mesh baseFaceSource, float extrudedAmount, string refSurfaceId)
        {
            Mesh bakedMesh = AdvanceModuleHelper.SimpleClone(baseFaceSource);
            SurfaceId = refSurfaceId;
            ExtrudedHeight = extrudedAmount;
            BaseFaceSourceMesh = bakedMesh;
            meshBounds = BaseFaceSourceMesh.bounds;
            IsExtrudedShape = true;
            ExtrudeRefSurfaceTransform = DrawingManager.LoadedSurfaces[refSurfaceId].transform;
            UniqueId = solidShapeUniqueId == 0 ? GraphHashHelper.GetSolidId() : solidShapeUniqueId;

            BakeBaseFaceMesh();
        }
        
        /// <summary>
        /// Adds the delta and clamps non-positive results to 0.01. Height 0.5 with delta -0.7 gives
        /// -0.2, which is stored as 0.01 and makes the method return false. The undo save still
        /// runs when the height is clamped.
        /// </summary>
        public bool TryToExtrudeShape(float extrudeDelta, bool saveToUndo = true)
        {
            ExtrudedHeight += extrudeDelta;
            var isAllowSave = ExtrudedHeight <= 0;
            if (isAllowSave) ExtrudedHeight = 0.01f;
            
            UpdateExtrudeStatus();
            
            if (saveToUndo) SaveExtrudeShapeData();
            return !isAllowSave;
        }

        /// <summary>
        /// Rebakes once if the baked mesh is missing, has fewer than 3 vertices or has no edge
        /// cache. If it is still unusable, the method returns without changing the mesh.
        /// </summary>
        public void UpdateExtrudeStatus()
        {
            if (ExtrudedHeight <= 0f) ExtrudedHeight = 0.01f;

            if (_bakedBaseFaceSource == null || (_bakedBaseFaceSource != null && _bakedBaseFaceSource.vertexCount < 3))
            {
                BakeBaseFaceMesh();
                if (_bakedBaseFaceSource == null || (_bakedBaseFaceSource != null && _bakedBaseFaceSource.vertexCount < 3)) return;
            }
            if (_cachedManifoldEdges == null) { BakeBaseFaceMesh(); if (_cachedManifoldEdges == null) return; }

            // Whatever mesh the filter currently shows becomes the output, so the extrusion
            // overwrites it in place instead of allocating a new mesh.
            if (_meshFilter.sharedMesh != null && _meshFilter.sharedMesh != _extrudedMesh)
                _extrudedMesh = _meshFilter.sharedMesh;
            if (_extrudedMesh == null)
                _extrudedMesh = new Mesh();

            // Both caps use the collider object's world position with identity rotation and unit
            // scale. The top cap is offset by ExtrudedHeight along the reference surface's up
            // vector.
            Vector3 baseWorldPos = _meshCollider.gameObject.transform.position;
            Matrix4x4[] worldCaps = new Matrix4x4[]
            {
                Matrix4x4.TRS(baseWorldPos, Quaternion.identity, Vector3.one),
                Matrix4x4.TRS(baseWorldPos + ExtrudeRefSurfaceTransform.up * ExtrudedHeight, Quaternion.identity, Vector3.one),
            };
            MeshExtrusion.ExtrudeMesh(_bakedBaseFaceSource, _extrudedMesh, worldCaps, _cachedManifoldEdges, computeTangents: true);

            RebuildMeshCollider(_extrudedMesh, true);
        }

        /// <summary>
        /// Uses exact float equality, so an unchanged height adds no undo entry. The undo entry is
        /// pushed before the data model receives the new height.
        /// </summary>
        public void SaveExtrudeShapeData()
        {
            if (LocalSketchViewShape.dataModelShape.modelBase.extrudedHeight == ExtrudedHeight) return;
            
            DrawingManager.SketchDesignDataHandler.AddToUndo(gameObject, DataModel.UndoRedoType.ExtrudingShape);
            LocalSketchViewShape.SaveExtrudeShapeInfo(ExtrudedHeight);
        }

        /// <summary>
        /// Sets the world position directly, then records the transform as a TransformingMesh undo
        /// step.
        /// </summary>
        public void MoveShapeWithUndo(Vector3 toPos)
        {
            transform.position = toPos;
            UseCurrentTransformWithUndo(DataModel.UndoRedoType.TransformingMesh);
        }

        /// <summary>
        /// Rotation about the pivot's world position is delegated to
        /// DrawingManager.SetShapeRotParent before the RotatingMesh undo step is recorded.
        /// </summary>
        public void RotateShapeWithUndo(Quaternion toRot)
        {
            Transform shapeTransform = transform;
            DrawingManager.SetShapeRotParent(shapeTransform, shapeTransform.localRotation, PivotPoint.transform.position, toRot);
            UseCurrentTransformWithUndo(DataModel.UndoRedoType.RotatingMesh);
        }

        public void ScaleShapeWithUndo(Vector3 toScale)
        {
            // Scale around the shape's pivot, not the world origin.
            // Capture the pivot world position, scale localScale, then restore
            // the pivot world position so the pivot stays put — everything else scales around it.
            Vector3 pivotWorldBefore = PivotPoint.transform.position;
            Transform shapeTransform = transform;
            shapeTransform.localScale = toScale;
            Vector3 pivotWorldAfter = PivotPoint.transform.position;
            // If doubling the scale moves the pivot from (1,0,0) to (2,0,0), the shape shifts by
            // (-1,0,0), which puts the pivot back at (1,0,0).
            shapeTransform.position -= (pivotWorldAfter - pivotWorldBefore);
            UseCurrentTransformWithUndo(DataModel.UndoRedoType.ScaingMesh);
        }

        /// <summary>
        /// Shared by the move, rotate and scale helpers. The save is skipped if
        /// LocalSketchViewShape is not set.
        /// </summary>
        public void UseCurrentTransformWithUndo(DataModel.UndoRedoType transformType)
        {
            SaveTransformChanges(transformType);
        }

        /// <summary>
        /// The filter is assigned through .mesh and the collider through sharedMesh. The cached
        /// base and top points and the ProBuilder mesh are not updated here.
        /// </summary>
        public void ApplyNewMeshToShape(Mesh newMesh)
        {
            AttachedMeshFilter.mesh = newMesh;
            AttachedMeshCollider.sharedMesh = newMesh;
            UpdateMeshBoundsToPivot();
            AttachedHighlightEffect.Refresh(true);
        }

        public void SetColor(Color toColor)
        {
            AttachedMeshRenderer.material.color = toColor;
        }

        /// <summary>
        /// A blue outline forces the yellow highlight on. The grey-out flag is inverted into the
        /// active argument, so calling with no arguments gives no highlight, no selection outline
        /// and the active look.
        /// </summary>
        public void SetVisuals(bool isYellowOutlined = false, bool isBlueOutlined = false, bool isGreyOutTransparented = false)
        {
            if (isBlueOutlined)
            {
                isYellowOutlined = true;
            }

            ToggleHighlight(isYellowOutlined);
            ToggleOutline(isBlueOutlined);
            ToggleInActiveVisual(!isGreyOutTransparented);
        }
    }

    /// <summary>
    /// Base for selectable scene visuals. Each instance joins the global selection events and swaps
    /// its highlight profile when it becomes selected or deselected.
    /// </summary>
    public abstract class VisualEntity : MonoBehaviour
    {
        /// <summary>
        /// Static, so a single subscriber hears about every entity, each identified by the first
        /// argument.
        /// </summary>
        public static System.Action<VisualEntity, bool> OnSelectionChanged = null;

        /* === COMPONENTS === */
        [Header("Components")]
        [SerializeField] protected MeshRenderer _meshRenderer = null;
        [SerializeField] protected HighlightEffect _highlightEffect = null;
        [SerializeField] protected SketchInteractableElement _sketchInteractable = null;

        /// <summary>
        /// Taken from the highlight effect in Awake. It is overwritten with the effect's current
        /// settings on first selection and loaded back on deselection.
        /// </summary>
        private HighlightProfile _cachedHighlightProfile = null;
        /// <summary>
        /// Stops repeated select calls from caching the selection profile over the saved one.
        /// </summary>
        private bool _selectionProfileApplied = false;

        /// <summary>
        /// Queries the global selection singleton on each read, not a local flag.
        /// </summary>
        public bool IsSelected => Sketch.UI.Core.SketchInteractableSelection.Instance.HasObject(AttachedSketchInteractable);
        public MeshRenderer AttachedMeshRenderer => _meshRenderer;
        public HighlightEffect AttachedHighlightEffect => _highlightEffect;
        public SketchInteractableElement AttachedSketchInteractable => _sketchInteractable;

        protected virtual HighlightProfile SelectionHighlightProfile => null;

        /// <summary>
        /// Unsubscribing before subscribing keeps a repeated Awake from adding duplicate handlers.
        /// _highlightEffect must be assigned, because its profile is read without a null check.
        /// </summary>
        protected virtual void Awake()
        {
            SketchInteractableElement.OnSelectChanged -= OnInteractableSelectChanged;
            SketchInteractableElement.OnSelectChanged += OnInteractableSelectChanged;
            SketchInteractableElement.OnDeselectChanged -= OnInteractableDeselectChanged;
            SketchInteractableElement.OnDeselectChanged += OnInteractableDeselectChanged;

            if (_meshRenderer != null && _meshRenderer.sharedMaterial != null)
            {
                _meshRenderer.material.SetFloat("_Outline", 0f);
            }

            if (_highlightEffect.profile != null)
            {
                _cachedHighlightProfile = _highlightEffect.profile;
            }
        }

        /// <summary>
        /// Removes the static event handlers so a destroyed entity no longer receives selection
        /// callbacks.
        /// </summary>
        protected virtual void OnDestroy()
        {
            CleanUp();
        }

        public virtual void CleanUp()
        {
            SketchInteractableElement.OnSelectChanged -= OnInteractableSelectChanged;
            SketchInteractableElement.OnDeselectChanged -= OnInteractableDeselectChanged;

            if (_cachedHighlightProfile != null)
            {
                _cachedHighlightProfile = null;
            }
        }

        /// <summary>
        /// Only announces selection. Gizmo and tool handling belong to overrides such as
        /// SolidShape.
        /// </summary>
        protected virtual void OnInteractableSelectChanged(IEnumerable<SketchInteractableElement> selectedInteractables)
        {
            if (selectedInteractables == null) return;

            if (selectedInteractables.Contains(AttachedSketchInteractable))
            {
                NotifySelectionChanged(true);
            }
        }

        protected virtual void OnInteractableDeselectChanged(IEnumerable<SketchInteractableElement> unselectedInteractables)
        {
            if (unselectedInteractables == null) return;

            if (unselectedInteractables.Contains(AttachedSketchInteractable))
            {
                NotifySelectionChanged(false);
            }
        }

        /// <summary>
        /// The profile is swapped before the static event fires, so listeners see the selection
        /// look already applied.
        /// </summary>
        protected void NotifySelectionChanged(bool isSelected)
        {
            ApplySelectionProfile(isSelected);
            OnSelectionChanged?.Invoke(this, isSelected);
        }

        /// <summary>
        /// First selection saves the effect's current settings into the cached profile and loads
        /// SelectionHighlightProfile when one is set. Every selection marks the effect selected and
        /// highlighted. Deselection restores the cached profile only if a swap happened, and clears
        /// isSelected without turning off the highlight.
        /// </summary>
        private void ApplySelectionProfile(bool isSelected)
        {
            if (_highlightEffect == null) return;

            if (isSelected)
            {
                if (!_selectionProfileApplied)
                {
                    CacheCurrentHighlightProfile();

                    if (SelectionHighlightProfile != null)
                    {
                        _highlightEffect.ProfileLoad(SelectionHighlightProfile);
                    }

                    _selectionProfileApplied = true;
                }

                _highlightEffect.isSelected = true;
                _highlightEffect.SetHighlighted(true);
                _highlightEffect.Refresh(false);
                return;
            }

            if (_selectionProfileApplied && _cachedHighlightProfile != null)
            {
                _highlightEffect.ProfileLoad(_cachedHighlightProfile);
            }

            _selectionProfileApplied = false;
            _highlightEffect.isSelected = false;
            _highlightEffect.Refresh(false);
        }

        /// <summary>
        /// Writes the effect's current settings into the profile object captured in Awake,
        /// overwriting that object rather than replacing it.
        /// </summary>
        private void CacheCurrentHighlightProfile()
        {
            if (_highlightEffect == null) return;

            _cachedHighlightProfile.Save(_highlightEffect);
        }

        /// <summary>
        /// With the multi-select modifier held, selecting passes true, which keeps the existing
        /// selection, and deselecting removes only this entity. Without the modifier, selecting
        /// passes false and deselecting passes null to DeselectObjects.
        /// </summary>
        public void ToggleSelected(bool isSelected)
        {
            if (isSelected)
            {
                if (SketchInteractableElement.IsMultiSelectModifierHeld)
                {
                    SketchInteractableElement.SetSelectedObjects(new List<SketchInteractableElement> { AttachedSketchInteractable }, true);
                }
                else
                {
                    SketchInteractableElement.SetSelectedObjects(new List<SketchInteractableElement> { AttachedSketchInteractable }, false);
                }
            }
            else
            {
                SketchInteractableElement.DeselectObjects(SketchInteractableElement.IsMultiSelectModifierHeld ? new List<SketchInteractableElement> { AttachedSketchInteractable } : null);
            }
        }

        public virtual void ToggleHighlight(bool isHighlighted)
        {
            _highlightEffect.SetHighlighted(isHighlighted);
            _highlightEffect.Refresh(false);
        }

        /// <summary>
        /// Shows or removes the selection look without firing OnSelectionChanged.
        /// </summary>
        public void ToggleOutline(bool isOutlined)
        {
            ApplySelectionProfile(isOutlined);
        }

        /// <summary>
        /// Does nothing by default. SolidShape overrides it to swap materials.
        /// </summary>
        public virtual void ToggleInActiveVisual(bool isActive)
        {
        }

        /// <summary>
        /// Disables both the interactable component and its collider, so raycasts can no longer
        /// reach an entity that is not interactable.
        /// </summary>
        public virtual void SetInteractableMode(bool isInteractable)
        {
            _sketchInteractable.enabled = isInteractable;
            _sketchInteractable.attachedMeshCollider.enabled = isInteractable;
            ToggleInActiveVisual(isInteractable);
        }
    }
}
