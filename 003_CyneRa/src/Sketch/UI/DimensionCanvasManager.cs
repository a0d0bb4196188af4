/*
 * Shows a length label for a two-point dimension on a canvas. ShowLinearDimensions measures the
 * distance between the dimension's points. It places the label at their midpoint, pushed 20 pixels
 * sideways from the line on screen, and writes the unit-converted length to two decimals with the
 * unit suffix. The canvas starts hidden in Awake and changes visibility only through ToggleCanvas.
 * The label itself is hidden whenever the midpoint is not in front of the camera.
 */
using Sketch.Core;
using TMPro;
using UnityEngine;

namespace Sketch.UI
{
    public class DimensionCanvasManager : MonoBehaviour
    {
        [SerializeField] protected Canvas _dimensionCanvas;
        [SerializeField] protected TextMeshProUGUI _measurementText;

        private RectTransform _dimensionCanvasRT;

        public void Awake()
        {
            ToggleCanvas(false);

            // The cached canvas size turns viewport coordinates into canvas-centred positions.
            _dimensionCanvasRT = _dimensionCanvas.GetComponent<RectTransform>();
        }
        public void ToggleCanvas(bool isOn)
        {
            _dimensionCanvas.gameObject.SetActive(isOn);
        }

        public void ShowLinearDimensions(ScriptableObjectDimension line)
        {
            // The length is the world-space distance: points (0,0,0) and (3,4,0) give 5 before
            // unit conversion.
            var dist = Vector3.Distance(line.fromPoint, line.toPoint);

            ConvertWorldPositionsToUIPosition(_measurementText.rectTransform, line.fromPoint, line.toPoint, 20, SketchCameraManager.Instance.SketchCamera);

            SetDimensionText($"{Helper.ImperialUnitHelper.ToDisplayValue(dist):F2}{DrawingManager.GetUnitSuffix()}");
        }

        public void SetDimensionText(string value)
        {
            _measurementText.text = value;
        }

        private void ConvertWorldPositionToUIPosition(RectTransform uiElement, Vector3 worldPos, Camera camera, bool centre = true)
        {
            Vector3 screenPos = camera.WorldToScreenPoint(worldPos);

            if (screenPos.z > 0)
            {
                RectTransform rect = _dimensionCanvasRT;
                Vector2 ViewportPosition = camera.ScreenToViewportPoint(screenPos);
                Vector2 pos = new Vector2(
                (ViewportPosition.x * rect.sizeDelta.x) - (rect.sizeDelta.x * 0.5f),
                (ViewportPosition.y * rect.sizeDelta.y) - (rect.sizeDelta.y * 0.5f));

                if (centre)
                {
                    pos.x -= uiElement.sizeDelta.x * 0.5f;
                    pos.y -= uiElement.sizeDelta.y * 0.5f;
                }

                uiElement.anchoredPosition = pos;
            }
            else
            {
                //Not in view mode, so hide it
                uiElement.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Convert two positions to a single UI position between them and set the measurement text
        /// </summary>
        /// <param name="uiElement"></param>
        /// <param name="worldPos1"></param>
        /// <param name="worldPos2"></param>
        /// <param name="offsetDistance"></param>
        /// <param name="camera"></param>
        private void ConvertWorldPositionsToUIPosition(RectTransform uiElement, Vector3 worldPos1, Vector3 worldPos2, float offsetDistance, Camera camera)
        {
            Vector3 midpoint = (worldPos1 + worldPos2) / 2;

            Vector3 screenPos = camera.WorldToScreenPoint(midpoint);

            // A z of zero or less means the midpoint is not in front of the camera, so the label
            // is hidden rather than placed.
            if (screenPos.z > 0)
            {
                // Calculate the offset in the world direction of the midpoint
                Vector3 direction = (worldPos2 - worldPos1).normalized;
                // Projects a one-unit step along the line into screen space to get the line's
                // on-screen direction.
                Vector3 screenOffset = camera.WorldToScreenPoint(worldPos1 + direction) - camera.WorldToScreenPoint(worldPos1);

                // Apply an offset in a direction perpendicular to the line between the two points in screen space
                Vector3 perpendicularOffset = new Vector3(-screenOffset.y, screenOffset.x, 0f).normalized * offsetDistance;

                // Rotating that direction by 90 degrees gives the side offset. A line running
                // right on screen gives (0, offsetDistance), which moves the label up. A line
                // pointing straight at the camera has a near-zero direction, so no offset is
                // added.
                screenPos += perpendicularOffset;

                RectTransform rect = _dimensionCanvasRT;

                Vector2 ViewportPosition = camera.ScreenToViewportPoint(screenPos);
                // Maps viewport 0..1 to coordinates around the canvas centre, so the label must be
                // anchored at the centre. On a 1920 by 1080 canvas, viewport (0.75, 0.5) becomes
                // (480, 0).
                Vector2 pos = new Vector2(
                    ViewportPosition.x * rect.sizeDelta.x - rect.sizeDelta.x * 0.5f,
                    ViewportPosition.y * rect.sizeDelta.y - rect.sizeDelta.y * 0.5f);

                uiElement.anchoredPosition = pos;
                uiElement.gameObject.SetActive(true);
            }
            else
            {
                // Not in view mode, so hide it
                uiElement.gameObject.SetActive(false);
            }
        }
    }
}
