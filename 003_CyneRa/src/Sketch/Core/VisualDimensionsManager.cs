/*
 * Provides a single scene-wide instance that owns one editable dimension-line object, created
 * hidden in Awake. It forwards camera, position and visibility calls to that object.
 * UpdateDimensions shows and repositions the line on each call and hides it when the distance is
 * not positive. The info-dimensions prefab, when assigned, is instantiated once under this object
 * and no reference to it is kept.
 */
using Sketch.Components;
using UnityEngine;

namespace Sketch.Core
{
    public class VisualDimensionsManager : MonoBehaviour
    {
        public static VisualDimensionsManager Instance;

        [Header("Prefabs")]
        [SerializeField]
        private GameObject _visualLineEditableDimensionsPrefab;

        [SerializeField]
        private GameObject _visualLineInfoDimensionsPrefab;

        private UnityEngine.Camera _currentDrawCam;
        private VisualLineEditableDimensions _mainVisualLineDimensions;

        /// <summary>
        /// A second instance destroys only its own component, not its GameObject, and returns
        /// before instantiating anything, so only the first instance owns a dimension line. The
        /// editable prefab must be assigned and must carry a VisualLineEditableDimensions
        /// component.
        /// </summary>
        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(this);
                return;
            }

            Instance = this;

            var instantiate = Instantiate(_visualLineEditableDimensionsPrefab, transform);
            _mainVisualLineDimensions = instantiate.GetComponent<VisualLineEditableDimensions>();
            _mainVisualLineDimensions.gameObject.SetActive(false);

            if (_visualLineInfoDimensionsPrefab != null)
            {
                Instantiate(_visualLineInfoDimensionsPrefab, transform);
            }
        }

        private void OnDestroy()
        {
            if (_mainVisualLineDimensions != null)
            {
                Destroy(_mainVisualLineDimensions.gameObject);
            }
        }

        /// <summary>
        /// The camera is stored and also passed straight to the line, so the line picks up the
        /// camera even while it is hidden.
        /// </summary>
        public void SetCamera(UnityEngine.Camera cam)
        {
            _currentDrawCam = cam;
            if (_mainVisualLineDimensions != null)
            {
                _mainVisualLineDimensions.SetCamera(_currentDrawCam);
            }
        }

        /// <summary>
        /// A zero or negative distance, such as a zero-length line, hides the line and returns
        /// before the state or callback is changed. Otherwise the line is marked Confirmed and its
        /// callback is replaced on every call, so only the most recent onValueChanged receives
        /// edits.
        /// </summary>
        public void UpdateDimensions(Vector3 startWorldPos, Vector3 endWorldPos, float distance, Transform sketchPlaneTransform, float offsetDist, float sign, 
            VisualLineEditableDimensions.OnChangeValue onValueChanged, bool rotate = false)
        {
            if (_mainVisualLineDimensions == null)
            {
                return;
            }

            if (distance <= 0f)
            {
                _mainVisualLineDimensions.gameObject.SetActive(false);
                return;
            }

            _mainVisualLineDimensions.gameObject.SetActive(true);
            _mainVisualLineDimensions.CurrentState = VisualLineEditableDimensions.VisualDimensionState.Confirmed;
            _mainVisualLineDimensions.ValueChangeFunc = onValueChanged;
            _mainVisualLineDimensions.UpdateLineTransform(startWorldPos, endWorldPos, distance, sketchPlaneTransform, 
                offsetDist, sign, rotate);
        }

        public void ShowDimensions()
        {
            if (_mainVisualLineDimensions != null)
            {
                _mainVisualLineDimensions.gameObject.SetActive(true);
            }
        }

        public void HideDimensions()
        {
            if (_mainVisualLineDimensions != null)
            {
                _mainVisualLineDimensions.gameObject.SetActive(false);
            }
        }
    }
}
