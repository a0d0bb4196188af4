/*
 * Lets the user edit one closed spline shape at runtime and turn it into a mesh record. In edit
 * mode, tapping selects the nearest point or handle, dragging moves it, tapping empty canvas
 * inserts a point on the nearest segment, and Delete removes the selected point. In draw mode, a
 * freehand stroke is sampled, closed, replaced by its convex hull if it crosses itself, and
 * rebuilt as a new spline. Selection state (index, control type, selected object) and four lists
 * of handle objects, kept in the same order as the spline points, are shared by every input path.
 * Awake runs Init before anything else; Reset must run before CreateMeshObject, because it creates
 * the record that method fills and then clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ImageExtrudeWrapper;
using System.Linq;
using CyneRa.Geometry3Sharp;
using SmartLocalization;

namespace CyneRa.Legacy
{
    public class RuntimeEditor : MonoBehaviour
    {
        /// <summary>
        /// Which part of a spline point is selected: the point itself, its in or out control
        /// handle, or nothing.
        /// </summary>
        enum ControlType { Point, InCtrl, OutCtrl, NotSelected };

        /// <summary>
        /// Index of the selected spline point, shared by all four handle lists; -1 when nothing is
        /// selected.
        /// </summary>
        int activeControlPointIndex = -1;
        ControlType activeControlType = ControlType.NotSelected;

        /// <summary>
        /// Handle object under selection, whichever of the three kinds; Update treats null as "the
        /// tap hit nothing", which is what lets a tap insert a new point.
        /// </summary>
        RageSpline activeControl = null;

        /// <summary>
        /// The same RageSpline component as rageWhat, reached through the IRageSpline interface;
        /// Init fills both from one GetComponent lookup.
        /// </summary>
        IRageSpline rageSpline = null;

        /// <summary>
        /// Serves two roles: the vertex count given to the spline mesh, and the limit on extra
        /// samples in a freehand stroke.
        /// </summary>
        int amountOfDetail = 360;
        public Color lineColour = Color.white;

        public Color selectedColor = new Color(1.0f, 1.0f, 0.4f);
        public Color unSelectedColor = new Color(1.0f, 1.0f, 1.0f);
        public GameObject controlPointPrefab;
        public GameObject handleControlPointPrefab;
        public GameObject handleLinePrefab;

        /// <summary>
        /// Squared world distance within which a tap selects a handle; SetThresholds recomputes it
        /// from the camera before each selection check.
        /// </summary>
        float maxSelectionRangeSqr = 0.0f;

        /// <summary>
        /// Public field only; CreateMeshObject returns its bounds through an out parameter of the
        /// same name and leaves this field unchanged.
        /// </summary>
        public Bounds shapeBounds;

        /// <summary>
        /// Singleton reference set in Awake; if several instances exist, the last one to wake wins.
        /// </summary>
        public static RuntimeEditor Instance;

        public Camera creatorCamera;

        private DataModelMesh thisMesh;

        /// <summary>
        /// Working mesh lists that Initialize rebuilds from the current points and AddNode extends
        /// by one vertex and triangle per inserted point.
        /// </summary>
        List<int> triangles;
        List<Vector3> vertices;
        List<Vector2> uv;
        /// <summary>
        /// Triangle count: the number of triangle indices divided by three.
        /// </summary>
        int moreTriangle;
        /// <summary>
        /// Starts as a copy of the spline mesh's triangle indices; AddNewPoint rebuilds it with one
        /// entry per spline point.
        /// </summary>
        int[] triangleArray;

        private bool isFilled = true;

        /// <summary>
        /// Distance from the last tap to each segment, filled by FindNearestLineSegment; entry i is
        /// the segment from point i to the next point, and the last entry wraps to point 0.
        /// </summary>
        float[] minDistance;

        /// <summary>
        /// Set by FindNearestLineSegment; when true, AddNewPoint returns before editing the spline
        /// and Update skips creating handles.
        /// </summary>
        bool isSwap = false;

        public GameObject grid;

        /// <summary>
        /// Parent of every handle object; FinishDrawingShape destroys all of its children, so only
        /// handle objects belong under it.
        /// </summary>
        public Transform mainAnchor;

        private RageSpline rageWhat;

        /// <summary>
        /// Four parallel lists: entry i of each belongs to spline point i. RefreshControl and
        /// SelectNearestItem index all four with the same i, so each must hold at least as many
        /// entries as the spline has points.
        /// </summary>
        private List<RageSpline> controlPoints;
        private List<RageSpline> inControlPoints;
        private List<RageSpline> outControlPoints;
        private List<RageSpline> handleLines;

        /// <summary>
        /// Snapshot of the spline as it was at Init; Reset restores a clone of it when no mesh data
        /// is given.
        /// </summary>
        private RageCurve defaultSpline = null;

        /// <summary>
        /// Fixed at 1 by SetThresholds; SnapToGrid multiplies it by the editor's grid size to get
        /// the cell size in world units.
        /// </summary>
        float gridSize10InWorldSpace = -1f;

        Vector3 gridCenterInWorldSpace = Vector3.zero;

        /// <summary>
        /// The singleton is set before Init so other components can reach it once Init has
        /// finished.
        /// </summary>
        void Awake()
        {
            Instance = this;
            Init();
        }

        /// <summary>
        /// The null check makes repeat calls do nothing. The default spline is cloned here, before
        /// any edit, so Reset can restore the untouched shape later.
        /// </summary>
        public void Init()
        {
            if (rageSpline == null)
            {
                rageSpline = GetComponent(typeof(RageSpline)) as IRageSpline;
                rageWhat = GetComponent<RageSpline>();
                defaultSpline = rageWhat.spline.Clone() as RageCurve;

                SetThresholds();
            }
        }

        /// <summary>
        /// Selection radius: the world distance between screen points (0,0) and (5% of screen
        /// height, 0), squared. For example, a 1000-pixel-high screen gives 50 pixels; if those
        /// span 0.5 world units, the limit is 0.25.
        /// </summary>
        public void SetThresholds()
        {
            Vector3 zeroWorldCoordinates = creatorCamera.ScreenToWorldPoint(Vector2.zero);
            Vector3 oneTenthWidthWorldCoordinates = creatorCamera.ScreenToWorldPoint(new Vector2(Screen.height * .05f, 0f));
            maxSelectionRangeSqr = (zeroWorldCoordinates - oneTenthWidthWorldCoordinates).sqrMagnitude;

            gridSize10InWorldSpace = 1f;

            // The Vector2 cast drops z, so the grid centre and every point snapped to it lie at z
            // 0.
            gridCenterInWorldSpace = (Vector2)grid.transform.position;
        }

        /// <summary>
        /// Returns null until Init has found the component.
        /// </summary>
        public RageCurve GetRageCurve()
        {
            if (rageWhat != null)
            {
                return rageWhat.spline;
            }

            return null;
        }

        public int GetActiveControlIndex()
        {
            return activeControlPointIndex;
        }

        public int GetAmountOfDetail()
        {
            return amountOfDetail;
        }

        public int GetPointCount()
        {
            return rageSpline.GetPointCount();
        }

        /// <summary>
        /// Returns the vertex count actually in effect. With a refresh, the spline may not accept
        /// the requested count, so the value is read back. If it stayed the same, the undo entry
        /// pushed at the start is removed again. Example: current 360, request 400, spline keeps
        /// 360, so the undo entry is added and then removed, and 360 is returned.
        /// </summary>
        public int SetAmountOfDetail(int nAmount, bool bRefreshSpline, bool bCreateUndoState)
        {
            if (bCreateUndoState && amountOfDetail != nAmount)
            {
                ShapeEditor.Instance.AddToUndo(EnuShapeEditorUndoRedoType.VertexCountChange);
            }

            // Kept so the check below can tell whether the spline really changed.
            var oldVertexCount = amountOfDetail;

            amountOfDetail = nAmount;

            if (bRefreshSpline)
            {
                rageSpline.SetVertexCount(amountOfDetail);
                amountOfDetail = rageSpline.GetVertexCount();
            }

            if (bCreateUndoState && oldVertexCount != nAmount && oldVertexCount == amountOfDetail)
            {
                ShapeEditor.Instance.RemoveFromUndo();
            }

            return amountOfDetail;
        }

        /// <summary>
        /// Loads a shape into the editor: the given mesh data, or the default spline when none is
        /// given. It sets the fill, and when exactly one shape is selected it centres and rescales
        /// the spline to match that shape. It then starts a fresh mesh record under sMeshId and
        /// rebuilds all handles through Initialize. An empty sMeshId makes CreateMeshObject treat
        /// the record as a new mesh.
        /// </summary>
        public void Reset(DataModelMesh meshData = null, string sMeshId = "")
        {
            this.creatorCamera.transform.localPosition = Vector3.zero;

            // While a freehand drawing is pending, the spline and its handles stay hidden so only
            // the stroke shows.
            rageWhat.Visible = !ShapeEditor.Instance.drawShape;
            mainAnchor.gameObject.SetActive(!ShapeEditor.Instance.drawShape);

            if (meshData == null)
            {
                rageWhat.spline = defaultSpline.Clone() as RageCurve;
                isFilled = true;
            }
            else
            {
                isFilled = meshData.isFilled;
                // RageCurve takes one float per point; every point gets 1 here, the same value
                // FinishDrawingShape uses.
                float[] defaultValues = new float[meshData.points.Length];

                for (int i = 0; i < meshData.points.Length; ++i) defaultValues[i] = 1f;
                // meshData.controls holds in/out pairs at 2i and 2i+1, the layout CreateMeshObject
                // writes.
                rageWhat.spline = new RageCurve(meshData.points, meshData.controls, meshData.natural, defaultValues);
            }

            SetShapeFill(isFilled, false);

            rageSpline.RefreshMesh();

            if (ShapeManager.Instance.selectedShapes.Count == 1)
            {

                //Centering Selected item in Editor Screen
                GetComponent<MeshFilter>().sharedMesh.RecalculateBounds();
                // The bounds are recalculated first so the renderer bounds reflect the mesh just
                // refreshed above.
                Bounds editorbounds = GetComponent<Renderer>().bounds;
                // Shifts the editor object in x and y so its bounds centre lands on the selected
                // shape's position; z is left alone.
                Vector3 positionOffset = ShapeManager.Instance.selectedShapes[0].transform.position - editorbounds.center;
                ShapeEditor.Instance.meshCreator.transform.position += new Vector3(positionOffset.x, positionOffset.y, 0f);

                Bounds selectedShape = ShapeManager.Instance.selectedShapes[0].GetComponent<ViewShape>().GetBound(false);
                // Ratio of the editor shape's width to the selected shape's width. Example: editor
                // width 4, selected width 2 gives 2, so the spline is halved below. A zero editor
                // width would divide everything by zero, so it falls back to 1.
                float imageScale = editorbounds.size.x / selectedShape.size.x;
                if (imageScale == 0)
                {
                    imageScale = 1f;
                }
                Vector3[] points = new Vector3[rageSpline.GetPointCount()];
                Vector3[] inControls = new Vector3[points.Length];
                Vector3[] outControls = new Vector3[points.Length];
                Vector3 centroid = Vector3.zero;
                for (int i = 0; i < points.Length; i++)
                {
                    points[i] = rageSpline.GetPositionWorldSpace(i);
                    outControls[i] = rageSpline.GetOutControlPositionWorldSpace(i);
                    inControls[i] = rageSpline.GetInControlPositionWorldSpace(i);
                    centroid += points[i];
                }

                // Centroid of the point positions, used as the fixed centre of the scaling.
                centroid /= points.Length;

                for (int i = 0; i < points.Length; i++)
                {
                    Vector3 point = points[i];
                    // Each handle's offset from its point is measured and scaled before the point
                    // moves, so the handles keep their direction relative to the moved point.
                    // Example with scale 2: a point 3 units right of the centroid moves to 1.5,
                    // and a handle 1 unit from it ends up 0.5 away.
                    Vector3 inC = (point - inControls[i]) / imageScale;
                    Vector3 outC = (point - outControls[i]) / imageScale;
                    point = centroid + (point - centroid) / imageScale;

                    rageSpline.SetPointWorldSpace(i, point);
                    rageSpline.SetInControlPositionWorldSpace(i, point - inC);
                    rageSpline.SetOutControlPositionWorldSpace(i, point - outC);

                }



                rageSpline.RefreshMesh();
            }

            // New record for CreateMeshObject; isOnServer false and the given id (possibly empty)
            // are all it starts with.
            thisMesh = new DataModelMesh();
            thisMesh.isOnServer = false;
            thisMesh.uniqueID = sMeshId;

            // Keeps a copy of the triangle indices and their count before the handles are rebuilt.
            moreTriangle = rageWhat.rageMeshTris.Length / 3;
            triangleArray = new int[rageWhat.rageMeshTris.Length];
            for (int i = 0; i < rageWhat.rageMeshTris.Length; i++)
            {
                triangleArray[i] = rageWhat.rageMeshTris[i];
            }

            rageWhat.ClearPoints();
            rageWhat.AddPoint(0, Vector3.zero, Vector3.zero);
            rageWhat.AddPoint(1, Vector3.one, Vector3.one);
            Initialize();
        }

        /// <summary>
        /// Null-safe entry point for other components; does nothing before Init.
        /// </summary>
        public void RefreshMesh()
        {
            if (rageSpline != null)
            {
                rageSpline.RefreshMesh();
            }
        }

        /// <summary>
        /// Copies the first point-count entries of the working vertex list, and the whole triangle
        /// list, into the mesh record, with every UV at (0,0). The vertices list must hold at least
        /// point-count entries, and triangles.Count must not exceed moreTriangle * 3.
        /// </summary>
        private void InitMeshVariables()
        {
            thisMesh.isBaseDataLoaded = true;
            thisMesh.vertices = new Vector3[rageSpline.GetPointCount()];
            thisMesh.triangles = new int[moreTriangle * 3];
            thisMesh.uv = new Vector2[rageSpline.GetPointCount()];

            for (int i = 0; i < rageSpline.GetPointCount(); i++)
            {
                thisMesh.vertices[i] = vertices[i];
                thisMesh.uv[i] = new Vector2(0, 0);
            }

            for (int i = 0; i < triangles.Count; i++)
            {
                thisMesh.triangles[i] = triangles[i];
            }
        }

        /// <summary>
        /// Adds one triangle made of the segment's two end indices, in reverse order, and the
        /// newest point's index. The point itself goes into the vertex list with a zero UV.
        /// </summary>
        void AddNode(int[] tri, Vector3 point)
        {
            triangles.Add(tri[1]);
            triangles.Add(tri[0]);
            triangles.Add(rageSpline.GetPointCount() - 1);
            vertices.Add(point);
            uv.Add(new Vector2(0, 0));
            moreTriangle++;

        }

        /// <summary>
        /// Rebuilds the working lists from the current points, sets the spline's vertex count, then
        /// creates and positions a full set of handle objects. The handle lists are replaced, not
        /// cleared, so callers first destroy the old handles: DeleteActiveControl through CleanUp,
        /// and FinishDrawingShape by destroying mainAnchor's children.
        /// </summary>
        void Initialize()
        {
            triangles = new List<int>();
            vertices = new List<Vector3>();
            uv = new List<Vector2>();

            for (int i = 0; i < rageSpline.GetPointCount(); i++)
            {
                triangles.Add(i);
                vertices.Add(rageSpline.GetPositionWorldSpace(i));
                uv.Add(new Vector2(0, 0));
            }

            // True only if every point has zero in and out controls.
            var isDefaultData = true;

            for (var index = 0; index < rageWhat.spline.points.Length; index++)
            {
                var point = rageWhat.spline.points[index];

                if (point.inCtrl != Vector3.zero || point.outCtrl != Vector3.zero)
                {
                    isDefaultData = false;
                }
            }

            // Such data gets one vertex per point; any curved control gives the full detail count.
            // UpdateActiveControlPosition restores the detail count once a handle is dragged.
            rageSpline.SetVertexCount(isDefaultData == true && rageSpline != null ? rageSpline.GetPointCount() : amountOfDetail);

            controlPoints = new List<RageSpline>();
            inControlPoints = new List<RageSpline>();
            outControlPoints = new List<RageSpline>();
            handleLines = new List<RageSpline>();

            for (int i = 0; i < rageSpline.GetPointCount(); i++)
            {
                CreateControl(i);
            }
            RefreshEditorGUI();
        }

        /// <summary>
        /// Visibility of the main spline; Reset and drawing mode turn it off while a stroke is
        /// being drawn.
        /// </summary>
        public bool IsVisible()
        {
            return rageWhat.Visible;
        }

        /// <summary>
        /// Decides whether a tap should be ignored by AddNewPoint. The loop takes the minimum
        /// distance (stored in max). The tap is rejected if that minimum squared exceeds twice the
        /// selection range squared, roughly 1.41 times the selection radius. Example: range squared
        /// 0.25, nearest 0.8, 0.64 &gt; 0.5, rejected. It is also rejected if the closing segment's
        /// distance exactly equals any other segment's. Needs at least one value and one per point.
        /// </summary>
        bool IsStrange(float[] strangeValues)
        {
            int count = rageSpline.GetPointCount();
            float max = strangeValues[0];
            for (int k = 0; k < strangeValues.Length; k++)
            {
                max = Mathf.Min(max, strangeValues[k]);
            }
            if (max * max > 2f * maxSelectionRangeSqr)
            {
                return true;
            }
            for (int k = 0; k < count - 1; k++)
            {
                if (strangeValues[count - 1] == strangeValues[k])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the four handle objects for point index: the point dot, the in and out handles,
        /// and the line joining them, all under mainAnchor. Each Add is followed by a lookup at
        /// [index], so index must equal each list's current Count when called. The local z values
        /// (-0.8 dot, -1 handles, -0.5 line) are the depths RefreshControl keeps.
        /// </summary>
        public void CreateControl(int index)
        {
            //Sets the starting scale for all Control Points
            Vector3 newScale = new Vector3(3.0f * creatorCamera.orthographicSize, 3.0f * creatorCamera.orthographicSize, 1);

            // These sizes only last until the next frame; LateUpdate recomputes every handle's
            // scale and widths from the camera while the spline is visible.
            float scaleMultiplierLineWidth = (0.6f) * creatorCamera.orthographicSize;
            float scaleMultiplierAntialiasingWidth = (0.002f) * creatorCamera.orthographicSize;

            //Creation of main Control Points
            GameObject newControlPoint = Instantiate(controlPointPrefab, rageSpline.GetPositionWorldSpace(index), Quaternion.identity);
            // The index is appended to the instance name so RemoveActiveControlAt can find the
            // object with GameObject.Find.
            newControlPoint.name += index.ToString();
            newControlPoint.transform.parent = mainAnchor;

            newControlPoint.transform.localScale = newScale;
            // Depth is set after parenting, so -0.8 is relative to mainAnchor.
            newControlPoint.transform.localPosition = new Vector3(newControlPoint.transform.localPosition.x, newControlPoint.transform.localPosition.y, -0.8f);

            controlPoints.Add(newControlPoint.GetComponent(typeof(RageSpline)) as RageSpline);
            controlPoints[index].SetFillColor1(unSelectedColor);
            controlPoints[index].SetAntialiasingWidth(scaleMultiplierAntialiasingWidth);
            controlPoints[index].RefreshMesh();


            //Creation of In Control Point
            GameObject newControlPointIn = Instantiate(handleControlPointPrefab, rageSpline.GetInControlPositionWorldSpace(index), Quaternion.identity);
            newControlPointIn.name = newControlPointIn.name + "In" + index.ToString();
            newControlPointIn.transform.parent = mainAnchor;

            newControlPointIn.transform.localScale = newScale;
            newControlPointIn.transform.localPosition = new Vector3(newControlPointIn.transform.localPosition.x, newControlPointIn.transform.localPosition.y, -1f);

            inControlPoints.Add(newControlPointIn.GetComponent(typeof(RageSpline)) as RageSpline);
            inControlPoints[index].SetFillColor1(unSelectedColor);
            inControlPoints[index].SetAntialiasingWidth(scaleMultiplierAntialiasingWidth);
            inControlPoints[index].RefreshMesh();


            //Creation of Out Control Point
            GameObject newControlPointOut = Instantiate(handleControlPointPrefab, rageSpline.GetOutControlPositionWorldSpace(index), Quaternion.identity);
            newControlPointOut.name = newControlPointOut.name + "Out" + index.ToString();
            newControlPointOut.transform.parent = mainAnchor;

            newControlPointOut.transform.localScale = newScale;
            newControlPointOut.transform.localPosition = new Vector3(newControlPointOut.transform.localPosition.x, newControlPointOut.transform.localPosition.y, -1f);

            outControlPoints.Add(newControlPointOut.GetComponent(typeof(RageSpline)) as RageSpline);
            outControlPoints[index].SetFillColor1(unSelectedColor);
            outControlPoints[index].SetAntialiasingWidth(scaleMultiplierAntialiasingWidth);
            outControlPoints[index].RefreshMesh();


            //Creation of Handle Lines
            GameObject newHandleLine = Instantiate(handleLinePrefab, rageSpline.GetPositionWorldSpace(index), Quaternion.identity);
            newHandleLine.name += index.ToString();
            newHandleLine.transform.parent = mainAnchor;

            newHandleLine.transform.localScale = Vector3.one;
            newHandleLine.transform.localPosition = new Vector3(newHandleLine.transform.localPosition.x, newHandleLine.transform.localPosition.y, -0.5f);

            handleLines.Add(newHandleLine.GetComponent(typeof(RageSpline)) as RageSpline);
            handleLines[index].SetOutlineWidth(scaleMultiplierLineWidth);
            handleLines[index].RefreshMesh();


            // The handles and their line are hidden when control points are switched off, or in
            // simple draw mode (draw button on, advanced options off).
            if (!ShapeEditor.Instance.showControlPoints || 
                (ShapePanelManager.Instance.drawButton.isSelected && !ShapeEditor.Instance.buttonAdvancedOptions.isSelected))
            {
                newControlPointIn.SetActive(false);
                newControlPointOut.SetActive(false);
                newHandleLine.SetActive(false);
            }

            // In simple draw mode even the point dot is hidden.
            if (ShapePanelManager.Instance.drawButton.isSelected && !ShapeEditor.Instance.buttonAdvancedOptions.isSelected)
            {
                newControlPoint.SetActive(false);
            }
        }

        public float lineWidth = 2f;
        /// <summary>
        /// Screen position from the last processed frame; edit mode only treats a drag as new
        /// movement when the mouse differs from this.
        /// </summary>
        Vector3 previousMousePosition = new Vector3(-1f, -1f, -1f);

        /// <summary>
        /// Squared screen distance in pixels: 25 means a freehand sample is taken only after the
        /// mouse moves more than 5 pixels.
        /// </summary>
        int minDragThresholdForLineSqr = 25;
        /// <summary>
        /// Squared pixels: a press becomes a drag once the mouse is more than 10 pixels from where
        /// it went down.
        /// </summary>
        const float maxDragThresholdForTapSqr = 100f;
        bool isDragging = false;
        Vector3 mouseDownLocation = Vector3.zero;

        //Freehand Drawing of Shapes (Keyboard pressing the key B)
        List<Vector3> linePoints;
        /// <summary>
        /// Freehand state: line renders the stroke. lineIndex counts accepted mouse moves after the
        /// first sample. isDrawing spans press to release. canDraw turns off once the sample limit
        /// is reached.
        /// </summary>
        DrawLine line = null;
        int lineIndex = 0;
        bool isDrawing = false;
        bool canDraw = false;


        /// <summary>
        /// Per-frame input handler with two modes. Freehand mode runs while drawShape is set, or in
        /// simple draw mode; otherwise the point editor runs. Each branch tests press-start,
        /// held-and-moving, and release in that order, so one frame takes at most one branch. All
        /// input is ignored while DesignManager locks drawing.
        /// </summary>
        void Update()
        {
            if (DesignManager.Instance != null && DesignManager.Instance.drawingLocked)
            {
                return;
            }

            Vector3 mousePos = DesktopInputManager.Instance.LastMousePosition;

            Vector3 mousePosition = mousePos;
            // Depth for ScreenToWorldPoint: the camera's distance to the plane halfway into the
            // extrusion in front of the base. Example: base z 10, extrude 2, camera z -10 gives
            // |10 - 1 + 10| = 19.
            mousePosition.z = Mathf.Abs(ReferenceManagerEditor.Instance.baseInnerRenderer.transform.position.z
                                        - ShapeManager.Instance.globalShapeExtrudeAmount * .5f
                                        - creatorCamera.transform.position.z);

            Vector3 worldMousePosition = creatorCamera.ScreenToWorldPoint(mousePosition);

            bool isMouseOverCanvas = false;
            if (ReferenceManagerSplash.Instance.editorShapesCamera.enabled)
            {
                Transform parentShape;
                Vector3 vecMouseCoords;

                // Only the true/false result is used; the out values are discarded.
                isMouseOverCanvas = ShapeManager.Instance.IsMouseOverCanvas(mousePos, out parentShape, out vecMouseCoords, false);
            }

            if (ShapeEditor.Instance.drawShape || (ShapePanelManager.Instance.drawButton.isSelected && !ShapeEditor.Instance.buttonAdvancedOptions.isSelected))
            {
                if (DesktopInputManager.Instance.isMouse1Down && !isDrawing && isMouseOverCanvas)
                {
                    isDrawing = true;

                    rageWhat.Visible = false;
                    mainAnchor.gameObject.SetActive(false);


                    // Capacity covers the first sample plus at most amountOfDetail more.
                    linePoints = new List<Vector3>(amountOfDetail + 1);
                    if (line == null)
                    {
                        GameObject lineHolder = new GameObject("line");
                        lineHolder.transform.parent = transform;
                        lineHolder.transform.position = Vector3.zero;
                        line = lineHolder.AddComponent<DrawLine>();
                    }
                    linePoints.Add(worldMousePosition);
                    lineIndex = 0;

                    canDraw = true;
                    previousMousePosition = mousePos;

                    PaintIn3D.P3dTriggerAudio.PlaySpraySounds();
                    return;
                }
                else if (canDraw && DesktopInputManager.Instance.isMouse1Down && (mousePos - previousMousePosition).sqrMagnitude > minDragThresholdForLineSqr)
                {
                    lineIndex++;
                    // lineIndex keeps counting past the limit while samples stop being added.
                    // Example with detail 360: the 361st move adds nothing and clears canDraw,
                    // leaving 361 samples.
                    if (lineIndex <= amountOfDetail)
                    {
                        linePoints.Add(worldMousePosition);
                    }
                    else
                    {
                        canDraw = false;
                    }

                    line.SetPolyline(creatorCamera, linePoints, lineColour);
                    previousMousePosition = mousePos;

                    PaintIn3D.P3dTriggerAudio.UpdateSpraySounds();
                    return;
                }

                else if (!DesktopInputManager.Instance.isMouse1Down && isDrawing)
                {
                    // Close shape
                    canDraw = false;
                    isDrawing = false;
                    // At least two accepted moves (three samples) are needed to make a shape;
                    // shorter strokes are thrown away.
                    if (lineIndex > 1)
                    {
                        if (lineIndex <= amountOfDetail)
                        {
                            // Closes the loop with a copy of the first sample. At the limit, the
                            // last slot is overwritten instead, so the list never grows past
                            // amountOfDetail + 1.
                            linePoints.Add(linePoints[0]);
                        }
                        else
                        {
                            linePoints[amountOfDetail] = linePoints[0];
                        }

                        line.SetPolyline(creatorCamera, linePoints, lineColour);

                        ShapeManager.Instance.ShowLoadingIndicator(false);
                        // The spline is built in a coroutine so long strokes can wait frames
                        // before the heavier work.
                        StartCoroutine(FinishDrawingShape());
                    }
                    else
                    {
                        linePoints = null;
                    }

                    PaintIn3D.P3dTriggerAudio.UpdateSpraySounds();
                    return;
                }
            }
            else
            {
                if (DesktopInputManager.Instance.isMouse1Down && !isDrawing)
                {
                    if (isMouseOverCanvas)
                    {
                        isDrawing = true;
                        mouseDownLocation = mousePos;
                        // Not forced, so a press farther than the selection radius from every
                        // handle clears the selection. The release branch then treats that as a
                        // tap on empty canvas.
                        SelectNearestItem(worldMousePosition, false);
                        isDragging = false;
                    }
                    else
                    {
                        activeControlType = ControlType.NotSelected;
                    }
                }
                else if (DesktopInputManager.Instance.isMouse1Down && mousePos != previousMousePosition)
                {
                    // A second touch cancels the selection so multi-finger gestures never move a
                    // point.
                    if (Input.touchCount > 1)
                    {

                        activeControlType = ControlType.NotSelected;
                        isDragging = true;

                    }
                    else
                    {

                        if (activeControlType != ControlType.NotSelected)
                        {
                            // Once isDragging is set, later frames move the control without
                            // rechecking the tap threshold. The undo state is pushed only on the
                            // first qualifying frame, so a whole drag is one undo step.
                            if (isDragging || (mouseDownLocation - mousePos).sqrMagnitude > maxDragThresholdForTapSqr)
                            {
                                if (!isDragging)
                                {
                                    ShapeEditor.Instance.AddToUndo(EnuShapeEditorUndoRedoType.PointChange);
                                    isDragging = true;
                                }

                                if (ShapeEditor.Instance.snapToGrid)
                                {
                                    worldMousePosition = SnapToGrid(worldMousePosition);
                                }
                                else
                                {
                                    worldMousePosition = new Vector3(worldMousePosition.x, worldMousePosition.y, 0f);
                                }

                                UpdateActiveControlPosition(worldMousePosition);
                                RefreshControl(activeControlPointIndex);
                                rageSpline.RefreshMesh();
                            }
                        }

                    }
                }
                else if (!DesktopInputManager.Instance.isMouse1Down && isDrawing)
                {
                    // A release that never became a drag, with nothing selected, inserts a point
                    // on the nearest segment.
                    if (!isDragging && activeControl == null)
                    {
                        if (isMouseOverCanvas)
                        {
                            if (ShapeEditor.Instance.snapToGrid)
                            {
                                worldMousePosition = SnapToGrid(worldMousePosition);
                            }
                            else
                            {
                                worldMousePosition = new Vector3(worldMousePosition.x, worldMousePosition.y, 0f);
                            }

                            AddNewPoint(worldMousePosition);

                            // AddNewPoint sets isSwap through FindNearestLineSegment; when it is
                            // set, nothing was inserted, so no handles are made.
                            if (isSwap == false)
                            {
                                // The new objects are appended at the end of the lists while the
                                // point may have been inserted mid-spline. Handles are placed by
                                // list index, so RefreshEditorGUI moves every handle onto the
                                // point now at its index.
                                CreateControl(rageSpline.GetPointCount() - 1);
                                RefreshEditorGUI();
                                rageSpline.RefreshMesh();
                                SelectNearestItem(worldMousePosition, false);
                            }
                        }
                    }

                    isDragging = false;
                    isDrawing = false;
                }

                // Delete only works in edit mode, because the freehand branches return early or
                // skip this check.
                if (Input.GetKeyDown(KeyCode.Delete))
                {
                    DeleteActiveControl();
                }

                previousMousePosition = mousePos;
            }
        }

        /// <summary>
        /// Turns the closed stroke into the editable spline. If any two stroke segments cross, it
        /// substitutes a convex hull of the samples. It then rebuilds the spline with one point per
        /// sample and zero controls, recreates the handles, restores visibility, and either saves
        /// or leaves the user in the editor.
        /// </summary>
        public IEnumerator FinishDrawingShape()
        {
            // Strokes longer than 50 moves wait two frames before the heavy work.
            if (lineIndex > 50)
            {
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }

            // Only hit when the sample limit was reached, and it excludes the closing copy.
            // Example: detail 360, lineIndex 361, Count 361 gives 359, so samples 0..359 are used.
            // Below the limit, indices 0..lineIndex already exclude the closing copy at lineIndex
            // + 1.
            if (lineIndex >= linePoints.Count)
            {
                lineIndex = linePoints.Count - 2;
            }

            bool fail = false;
            // Tests segment i (i to i+1) against every later segment j (j to j+1), up to the
            // closing segment into the copied first sample.
            for (int i = 0; i < lineIndex; i++)
            {
                for (int j = i + 1; j < lineIndex + 1; j++)
                {
                    Vector3 point1 = linePoints[i];
                    Vector3 point2 = linePoints[i + 1];

                    Vector3 point3 = linePoints[j];
                    Vector3 point4 = linePoints[j + 1];
                    if (RageCurve.LinesIntersect(point1, point2, point3, point4))
                    {
                        fail = true;
                        // Pushing i past its bound ends the outer loop too, after the break.
                        i = lineIndex + 1;
                        break;
                    }
                }
            }

            ShapeEditor.Instance.undoButton.SetState("disabled");
            ShapeEditor.Instance.redoButton.SetState("disabled");
            if (fail)
            {
                float unitAssumedLength = 0;
                int conintousChosenAxis = ImageDrawerHelper.CheckProjectionPlane(linePoints, out unitAssumedLength);

                List<Vector3> newPointsList = ImageDrawerHelper.GetConvexHull2D(linePoints, conintousChosenAxis, unitAssumedLength, true);
                // The hull's points become the sample list, and lineIndex is reset so that every
                // hull point is used below.
                lineIndex = newPointsList.Count - 1;
                linePoints = new List<Vector3>(newPointsList);
            }

			if(SocialManager.Instance.m_bIsConnectedToInternet)
			{
				SocialManager.Instance.AwardPoints("draw_shape",null,false);
			}

            for (int i = mainAnchor.childCount - 1; i >= 0; i--)
            {
                Transform todelete = mainAnchor.GetChild(i);
                if (todelete)
                {
                    // Destroy only takes effect at end of frame. Unparenting first takes each
                    // object off mainAnchor at once, before Initialize adds new handles under it.
                    todelete.parent = todelete.parent.parent;
                    Destroy(todelete.gameObject);
                }
            }

            Vector3[] newPoints = new Vector3[lineIndex + 1];
            Vector3[] newControls = new Vector3[(lineIndex + 1) * 2];
            bool[] newNaturals = new bool[lineIndex + 1];

            float[] newValues = new float[lineIndex + 1];
            for (int i = 0; i < newPoints.Length; i++)
            {
                newPoints[i] = linePoints[i];
                // Every point starts with zero controls, natural set, and a value of 1.
                newControls[i * 2] = Vector3.zero;
                newControls[i * 2 + 1] = Vector3.zero;
                newNaturals[i] = true;
                newValues[i] = 1;
            }

            // The vertex count is capped at the detail setting. Example: 40 points with detail 360
            // gives 40.
            if (newPoints.Length < amountOfDetail)
            {
                rageSpline.SetVertexCount(newPoints.Length);
            }
            else
            {
                rageSpline.SetVertexCount(amountOfDetail);
            }

            rageWhat.spline = new RageCurve(newPoints, newControls, newNaturals, newValues);
            rageSpline.RefreshMesh();

            // The new spline's triangle indices are copied, as in Reset, before Initialize
            // rebuilds the working lists.
            moreTriangle = rageWhat.rageMeshTris.Length / 3;
            triangleArray = new int[rageWhat.rageMeshTris.Length];
            for (int i = 0; i < rageWhat.rageMeshTris.Length; i++)
            {
                triangleArray[i] = rageWhat.rageMeshTris[i];
            }

            Initialize();

            if ((!ShapePanelManager.Instance.drawButton.isSelected || ShapeEditor.Instance.buttonAdvancedOptions.isSelected))
            {
                // In simple draw mode the dots are hidden, so nothing is selected; otherwise the
                // first point is force-selected.
                if (controlPoints[0] != null)
                {
                    SelectNearestItem(controlPoints[0].transform.position, true);
                }
            }

            ShapeEditor.Instance.drawShape = false;
            rageWhat.Visible = true;

            if (mainAnchor != null)
            {
                mainAnchor.gameObject.SetActive(true);
            }

            // Without advanced options the drawing is saved at once; with them the user stays in
            // the editor and only the loading indicator is hidden.
            if (!ShapeEditor.Instance.buttonAdvancedOptions.isSelected)
            {
                ShapeEditor.Instance.StartCoroutine(ShapeEditor.Instance.SaveChanges());
            }
            else
            {
                ShapeManager.Instance.HideLoadingIndicator();
            }

            if (line != null)
            {
                // Passing null clears the temporary stroke.
                line.SetPolyline(null);
            }

            linePoints = null;
        }

        /// <summary>
        /// Runs after Update every frame. It matches this camera's orthographic size to the
        /// half-height the shapes camera sees at the shape plane. While the spline is visible, it
        /// rescales every handle and line width in proportion, so handles keep the same on-screen
        /// size while zooming.
        /// </summary>
        void LateUpdate()
        {
            //Sets the editorShapeCam ortho size
            float camZDist = Mathf.Abs(ReferenceManagerEditor.Instance.baseInnerRenderer.transform.position.z
                                       - ShapeManager.Instance.globalShapeExtrudeAmount * .5f
                                       - ReferenceManagerSplash.Instance.editorShapesCamera.transform.position.z);

            // The z component is a distance from the shapes camera, the same plane-depth formula
            // Update uses.
            Vector3 bottomLeft = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenToWorldPoint(new Vector3(0f, 0f, camZDist));
            Vector3 topRight = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, camZDist));
            // Half of the visible world height, which is what orthographicSize measures. Example:
            // bottom y -5, top y 5 gives 5.
            float height = (topRight - bottomLeft).y / 2f;

            creatorCamera.orthographicSize = height;

            UIViewport vp = creatorCamera.GetComponent<UIViewport>();
            if (vp != null)
            {
                // The viewport component gets the same size so both stay in step.
                vp.fullSize = height;
            }

            if (rageWhat.Visible)
            {
                //Adjusts the visual scaling of points,controls,lines size as well as antialiasing value for showing and hiding.

                //Sets the starting scale for all Control Points
                Vector3 newScale = new Vector3(3.0f * creatorCamera.orthographicSize, 3.0f * creatorCamera.orthographicSize, 1);

                float scaleMultiplierLineWidth = (0.1f) * creatorCamera.orthographicSize;
                float scaleMultiplierControlPointDot = (0.6f) * creatorCamera.orthographicSize;
                float scaleMultiplierAntialiasingWidth = (0.002f) * creatorCamera.orthographicSize;

                //Values adjusted to amplify Control Point sizes
                newScale /= 384.0f;
                // Example: orthographic size 5 gives handle scale 3 * 5 / 384 ≈ 0.039 and line
                // width 0.5 / 384 ≈ 0.0013.
                scaleMultiplierLineWidth /= 384.0f;
                scaleMultiplierControlPointDot /= 384.0f;
                scaleMultiplierAntialiasingWidth /= 384.0f;

                // Iterates by controlPoints.Count and indexes the other three lists with it,
                // relying on their equal length.
                for (int i = 0; i < controlPoints.Count; i++)
                {
                    controlPoints[i].transform.localScale = newScale;
                    controlPoints[i].SetAntialiasingWidth(scaleMultiplierAntialiasingWidth);
                    controlPoints[i].RefreshMesh();

                    inControlPoints[i].transform.localScale = newScale;
                    inControlPoints[i].SetAntialiasingWidth(scaleMultiplierAntialiasingWidth);
                    inControlPoints[i].RefreshMesh();

                    outControlPoints[i].transform.localScale = newScale;
                    outControlPoints[i].SetAntialiasingWidth(scaleMultiplierAntialiasingWidth);
                    outControlPoints[i].RefreshMesh();

                    handleLines[i].SetOutlineWidth(scaleMultiplierControlPointDot);
                    handleLines[i].RefreshMesh();
                }

                rageWhat.SetOutlineWidth(scaleMultiplierLineWidth);
                rageWhat.SetAntialiasingWidth(scaleMultiplierAntialiasingWidth);
            }
        }

        /// <summary>
        /// Rounds the offset from the grid centre to the nearest cell in x and y and forces z to 0.
        /// Example: centre (0,0), cell 0.5, mouse (1.3, -0.2) gives (1.5, 0).
        /// </summary>
        Vector3 SnapToGrid(Vector3 mousePosition)
        {
            Vector3 diff = mousePosition - gridCenterInWorldSpace;
            float gridSize = gridSize10InWorldSpace * ShapeEditor.Instance.gridSize;

            float x = Mathf.Round(diff.x / gridSize) * gridSize;
            float y = Mathf.Round(diff.y / gridSize) * gridSize;

            return gridCenterInWorldSpace + new Vector3(x, y, 0f);
        }

        /// <summary>
        /// Removes the selected point, whichever of its three handles is selected, as long as more
        /// than two points remain. Removing a point shifts the index of every later point, so all
        /// handle objects are destroyed and rebuilt. Selection is then forced onto the handle
        /// nearest the removed point's old position.
        /// </summary>
        public void DeleteActiveControl()
        {
            if (activeControl != null && rageSpline.GetPointCount() > 2)
            {
                ShapeEditor.Instance.AddToUndo(EnuShapeEditorUndoRedoType.PointChange);

                // Read before RemovePoint, while the index still refers to the deleted point.
                Vector3 activeControlWorldPos = controlPoints[activeControlPointIndex].transform.position;

                rageSpline.RemovePoint(activeControlPointIndex);

                RefreshEditorGUI();
                rageSpline.RefreshMesh();
                activeControl.SetFillColor1(unSelectedColor);
                activeControl = null;
                CleanUp();
                Initialize();
                SelectNearestItem(activeControlWorldPos, true);
            }
        }

        /// <summary>
        /// Drops list entries and handle objects at index without touching the spline points.
        /// Objects are found by name, using the index suffix CreateControl gave them. If the
        /// removed index was selected, selection is forced to the handle nearest its old position.
        /// Indices at or beyond controlPoints.Count are ignored.
        /// </summary>
        public void RemoveActiveControlAt(int index)
        {
            if (index < controlPoints.Count)
            {
                Vector3 activeControlWorldPos = controlPoints[index].transform.position;

                controlPoints.RemoveAt(index);
                inControlPoints.RemoveAt(index);
                outControlPoints.RemoveAt(index);
                handleLines.RemoveAt(index);

                GameObject goControl = GameObject.Find("ControlPoint(Clone)" + index.ToString());
                GameObject goInHandle = GameObject.Find("HandleControlPoint(Clone)In" + index.ToString());
                GameObject goOutHandle = GameObject.Find("HandleControlPoint(Clone)Out" + index.ToString());
                GameObject goHandleLine = GameObject.Find("HandleLine(Clone)" + index.ToString());

                if (goControl != null)
                {
                    Destroy(goControl);
                }
                if (goInHandle != null)
                {
                    Destroy(goInHandle);
                }
                if (goOutHandle != null)
                {
                    Destroy(goOutHandle);
                }
                if (goHandleLine != null)
                {
                    Destroy(goHandleLine);
                }

                if (activeControlPointIndex == index)
                {
                    activeControl = null;
                    activeControlPointIndex = -1;
                    SelectNearestItem(activeControlWorldPos, true);
                }
            }
        }

        /// <summary>
        /// Angle of the direction from pt1 to pt2 in degrees, counterclockwise from +x, mapped to
        /// [0, 360). Example: (0,0) to (0,-1) gives atan2 = -90, returned as 270.
        /// </summary>
        float GetAngleBetweenPoints(Vector2 pt1, Vector2 pt2)
        {
            float xDiff = pt2.x - pt1.x;
            float angleBetween = Mathf.Atan2(pt2.y - pt1.y, xDiff) * Mathf.Rad2Deg;

            if (angleBetween < 0)
            {
                angleBetween += 360;
            }

            return angleBetween;
        }
		
        /// <summary>
        /// Set shape local vertices
        /// </summary>
        public bool CreateMeshObject(string name, out Bounds shapeBounds, out DataModelMesh resultDataModelMesh)
        {
            //if we are creating a new mesh or editing an existing one?
            if (thisMesh.uniqueID != "")
            {
                // A record with an id is an existing mesh: its stored data is fetched and then
                // overwritten below. A new one gets a generated GUID and empty attachment lists.
                thisMesh = MeshManager.Instance.GetMeshData(thisMesh.uniqueID);
            }
            else
            {
                thisMesh.isInDrawer = true;
                thisMesh.uniqueID = SocialManager.Instance.GenerateGUID();
                thisMesh.attachmentPoints = new Vector3[] { };
                thisMesh.attachmentRotations = new Vector3[] { };
            }

            // Copies the spline's current mesh into the record. It keeps only one connected piece
            // if there are several, normalises the geometry to a unit square with UVs, and stores
            // the spline's points so Reset can reload them. Returns false, with default bounds and
            // a null record, only when no single component can be extracted. Reset must run before
            // the next call, because the method starts by reading thisMesh.uniqueID and sets it to
            // null at the end.
            thisMesh.vertices = new Vector3[rageWhat.rageMeshVerts.Length];
            for (int i = 0; i < rageWhat.rageMeshVerts.Length; i++)
            {
                thisMesh.vertices[i] = rageWhat.rageMeshVerts[i];
            }

            thisMesh.uv = new Vector2[rageWhat.rageMeshVerts.Length];

            thisMesh.triangles = new int[rageWhat.rageMeshTris.Length];
            for (int i = 0; i < rageWhat.rageMeshTris.Length; i++)
            {
                thisMesh.triangles[i] = rageWhat.rageMeshTris[i];
            }

            thisMesh.trianglesWeldedVerts = new int[rageWhat.rageMeshTrisWeldedVerts.Length];

            for (int i = 0; i < rageWhat.rageMeshTrisWeldedVerts.Length; i++)
            {
                thisMesh.trianglesWeldedVerts[i] = rageWhat.rageMeshTrisWeldedVerts[i];
            }

            // When the triangulated mesh is more than one connected component, the helper's
            // extracted geometry replaces the copied vertices and triangles.
            var isSingleConnected = MCut_Dotnet.MCutController.Instance.IsSingleConnectedComponent_Triangulated(thisMesh.vertices, thisMesh.triangles);
            
            if (isSingleConnected == false)
            {
                if ((Geometry3SharpLibHelper.ConvertMeshDataToDMesh(
                                                                 thisMesh.vertices.ToList(),
                                                                 thisMesh.triangles.ToList(),
                                                                 out (List<Vector3> extractedVertices, List<int> extractedTriangles) data)))
                {
                    List<Vector3> Ex_vertices = data.extractedVertices;
                    List<int> Ex_triangles = data.extractedTriangles;

                    thisMesh.vertices = Ex_vertices.ToArray();
                    thisMesh.triangles = Ex_triangles.ToArray();

                    thisMesh.uv = new Vector2[thisMesh.vertices.Length];

                    // For extruded meshes, only the first quarter of the vertices get UVs
                    // assigned; the rest stay zero.
                    bool isExtruded = rageWhat.extrudeDepth > 0 ? true : false;
                    shapeBounds = UVGeneratingAndMeshShrink(ref thisMesh.vertices, ref thisMesh.uv, isExtruded);
                }
                else
                {
                    Debug.LogError("Failed to find any Single Connected Component in drawn mesh");

                    shapeBounds = default;
                    resultDataModelMesh = null;
                    return false;
                }
            }
            else
            {
                bool isExtruded = rageWhat.extrudeDepth > 0 ? true : false;
                shapeBounds = UVGeneratingAndMeshShrink(ref thisMesh.vertices, ref thisMesh.uv, isExtruded);
            }
            
            // Control handles are stored interleaved: the in control at 2i and the out control at
            // 2i+1.
            RageSplinePoint[] rspPts = rageWhat.spline.points;

            thisMesh.points = new Vector3[rspPts.Length];
            thisMesh.controls = new Vector3[rspPts.Length * 2];
            thisMesh.natural = new bool[rspPts.Length];

            for (int i = 0; i < rspPts.Length; ++i)
            {
                RageSplinePoint p = rspPts[i];

                thisMesh.points[i] = p.point;
                thisMesh.controls[i * 2] = p.inCtrl;
                thisMesh.controls[i * 2 + 1] = p.outCtrl;
                thisMesh.natural[i] = p.natural;
            }

            thisMesh.isBaseDataLoaded = true;
            thisMesh.meshName = name;
            thisMesh.SetLocalisedName(name);
            thisMesh.languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
            thisMesh.isFilled = isFilled;
            // The detail setting is recorded, not the spline's current vertex count.
            thisMesh.vertexCount = amountOfDetail;
            thisMesh.modificationDate = DateTime.Now;

            resultDataModelMesh = thisMesh;
            resultDataModelMesh.GenerateSplitMesh();

            //Reset thisMesh
            thisMesh = null;

            return true;
        }

        /// <summary>
        /// Destroys every handle object and empties all four lists. The lists must exist, which
        /// Initialize guarantees.
        /// </summary>
        public void CleanUp()
        {
            foreach (RageSpline item in controlPoints)
            {
                Destroy(item.gameObject);
            }
            controlPoints.Clear();

            foreach (RageSpline item in inControlPoints)
            {
                Destroy(item.gameObject);
            }
            inControlPoints.Clear();

            foreach (RageSpline item in outControlPoints)
            {
                Destroy(item.gameObject);
            }
            outControlPoints.Clear();

            foreach (RageSpline item in handleLines)
            {
                Destroy(item.gameObject);
            }
            handleLines.Clear();
        }

        #region PlatformerPack functions
        /// <summary>
        /// Axis-aligned box around all vertices. Example: x from -2 to 4 gives size 6 and centre 1.
        /// With an empty array, float.MinValue - float.MaxValue overflows to negative infinity, so
        /// the box is not finite.
        /// </summary>
        public static Bounds GetShapeBounds(ref Vector3[] vertices)
        {
            float maxX = float.MinValue;
            float maxY = float.MinValue;
            float maxZ = float.MinValue;
            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float minZ = float.MaxValue;

            for (int i = 0; i < vertices.Length; i++)
            {
                maxX = Mathf.Max(maxX, vertices[i].x);
                minX = Mathf.Min(minX, vertices[i].x);
                maxY = Mathf.Max(maxY, vertices[i].y);
                minY = Mathf.Min(minY, vertices[i].y);
                maxZ = Mathf.Max(maxZ, vertices[i].z);
                minZ = Mathf.Min(minZ, vertices[i].z);
            }

            float lengthX = maxX - minX;
            float lengthY = maxY - minY;
            float lengthZ = maxZ - minZ;
            float offsetX = minX + 0.5f * lengthX;
            float offsetY = minY + 0.5f * lengthY;
            float offsetZ = minZ + 0.5f * lengthZ;

            return new Bounds(new Vector3(offsetX, offsetY, offsetZ), new Vector3(lengthX, lengthY, lengthZ));
        }

        /// <summary>
        /// Convenience overload that measures the vertices first.
        /// </summary>
        public static Bounds UVGeneratingAndMeshShrink(ref Vector3[] vertices, ref Vector2[] uv, bool isExtrudedMesh = false, bool removeZOffset = false)
        {
            Bounds shapeBoundingBox = GetShapeBounds(ref vertices);
            return UVGeneratingAndMeshShrink(ref vertices, ref uv, shapeBoundingBox, isExtrudedMesh, removeZOffset);
        }

        /// <summary>
        /// Centres the vertices on the bounds centre in x and y and scales them so the larger side
        /// becomes 1, leaving x and y in [-0.5, 0.5]. UVs are those coordinates plus 0.5. Example:
        /// size (4,2), centre (1,1), vertex (3,2) becomes (0.5, 0.25) with UV (1, 0.75). The
        /// returned bounds stay in the original units. uv must be at least as long as vertices.
        /// </summary>
        public static Bounds UVGeneratingAndMeshShrink(ref Vector3[] vertices, ref Vector2[] uv, Bounds shapeBounds, bool isExtrudedMesh, bool removeZOffset = false)
        {
            var maxAside = 1f / Mathf.Max(shapeBounds.size.x, shapeBounds.size.y);

            var zOffset = 0f;
            if (removeZOffset)
            {
                // The offset is minus the lowest z, so the lowest vertex lands at z 0; the
                // returned bounds then report zero depth.
                zOffset = -(shapeBounds.center.z - shapeBounds.extents.z);
                shapeBounds.size = new Vector3(shapeBounds.size.x, shapeBounds.size.y, 0);
            }

            for (int i = 0; i < vertices.Length; i++)
            {
                var newVert = new Vector3((vertices[i].x - shapeBounds.center.x) * maxAside,
                    (vertices[i].y - shapeBounds.center.y) * maxAside,
                    (vertices[i].z + zOffset));

                vertices[i] = newVert;

                // For extruded meshes only the first quarter of the vertices get UVs; the others
                // keep whatever uv already held.
                if (!isExtrudedMesh || (i < (vertices.Length) / 4))
                {
                    uv[i] = new Vector2(newVert.x + 0.5f, newVert.y + 0.5f);
                }
            }

            return shapeBounds;
        }

        /// <summary>
        /// Linear map of value from one range to another, with the ratio computed in double.
        /// Example: 2.5 in [0,10] to [0,100] gives 25. An empty source range divides by zero.
        /// </summary>
        public static float ConvertRange(float originalStart, float originalEnd,
                                         float newStart, float newEnd, float value)
        {
            double scale = (double)(newEnd - newStart) / (originalEnd - originalStart);
            return (float)(newStart + ((value - originalStart) * scale));
        }

        #endregion

        /// <summary>
        /// Positions in the spline's local space (GetPosition, not the world-space variant), one
        /// per point; AddNewPoint rebuilds the spline from these.
        /// </summary>
        public Vector3[] GetAllPoints()
        {
            Vector3[] toRetrun = new Vector3[rageSpline.GetPointCount()];
            for (int i = 0; i < rageSpline.GetPointCount(); ++i)
            {
                toRetrun[i] = rageSpline.GetPosition(i);
            }
            return toRetrun;
        }

        /// <summary>
        /// In-control positions in local space, indexed like GetAllPoints.
        /// </summary>
        public Vector3[] GetAllInPoints()
        {
            Vector3[] toRetrun = new Vector3[rageSpline.GetPointCount()];
            for (int i = 0; i < rageSpline.GetPointCount(); ++i)
            {
                toRetrun[i] = rageSpline.GetInControlPosition(i);
            }
            return toRetrun;
        }

        /// <summary>
        /// Out-control positions in local space, indexed like GetAllPoints.
        /// </summary>
        public Vector3[] GetAllOutPoints()
        {
            Vector3[] toRetrun = new Vector3[rageSpline.GetPointCount()];
            for (int i = 0; i < rageSpline.GetPointCount(); ++i)
            {
                toRetrun[i] = rageSpline.GetOutControlPosition(i);
            }
            return toRetrun;
        }

        /// <summary>
        /// Per-point natural flags, indexed like GetAllPoints.
        /// </summary>
        public bool[] GetAllNaturalValues()
        {
            bool[] toRetrun = new bool[rageSpline.GetPointCount()];
            for (int i = 0; i < rageSpline.GetPointCount(); ++i)
            {
                toRetrun[i] = rageSpline.GetNatural(i);
            }
            return toRetrun;
        }

        //////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////

        public void AddNewPoint(Vector3 vec)
        {
            // Inserts a point at world position vec on the segment nearest to it. A temporary
            // point is added at the end, moved to vec in world space, read back in local space,
            // and removed; this converts vec to spline-local coordinates.
            rageSpline.AddPoint(rageSpline.GetPointCount(), vec);
            rageSpline.SetPointWorldSpace(rageSpline.GetPointCount() - 1, vec);

            var newPoint = rageSpline.GetPosition(rageSpline.GetPointCount() - 1);
            rageSpline.RemovePoint(rageSpline.GetPointCount() - 1);


            // Also sets isSwap; a rejected tap returns below with the spline unchanged.
            int[] nearestPoints = FindNearestLineSegment(vec);

            if (isSwap)
            {
                return;
            }

            ShapeEditor.Instance.AddToUndo(EnuShapeEditorUndoRedoType.PointChange);

            int count = rageSpline.GetPointCount();
            Vector3[] points = GetAllPoints();
            Vector3[] inC = GetAllInPoints();
            Vector3[] outC = GetAllOutPoints();
            bool[] natural = GetAllNaturalValues();

            Vector3[] newPoints = new Vector3[count + 1];
            Vector3[] newInC = new Vector3[count + 1];
            Vector3[] newOutC = new Vector3[count + 1];
            bool[] newNatural = new bool[count + 1];
            // The old per-point triangle entries are kept so they can be copied into the new,
            // one-longer table.
            int[] tempTriangle = triangleArray;

            triangleArray = new int[count + 1];

            rageSpline.ClearPoints();

            // Segment end 0 means the closing segment from the last point to the first, so the new
            // point is appended after all existing points. Example with 4 points: nearest {3,0}
            // gives [p0, p1, p2, p3, new].
            if (nearestPoints[1] == 0)
            {
                for (int i = 0; i <= nearestPoints[0]; i++)
                {
                    newPoints[i] = points[i];
                    newInC[i] = inC[i];
                    newOutC[i] = outC[i];
                    newNatural[i] = natural[i];
                    triangleArray[i] = tempTriangle[i];
                }

                newPoints[nearestPoints[0] + 1] = newPoint;
                triangleArray[nearestPoints[0] + 1] = count;
            }
            else
            {
                // Otherwise the new point goes between the segment's ends and later points shift
                // up by one. Example: nearest {1,2} gives [p0, p1, new, p2, p3].
                for (int i = 0; i <= nearestPoints[0]; i++)
                {
                    newPoints[i] = points[i];
                    newInC[i] = inC[i];
                    newOutC[i] = outC[i];
                    newNatural[i] = natural[i];
                    triangleArray[i] = tempTriangle[i];

                }

                newPoints[nearestPoints[1]] = newPoint;
                triangleArray[nearestPoints[1]] = count;

                for (int i = nearestPoints[1] + 1; i < count + 1; i++)
                {
                    newPoints[i] = points[i - 1];
                    newInC[i] = inC[i - 1];
                    newOutC[i] = outC[i - 1];
                    newNatural[i] = natural[i - 1];
                    if (nearestPoints[1] != 0)
                    {
                        triangleArray[i] = tempTriangle[i - 1];
                    }
                }
            }

            // The spline is rebuilt from scratch. The new point gets zero control offsets; every
            // other point is re-added with its stored controls converted to offsets from the
            // point, value 1, and its natural flag.
            for (int i = 0; i < count + 1; i++)
            {
                if (i == nearestPoints[0] + 1)
                {
                    rageSpline.AddPoint(i, newPoints[i], Vector3.zero);
                }
                else
                {
                    rageSpline.AddPoint(i, newPoints[i], newInC[i] - newPoints[i], newOutC[i] - newPoints[i], 1, newNatural[i]);
                }
            }

            int[] nodeTri = new int[2];


            // If the spline now uses more vertices than the detail setting, the setting and its
            // slider are raised to match.
            if (amountOfDetail < rageSpline.GetVertexCount())
            {
                amountOfDetail = rageSpline.GetVertexCount();
                ShapeEditor.Instance.RefreshSlider(amountOfDetail);
            }

            // The end indices of the split segment, taken from the old table, feed AddNode's new
            // triangle.
            nodeTri[0] = tempTriangle[nearestPoints[0]]; nodeTri[1] = tempTriangle[nearestPoints[1]];

            AddNode(nodeTri, rageSpline.GetPositionWorldSpace(nearestPoints[0] + 1));
        }

        /// <summary>
        /// Distance from pt to the segment p1-p2. It projects pt onto the line and clamps the
        /// projection parameter t to the segment ends. Example: p1 (0,0), p2 (4,0), pt (2,3) gives
        /// t 0.5, closest (2,0), distance 3. For pt (-3,4), t &lt; 0, so the distance to p1 is 5. A
        /// zero-length segment measures to p1.
        /// </summary>
        float FindDistanceToSegment(Vector2 pt, Vector2 p1, Vector2 p2)
        {
            Vector2 closest;
            float dx = p2.x - p1.x;
            float dy = p2.y - p1.y;
            if ((dx == 0) && (dy == 0))
            {
                closest = p1;
                dx = pt.x - p1.x;
                dy = pt.y - p1.y;
                return Mathf.Sqrt(dx * dx + dy * dy);
            }

            float t = ((pt.x - p1.x) * dx + (pt.y - p1.y) * dy) /
              (dx * dx + dy * dy);

            if (t < 0)
            {
                closest = new Vector2(p1.x, p1.y);
                dx = pt.x - p1.x;
                dy = pt.y - p1.y;
            }
            else if (t > 1)
            {
                closest = new Vector2(p2.x, p2.y);
                dx = pt.x - p2.x;
                dy = pt.y - p2.y;
            }
            else
            {
                closest = new Vector2(p1.x + t * dx, p1.y + t * dy);
                dx = pt.x - closest.x;
                dy = pt.y - closest.y;
            }

            return Mathf.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Measures the distance in x and y from point to every segment of the closed outline, the
        /// last segment wrapping back to point 0. It returns the start and end indices of the
        /// nearest one. A strictly smaller distance is needed to replace an earlier segment, so
        /// ties keep the lower index. When IsStrange flags the tap, the result stays {0,0} and
        /// isSwap is set.
        /// </summary>
        public int[] FindNearestLineSegment(Vector3 point)
        {
            minDistance = new float[rageSpline.GetPointCount()];
            int[] nodes = new int[2];

            for (int i = 0; i < rageSpline.GetPointCount(); ++i)
            {
                if (i == rageSpline.GetPointCount() - 1)
                {
                    minDistance[i] = FindDistanceToSegment(
                         new Vector2(point.x, point.y),
                         new Vector2(rageSpline.GetPositionWorldSpace(i).x, rageSpline.GetPositionWorldSpace(i).y),
                         new Vector2(rageSpline.GetPositionWorldSpace(0).x, rageSpline.GetPositionWorldSpace(0).y));
                }
                else
                {
                    minDistance[i] = FindDistanceToSegment(
                         new Vector2(point.x, point.y),
                         new Vector2(rageSpline.GetPositionWorldSpace(i).x, rageSpline.GetPositionWorldSpace(i).y),
                         new Vector2(rageSpline.GetPositionWorldSpace(i + 1).x, rageSpline.GetPositionWorldSpace(i + 1).y));
                }
            }

            float minValue = minDistance[0];

            isSwap = IsStrange(minDistance);

            if (!isSwap)
            {
                int nearestNode = 0;

                for (int i = 1; i < rageSpline.GetPointCount(); ++i)
                {
                    if (minDistance[i] < minValue)
                    {
                        minValue = minDistance[i];
                        nearestNode = i;
                    }
                }

                nodes[0] = nearestNode;

                if (nodes[0] == rageSpline.GetPointCount() - 1)
                {
                    // The wrap: the nearest segment starting at the last point ends at point 0.
                    nodes[1] = 0;
                }
                else
                {
                    nodes[1] = nodes[0] + 1;
                }
            }
            return nodes;
        }

        /// <summary>
        /// Repositions every point's handles; the handle lists need at least as many entries as
        /// there are points.
        /// </summary>
        public void RefreshEditorGUI()
        {
            for (int i = 0; i < rageSpline.GetPointCount(); ++i)
            {
                RefreshControl(i);
            }
        }

        public void RefreshControl(int index)
        {
            //Sets controlTransform to controlPoint Position/Rotation/Scale
            Transform controlTransform = controlPoints[index].transform;
            // Puts the dot on the spline point, then restores its local depth of -0.8, because the
            // world-space assignment also changed z.
            controlTransform.position = rageSpline.GetPositionWorldSpace(index);
            controlTransform.localPosition = new Vector3(controlTransform.localPosition.x, controlTransform.localPosition.y, -.8f);

            //Sets handleLineTransform to handleLine Position/Rotation/Scale
            RageSpline handleLineTransform = handleLines[index];
            // The line is moved before its endpoints are set, so a later transform change does not
            // shift the world-space points set below.
            handleLineTransform.transform.position = controlTransform.position;
            handleLineTransform.transform.localPosition = new Vector3(handleLineTransform.transform.localPosition.x, handleLineTransform.transform.localPosition.y, -.5f);

            //Sets controlTransform to inControlPoint Position/Rotation/Scale
            controlTransform = inControlPoints[index].transform;
            // The handles sit at local depth -1, in front of the dot.
            controlTransform.position = rageSpline.GetInControlPositionWorldSpace(index);
            controlTransform.localPosition = new Vector3(controlTransform.localPosition.x, controlTransform.localPosition.y, -1f);

            //Sets handleLineTransform Point 0 in radius to new location
            handleLineTransform.SetPointWorldSpace(0, controlTransform.position);

            //Sets controlTransform to outControlPoint Position/Rotation/Scale
            controlTransform = outControlPoints[index].transform;
            controlTransform.position = rageSpline.GetOutControlPositionWorldSpace(index);
            controlTransform.localPosition = new Vector3(controlTransform.localPosition.x, controlTransform.localPosition.y, -1f);

            //Sets handleLineTransform Point 2 in radius to new location
            handleLineTransform.SetPointWorldSpace(2, controlTransform.position);

            // Only the handle line's mesh is refreshed here; the spline's own mesh is refreshed by
            // the caller.
            handleLineTransform.RefreshMesh(false, true, false);
        }

        /// <summary>
        /// Moves the selected part to position. Dragging a handle first restores the full detail
        /// vertex count, which Initialize may have lowered to one vertex per point for control-free
        /// data. NotSelected changes nothing.
        /// </summary>
        public void UpdateActiveControlPosition(Vector3 position)
        {
            if (activeControlType != ControlType.Point)
            {
                if (rageSpline.GetVertexCount() != amountOfDetail)
                {
                    rageSpline.SetVertexCount(amountOfDetail);
                }
            }

            switch (activeControlType)
            {
                case ControlType.Point:
                    rageSpline.SetPointWorldSpace(activeControlPointIndex, position);
                    break;
                case ControlType.InCtrl:
                    rageSpline.SetInControlPositionWorldSpace(activeControlPointIndex, position);
                    break;
                case ControlType.OutCtrl:
                    rageSpline.SetOutControlPositionWorldSpace(activeControlPointIndex, position);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Shows or hides the in/out handles and lines. Point dots stay visible unless controls are
        /// being hidden in simple draw mode. When dots are visible and nothing is selected, the
        /// first point is force-selected. When handles are hidden while one was selected, selection
        /// is forced back around that point's dot. Assumes at least one point exists.
        /// </summary>
        public void ShowOrHideControls(bool isActive)
        {
            for (int i = 0; i < inControlPoints.Count; ++i)
            {
                inControlPoints[i].gameObject.SetActive(isActive);
            }

            for (int i = 0; i < outControlPoints.Count; ++i)
            {
                outControlPoints[i].gameObject.SetActive(isActive);
            }

            for (int i = 0; i < handleLines.Count; ++i)
            {
                handleLines[i].gameObject.SetActive(isActive);
            }

            for (int i = 0; i < controlPoints.Count; ++i)
            {
                controlPoints[i].gameObject.SetActive(isActive || !ShapePanelManager.Instance.drawButton.isSelected ||
                    ShapeEditor.Instance.buttonAdvancedOptions.isSelected);
            }

            if (isActive || !ShapePanelManager.Instance.drawButton.isSelected || ShapeEditor.Instance.buttonAdvancedOptions.isSelected)
            {
                if (activeControl == null)
                {
                    SelectNearestItem(controlPoints[0].transform.position, true);
                    return;
                }
            }

            if (!isActive && (activeControlType == ControlType.OutCtrl || activeControlType == ControlType.InCtrl))
            {
                if (activeControlPointIndex >= 0 && activeControlPointIndex < controlPoints.Count)
                {
                    SelectNearestItem(controlPoints[activeControlPointIndex].transform.position, true);
                }
                else
                {
                    SelectNearestItem(controlPoints[0].transform.position, true);
                }
            }
        }

        /// <summary>
        /// Shows the grid only while snapping is on, refreshing its texture tiling when it appears.
        /// </summary>
        public void ShowOrHideGrid()
        {
            bool bIs = ShapeEditor.Instance.snapToGrid;
            grid.SetActive(bIs);

            if (bIs)
            {
                RefreshGrid();
            }
        }

        /// <summary>
        /// Tiles the grid texture once per grid cell: the grid object's x scale divided by the cell
        /// size. Example: scale 10, cell 0.5 gives 20 tiles; the truncated value is also 20, diff
        /// 0, and the offset is 0.5. Reading .material gives this renderer its own material
        /// instance.
        /// </summary>
        public void RefreshGrid()
        {
            MeshRenderer gridMeshScale = grid.GetComponentInChildren<MeshRenderer>();
            Material gridMat = gridMeshScale.material;

            // separate texture is used to form grid with lines (zero offset means non solid image, 1 - fully covered image) 
            gridMat.mainTextureScale = Vector2.one * gridMeshScale.transform.localScale.x / ShapeEditor.Instance.gridSize;
            int truncatedTextureScale = Mathf.RoundToInt(gridMat.mainTextureScale.x * 0.5f) * 2; //0.5 - image width in pixels, so there will be no white middle column/row
            float diff = gridMat.mainTextureScale.x - truncatedTextureScale;
            // The offset shifts the pattern by how far the tile count is from the nearest even
            // number.
            float offsetCoef = diff < 0 ? -1 - diff : 1f - diff;

            gridMat.mainTextureOffset = Vector2.one * offsetCoef * 0.5f;
        }

        /// <summary>
        /// True when there is no valid selection, or when the selected point's in and out handles
        /// sit at the same local position.
        /// </summary>
        public bool AreControlPointsOverlapping()
        {
            if (activeControlPointIndex < 0 || activeControlPointIndex >= controlPoints.Count)
            {
                return true;
            }

            return outControlPoints[activeControlPointIndex].transform.localPosition ==
                   inControlPoints[activeControlPointIndex].transform.localPosition;
        }

        /// <summary>
        /// Finds the handle nearest position across all points. In and out handles are only
        /// considered when control points are shown. The selection changes only on a strictly
        /// smaller distance, so on ties the in handle beats the out handle, which beats the dot.
        /// Without forceSelection, anything beyond the selection radius clears the selection. On a
        /// change, the old and new handles are recoloured and the editor's point-type control is
        /// updated.
        /// </summary>
        public void SelectNearestItem(Vector3 position, bool forceSelection)
        {
            float minDistSqr = float.MaxValue;
            var prevActiveControl = activeControl;
            Vector3 zOffsetSubtract = new Vector3(0f, 0f, 0.2f);
            for (int i = 0; i < rageSpline.GetPointCount(); i++)
            {
                float controlPointDistSqr = 0f;
                if (ShapeEditor.Instance.showControlPoints)
                {
                    controlPointDistSqr = (inControlPoints[i].transform.position - position).sqrMagnitude;
                    if (controlPointDistSqr < minDistSqr)
                    {
                        minDistSqr = controlPointDistSqr;
                        activeControlPointIndex = i;
                        activeControlType = ControlType.InCtrl;
                        activeControl = inControlPoints[i];
                    }

                    controlPointDistSqr = (outControlPoints[i].transform.position - position).sqrMagnitude;
                    if (controlPointDistSqr < minDistSqr)
                    {
                        minDistSqr = controlPointDistSqr;
                        activeControlPointIndex = i;
                        activeControlType = ControlType.OutCtrl;
                        activeControl = outControlPoints[i];
                    }
                }

                RageSpline cp = controlPoints[i];
                // The dot is moved briefly from local depth -0.8 to -1.0, the handles' depth, so
                // all three kinds are measured at the same depth, then put back.
                cp.transform.localPosition -= zOffsetSubtract;
                controlPointDistSqr = (cp.transform.position - position).sqrMagnitude;
                cp.transform.localPosition += zOffsetSubtract;

                if (controlPointDistSqr < minDistSqr)
                {
                    minDistSqr = controlPointDistSqr;
                    activeControlPointIndex = i;
                    activeControlType = ControlType.Point;
                    activeControl = cp;
                }
            }

            // Recomputed here because the camera may have moved or zoomed since the last check.
            SetThresholds();
            if (!forceSelection && minDistSqr > maxSelectionRangeSqr)
            {
                activeControl = null;
                activeControlPointIndex = -1;
                activeControlType = ControlType.NotSelected;
            }

            if (prevActiveControl != activeControl)
            {
                if (prevActiveControl != null)
                {
                    prevActiveControl.SetFillColor1(unSelectedColor);
                    prevActiveControl.RefreshMesh();
                }
                if (activeControl != null)
                {
                    activeControl.SetFillColor1(selectedColor);
                    activeControl.RefreshMesh();

                    // Passes the natural flag of the newly selected point so the editor can show
                    // its type.
                    ShapeEditor.Instance.RefreshPointType(true, rageSpline.GetNatural(activeControlPointIndex));
                }
                else
                {
                    ShapeEditor.Instance.RefreshPointType(false);
                }
            }
        }

        public bool GetShapeFill()
        {
            return isFilled;
        }

        /// <summary>
        /// Filled shapes get fill plus outline; unfilled ones get no fill and a wire outline. An
        /// undo state is pushed only when requested and the value actually changes.
        /// </summary>
        public void SetShapeFill(bool bIsFilled, bool bCreateUndoState)
        {
            if (bCreateUndoState && bIsFilled != isFilled)
            {
                ShapeEditor.Instance.AddToUndo(EnuShapeEditorUndoRedoType.ShapeTypeChange);
            }
            if (bIsFilled)
            {
                rageWhat.SetFill(RageSpline.Fill.Fill);
                rageWhat.SetOutline(RageSpline.Outline.Outline);
            }
            else
            {
                rageWhat.SetFill(RageSpline.Fill.None);
                rageWhat.SetOutline(RageSpline.Outline.Wire);
            }
            isFilled = bIsFilled;
        }

        /// <summary>
        /// Acts only with a valid selection and a real change: it pushes undo, sets the point's
        /// natural flag, and refreshes the spline mesh and that point's handles.
        /// </summary>
        public void SetPointSmoothness(bool bIsSmooth)
        {
            if (activeControlPointIndex >= 0 && activeControlPointIndex < rageSpline.GetPointCount())
            {
                if (rageSpline.GetNatural(activeControlPointIndex) != bIsSmooth)
                {
                    ShapeEditor.Instance.AddToUndo(EnuShapeEditorUndoRedoType.PointTypeChange);
                    rageSpline.SetNatural(activeControlPointIndex, bIsSmooth, true);
                    rageSpline.RefreshMesh();
                    RefreshControl(activeControlPointIndex);
                }
            }
        }
    }
}
