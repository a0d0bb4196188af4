/*
 * Defines the shape manager's edit-mode enums, a private control record and its tuning fields, and
 * the methods that open the snapping and special-mode UIs, draw wireframes over selected shapes
 * and lay control icons around the selection box. CreateManipulationControls and both
 * CreateVoxelManipulationControls overloads reduce their input to one Bounds and pass it to
 * PlaceControlIcons. PlaceControlIcons sets each icon's position from its entry in
 * ControlIconPlaces, using the right and up axes in selectionControlsRightNormalised and
 * selectionControlsUpNormalised. SetIconState waits one frame, then re-places the icons from
 * selectedShapes and currentSelectionBounds, or hides them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
    public partial class ShapeManager : MonoBehaviour
    {
        /// <summary>
        /// Bundles an icon type with its parent and positions; the two menu positions stay
        /// nullable, so an omitted position can be told apart from a zero one.
        /// </summary>
        private struct ControlType
        {
            public ShapeUIType type;
            public GameObject parent;
            public Vector2 shapePos;
            public Vector2? menuPosShaper;
            public Vector2? menuPosVoxel;
            
            public ControlType(ShapeUIType type, GameObject parent, Vector2? shapePos = null, Vector2? menuPosShaper = null, Vector2? menuPosVoxel = null)
            {
                this.type = type;
                this.parent = parent;
                // An omitted shapePos is stored as Vector2.zero, so later code cannot tell an
                // omitted position from an explicit origin.
                this.shapePos = shapePos == null ? Vector2.zero : shapePos.Value;
                this.menuPosShaper = menuPosShaper;
                this.menuPosVoxel = menuPosVoxel;
            }
        }

        public enum ActionType
        {
            None,
            Move,
            Rotate,
            Scale,
            Shear,
            NA
        }

        public enum ShapeActionType
        {
            None,
            Move,
            Scale,
            Shear,
            Rotate,
            Extrude,
            Raise,
            Rotate3D,
            Rotate3Dx,
            Rotate3Dy,
            Rotate3Dz,
            Rotate3Dfree,
            CameraOrbit,
            CameraPan,
            CameraZoom,
            [Obsolete("Bend isn't used.")]
            BendCenter,
            Loading,
            AdjustGear,
            DrawJoiningRod,
            Delete,
            Flip,
            Capture,
            SelectDimension,
            DoNothing,
            Painting,
            Snapping,
            NA
        }

        public enum UGUIPanel
        {
            None,
            AR,
            Presentation,
            Workspace,
            Print
        }
        
        public delegate void OnDesignLoadStartedEvent(DesignInfo designToLoad);
        
        public float additionalZoomOnFocus = 2;
        public float globalShapeScalingFactor = 1f;
        public float globalShapeExtrudeAmount = 1.6f;
        public int subdivisionAmountForModifiers = 16;
        public float minimumShapeScale = 1f;
        public float maximumShapeScale = 200;
        public float maximumHeroPartScale = 100;
        public float defaultShapeMetallic = 0.165f;
        public float defaultShapeSmoothness = 0.35f;
        public float defaultShapeNormalStrength = 0.75f;
        public float sizeGuideLinePadding = 4f;
        public float sizeGuideLineLength = 10f;
        public float shapeArrowMoveAmount = 1;
        /// <summary>
        /// Read by SetSelectedShapeMode, CreateManipulationControls and SetIconState; an empty list
        /// hides the icons unless a design display is selected.
        /// </summary>
        public List<GameObject> selectedShapes = new List<GameObject>();

        public string lastEditedDesignId = "";
        /// <summary>
        /// Zero-sized until a selection is measured; SetIconState passes it unchanged to
        /// CreateManipulationControls.
        /// </summary>
        public Bounds currentSelectionBounds = new Bounds(Vector3.zero, Vector3.zero);
        public Bounds currentLocalBounds = new Bounds(Vector3.zero, Vector3.zero);
        public Quaternion currentSelectionWorldRotation = Quaternion.identity;
        public Bounds previousSelectionBounds = new Bounds(Vector3.zero, Vector3.zero);
        public Bounds unSnappedSelectionBounds = new Bounds(Vector3.zero, Vector3.zero);
        public Quaternion previousSelectionRotation = Quaternion.identity;
        public Vector3 previousLocalPosition = Vector3.zero;
        public Vector3 previousWorldPosition = Vector3.zero;
        public Vector3 previousScale = Vector3.zero;
        [Obsolete("Bend isn't used.")]
        Vector3 bendCenterOffset = new Vector3(0, 11, 0);

        private List<EnuManipulationMode> _modes = new List<EnuManipulationMode>();
        
        public float currentControlScaler = 1f;

        public Color linecolor = new Color32(50, 223, 227, 255);
        public float lineThickness = 5;
        public Color snapColor = new Color(0.9529412f, 0.47058824f, 0.1254902f);
        
        public float maximumShapeHeight = 50;
        public float minimumShapeHeight = 1.6f;

        [HideInInspector] public List<GameObject> unselectedObjectsMoving = new List<GameObject>();
        public float zoomMax = 10f;
        public float zoomMin = 0.05f;
        public float zoomInStep = 1f;
        public float addAngle = 180;
        public float paddingMaker3D = 10f;
        public float paddingNormal = 0.1f;
        private float surfaceThicknessThreshold = 0.001f;
        public string shapeToAdd = "";

        public List<int> CachedBooleanSelectedShapeIDs { get; set; } = new List<int>();

        private Dictionary<int, string> _initialGroups = new Dictionary<int, string>();
        private List<GameObject> _initialShapes = new List<GameObject>();

        public List<string> groupsAffectedByBoolean = new List<string>();

        private List<CachedUIStatus> _cachedUIStatusList = new List<CachedUIStatus>();

        public Vector3 voxelSizes = new Vector3(40, 40, 40);

        public void InitSnappingTool()
        {
            // Unity's overloaded bool test is false for a destroyed controller as well as a null
            // one, so a destroyed controller is rebuilt from the prefab.
            if (!_snappingToolController)
            {
                var controller = Instantiate(Resources.Load("Prefabs/SnappingToolController") as GameObject, PrecisionToolUIManager.Instance.transform.parent);
                _snappingToolController = controller.GetComponent<SnappingToolController>();
            }
            
            // Runs on every call, so the controller is re-initialised and its snapping action
            // triggered again even when it already exists.
            _snappingToolController.InitSnappingToolController();
            _snappingToolController.TriggerSnappingAction();

            // The UGUI panel stays visible only when snapping is for an annotation.
            if (!isSnappingForAnnotation) { TemporarilyHideUGUIPanel(); }
        }

        public void InitSpecialModeUI(SpecialModeUIType page)
        {
            if (SpecialModeUIController.Instance == null)
            {
                Instantiate(Resources.Load("Prefabs/SpecialModeUI") as GameObject, PrecisionToolUIManager.Instance.transform.parent);
            }

            // Instance is read straight after the optional instantiation, so the prefab must
            // provide it; otherwise InitUI would be called on null.
            SpecialModeUIController.Instance.InitUI(page);

            // If the challenge panel was open, click the "Get Started" button after the modal has already been initialized.
            if (ReferenceManagerStart.Instance && ReferenceManagerStart.Instance.challengePanel.activeSelf)
            {
                ChallengeManager.Instance.GetStartedButtonPressed();
            }

            // This null check guards the tab bar and colour panel steps.
            if (ReferenceManagerStart.Instance)
            {
                ReferenceManagerStart.Instance.tabButtonParent.SetActive(false);
                DesignManager.Instance.customColour.CloseCustomColourPanelOnly();
            }

            TemporarilyHideUGUIPanel();
        }
        
        public bool IsSpecialModeOpen(SpecialModeUIType mode)
        {
            // The short-circuit makes every mode report closed while no controller exists.
            return SpecialModeUIController.Instance != null && SpecialModeUIController.Instance.IsModeOpen(mode);
        }
        

        /// <summary>
        /// With true, only shapes that are both in the canvas dictionary and in selectedShapes are
        /// handled; annotations and shapes merged by a boolean keep their normal look. With false,
        /// all wireframes are removed through RemoveAllWireframes.
        /// </summary>
        public void SetSelectedShapeMode(bool to)
        {
            if (to)
            {
                foreach (var shapePair in Instance.shapeCanvas.ShapesDict)
                {
                    GameObject shape = shapePair.Value;

                    if (selectedShapes.Contains(shape))
                    {
                        var vs = shape.GetComponent<ViewShape>();

                        if (!vs.dataModelShape.modelBase.isAnnotation && !vs.dataModelShape.modelBase.wasMergedByBoolean)
                        {
                            // An empty groupUID marks a shape with no group, which gets the
                            // not-in-group wireframe material.
                            var selectedMaterial = vs.dataModelShape.modelBase.groupUID == string.Empty ? wireframeMaterialNotInGroup : wireframeMaterialInGroup;

                            if (vs.wireframeObject == null)
                            {
                                // The first selection builds the wireframe from meshForDisplay;
                                // later selections reuse the same object.
                                vs.wireframeObject = vs.AddWireframeObject(vs.transform, vs.meshForDisplay, selectedMaterial);
                            }
                            else
                            {
                                // The material is assigned only when it differs; sharedMaterial is
                                // used so no per-renderer material instance is created.
                                if (vs.wireframeObject.GetComponent<MeshRenderer>().sharedMaterial != selectedMaterial)
                                {
                                    vs.wireframeObject.GetComponent<MeshRenderer>().sharedMaterial = selectedMaterial;
                                }

                                vs.wireframeObject.SetActive(true);
                            }

                            // The shape's own renderer is turned off so only its wireframe shows
                            // while it is selected.
                            shape.GetComponent<Renderer>().enabled = false;
                        }

                    }
                }
            }
            else
            {
                RemoveAllWireframes();
            }

        }

        
        public IEnumerator FillCanvasAndLoadDesignDataForExportSTL(GameObject parentObject, DesignInfo editCanvasSaveInfo = null)
        {
            // Yielding the canvas coroutine makes callers of this wrapper wait until loading and
            // filling the canvas has finished.
            yield return shapeCanvas.FillCanvasAndLoadDesignDataForExportSTL(parentObject, editCanvasSaveInfo);
        }

        #region Manipulation controls

        /// <summary>
        /// The icons that stand on the selection box, with where each goes, in units of the box's
        /// extents along the control axes (right, up) worked out by EvaluateMode.
        /// </summary>
        static readonly Dictionary<ShapeUIType, Vector2> ControlIconPlaces = new Dictionary<ShapeUIType, Vector2>
        {
            { ShapeUIType.MoveIcon, new Vector2(0f, 0f) },
            { ShapeUIType.ScaleIcon, new Vector2(1f, -1f) },
            { ShapeUIType.RotateIcon, new Vector2(1f, 1f) },
            { ShapeUIType.ShearIcon, new Vector2(-1f, -1f) },
            { ShapeUIType.MenuIcon, new Vector2(-1f, 1f) },
            { ShapeUIType.MoveLeftIcon, new Vector2(-1f, 0f) },
            { ShapeUIType.MoveRightIcon, new Vector2(1f, 0f) },
            { ShapeUIType.MoveUpIcon, new Vector2(0f, 1f) },
            { ShapeUIType.MoveDownIcon, new Vector2(0f, -1f) },
            { ShapeUIType.ExtrudeIcon, new Vector2(-0.5f, -1.5f) },
            { ShapeUIType.RaiseIcon, new Vector2(0.5f, -1.5f) },
        };

        /// <summary>The least distance, in the box's units, from its centre to an icon on its side.</summary>
        const float MinimumIconReach = 12f;

        GameObject CachedShapeUI(ShapeUIType type)
        {
            GameObject icon;
            // Returns null both when the cache is missing and when no icon of that type was made,
            // so callers can skip such icons.
            return cachedShapeUIs != null && cachedShapeUIs.TryGetValue(type, out icon) ? icon : null;
        }

        /// <summary>
        /// Shows or hides the selection's control icons.
        /// </summary>
        public void SetActiveManipulationControls(bool active)
        {
            // Only icon types listed in ControlIconPlaces are touched; the activeSelf check avoids
            // calling SetActive when the state would not change.
            foreach (ShapeUIType type in ControlIconPlaces.Keys)
            {
                GameObject icon = CachedShapeUI(type);
                if (icon != null && icon.activeSelf != active)
                {
                    icon.SetActive(active);
                }
            }
        }

        /// <summary>
        /// Places the control icons on the selection box and shows them; with nothing selected
        /// they are hidden. The box is in world space when global, otherwise in the space of the
        /// selection's transform (the group king's mesh space, as CalculateBounds builds it).
        /// The control axes are the ones EvaluateMode last worked out.
        /// </summary>
        public void CreateManipulationControls(Bounds bounds, Quaternion rotation, bool global)
        {
            // With no shapes selected, a selected design display still keeps the icons.
            if (selectedShapes.Count == 0 && !designDisplaySelected)
            {
                HideManipulationControls();
                return;
            }

            // A null space makes PlaceControlIcons treat the box as world coordinates; this is
            // also used when no selection transform exists.
            PlaceControlIcons(bounds, global || currentSelectionTransform == null ? null : currentSelectionTransform);
        }

        /// <summary>
        /// Worked example: centre (0,0,0), extents (20,5,3) and world axes give clamped extents
        /// (20,12,12). ScaleIcon at (1,-1) has direction (1,-1,0), which Scale turns into
        /// (20,-12,0); the position is then mapped through space when space is given.
        /// </summary>
        void PlaceControlIcons(Bounds bounds, Transform space)
        {
            // A zero axis, before any axes are worked out, falls back to world right and up.
            Vector3 right = selectionControlsRightNormalised == Vector3.zero ? Vector3.right : selectionControlsRightNormalised;
            Vector3 up = selectionControlsUpNormalised == Vector3.zero ? Vector3.up : selectionControlsUpNormalised;
            // A box smaller than the icons (a voxel or two) still has them apart, and off the selection.
            Vector3 extents = Vector3.Max(bounds.extents, Vector3.one * MinimumIconReach);
            foreach (KeyValuePair<ShapeUIType, Vector2> place in ControlIconPlaces)
            {
                GameObject icon = CachedShapeUI(place.Key);
                if (icon == null)
                {
                    continue;
                }
                // Vector3.Scale multiplies per component, so on tilted axes each component of the
                // direction is stretched by the matching extent.
                Vector3 local = bounds.center + Vector3.Scale(extents, place.Value.x * right + place.Value.y * up);
                icon.transform.position = space != null ? space.TransformPoint(local) : local;
                if (!icon.activeSelf)
                {
                    icon.SetActive(true);
                }
            }
            // The rotation handles, while on, stand at the selection's centre, turned as its axes.
            if (cachedRotationHAndlerGO != null && IsRotationHandlesOn)
            {
                // The handles take the box centre and the space's rotation, or world identity when
                // there is no space.
                cachedRotationHAndlerGO.transform.position = space != null ? space.TransformPoint(bounds.center) : bounds.center;
                cachedRotationHAndlerGO.transform.rotation = space != null ? space.rotation : Quaternion.identity;
                cachedRotationHAndlerGO.SetActive(true);
            }
        }

        /// <summary>
        /// The controls for a voxel box (array coordinates of the current voxel volume).
        /// </summary>
        public void CreateVoxelManipulationControls(PicaVoxel.PicaVoxelBox box, Vector3 rotation, bool global)
        {
            // Any missing link in the World chain, or a null box, makes the call return without
            // changing any icon.
            if (box == null || World.Instance == null || World.Instance.modifyTerrain == null || World.Instance.modifyTerrain.voxelObject == null)
            {
                return;
            }
            PicaVoxel.Frame frame = World.Instance.modifyTerrain.voxelObject.GetCurrentFrame();
            if (frame == null)
            {
                return;
            }
            // The box's corner voxel coordinates are turned into world positions, so the other
            // overload places icons in world space.
            CreateVoxelManipulationControls(frame.GetVoxelWorldPosition(box.BottomLeftFront), frame.GetVoxelWorldPosition(box.TopRightBack), rotation, global);
        }

        /// <summary>
        /// The controls for a voxel box given by its corner voxels' world positions.
        /// </summary>
        public void CreateVoxelManipulationControls(Vector3 boundsMin, Vector3 boundsMax, Vector3 rotation, bool global)
        {
            // Starting from the midpoint with zero size and then encapsulating both corners gives
            // the right box whatever order the corners are in. For example, corners (10,0,4) and
            // (2,6,4) give centre (6,3,4) and extents (4,3,0), which PlaceControlIcons clamps to
            // 12.
            Bounds bounds = new Bounds((boundsMin + boundsMax) * 0.5f, Vector3.zero);
            bounds.Encapsulate(boundsMin);
            bounds.Encapsulate(boundsMax);
            PlaceControlIcons(bounds, null);
        }

        /// <summary>
        /// After a frame (once the selection's layout has settled) the icons follow the current
        /// selection.
        /// </summary>
        public IEnumerator SetIconState()
        {
            // Waits one frame before reading the selection state.
            yield return null;
            if (selectedShapes.Count > 0)
            {
                CreateManipulationControls(currentSelectionBounds, currentSelectionWorldRotation, IsGlobalPosition);
            }
            else
            {
                SetActiveManipulationControls(false);
            }
        }

        /// <summary>
        /// A shape UI object made from a prefab, under parent (the manager when null).
        /// </summary>
        public GameObject CreateShapeUIPrefab(GameObject prefab, string objectName, Transform parent)
        {
            // A null prefab yields an empty GameObject; SetParent with false keeps its local
            // position, rotation and scale as they were.
            GameObject created = prefab != null ? Instantiate(prefab) : new GameObject();
            created.name = objectName;
            created.transform.SetParent(parent != null ? parent : transform, false);
            return created;
        }
        #endregion
    }
}
