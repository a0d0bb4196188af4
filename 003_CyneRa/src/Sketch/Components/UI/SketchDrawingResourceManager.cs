/*
 * Holds Inspector-assigned prefabs, materials, textures, colours and services for sketch
 * visualisation, and exposes them through static properties that read a single Instance. Awake
 * registers the first component as Instance and destroys later duplicate components, so every
 * static getter reads the first one's fields. The getters dereference Instance without a check, so
 * reading them before any Awake has run throws a NullReferenceException.
 */
using Sketch.Core;
using UnityEngine;

namespace Sketch.Components.UI
{
    public class SketchDrawingResourceManager : MonoBehaviour
    {
        /// <summary>
        /// Set once in Awake and never cleared by this class.
        /// </summary>
        public static SketchDrawingResourceManager Instance;
        [Header("Prefabs for Visualisation")]
        public GameObject         _controlPointPrefab;
        public GameObject         _edgePrefab;
        public GameObject         _polygonPrefab;
        public GameObject         _solidPrefab;
        public GameObject         _touchPulse;
        public DraggableArrow     _draggableArrow;
        public LinefyArrow        _extrudeArrow;
        public Texture2D          _arrowTexture;
        /// <summary>
        /// Named palette colours, read through the ME_-prefixed getters.
        /// </summary>
        public Color              turquoise;
        public Color              blue;
        public Color              lime;
        public Color              musk;
        public Color              red;
        public Color              midgrey;
        public Color              charcoal;

        [Header("Materials for Mesh Visualisation")]
        [SerializeField] private Material _polyDefaultShapeMaterial;
        [SerializeField] private Material _polyInactiveShapeMaterial;
        [SerializeField] private Material _solidDefaultShapeMaterial;
        [SerializeField] private Material _transparentDefaultShapeMaterial;
        [SerializeField] private Material _solidInactiveShapeMaterial;
        
        [Header("Materials for Bevel Edges")]
        [SerializeField] private Material _bevelEdgeHoverMaterial;
        [SerializeField] private Material _bevelEdgeSeeThroughMaterial;

        [Header("Template Prefabs")]
        [SerializeField] private GameObject _sketchSurfaceTemplatePrefab;

        [Header("Gizmos")]
        [SerializeField] private GameObject _pivotPoint;

        [Header("2D Scale Ruler")]
        [Tooltip(
            "Coloured bbox ruler for the 2D Scale tool. " +
            "Reached via SketchDrawingResourceManager.Sketch2DRuler.")]
        [SerializeField] private Sketch2DRulerService _sketch2DRulerService;

        [Header("Magnet Prefab References")]
        [SerializeField]
        private GameObject _magnetIndicatorPrefab;

        [Header("Alignment Tool Prefab References")]
        [SerializeField]
        private GameObject _alignmentBoundsGizmoPrefab;

        [Header("Global Color Settings")]
        public Color _defaultGizmoColor       = new Color(112f / 255f, 116f / 255f, 118f / 255f);
        public Color _selectedGizmoColor      = new Color(0f, 0f, 1f);
        public Color _defaultSolidColor       = new Color(60f / 255f, 120f / 255f, 200f / 255f);
        public Color _selectedSolidColor      = new Color(0f, 0f, 1f);
        public Color xColour                  = Color.red;
        public Color yColour                  = Color.green;
        public Color zColour                  = Color.blue;

        /// <summary>
        /// Each getter passes straight through to Instance with no caching or null check, so it
        /// reflects later Inspector or runtime changes to the field.
        /// </summary>
        public static GameObject SolidPrefab        => Instance._solidPrefab;
        public static GameObject SceneCPointPrefab  => Instance._controlPointPrefab;
        public static GameObject EdgePrefab         => Instance._edgePrefab;
        public static GameObject PolygonPrefab      => Instance._polygonPrefab;
        public static GameObject TouchPulse         => Instance._touchPulse;
        public static DraggableArrow DraggableArrow   => Instance._draggableArrow;
        public static LinefyArrow ExtrudeArrow       => Instance._extrudeArrow;
        public static Texture2D ArrowTexture        => Instance._arrowTexture;
        
        public static Material SolidDefaultShapeMaterial => Instance._solidDefaultShapeMaterial;
        public static Material TransparentDefaultShapeMaterial => Instance._transparentDefaultShapeMaterial;
        public static Material SolidInactiveShapeMaterial => Instance._solidInactiveShapeMaterial;
        
        public static Material PolyDefaultShapeMaterial => Instance._polyDefaultShapeMaterial;
        public static Material PolyInactiveShapeMaterial => Instance._polyInactiveShapeMaterial;
        
        public static Material BevelEdgeHoverMaterial => Instance._bevelEdgeHoverMaterial;
        public static Material BevelEdgeSeeThroughMaterial => Instance._bevelEdgeSeeThroughMaterial;

        public static Color DefaultGizmoColour  => Instance._defaultGizmoColor;
        public static Color SelectedGizmoColour => Instance._selectedGizmoColor;
        public static Color DefaultSolidColour  => Instance._defaultSolidColor;
        public static Color SelectedSolidColour => Instance._selectedSolidColor;
        public static Color XColour             => Instance.xColour;
        public static Color YColour             => Instance.yColour;
        public static Color ZColour             => Instance.zColour;
        public static Color ME_Turquoise        => Instance.turquoise;
        public static Color ME_Blue             => Instance.blue;
        public static Color ME_Lime             => Instance.lime;
        public static Color ME_Musk             => Instance.musk;
        public static Color ME_Red              => Instance.red;
        public static Color ME_Midgrey           => Instance.midgrey;
        public static Color ME_Charcoal         => Instance.charcoal;

        public static GameObject SketchSurfaceTemplatePrefab => Instance._sketchSurfaceTemplatePrefab;
        public static GameObject PivotPoint => Instance._pivotPoint;

        public static Sketch2DRulerService Sketch2DRuler => Instance._sketch2DRulerService;
        
        public static GameObject MagnetIndicatorPrefab => Instance._magnetIndicatorPrefab;
        
        public static GameObject AlignmentBoundsGizmoPrefab => Instance._alignmentBoundsGizmoPrefab;

        private void Awake()
        {
            if (Instance != null)
            {
                // Destroy(this) removes only this component, not its GameObject, so the
                // duplicate's other components stay alive.
                Destroy(this);
                return;
            }

            Instance = this;
        }
    }
}
