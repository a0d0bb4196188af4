/*
 * Lets the user pick a face of a solid shape's ProBuilder mesh under the mouse and drag it along
 * the face normal. When a shape that is marked as extruded is selected, the selection listener
 * enables its ProBuilder mesh. While no drag is active, Update re-picks the face under the cursor,
 * and mouse down, hold and release begin, update and end a drag. A drag snapshots the face's
 * vertices and measures the cursor along a fixed ray from the face centre. Each frame it moves
 * those vertices by that distance, then rebuilds the mesh and its collider, while onPostRender
 * draws the highlighted face and the drag line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Custom.Tool;
using Linefy;
using CyneRa.Common;
using Sketch.Components;
using Sketch.Components.UI;
using Sketch.MeshEditor;
using Sketch.UI;
using Sketch.UI.ContextWheel;
using SmartLocalization;
using UnityEngine;
using UnityEngine.ProBuilder;
using UnityEngine.Rendering;
using Utility = Sketch.MeshEditor.Utility;
using Math = UnityEngine.ProBuilder.Math;

namespace Sketch.Core.FSM
{
    /// <summary>
    /// This state allow choose Front face of PROBUILDER Mesh and extrude it
    /// </summary>
    [Obsolete("Currently in development and not in use or live version")]
    public class SketchDrawingState_FaceExtrude : SketchDrawingState_3DBaseState
    {
        /// <summary>
        /// Shape whose ProBuilder mesh is enabled for editing; only the selection listener sets it,
        /// and the drag methods do nothing while it is null.
        /// </summary>
        private SolidShape _solidShape;

        public float extrudeHeight = 1;

        public Vector3 previousMousePosition = Vector3.zero;

        /// <summary>
        /// Face from the latest pick; it is re-picked only outside a drag, so the dragged face
        /// stays fixed while the cursor moves off it.
        /// </summary>
        private MeshAndFace _selection;
        /// <summary>
        /// Holds the active flag, the world-space constraint ray, the vertex snapshot and the
        /// distance measured at press time for the current drag.
        /// </summary>
        private DragState _dragState = new DragState();

        public SketchDrawingState_FaceExtrude(SketchStateType _nextState) : base(_nextState)
        {
            StateType = SketchStateType.FaceExtrude;
        }

        public override void Enter()
        {
            base.Enter();
            // Hovering is switched off for the whole state and restored in Exit.
            SketchSolidInteractable.AllowHovering = false;
            // Add listeners
            VisualEntity.OnSelectionChanged -= OnShapeSelectedListener;
            VisualEntity.OnSelectionChanged += OnShapeSelectedListener;
            Camera.onPostRender -= DrawSelection;
            Camera.onPostRender += DrawSelection;
        }

        public override void Exit()
        {
            SketchSolidInteractable.AllowHovering = true;
            // Disables the edited shape's ProBuilder mesh and hides the dimension and arrow UI
            // before the listeners are removed.
            ResetSelection();
            VisualEntity.OnSelectionChanged -= OnShapeSelectedListener;
            Camera.onPostRender -= DrawSelection;
            base.Exit();
        }

        public override void ResetStateVariables()
        {
            base.ResetStateVariables();

            ResetSelection();

            // An empty selection has a null mesh, which makes the arrow drawing and the drag
            // methods return early.
            _selection = new MeshAndFace();
            _dragState.active = false;
        }

        public override void Update()
        {
            base.Update();

            // With the pointer over UI, the whole frame is skipped: no picking, no drag input and
            // no arrow.
            if (UICanvasHelper.IsPointerOnUI("UI")) return;

            // Escape is ignored while a popup shows; on the frame it resets, face picking is
            // skipped but drag input still runs.
            if (!PopupGenerator.IsPopupDisplaying && Input.GetKeyDown(KeyCode.Escape))
            {
                ResetSelection();
            }
            else if (_dragState.active == false)
            {
                UpdateFaceSelection();
            }
            HandleProBuilderInput();

            DrawDragDirectionArrow();
        }

        private void DrawDragDirectionArrow()
        {
            if (_selection.mesh == null) return;
            var meshTransform = _selection.mesh.transform;

            // The arrow centre is the mean of the face's local vertex positions, moved to world
            // space, and it points along the face normal.
            var arrowCenter = meshTransform.TransformPoint(Math.Average(_selection.mesh.positions, _selection.face.indexes));
            Vector3 arrowNormal = meshTransform.TransformDirection(Math.Normal(_selection.mesh, _selection.face));
            Vector3 arrowPoint = arrowCenter;
            Vector3 directionNormal = arrowNormal;

            // The arrow spans 0.4 units on each side of the centre, so it is 0.8 units long.
            Vector3 startPoint = arrowPoint - (directionNormal * .4f);
            Vector3 endPoint = arrowPoint + (directionNormal * .4f);
            var dimensionArrowPolyline = new Polyline();
            dimensionArrowPolyline.widthMultiplier = 3;
            dimensionArrowPolyline.widthMode = WidthMode.WorldspaceBillboard;
            dimensionArrowPolyline.texture = SketchDrawingResourceManager.ArrowTexture;
            // Each endpoint is pulled one world unit toward the camera, so the arrow is drawn in
            // front of the face it sits on.
            var camDir = SketchCameraManager.Instance.StereoCamera.transform.position - startPoint;
            dimensionArrowPolyline.AddVertex(new PolylineVertex(startPoint + camDir.normalized, Color.white, 20f));
            camDir = SketchCameraManager.Instance.StereoCamera.transform.position - endPoint;
            dimensionArrowPolyline.AddVertex(new PolylineVertex(endPoint + camDir.normalized, Color.white, 20f));
            // Offsets 1 at the start and 0 at the end run the texture along the line, so the arrow
            // image follows the normal's direction.
            dimensionArrowPolyline.SetTextureOffset(0, 1f);
            dimensionArrowPolyline.SetTextureOffset(1, 0f);
            dimensionArrowPolyline.Draw(Matrix4x4.identity, SketchCameraManager.Instance.StereoCamera,
                LayerMask.NameToLayer("3DScene"));
            // A new polyline is built every frame, so each one is freed a frame later by the
            // coroutine.
            GraphDimensionManager.Instance.StartCoroutine(GraphDimensionManager.FreeLinefyLineOneFrameLaterCoroutine(dimensionArrowPolyline));
        }

        void DrawSelection(Camera cam)
        {
            // onPostRender fires for every camera; only the stereo camera draws the highlight.
            if (cam != SketchCameraManager.Instance.StereoCamera) return;

            Handles.Draw(_selection.mesh, _selection.face, Color.cyan);

            // The constraint line appears only while dragging, reaching from 100 units behind the
            // face centre to 1000 units ahead.
            if (_dragState.active == false) return;

            var o = _dragState.constraint.origin;
            var d = _dragState.constraint.direction;
            Handles.DrawLine(_selection.mesh, o - d * 100, o + d * 1000, Color.green, CompareFunction.LessEqual);
        }

        void ResetSelection()
        {
            ReleaseSolidShape(_solidShape);
            _solidShape = null;
            PolytopeShape.Deselect();
            VisualDimensionsManager.Instance.HideDimensions();
            SketchDrawingResourceManager.DraggableArrow.gameObject.SetActive(false);
        }

        void HandleProBuilderInput()
        {
            // A press is checked first, so the frame that starts a drag never also updates it;
            // BeginFaceDrag itself ignores presses with no shape or face.
            if (Input.GetMouseButtonDown(0))
            {
                BeginFaceDrag();
            }
            else if (_dragState.active && Input.GetMouseButtonUp(0))
            {
                EndFaceDrag();
            }
            else if (_dragState.active && Input.GetMouseButton(0))
            {
                UpdateFaceDrag();
            }
        }

        void UpdateFaceSelection()
        {
            Vector3 hitpoint = Vector3.zero;
            _selection = Utility.PickFace(SketchCameraManager.Instance.StereoCamera, Input.mousePosition, out hitpoint);
        }

        private void BeginFaceDrag()
        {
            // Needs an editable shape, no drag in progress and a picked face.
            if (!_solidShape || _dragState.active || _selection.mesh == null || _selection.face == null)
                return;

            _dragState.active = true;

            var t = _selection.mesh.transform;
            var worldCenterOfMass = t.TransformPoint(Math.Average(_selection.mesh.positions, _selection.face.indexes));
            var worldDirection = t.TransformDirection(Math.Normal(_selection.mesh, _selection.face));

            // Drag distance is measured along this fixed ray for the whole drag, even as the face
            // moves away from it.
            _dragState.constraint = new Ray(worldCenterOfMass, worldDirection);

            // Snapshots the face's distinct vertex indices and their positions; UpdateFaceDrag
            // offsets from these, so movement does not build up from frame to frame.
            _dragState.meshState =
                new MeshState(_selection.mesh, _selection.face.distinctIndexes);
            // Storing the press distance keeps the face from jumping to the cursor. For example,
            // 0.3 at press and 0.8 later moves the face 0.5.
            _dragState.offset = GetDragDistance();
        }

        void EndFaceDrag()
        {
            // Cleared before the checks, so a drag still ends if the shape was deselected
            // mid-drag.
            _dragState.active = false;
            if (!_solidShape || _selection.mesh == null || _selection.face == null)
                return;
        }

        void UpdateFaceDrag()
        {
            if (!_solidShape || !_dragState.active || _selection.mesh == null || _selection.face == null)
                return;

            float dragDistance = GetDragDistance() - _dragState.offset;
            var pb = _selection.mesh;
            var indices = _dragState.meshState.indices;

            var verts = pb.GetVertices(null).Select(x => x.position).ToList();
            var wsOrigins = _dragState.meshState.origins;
            // The constraint direction is in world space, but ProBuilder positions are local, so
            // it is converted into the mesh's space.
            var dragDirection = pb.transform.InverseTransformDirection(_dragState.constraint.direction);

            // Each snapshot vertex is set to its stored position plus the drag; a drag of 0.5
            // moves every face vertex 0.5 local units along the normal.
            for (int i = 0, c = indices.Count; i < c; i++)
                verts[indices[i]] = wsOrigins[i] + dragDirection * dragDistance;

            try
            {
                // ToMesh rebuilds the Unity mesh from the new positions and Refresh updates its
                // derived data; a failure is only logged, and the collider is still rebuilt.
                pb.positions = verts;
                pb.ToMesh();
                pb.Refresh();
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }

            UpdateInteractableMeshCollider(pb);
        }

        /// <summary>
        /// Copies the ProBuilder vertex positions into a new Mesh and joins every face's triangle
        /// indices, in face order, into one submesh for the shape's collider.
        /// </summary>
        public static void UpdateInteractableMeshCollider(SolidShape targetShape)
        {
            var tempMesh = new Mesh();
            tempMesh.SetVertices(targetShape.AttachedProBuilderMesh.GetVertices()
                .Select(o => new Vector3() {x = o.position.x, y = o.position.y, z = o.position.z}).ToList());
            var tris = new List<int>();
            targetShape.AttachedProBuilderMesh.faces.ToList().ForEach(o => { tris.AddRange(o.indexes); });

            tempMesh.SetIndices(tris, MeshTopology.Triangles, 0);
            tempMesh.RecalculateBounds();
            tempMesh.RecalculateNormals();
            targetShape.RebuildMeshCollider(tempMesh);
        }

        /// <summary>
        /// Same rebuild, but the SolidShape is read from the parent of the mesh's GameObject, so
        /// that parent must exist and carry one.
        /// </summary>
        public void UpdateInteractableMeshCollider(ProBuilderMesh tempPBmesh)
        {
            var tempMesh = new Mesh();
            tempMesh.SetVertices(tempPBmesh.GetVertices()
                .Select(o => new Vector3() {x = o.position.x, y = o.position.y, z = o.position.z}).ToList());
            var tris = new List<int>();
            tempPBmesh.faces.ToList().ForEach(o => { tris.AddRange(o.indexes); });


            tempMesh.SetIndices(tris, MeshTopology.Triangles, 0);
            tempMesh.RecalculateBounds();
            tempMesh.RecalculateNormals();

            tempPBmesh.gameObject.transform.parent.GetComponent<SolidShape>()
                .RebuildMeshCollider(tempMesh);
        }

        float GetDragDistance()
        {
            var constraint = _dragState.constraint;
            var cameraRay = SketchCameraManager.Instance.StereoCamera.ScreenPointToRay(Input.mousePosition);
            // Finds the point on the constraint ray nearest the mouse's camera ray. The
            // dot-product sign makes points behind the face centre negative, so 0.7 units behind
            // gives -0.7.
            var pointProjectedOntoCameraRay = Math.GetNearestPointRayRay(constraint, cameraRay);
            float cameraDirectionSign =
                System.Math.Sign(Vector3.Dot(pointProjectedOntoCameraRay - constraint.origin, constraint.direction));
            var distance = Vector3.Distance(constraint.origin, pointProjectedOntoCameraRay);
            return distance * cameraDirectionSign;
        }

        void ReleaseSolidShape(SolidShape targetSolidShape)
        {
            // A null shape is ignored, and the mesh is toggled off only when it is present and
            // enabled.
            if (targetSolidShape == null) return;
            if (targetSolidShape.AttachedProBuilderMesh != null && targetSolidShape.AttachedProBuilderMesh.enabled)
            {
                targetSolidShape.ToggleProBuilderMesh(false);
            }
        }

        #region Probuilder state

        public void OnShapeSelectedListener(VisualEntity targetShape, bool isSelected)
        {
            // Only selecting a SolidShape keeps editing; any deselection, or any other entity,
            // releases the current shape.
            if (targetShape != null && targetShape is SolidShape && isSelected)
            {
                _solidShape = targetShape as SolidShape;
                // A shape not marked as extruded gets an info popup and is released at once, so no
                // drag can start on it.
                if (!_solidShape.IsExtrudedShape)
                {
                    SketchDrawingResourceManager.DraggableArrow.gameObject.SetActive(false);
                    SketchMessageInfoContainer popup = new SketchMessageInfoContainer();
                    popup.TitleTextLocalised = LanguageManager.Instance.GetTextValue("LabelInfo");
                    popup.BodyTextLocalised =
                        LanguageManager.Instance.GetTextValue("PopupLabelResultShape2");
                    PopupGenerator.QueuePopupWithData("SketchMessagePopup", popup, 0);
                    // Disable probuilder
                    ReleaseSolidShape(_solidShape);
                    _solidShape = null;
                }
                else if (_solidShape.AttachedProBuilderMesh == null || (_solidShape.AttachedProBuilderMesh != null &&
                                                                        !_solidShape.AttachedProBuilderMesh
                                                                            .enabled))
                {
                    _solidShape.ToggleProBuilderMesh(true);
                }
            }
            else
            {
                ReleaseSolidShape(_solidShape);
                _solidShape = null;
            }
        }

        #endregion
    }
}
