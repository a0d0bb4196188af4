using UnityEngine;

namespace Sketch.Core
{
    /// <summary>
    /// Draws two axis-aligned dimension rulers around the sketch selection's
    /// bounding box:
    ///     - Width  (X extent) ruler
    ///     - Height (Y extent) ruler
    /// ShowBoundingBoxRuler places and updates both rulers, Hide() hides them.
    /// </summary>
    public class Sketch2DRulerService : MonoBehaviour
    {
        [Header("Dimension Lines (wire in prefab/scene)")]
        [Tooltip("Width (X) ruler. Set its _labelFormat to \"X: {0:F2}\".")]
        [SerializeField] private SketchRulerDimensionLine _widthLine;
        [Tooltip("Height (Y) ruler. Set its _labelFormat to \"Y: {0:F2}\".")]
        [SerializeField] private SketchRulerDimensionLine _heightLine;

        [Header("Axis Colours")]
        [Tooltip("X (width) axis colour — matches the 3D scale ruler's red.")]
        [SerializeField] private Color _xAxisColor = new Color(0.937f, 0.215f, 0.258f, 0.8f);
        [Tooltip("Y (height) axis colour — matches the 3D scale ruler's green.")]
        [SerializeField] private Color _yAxisColor = new Color(0.509f, 0.737f, 0f, 0.8f);

        [Header("Layout")]
        [Tooltip("World-space distance the ruler sits outside the bounding box, past the handles.")]
        [SerializeField] private float _offsetDist = 0.75f;

        /// <summary>
        /// Last camera given to the rulers; kept so SetCamera is called only when the camera
        /// changes.
        /// </summary>
        private Camera _camera;

        // Pulls the current sketch camera and hands it to both rulers whenever it changes.
        private void EnsureCamera()
        {
            Camera current = SketchCameraManager.Instance != null
                ? SketchCameraManager.Instance.SketchCamera
                : null;
            // A missing camera keeps the previous one instead of clearing it.
            if (current == null || current == _camera)
                return;
            _camera = current;
            if (_widthLine != null) _widthLine.SetCamera(_camera);
            if (_heightLine != null) _heightLine.SetCamera(_camera);
        }

        /// <summary>
        /// Shows/updates both rulers around the selection's bounding box.
        /// </summary>
        /// <param name="widthStart">One endpoint of the width (X) ruler span.</param>
        /// <param name="widthEnd">Other endpoint of the width (X) ruler span.</param>
        /// <param name="width">Bounding-box width (X extent).</param>
        /// <param name="widthOffsetDir">Direction in which the width ruler is offset.</param>
        /// <param name="heightStart">One endpoint of the height (Y) ruler span.</param>
        /// <param name="heightEnd">Other endpoint of the height (Y) ruler span.</param>
        /// <param name="height">Bounding-box height (Y extent).</param>
        /// <param name="heightOffsetDir">Direction in which the height ruler is offset.</param>
        /// <param name="referenceTransform">Transform the spans are given relative to.</param>
        public void ShowBoundingBoxRuler(Vector3 widthStart, Vector3 widthEnd, float width, Vector3 widthOffsetDir,
                                          Vector3 heightStart, Vector3 heightEnd, float height, Vector3 heightOffsetDir,
                                          Transform referenceTransform)
        {
            // Refreshed every call because the sketch camera can be swapped while the rulers are
            // shown.
            EnsureCamera();

            if (_widthLine != null)
            {
                // The span length is passed twice, as measured length and label value, so the text
                // shows the true bounding-box size.
                _widthLine.UpdateAxisLine(widthStart, widthEnd, width, referenceTransform, _offsetDist, 1f, _xAxisColor, widthOffsetDir, false, width, false);
            }

            if (_heightLine != null)
            {
                _heightLine.UpdateAxisLine(heightStart, heightEnd, height, referenceTransform, _offsetDist, 1f, _yAxisColor, heightOffsetDir, false, height, false);
            }
        }

        /// <summary>
        /// Hides both rulers.
        /// </summary>
        public void Hide()
        {
            // Hiding leaves the cached camera as it is, so the next show doesn't re-set it unless
            // the camera changed.
            if (_widthLine != null)
                _widthLine.SetActive(false);

            if (_heightLine != null)
                _heightLine.SetActive(false);
        }
    }
}
