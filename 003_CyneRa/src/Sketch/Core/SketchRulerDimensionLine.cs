using UnityEngine;
using TMPro;
using Shapes;
using Sketch.Helper;

namespace Sketch.Core
{
    /// <summary>
    /// Draws one ruler from pooled Shapes lines and a TextMeshPro label. Every update fully
    /// rebuilds the visible parts from world positions.
    /// </summary>
    public class SketchRulerDimensionLine : MonoBehaviour
    {
        private const string DefaultLabelFormat = "{0:F2}";
        private const float FontSizeToWorldHeight = 0.1f;
        private const float RuntimeMaxLineThickness = 0.05f;
        private const float RuntimeMaxGuideLineThickness = 0.024f;
        private const float RuntimeMaxEndCapLengthMultiplier = 2.6f;
        private const float RuntimeMaxMajorTickLengthMultiplier = 3.2f;
        private const float RuntimeMaxMinorTickLengthMultiplier = 2.2f;
        private const float RuntimeMaxMajorTickThicknessMultiplier = 0.52f;
        private const float RuntimeMaxMinorTickThicknessMultiplier = 0.42f;

        [Header("Lines")]
        [SerializeField] private Line _startGuideLine;
        [SerializeField] private Line _endGuideLine;
        [SerializeField] private Line _centerStartLine;
        [SerializeField] private Line _centerEndLine;
        [SerializeField] private Line[] _tickSegments;
        [SerializeField] private TextMeshPro _labelText;

        // Inspector override for the overlay-grid angle ruler. Set above 0 in the inspector (e.g. 3.5)
        // for a permanent, zoom-independent label size. When <= 0 the default camera-scaled sizing applies.
        [Tooltip("Set above 0 in the prefab to use a fixed label font size instead of camera scaling.")]
        [SerializeField] private float _fixedLabelFontSize = 0f;

        // Cached camera reference for fast access during hot-path updates
        private Camera _camera;

        // Drives the start/end label switch. Enter/exit dots are well apart (hysteresis): the label side
        // only flips once the ruler clears the wider dead zone, so it needs a real rotation before it
        // flips — subtle sweeps / tiny numeric drift around the 90-degree point no longer toggle it.
        private const float LabelVerticalRuleEnterDot = 0.07f; // |dot(line, camRight)| above this => vertical => use up rule (long edge)
        private const float LabelVerticalRuleExitDot = 0.13f;  // |dot(line, camRight)| below this => back to horizontal => normal rule
        private const float LabelFlipDecisiveDot = 0.05f; // rule dot must exceed this before we re-decide which side the start sits on
        /// <summary>
        /// This keeps state between frames. Together with _labelFlipSign, it makes the label's
        /// orientation depend on previous calls.
        /// </summary>
        private bool _labelUsesVerticalFlipRule;

        #region Unity Lifecycle

        private void Awake()
        {
            // The format is read from the label text in the prefab before anything overwrites it
            // with a number.
            CacheLabelFormatFromText();
            SetActive(false);
        }

        // Called once after instantiation to provide a direct camera reference
        public void SetCamera(Camera camera)
        {
            _camera = camera;
        }

        #endregion

        #region Public Methods

        // Enables or disables the dimension line and all its child visual parts
        public void SetActive(bool isActive)
        {
            // Children are hidden before the root is deactivated, so a later SetActive(true) does
            // not bring back stale parts.
            if (!isActive)
            {
                HideAllLineParts();
            }

            gameObject.SetActive(isActive);
        }

        // Updates all visual parts of the dimension line for a given axis movement
        public void UpdateAxisLine(
            Vector3 startWorldPos,
            Vector3 endWorldPos,
            float distance,
            Transform referenceTransform,
            float offsetDist,
            float sign,
            Color axisColor,
            Vector3 offsetDirection,
            bool showTicks = true,
            float? labelValue = null,
            bool labelAtEnd = false)
        {
            // Only the magnitude is measured. The sign of distance does not affect length,
            // thickness or gap, and lengths of 0.001 or less hide the ruler.
            float absDistance = Mathf.Abs(distance);

            // If there is nothing to show or required visuals are missing, hide
            if (referenceTransform == null || absDistance <= 0.001f || !HasRequiredVisuals())
            {
                SetActive(false);
                return;
            }

            SetActive(true);
            // Every part is hidden first and only the parts used in this layout are re-enabled by
            // SetLine. This way no part from an earlier layout stays visible.
            HideAllLineParts();

            // Lift both endpoints toward the camera so the lines draw above the grid
            Vector3 liftDirection = GetDrawLiftDirection();
            Vector3 liftedStartWorldPos = startWorldPos + liftDirection;
            Vector3 liftedEndWorldPos = endWorldPos + liftDirection;

            // Compute the world direction from start to end (used for offset and cap calculations)
            Vector3 worldLineDirection = liftedEndWorldPos - liftedStartWorldPos;

            // Guard against degenerate input where start and end are the same position
            if (worldLineDirection.sqrMagnitude <= 0.0001f)
            {
                SetActive(false);
                return;
            }

            // Normalise the direction to get a unit vector along our axis
            Vector3 unitLineDirection = worldLineDirection.normalized;

            // Determine the perpendicular direction used to push the guide lines away from the object
            Vector3 perpendicularOffsetDirection = GetOffsetDirection(unitLineDirection, referenceTransform, offsetDirection);

            // Compute the two offset points where the guide lines end and the dimension line runs
            Vector3 leftGuideStart = liftedStartWorldPos + perpendicularOffsetDirection * offsetDist * sign;
            // sign chooses which side of the measured points the dimension line sits on. With a
            // negative sign it moves opposite the offset direction.
            Vector3 rightGuideEnd = liftedEndWorldPos + perpendicularOffsetDirection * offsetDist * sign;

            // Compute the thickness value appropriate for the current camera and distance
            float lineThickness = GetLineThickness((liftedStartWorldPos + liftedEndWorldPos) * 0.5f, absDistance);

            // Guide lines (the two parallel dashed lines) should be thinner than the main dimension line
            float guideLineThickness = GetGuideLineThickness(lineThickness);

            // Only the guide lines use the inspector alpha. The main line and the ticks keep the
            // axis color's own alpha.
            Color axisFrameColor = new Color(axisColor.r, axisColor.g, axisColor.b, _guideLineAlpha);

            // Draw the dashed guide lines out to the offset points if the offset is meaningful
            if (offsetDist > 0.001f)
            {
                SetLine(_startGuideLine, liftedStartWorldPos, leftGuideStart, guideLineThickness, axisFrameColor, true);
                SetLine(_endGuideLine, rightGuideEnd, liftedEndWorldPos, guideLineThickness, axisFrameColor, true);
            }

            // Base measurement points before the label placement is resolved
            Vector3 baseLeftStart = leftGuideStart;
            Vector3 baseRightEnd = rightGuideEnd;

            // Center point where the floating label sits on top of the dimension line
            Vector3 centerPointForSplitRule = (baseLeftStart + baseRightEnd) * 0.5f;

            float labelGap = GetLabelGap(absDistance, centerPointForSplitRule);

            // Label sits at the measured end when requested (ruler: start at selected surface, label at actual end)
            bool useSplitLabelLayout = !labelAtEnd &&
                absDistance > labelGap &&
                _centerStartLine != null &&
                _centerEndLine != null;

            Vector3 finalCenterLineStart;
            Vector3 finalCenterLineEnd;

            // Draw or split the center line depending on whether the label gap fits
            if (useSplitLabelLayout)
            {
                // Each half of the split line stops halfGap short of the centre, leaving a hole of
                // labelGap around it. With absDistance 2 and labelGap 0.6, each half runs 0.7, so
                // the middle 0.6 stays empty for the label.
                float halfGap = (absDistance - labelGap) * 0.5f;
                finalCenterLineEnd = baseLeftStart + worldLineDirection.normalized * halfGap;
                finalCenterLineStart = baseRightEnd - worldLineDirection.normalized * halfGap;
                SetLine(_centerStartLine, baseLeftStart, finalCenterLineEnd, lineThickness, axisColor);
                SetLine(_centerEndLine, finalCenterLineStart, baseRightEnd, lineThickness, axisColor);
            }
            else
            {
                Line primaryCenterLine = GetPrimaryCenterLine();
                SetLine(primaryCenterLine, baseLeftStart, baseRightEnd, lineThickness, axisColor);
            }

            // Draw end caps or tick marks depending on user preference
            if (showTicks)
            {
                UpdateTickVisuals(baseLeftStart, baseRightEnd, unitLineDirection, perpendicularOffsetDirection, lineThickness, axisColor, absDistance, useSplitLabelLayout);
            }
            else
            {
                DrawEndCaps(baseLeftStart, baseRightEnd, unitLineDirection, lineThickness, axisColor);
            }

            // Place label on the wire line itself (split gap), or after the full line when ruler caps the end
            Vector3 floatingLabelAnchor;
            if (labelAtEnd)
            {
                // For end placement the anchor is the line end; UpdateLabel then pushes it further
                // along the line.
                floatingLabelAnchor = baseRightEnd;
            }
            else if (useSplitLabelLayout)
            {
                floatingLabelAnchor = centerPointForSplitRule;
            }
            else
            {
                // When the line is not split, the label is pushed sideways along the offset
                // direction. With font 1.05 and thickness 0.05: 1.05 * 0.1 * 0.5 * 1.3 ≈ 0.068,
                // plus 0.05, gives about 0.118.
                float labelClearance = GetFloatingLabelClearance(lineThickness, centerPointForSplitRule);
                floatingLabelAnchor = centerPointForSplitRule + perpendicularOffsetDirection * labelClearance;
            }

            // An explicit labelValue replaces the measured length in the text. Either value is
            // converted to display units and gets the rich-text unit suffix.
            UpdateLabel(floatingLabelAnchor, referenceTransform, FormatLabel(ImperialUnitHelper.ToDisplayValue(labelValue ?? absDistance), DrawingManager.GetUnitSuffixRichText()), unitLineDirection, labelAtEnd);
            ApplyLabelTextColor(axisColor);
        }

        #endregion

        #region Helpers - Label Only Mode

        // Shows only the label with the world-space angle value (no guide lines, no tick marks)
        public void UpdateLabelOnly(Vector3 position, Transform referenceTransform, float displayValue, Color lineColor)
        {
            // Values of 0.001 or less hide the whole ruler, including the label.
            if (referenceTransform == null || displayValue <= 0.001f || _labelText == null)
            {
                SetActive(false);
                return;
            }

            SetActive(true);
            HideAllLineParts();
            Vector3 liftedPosition = position + GetDrawLiftDirection();
            // Label-only mode passes no line direction, so the rotation falls back to facing the
            // camera.
            UpdateLabel(liftedPosition, referenceTransform, FormatLabel(displayValue));
            ApplyLabelTextColor(lineColor);
        }

        #endregion

        #region Helpers - Visibility & Validation

        // Checks that the components needed to render the dimension line are present
        private bool HasRequiredVisuals()
        {
            // At least one center line and the label are required. Guide lines and ticks are
            // optional.
            return GetPrimaryCenterLine() != null && _labelText != null;
        }

        // Hides every visual sub-object so the parent starts from a clean state each frame
        private void HideAllLineParts()
        {
            SetComponentActive(_startGuideLine, false);
            SetComponentActive(_endGuideLine, false);
            SetComponentActive(_centerStartLine, false);
            SetComponentActive(_centerEndLine, false);
            SetComponentActive(_labelText, false);

            if (_tickSegments != null)
            {
                for (int i = 0; i < _tickSegments.Length; i++)
                {
                    SetComponentActive(_tickSegments[i], false);
                }
            }
        }

        // Returns the single-segment center line, falling back to end line if start line is not assigned
        private Line GetPrimaryCenterLine()
        {
            // When only one half line is assigned, it carries the whole unbroken line.
            return _centerStartLine != null ? _centerStartLine : _centerEndLine;
        }

        #endregion

        #region Helpers - Drawing

        // Applies all line properties (from, to, width, style) to one shape component
        private void SetLine(Line line, Vector3 start, Vector3 end, float thickness, Color color, bool dashed = false)
        {
            if (line == null)
            {
                return;
            }

            line.gameObject.SetActive(true);
            line.enabled = true;
            // Shapes Line endpoints are in the line's local space, so world points are converted
            // through its transform.
            line.Start = line.transform.InverseTransformPoint(start);
            line.End = line.transform.InverseTransformPoint(end);
            line.Thickness = thickness;
            line.Color = color;
            line.Dashed = dashed;
        }

        // Draws the row of tick marks along the full length of the dimension line
        private void UpdateTickVisuals(
            Vector3 lineStart,
            Vector3 lineEnd,
            Vector3 lineDirection,
            Vector3 offsetDirection,
            float lineThickness,
            Color axisColor,
            float distance,
            bool skipLabelZone)
        {
            if (_tickSegments == null || _tickSegments.Length == 0)
            {
                return;
            }

            // Ticks point outward from the line — opposite of the guide-line offset direction
            Vector3 shrunkOutwardDirection = -offsetDirection.normalized;

            // A zero offset direction normalises to zero. In that case ticks face the viewer
            // through the camera cross product, or world up without a camera.
            if (shrunkOutwardDirection.sqrMagnitude <= 0.0001f)
            {
                shrunkOutwardDirection = _camera != null
                    ? Vector3.Cross(_camera.transform.forward, lineDirection).normalized
                    : Vector3.up;
            }

            // Compute how many ticks fit along this line based on world-space spacing
            int naturalTickCount = Mathf.RoundToInt(distance / _tickSpacing) + 1;

            // Guard against lines that are too short to show any ticks
            if (naturalTickCount < 4)
            {
                return;
            }

            // Use a dynamic minimum: short lines show fewer ticks to avoid clutter
            int dynamicMinimumTicks = distance >= _tickSpacing * _minTickCount
                ? _minTickCount
                : 4;

            // The upper bound is the pool size plus two because the first and last tick positions
            // sit on the line ends and are never drawn. With 10 tick segments, at most 12
            // positions are used and the 10 inner ones fill the pool.
            int totalTickCount = Mathf.Clamp(naturalTickCount, dynamicMinimumTicks, _tickSegments.Length + 2);

            // Iterate from the second tick to the second-to-last tick
            int segmentIndex = 0;
            // segmentIndex only advances when a tick is drawn, so ticks skipped in the label zone
            // free their slots for later ticks. Slots left unused stay hidden from
            // HideAllLineParts.
            for (int tickIndex = 1; tickIndex < totalTickCount - 1 && segmentIndex < _tickSegments.Length; tickIndex++)
            {
                // This is the ratio of this tick along the line, from 0 at the start to 1 at the
                // end. With 12 positions, tick 3 sits at 3/11, about 0.27.
                float currentTickRatio = (float)tickIndex / (totalTickCount - 1);

                // Skip ticks that fall inside the label gap zone
                if (skipLabelZone && currentTickRatio > _tickLabelGapStart && currentTickRatio < _tickLabelGapEnd)
                {
                    continue;
                }

                // Every Nth tick gets a larger multiplier to stand out visually
                bool isMajorTick = (tickIndex % _majorTickInterval == 0);

                // Cap the tick dimensions so they never overwhelm small lines
                float runtimeMaxLength = Mathf.Min(_majorTickLengthMultiplier, RuntimeMaxMajorTickLengthMultiplier);
                float runtimeMinLength = Mathf.Min(_minorTickLengthMultiplier, RuntimeMaxMinorTickLengthMultiplier);
                float appliedLengthMultiplier = isMajorTick ? runtimeMaxLength : runtimeMinLength;
                float runtimeMaxThickness = Mathf.Min(_majorTickThicknessMultiplier, RuntimeMaxMajorTickThicknessMultiplier);
                float runtimeMinThickness = Mathf.Min(_minorTickThicknessMultiplier, RuntimeMaxMinorTickThicknessMultiplier);
                float appliedThicknessMultiplier = isMajorTick ? runtimeMaxThickness : runtimeMinThickness;

                float tickLength = lineThickness * appliedLengthMultiplier;
                float tickThickness = lineThickness * appliedThicknessMultiplier;

                // World position of this tick on the main dimension line
                Vector3 tickBasePosition = Vector3.Lerp(lineStart, lineEnd, currentTickRatio);
                Vector3 tickEndPosition = tickBasePosition + shrunkOutwardDirection * tickLength;

                SetLine(_tickSegments[segmentIndex], tickBasePosition, tickEndPosition, tickThickness, axisColor);
                segmentIndex++;
            }
        }

        // Draws two perpendicular cap lines at either end of the dimension line (alternative to ticks)
        private void DrawEndCaps(Vector3 lineStart, Vector3 lineEnd, Vector3 lineDirection, float lineThickness, Color color)
        {
            // Determine the camera-facing perpendicular used for the cap height
            Vector3 capDirection;

            if (_camera != null)
            {
                // Cross product with the view direction gives a direction oriented toward the viewer
                capDirection = Vector3.Cross(_camera.transform.forward, lineDirection).normalized;
            }
            else
            {
                // Fallback: use the world forward as the reference when no camera is available
                capDirection = Vector3.Cross(Vector3.forward, lineDirection).normalized;
            }

            // Guard against a zero-length cross product (happens when the line aligns with the view)
            if (capDirection.sqrMagnitude <= 0.0001f)
            {
                capDirection = Vector3.up;
            }

            // Cap size scales with the line thickness so it looks proportional
            float runtimeCapMultiplier = Mathf.Min(_endCapLengthMultiplier, RuntimeMaxEndCapLengthMultiplier);
            // With the default multiplier of 4 capped to 2.6, a 0.05 line gets caps 0.13 long,
            // 0.065 each side of the end point.
            float capHalfSize = lineThickness * runtimeCapMultiplier * 0.5f;
            Vector3 capHalfOffset = capDirection * capHalfSize;

            // The caps reuse tick slots 0 and 1, which is only valid because ticks and caps are
            // never drawn in the same call.
            if (_tickSegments != null && _tickSegments.Length >= 2)
            {
                // Store the two end caps in the tick segment slots so they share the same pool
                SetLine(_tickSegments[0], lineStart - capHalfOffset, lineStart + capHalfOffset, lineThickness, color);
                SetLine(_tickSegments[1], lineEnd - capHalfOffset, lineEnd + capHalfOffset, lineThickness, color);
            }
            else
            {
                // Use the end guide line as a cap positioned at the far end
                SetLine(_endGuideLine, lineEnd - capHalfOffset, lineEnd + capHalfOffset, lineThickness, color);
            }
        }

        // Repositions the floating text label and updates its displayed value
        private void UpdateLabel(Vector3 labelPosition, Transform referenceTransform, string text, Vector3 lineDirection = default, bool placeBeyondEnd = false)
        {
            _labelText.gameObject.SetActive(true);
            _labelText.enabled = true;
            _labelText.text = text;

            // Override font size when the inspector sets a fixed size (bypasses camera scaling)
            if (_fixedLabelFontSize > 0f)
            {
                // TextMeshPro auto-sizing would overwrite fontSize, so it is turned off for the
                // fixed size. The camera-scaled branch leaves it as set on the component.
                _labelText.enableAutoSizing = false;
                _labelText.fontSize = _fixedLabelFontSize;
            }
            else
            {
                _labelText.fontSize = GetLabelFontSize(labelPosition);
            }

            // Force mesh update so textBounds reflects the new text and font size
            _labelText.ForceMeshUpdate();

            // Push label past the end of the ruler line so it never overlaps the line or caps
            if (placeBeyondEnd && lineDirection.sqrMagnitude > 0.0001f)
            {
                float labelHalfWidth = _labelText.textBounds.size.x * 0.5f
                    * Mathf.Abs(_labelText.transform.lossyScale.x);
                // The label's centre is moved out by 1.2 half-widths, so its near edge sits about
                // 10% of its width past the line end. textBounds is in local units, so lossyScale
                // converts it to world units.
                labelPosition += lineDirection.normalized * (labelHalfWidth * 1.2f);
            }

            _labelText.transform.position = labelPosition;
            _labelText.transform.rotation = GetLabelFacingRotation(referenceTransform, lineDirection);
        }

        #endregion

        #region Helpers - Orientation

        // Returns the small upward nudge applied to all drawn points so lines appear above the grid
        private Vector3 GetDrawLiftDirection()
        {
            // When we have a camera reference, lift along the camera's backward direction (toward viewer)
            if (_camera != null)
            {
                // The lift moves toward the viewer, so it works for any camera angle. The world-up
                // fallback only clears the grid from above.
                return -_camera.transform.forward * _drawLiftDistance;
            }

            // Fallback: lift along the world up axis
            return Vector3.up * _drawLiftDistance;
        }

        // Returns a unit vector pointing away from the object along the perpendicular of the line
        private Vector3 GetOffsetDirection(Vector3 lineDirection, Transform referenceTransform, Vector3 preferredOffsetDirection)
        {
            if (preferredOffsetDirection.sqrMagnitude > 0.0001f)
            {
                // The preferred direction is kept only for its component perpendicular to the
                // line, so the offset never slides the dimension line along its own axis.
                Vector3 projectedPreferredDirection = Vector3.ProjectOnPlane(preferredOffsetDirection, lineDirection);

                if (projectedPreferredDirection.sqrMagnitude > 0.0001f)
                {
                    return projectedPreferredDirection.normalized;
                }
            }

            // Use the camera forward as a second reference for plane calculation
            Vector3 lineFacingWorldDirection = _camera != null ? _camera.transform.forward : referenceTransform.up;

            // Cross product gives a direction that is perpendicular to both the line and the camera forward
            Vector3 outwardPerpendicularDirection = Vector3.Cross(lineDirection, lineFacingWorldDirection);

            // If cross product collapses (line is parallel to lineFacingWorldDirection), try alternatives
            if (outwardPerpendicularDirection.sqrMagnitude <= 0.0001f && _camera != null)
            {
                outwardPerpendicularDirection = Vector3.Cross(lineDirection, _camera.transform.up);
            }

            // Fallback to the object's right axis if everything else fails
            if (outwardPerpendicularDirection.sqrMagnitude <= 0.0001f)
            {
                outwardPerpendicularDirection = Vector3.Cross(lineDirection, referenceTransform.right);
            }

            // Final safety fallback: use world up
            return outwardPerpendicularDirection.sqrMagnitude <= 0.0001f
                ? Vector3.up
                : outwardPerpendicularDirection.normalized;
        }

        // Rotates the label quad so it stays readable from the current camera angle
        private Quaternion GetLabelFacingRotation(Transform referenceTransform, Vector3 lineDirection)
        {
            if (lineDirection.sqrMagnitude > 0.0001f)
            {
                Vector3 labelLineDirection = lineDirection.normalized;
                Vector3 labelForwardWorldDirection;
                Vector3 labelRightWorldDirection;

                if (_camera != null)
                {
                    float horizontalRuleDot = Vector3.Dot(labelLineDirection, _camera.transform.right);
                    float horizontalRuleAbs = Mathf.Abs(horizontalRuleDot);

                    // The enter and exit thresholds differ, so the rule keeps its state between
                    // 0.07 and 0.13. Small wobble near vertical therefore cannot switch it back
                    // and forth every frame.
                    if (_labelUsesVerticalFlipRule)
                    {
                        if (horizontalRuleAbs > LabelVerticalRuleExitDot)
                        {
                            _labelUsesVerticalFlipRule = false;
                        }
                    }
                    else if (horizontalRuleAbs < LabelVerticalRuleEnterDot)
                    {
                        _labelUsesVerticalFlipRule = true;
                    }

                    // Near vertical: read along the long edge (camera up); otherwise camera-right (forward on screen).
                    float directionDot = _labelUsesVerticalFlipRule
                        ? Vector3.Dot(labelLineDirection, _camera.transform.up)
                        : horizontalRuleDot;

                    // Only update the side when the rule is decisive; in the dead zone keep the last sign so
                    // the label can't oscillate around zero (the matched-axis twitch at ~90 deg rotations).
                    if (Mathf.Abs(directionDot) >= LabelFlipDecisiveDot)
                        _labelFlipSign = Mathf.Sign(directionDot);

                    // The line direction is reversed when it points left (or down under the
                    // vertical rule), so the text never appears mirrored or upside down on screen.
                    if (_labelFlipSign < 0f)
                    {
                        labelLineDirection = -labelLineDirection;
                    }
                }

                labelForwardWorldDirection = _camera != null
                    ? _camera.transform.forward
                    : (referenceTransform != null ? referenceTransform.forward : Vector3.forward);
                // The label's forward is projected onto the plane perpendicular to the line.
                // Together with the right vector built below, this makes the label's local X axis
                // equal the line direction, so the text runs along the line.
                labelForwardWorldDirection = Vector3.ProjectOnPlane(labelForwardWorldDirection, labelLineDirection);

                // The forward fallbacks apply in order: reference up, then the cross with world
                // up, then the cross with world forward. Any one of them yields a non-zero vector
                // for a unit line.
                if (labelForwardWorldDirection.sqrMagnitude <= 0.0001f && referenceTransform != null)
                {
                    labelForwardWorldDirection = Vector3.ProjectOnPlane(referenceTransform.up, labelLineDirection);
                }

                if (labelForwardWorldDirection.sqrMagnitude <= 0.0001f)
                {
                    labelForwardWorldDirection = Vector3.Cross(labelLineDirection, Vector3.up);
                }

                if (labelForwardWorldDirection.sqrMagnitude <= 0.0001f)
                {
                    labelForwardWorldDirection = Vector3.Cross(labelLineDirection, Vector3.forward);
                }

                labelForwardWorldDirection.Normalize();
                // This is passed as the up vector of LookRotation. For a unit forward
                // perpendicular to the line, the resulting local right axis is exactly
                // labelLineDirection.
                labelRightWorldDirection = Vector3.Cross(labelForwardWorldDirection, labelLineDirection);

                return Quaternion.LookRotation(labelForwardWorldDirection, labelRightWorldDirection);
            }

            // Without any line direction, orient the label to directly face the camera
            if (_camera != null)
            {
                Vector3 fallbackForward = _camera.transform.forward;
                Vector3 fallbackUp = Vector3.up;

                // If the camera is nearly top-down, use camera up as the reference to avoid LookRotation issues
                if (Mathf.Abs(Vector3.Dot(fallbackForward, fallbackUp)) > 0.999f)
                {
                    fallbackUp = _camera.transform.up;
                }

                return Quaternion.LookRotation(fallbackForward, fallbackUp);
            }

            if (referenceTransform != null)
            {
                // This tilts the label 90 degrees about the reference's X axis, which is used when
                // there is no camera and no line direction.
                return referenceTransform.rotation * Quaternion.Euler(Vector3.right * 90f);
            }

            return Quaternion.identity;
        }

        #endregion

        #region Helpers - Scaling & Font

        // Returns the guide-line thickness, capped by the runtime maximum and never thicker than the main line
        private float GetGuideLineThickness(float lineThickness)
        {
            float guideThickness = Mathf.Max(_baseGuideLineThickness, lineThickness * _guideThicknessRatio);
            // The guide line is kept no thicker than the main line and no thicker than 0.024. With
            // a main line of 0.05: max(0.028, 0.026) = 0.028, which is then capped to 0.024.
            return Mathf.Min(Mathf.Min(guideThickness, RuntimeMaxGuideLineThickness), lineThickness);
        }

        // Returns the world-space thickness for the main dimension line, adapting to camera type.
        // The line is also capped as a ratio of the measured distance, so a short ruler thins down
        // (down to _minLineThickness) instead of a huge camera-distance thickness dwarfing small objects.
        private float GetLineThickness(Vector3 worldPosition, float lineDistance)
        {
            // The base is capped by RuntimeMaxLineThickness, so an inspector value above 0.05 has
            // no effect.
            float thickness = Mathf.Min(_baseLineThickness, RuntimeMaxLineThickness);
            float cameraAwareThickness;

            if (_camera == null)
            {
                cameraAwareThickness = thickness;
            }
            else if (_camera.orthographic)
            {
                // Max with thickness keeps the upper clamp bound at or above the lower one, so the
                // Clamp range stays ordered even if the inspector maximum is set below the base.
                float cappedRuntimeMaxThickness = Mathf.Max(thickness, Mathf.Min(_orthoMaxThickness, RuntimeMaxLineThickness));
                cameraAwareThickness = Mathf.Clamp(
                    _camera.orthographicSize * _orthoThicknessScale,
                    thickness,
                    cappedRuntimeMaxThickness
                );
            }
            else
            {
                float cameraDistance = Vector3.Distance(_camera.transform.position, worldPosition);
                // Same ordering guard as the orthographic branch. Here the scale is driven by the
                // camera's distance to the line centre.
                float cappedRuntimeMaxThickness = Mathf.Max(thickness, Mathf.Min(_perspectiveMaxThickness, RuntimeMaxLineThickness));
                cameraAwareThickness = Mathf.Clamp(
                    cameraDistance * _perspectiveThicknessScale,
                    thickness,
                    cappedRuntimeMaxThickness
                );
            }

            // The thickness follows the measured length but never drops below _minLineThickness
            // and never exceeds the camera-aware ceiling. With defaults, a 0.5 ruler gives 0.5 *
            // 0.05 = 0.025 when the ceiling is higher.
            return Mathf.Clamp(lineDistance * _thicknessDistanceRatio, _minLineThickness, cameraAwareThickness);
        }

        // Returns how far above the center to push the floating label to avoid overlapping the line
        private float GetFloatingLabelClearance(float lineThickness, Vector3 labelWorldPosition)
        {
            float fontSize = GetLabelFontSize(labelWorldPosition);
            float labelHeight = fontSize * FontSizeToWorldHeight * 0.5f;

            return lineThickness + (labelHeight * 1.3f);
        }

        // Returns the display font size, scaling with camera type to keep the label readable
        private float GetLabelFontSize(Vector3 labelWorldPosition)
        {
            if (_camera == null)
            {
                return _baseLabelFontSize;
            }

            if (_camera.orthographic)
            {
                // In orthographic mode the font follows the zoom size, with a floor of
                // _orthoMinFontSize.
                return Mathf.Max(_orthoMinFontSize, _camera.orthographicSize * _orthoFontScale);
            }

            float cameraDistance = Vector3.Distance(_camera.transform.position, labelWorldPosition);

            // In perspective mode the font grows with distance but never drops below the base
            // size.
            return Mathf.Max(_baseLabelFontSize, cameraDistance * _perspectiveFontScale);
        }

        // Returns the width of the gap left in the center line for the label to occupy
        private float GetLabelGap(float distance, Vector3 labelWorldPosition)
        {
            float labelGap = GetLabelFontSize(labelWorldPosition) * _labelGapFontSizeMultiplier;
            float maximumLabelGap = distance * _labelGapMaxRatio;

            // The upper bound is lifted to _labelGapMin, so the gap is never smaller than the
            // minimum, even on short lines. With font 1.05 the raw gap is 2.625; on a 2-unit line
            // it is cut to 1.3.
            return Mathf.Clamp(labelGap, _labelGapMin, Mathf.Max(_labelGapMin, maximumLabelGap));
        }

        #endregion

        #region Helpers - Shape Management

        // Enables or disables the given Shapes.Line or TextMeshPro if it is assigned
        private static void SetComponentActive(Behaviour component, bool isActive)
        {
            if (component != null)
            {
                component.gameObject.SetActive(isActive);
                component.enabled = isActive;
            }
        }

        #endregion

        #region Helpers - Label Formatting

        private void CacheLabelFormatFromText()
        {
            bool labelFormatConfigured =
                !string.IsNullOrEmpty(_labelFormat) &&
                !string.Equals(_labelFormat, DefaultLabelFormat);

            // The text is only taken as the format when the inspector format is empty or left at
            // the default and the text contains a "{0" placeholder. Otherwise the inspector format
            // wins.
            if (_labelText == null || labelFormatConfigured || string.IsNullOrEmpty(_labelText.text) || !_labelText.text.Contains("{0"))
            {
                return;
            }

            _labelFormat = _labelText.text;
        }

        private string FormatLabel(float value, string dynamicSuffix = "")
        {
            return string.Format(GetPrecisionAdjustedLabelFormat(value), value) + dynamicSuffix;
        }

        private string GetPrecisionAdjustedLabelFormat(float value)
        {
            string format = string.IsNullOrEmpty(_labelFormat)
                ? DefaultLabelFormat
                : _labelFormat;

            // Only formats containing ":F2}" get adaptive precision. Any other format is used
            // exactly as written.
            if (!format.Contains(":F2}"))
            {
                return format;
            }

            float absValue = Mathf.Abs(value);

            // Small values get more decimals so they don't print as zero. 0.005 prints with four
            // decimals, 0.05 with three, and 0.5 with two.
            if (absValue < 0.01f)
            {
                return format.Replace(":F2}", ":F4}");
            }

            // This threshold is the same 0.1 value as FontSizeToWorldHeight, so changing that
            // constant also moves where three decimals start.
            if (absValue < FontSizeToWorldHeight)
            {
                return format.Replace(":F2}", ":F3}");
            }

            return format;
        }

        private void ApplyLabelTextColor(Color color)
        {
            if (_labelText == null)
            {
                return;
            }

            Color labelColor = color;
            // The label is always fully opaque, whatever alpha the axis color has.
            labelColor.a = 1f;
            _labelText.color = labelColor;
            _labelText.faceColor = labelColor;
            // The outline keeps the label readable over mesh and grid lines.
            _labelText.outlineColor = _labelOutlineColor;
            _labelText.outlineWidth = _labelOutlineWidth;
        }
        #endregion

        #region Inspector Fields

        [Header("Base Sizes")]

        // Base thickness used when no camera scaling is applied, in world units
        [Tooltip("Base thickness of the main dimension line in world units")]
        [SerializeField] private float _baseLineThickness = 0.05f;

        // Base thickness of the dashed guide lines drawn from the measured points to the dimension line
        [Tooltip("Base thickness of the dashed guide lines in world units")]
        [SerializeField] private float _baseGuideLineThickness = 0.028f;

        // Base font size used when no camera scaling is applied
        [Tooltip("Base font size when no camera scaling is applied")]
        [SerializeField] private float _baseLabelFontSize = 1.05f;

        // How thick the main line is relative to the measured distance (clamped to [_minLineThickness, camera-aware thickness])
        [Tooltip("Main line thickness as a ratio of the measured distance, so short rulers thin down instead of dwarfing small objects. The camera-aware thickness acts as the ceiling.")]
        [SerializeField] private float _thicknessDistanceRatio = 0.05f;

        // Minimum thickness floor for the main line
        [Tooltip("Minimum main line thickness in world units")]
        [SerializeField] private float _minLineThickness = 0.01f;

        [Header("Guide Line Appearance")]

        // Ratio of guide thickness to total line thickness
        [Tooltip("Guide line thickness as a ratio of the main line thickness (used when larger than base)")]
        [SerializeField] private float _guideThicknessRatio = 0.52f;

        // Alpha of the dashed guide lines (0 = fully transparent, 1 = fully opaque)
        [Tooltip("Alpha transparency of the dashed guide lines (0 = invisible, 1 = fully opaque)")]
        [SerializeField] private float _guideLineAlpha = 0.72f;

        [Header("Draw Lift")]

        // How far to push all drawn points toward the camera so nothing renders behind the grid
        [Tooltip("Distance to push the dimension lines toward the camera so they render above the grid")]
        [SerializeField] private float _drawLiftDistance = 0.08f;

        [Header("End Cap (Movement Lines)")]

        // Length multiplier of the perpendicular end-cap lines
        [Tooltip("End cap perpendicular line length as a multiplier of line thickness")]
        [SerializeField] private float _endCapLengthMultiplier = 4f;

        [Header("Orthographic Camera Scaling")]

        // Multiplied by orthoSize to tune line thickness in orthographic mode
        [Tooltip("Line thickness = orthoSize * this value")]
        [SerializeField] private float _orthoThicknessScale = 0.006f;

        // Hard cap on maximum line thickness in orthographic mode
        [Tooltip("Maximum line thickness in orthographic mode")]
        [SerializeField] private float _orthoMaxThickness = 0.06f;

        // Multiplied by orthoSize to tune font size in orthographic mode
        [Tooltip("Font size = orthoSize * this value")]
        [SerializeField] private float _orthoFontScale = 0.22f;

        // Hard cap on minimum font size in orthographic mode
        [Tooltip("Minimum font size in orthographic mode")]
        [SerializeField] private float _orthoMinFontSize = 0.85f;

        [Header("Perspective Camera Scaling")]

        // Multiplied by camera distance to tune line thickness in perspective mode
        [Tooltip("Line thickness = cameraDistance * this value")]
        [SerializeField] private float _perspectiveThicknessScale = 0.006f;

        // Hard cap on maximum line thickness in perspective mode
        [Tooltip("Maximum line thickness in perspective mode")]
        [SerializeField] private float _perspectiveMaxThickness = 0.5f;

        // Multiplied by camera distance to tune font size in perspective mode
        [Tooltip("Font size = cameraDistance * this value")]
        [SerializeField] private float _perspectiveFontScale = 0.18f;

        [Header("Label Gap (split in line for text)")]

        // These values control
        // whether the center line is split
        // how wide the gap is

        // How much font size contributes to the gap width
        [Tooltip("Gap width = fontSize * this multiplier")]
        [SerializeField] private float _labelGapFontSizeMultiplier = 2.5f;

        // Minimum gap width regardless of font size
        [Tooltip("Minimum gap width in world units")]
        [SerializeField] private float _labelGapMin = 0.38f;

        // Maximum gap as a fraction of the total line distance
        [Tooltip("Maximum gap as a ratio of the total line distance")]
        [SerializeField] private float _labelGapMaxRatio = 0.65f;

        [Header("Tick Marks")]

        // Distance between consecutive ticks in world units
        [Tooltip("World distance between each tick mark")]
        [SerializeField] private float _tickSpacing = 0.2f;

        // Minimum number of ticks regardless of line length
        [Tooltip("Minimum number of ticks to display")]
        [SerializeField] private int _minTickCount = 8;

        // Which tick index is drawn as a major tick
        [Tooltip("Every Nth tick is drawn as a major (larger) tick")]
        [SerializeField] private int _majorTickInterval = 5;

        // Length multiplier for major ticks
        [Tooltip("Major tick length = lineThickness * this value")]
        [SerializeField] private float _majorTickLengthMultiplier = 5.2f;

        // Length multiplier for minor ticks
        [Tooltip("Minor tick length = lineThickness * this value")]
        [SerializeField] private float _minorTickLengthMultiplier = 3.2f;

        [Tooltip("Major tick thickness = lineThickness * this value")]
        [SerializeField] private float _majorTickThicknessMultiplier = 0.72f;

        [Tooltip("Minor tick thickness = lineThickness * this value")]
        [SerializeField] private float _minorTickThicknessMultiplier = 0.58f;

        // Center gap zone ratios for tick suppression near the label
        [Tooltip("Ticks are hidden between these two ratios (0-1) of the line to leave space for the label")]
        [SerializeField] private float _tickLabelGapStart = 0.39f;
        [Tooltip("Ticks are hidden between these two ratios (0-1) of the line to leave space for the label")]
        [SerializeField] private float _tickLabelGapEnd = 0.61f;

        [Header("Label")]

        // Format string for the label text, {0} is the numeric value
        [Tooltip("Format string for the label. Use {0} for the numeric value, e.g. 'X: {0:F2}' or '{0:F2} deg'")]
        [SerializeField] private string _labelFormat = "{0:F2}";

        [Tooltip("Outline color used to keep labels readable when overlapping mesh or grid lines.")]
        [SerializeField] private Color _labelOutlineColor = new Color(0f, 0f, 0f, 0.88f);

        [Tooltip("TextMeshPro outline width for ruler labels.")]
        [SerializeField, Range(0f, 0.5f)] private float _labelOutlineWidth = 0.18f;

        // Sign of the side the label start currently sits on
        private float _labelFlipSign = 1f;

        #endregion
    }
}
