/*
 * Shows a sketch shape in the 3D scene by pairing this ViewShape with a SolidShape that owns the
 * mesh filter and renderer. InitComponents must run first, since most members reach
 * ParentSolidShape or ParentCanvas. SetupView picks a mesh source and hands it to SetMeshInfo.
 * OnMeshChanged builds the Unity mesh, gives it to the SolidShape and evaluates the shape.
 * Evaluation copies data-model values at a timeline time onto the transform. SaveTransformChanges
 * goes the other way: it writes transform edits back to the data model and uses two static fields
 * to record undo once per group per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DataModel;
using CyneRa.Geometry3Sharp;
using CyneRa.Legacy;
using MCut_Dotnet;
using Sketch.Core;
using UnityEngine;

namespace Sketch.Components
{
    public class SketchViewShape : ViewShape
    {
        // static var for skipping duplicate group undo recordings per manipulation
        private static int _lastGroupUndoFrame = -1;
        private static string _lastGroupUndoUID = "";

        /// <summary>
        /// Set by InitComponents; HighlightShape also fills it from GetComponent when it is still
        /// null.
        /// </summary>
        public SolidShape ParentSolidShape { get; private set; }

        public ShapeCanvas ParentCanvas { get; private set; }

        /// <summary>
        /// Reads through ParentSolidShape, so it fails until InitComponents has run.
        /// </summary>
        public Mesh SketchDisplayMesh => ParentSolidShape.AttachedMeshFilter.mesh;

        protected override void Awake()
        {
            // Registers this instance in the shared allViewShapes list, creating the list on first
            // use, and caches the transform.
            if (allViewShapes == null)
            {
                allViewShapes = new List<ViewShape>();
            }
            allViewShapes.Add(this);
            _transform = gameObject.transform;
        }

        public override void SetupView(DataModelShape dataShape, float fTime, bool importingMesh = false, bool unlockingShape = false,
            bool drawnShape = false, bool createCollision = true, bool hidden = false)
        {
            _transform = gameObject.transform;
            dataModelShape = dataShape;
            // Collision creation is switched off whatever createCollision says;
            // CreateCollisionMesh reuses the display mesh instead.
            shouldCreateCollision = false;
            DataModelMesh meshData;
            // importingMesh takes precedence over drawnShape; with neither set, the mesh is looked
            // up by the model's meshUID.
            if (importingMesh)
            {
                meshData = MeshImporter.Instance.CurrentMesh;
            }
            else if (drawnShape)
            {
                meshData = ShapeCapture.Instance.CurrentMesh;
            }
            else
            {
                meshData = MeshManager.Instance.GetMeshData(dataShape.modelBase.meshUID);
            }
            gameObject.layer = LayerMask.NameToLayer("3DScene");
            timestampID = DateTime.Now.Ticks.ToString();
            SetMeshInfo(meshData);
        }

        public override void OnMeshChanged()
        {
            // For example, shapeID "S1" and meshName "cube" give the name "S1-cube".
            name = dataModelShape.modelBase.shapeID + "-" + dataModelMesh.meshName;
            if (dataModelMesh != null && dataModelMesh.vertices != null)
            {
                // Split the mesh with > 65535 vertices into smaller meshes, so that the all sub meshes are with all connected vertices.
                var bigMeshSplitter = new BigMeshSplitter();
                bigMeshSplitter.Process(dataModelMesh);
                // The tag is saved and restored around GenerateMesh because that call is handed
                // this gameObject and the tag must stay the same.
                var tag = this.gameObject.tag;
                var mesh = MeshManager.Instance.GenerateMesh(gameObject, dataModelMesh);
                gameObject.tag = tag;
                meshForDisplay = mesh;
                // Bounds are recomputed so they match the newly generated vertices.
                meshForDisplay.RecalculateBounds();
                ParentSolidShape.ApplyNewMeshToShape(mesh);
            }

            // Runs at time 0 even when there was no vertex data to build.
            EvaluateShape(0, false);
        }

        public override void EvaluateShape(float fTime, bool forceProcess = false, bool suppressCSG = false, bool suppressProgressBar = false)
        {
            // Drains the coroutine in one call, so evaluation finishes before this method returns
            // and nothing waits across frames.
            var enumerator = EvaluateShapeCo(fTime, forceProcess, suppressCSG, suppressProgressBar);
            while (enumerator != null && enumerator.MoveNext())
            {
            }
        }

        public override void EvaluateNow()
        {
            EvaluateShape(0);
        }

        public override IEnumerator EvaluateShapeCo(float fTime, bool forceProcess = false, bool suppressCSG = false, bool suppressProgressBar = false)
        {
            // Shapes merged by a boolean operation skip evaluation unless forceProcess is set. The
            // exception is an image maker whose product type is an STL file, which still
            // evaluates.
            if (dataModelShape.modelBase.wasMergedByBoolean && !forceProcess)
            {
                evaluationPending = false;
                if (!SocialManager.Instance.isImageMaker || SocialManager.Instance.productCreatorType != EnuProductType.STLFile)
                {
                    yield break;
                }
            }
            // get the current data for the shape at the specified time in the movie timeline
            dataModelShape.GetComponents(fTime, out var position, out var rotation, out currentScale, out currentShearMatrix, out currentExtraMatrix,
                out var localColor, out _, out currentColorOutline, out _,
                out _, out currentTexScaleX, out currentTexScaleY, out currentTexOffsetX, out currentTexOffsetY,
                out currentGradRamp, out currentGradTexRamp,
                out currentOutlineWidth, out var currentRotationVector,
                out _, out _, out _, out _);
            // move and rotate the gameobject in local space
            if (!float.IsNaN(position.x) && !float.IsNaN(position.y) && !float.IsNaN(rotation))
            {
                // Only x, y and rotation are checked for NaN; z is copied as is.
                _transform.localPosition = new Vector3(position.x, position.y, position.z);
                // Applies the 3D rotation vector as Euler angles, then the 2D rotation in degrees
                // about -Z.
                _transform.localRotation = Quaternion.Euler(currentRotationVector) * Quaternion.AngleAxis(rotation, -Vector3.forward);
            }

            ParentSolidShape.SetColor(localColor);

            var x = currentScale.x;
            var y = currentScale.y;
            var z = currentScale.z;
            _transform.localScale = new Vector3(x, y, z);
            // Keeps each axis's magnitude and takes its sign from the flip flags. For example,
            // scale (2, -3, 1) with only isFlipped set becomes (-2, 3, 1).
            _transform.localScale = new Vector3((dataModelShape.modelBase.isFlipped ? -1 : 1) * Mathf.Abs(_transform.localScale.x),
                (dataModelShape.modelBase.isFlippedY ? -1 : 1) * Mathf.Abs(_transform.localScale.y),
                (dataModelShape.modelBase.isFlippedZ ? -1 : 1) * Mathf.Abs(_transform.localScale.z));
            // Scale times shear times extra matrix, with no translation or rotation; it is cached
            // in lastFinalMatrix for later use.
            var finalMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, currentScale) * currentShearMatrix * currentExtraMatrix;
            if (!dataModelMesh.isBaseDataLoaded)
            {
                // Base mesh data is loaded lazily, on the first evaluation that finds it missing.
                dataModelMesh.GetBaseData(true);
            }
            lastFinalMatrix = finalMatrix;
            lastScale = currentScale;
        }

        public override Material HighlightShape(Material mat, bool renderShape, float time = 0, bool hideTotal = false, bool learn = false, bool offsetScale = false)
        {
            if (ParentSolidShape == null)
            {
                ParentSolidShape = GetComponent<SolidShape>();
            }

            ParentSolidShape.ToggleHighlight(true);
            // A positive time schedules removal after that many seconds. hideTotal picks
            // RemoveHighlightOnly, which RemoveHighlight's CancelInvoke does not cancel.
            if (time > 0)
            {
                Invoke(hideTotal ? nameof(RemoveHighlightOnly) : nameof(RemoveHighlight), time);
            }
            return ParentSolidShape.AttachedMeshRenderer.material;
        }

        protected override void Reveal()
        {
            if (ParentSolidShape)
            {
                ParentSolidShape.AttachedMeshRenderer.enabled = true;
                ParentSolidShape.ToggleHighlight(true);
            }
        }

        public override MCutInput[] GetMCutObjs()
        {
            // The default result is a single MCutInput covering the whole display mesh.
            var first = new MCutInput();
            first.TargetName = transform.name;
            first.ShapeTransform = transform;
            var mesh = ParentSolidShape.AttachedMeshFilter.mesh;

            first.Verts = mesh.vertices.ToList();

            // Only this single-piece input carries the OBJ string; the split inputs built below do
            // not.
            first.ObjString = dataModelMesh.objStr;
            // Remap triangle indices from Unity to MCut
            var tris = mesh.triangles;
            var indices = new List<List<int>>();
            for (var i = 0; i < tris.Length; i += 3)
            {
                var triangle = new List<int>();
                // Reversing each triangle flips its winding; Unity triangle (0, 1, 2) becomes [2,
                // 1, 0].
                triangle.Add(tris[i + 2]);
                triangle.Add(tris[i + 1]);
                triangle.Add(tris[i]);
                indices.Add(triangle);
            }
            first.PolygonIndices = indices;

            // A mesh that is not one connected component is split into separate pieces, and each
            // piece becomes its own input. The single input built above is then discarded, and
            // null is returned if conversion fails or yields nothing.
            if (!MCutController.Instance.IsSingleConnectedComponent_Triangulated(mesh.vertices, mesh.triangles))
            {
                var canConvert = Geometry3SharpLibHelper.ConvertMeshDataToDMeshes(mesh.vertices.ToList(), mesh.triangles.ToList(), out var results);
                if (canConvert && results != null && results.Count > 0)
                {
                    var inputs = new List<MCutInput>();
                    for (var j = 0; j < results.Count; j++)
                    {
                        var input = new MCutInput();
                        input.ShapeTransform = transform;
                        input.TargetName = transform.name;
                        input.Verts = new List<Vector3>();
                        for (var k = 0; k < results[j].Item1.Count; k++)
                        {
                            var v = results[j].Item1[k];
                            // Z is negated on each vertex of a split piece.
                            input.Verts.Add(new Vector3(v.x, v.y, -v.z));
                        }
                        // Groups the piece's flat index list into lists of three, one per polygon.
                        ConversionHelper.ConvertToListList(results[j].Item2, 3, out var poly3dIndex);
                        input.PolygonIndices = poly3dIndex;

                        inputs.Add(input);
                    }
                    return inputs.ToArray();
                }
                return null;
            }

            return new[] { first };
        }

        protected override Transform CreateOrUpdateMCutTransform()
        {
            // Reuses a child named "mcut" if one exists, otherwise creates it under this
            // transform.
            var trans = base.transform.Find("mcut");
            if (trans == null)
            {
                GameObject g = new GameObject("mcut");
                g.transform.parent = base.transform;
                trans = g.transform;
            }

            // Places the child using this shape's position in canvas-local coordinates. It scales
            // by the inverse of the canvas's lossy scale (canvas scale (2, 2, 2) gives (0.5, 0.5,
            // 0.5)) and rotates relative to the canvas.
            trans.position = ParentCanvas.transform.worldToLocalMatrix.MultiplyPoint(base.transform.position);
            trans.localScale = new Vector3(1.0f / ParentCanvas.transform.lossyScale.x, 1.0f / ParentCanvas.transform.lossyScale.y, 1.0f / ParentCanvas.transform.lossyScale.z);
            trans.rotation = Quaternion.Inverse(ParentCanvas.transform.rotation) * base.transform.rotation;
            return trans;
        }

        public override void Delete()
        {
            Destroy(gameObject);
        }

        public override void RemoveHighlight()
        {
            // Cancels any pending timed RemoveHighlight before turning the highlight off.
            CancelInvoke(nameof(RemoveHighlight));
            if (ParentSolidShape)
            {
                ParentSolidShape.ToggleHighlight(false);
            }
        }

        public override void RemoveHighlightOnly()
        {
            if (ParentSolidShape)
            {
                ParentSolidShape.ToggleHighlight(false);
            }
        }

        public override void Move(Vector3 worldDelta, float fTime, bool allowMoveBelowZeroZ = true, bool moveChildren = true)
        {
            // allowMoveBelowZeroZ is not used; the move is delegated to the data model.
            dataModelShape.Move(worldDelta, fTime, moveChildren);
        }

        public override void Scale(Vector3 worldCenter, Vector3 scaleFactor, bool bLocalScale, float fTime)
        {
            // scaleFactor is stored as the new scale at fTime; worldCenter and bLocalScale are not
            // used.
            dataModelShape.SetScale(fTime, scaleFactor);
        }

        public override bool BBIntersects(GameObject obj, Bounds bounds)
        {
            // Maps obj's local space into world space, then fits a box around the
            // eight corners of bounds.
            var matrix4X = obj.transform.localToWorldMatrix;
            var rendererBounds = ParentSolidShape.AttachedMeshRenderer.bounds;
            var worldBounds = new Bounds(matrix4X.MultiplyPoint(bounds.center), Vector3.zero);
            worldBounds.Encapsulate(matrix4X.MultiplyPoint(bounds.center + new Vector3(bounds.extents.x, bounds.extents.y, bounds.extents.z)));
            worldBounds.Encapsulate(matrix4X.MultiplyPoint(bounds.center + new Vector3(bounds.extents.x, bounds.extents.y, -bounds.extents.z)));
            worldBounds.Encapsulate(matrix4X.MultiplyPoint(bounds.center + new Vector3(bounds.extents.x, -bounds.extents.y, bounds.extents.z)));
            worldBounds.Encapsulate(matrix4X.MultiplyPoint(bounds.center + new Vector3(bounds.extents.x, -bounds.extents.y, -bounds.extents.z)));
            worldBounds.Encapsulate(matrix4X.MultiplyPoint(bounds.center + new Vector3(-bounds.extents.x, bounds.extents.y, bounds.extents.z)));
            worldBounds.Encapsulate(matrix4X.MultiplyPoint(bounds.center + new Vector3(-bounds.extents.x, bounds.extents.y, -bounds.extents.z)));
            worldBounds.Encapsulate(matrix4X.MultiplyPoint(bounds.center + new Vector3(-bounds.extents.x, -bounds.extents.y, bounds.extents.z)));
            worldBounds.Encapsulate(matrix4X.MultiplyPoint(bounds.center + new Vector3(-bounds.extents.x, -bounds.extents.y, -bounds.extents.z)));
            // Compares against the renderer's world-space bounds; worldBounds also lies in world
            // space.
            return rendererBounds.Intersects(worldBounds);
        }

        public override void CreateCollisionMesh()
        {
            // The collision mesh is the same mesh object used for display, and the applied-CSG
            // flag is reset.
            meshForCollision = SketchDisplayMesh;
            appliedCSG = false;
        }

        private void Rotate3DTo(Quaternion finalRotation)
        {
            SetSnapRotation(finalRotation, 0);
        }

        public void InitComponents(ShapeCanvas parentCanvas, SolidShape parentSolidShape)
        {
            // Must run before anything that touches ParentSolidShape, ParentCanvas or
            // SketchDisplayMesh; it also initializes the solid shape.
            ParentCanvas = parentCanvas;
            ParentSolidShape = parentSolidShape;
            ParentSolidShape.InitComponents();
        }

        //called when extruding a sketch shape
        public bool SaveExtrudeShapeInfo(float extrudedHeight)
        {
            // Uses exact float equality and writes only on change; the return value tells the
            // caller whether anything changed.
            bool valueChanged = (dataModelShape.modelBase.extrudedHeight != extrudedHeight);
            if (valueChanged)
            {
                dataModelShape.modelBase.extrudedHeight = extrudedHeight;
            }

            return valueChanged;
        }

        // Called when move or rotate the object, enable the undo behaviour.
        public void SaveTransformChanges(UndoRedoType changeType)
        {
            // Compares the live transform with the data model at time 0; the rotation comes from
            // the first keyframe's snap rotation.
            Vector3 currentPosition = dataModelShape.GetPosition(0);
            Vector3 currentRotation = new Vector3(dataModelShape.modelBase.keyframes[0].snapRotationX, dataModelShape.modelBase.keyframes[0].snapRotationY, dataModelShape.modelBase.keyframes[0].snapRotationZ);
            Vector3 currentScale = dataModelShape.GetScale(0);
            // Thresholds apply to the vector length of the difference. A move of (0.0005, 0, 0)
            // counts as no change, and nothing is recorded or written.
            float difPrecision = 0.001f;

            float dp = (this.transform.position - currentPosition).magnitude;
            float dr = (this.transform.rotation.eulerAngles - currentRotation).magnitude;
            float ds = (this.transform.localScale - currentScale).magnitude;

            // Skip per-shape undo if this shape is part of a group (group undo was already recorded)
            bool skipIndividualUndo = ShouldSkipGroupUndo();
            // The group list is built only when this call will record undo.
            var groupedShapes = skipIndividualUndo ? null : GetGroupedShapesForUndo();

            switch (changeType)
            {
                case UndoRedoType.Move:
                    if (dp > difPrecision)
                    {
                        if (!skipIndividualUndo)
                        {
                            // Undo is recorded before the data model is updated.
                            DrawingManager.SketchDesignDataHandler.RecordUndoAction(groupedShapes, UndoRedoType.Move);
                        }
                        Move(this.transform.position - currentPosition, 0, true, true);
                    }
                    break;

                case UndoRedoType.Rotate:
                    if (dr > difPrecision)
                    {
                        if (!skipIndividualUndo)
                        {
                            DrawingManager.SketchDesignDataHandler.RecordUndoAction(groupedShapes, changeType);
                        }
                        // Rotation is written first, then any position change made while rotating
                        // is synced.
                        Rotate3DTo(this.transform.rotation);
                        Move(this.transform.position - currentPosition, 0, true, true);
                    }
                    break;

                case UndoRedoType.Scale:
                    if (ds > difPrecision)
                    {
                        if (!skipIndividualUndo)
                        {
                            DrawingManager.SketchDesignDataHandler.RecordUndoAction(groupedShapes, UndoRedoType.Scale);
                        }
                        var newScale = this.transform.localScale;
                        // The transform's local scale is stored as the new scale, then position is
                        // synced, since scaling can move the object.
                        Scale(this.transform.position, newScale, false, 0f);
                        Move(this.transform.position - currentPosition, 0, true, true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns group shapes if this shape is grouped, otherwise just this shape.
        /// </summary>
        private List<GameObject> GetGroupedShapesForUndo()
        {
            // Returns only this shape when there is no ParentSolidShape, no group UID, or a group
            // of one. Group members without a LocalSketchViewShape are left out.
            if (ParentSolidShape != null)
            {
                string groupUID = dataModelShape.modelBase.groupUID;
                if (!string.IsNullOrEmpty(groupUID))
                {
                    var shapesInGroup = SketchGroupHelper.GetAllShapesInGroup(groupUID);
                    if (shapesInGroup.Count > 1)
                    {
                        var gameObjects = new List<GameObject>();
                        foreach (var solidShape in shapesInGroup)
                        {
                            if (solidShape.LocalSketchViewShape != null)
                            {
                                gameObjects.Add(solidShape.LocalSketchViewShape.gameObject);
                            }
                        }
                        return gameObjects;
                    }
                }
            }
            return new List<GameObject>() { this.gameObject };
        }

        /// <summary>
        /// Returns true if this is a grouped shape and a group undo was already recorded this frame.
        /// </summary>
        private bool ShouldSkipGroupUndo()
        {
            string groupUID = dataModelShape.modelBase.groupUID;
            // Ungrouped shapes never skip, so each records its own undo.
            if (string.IsNullOrEmpty(groupUID)) return false;

            // If a group undo was recorded this frame for the same group, skip individual undo
            if (_lastGroupUndoFrame == Time.frameCount && _lastGroupUndoUID == groupUID)
            {
                return true;
            }

            // This is the first shape of this group this frame — record the group undo
            _lastGroupUndoFrame = Time.frameCount;
            _lastGroupUndoUID = groupUID;
            return false;
        }
    }
}
