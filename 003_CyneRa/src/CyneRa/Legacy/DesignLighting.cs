/*
 * Ties a rotary knob and a set of colour buttons to the editor's directional light. Knob changes
 * rotate the light, briefly show a rotating indicator, and store the angle on the current design
 * when it is editable. Colour changes tint the platform light and the indicator lenses, store the
 * hex colour on the design, and re-apply the design's background colour. SetLightingAngle goes the
 * other way, turning a saved angle back into a knob position.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;


namespace CyneRa.Legacy
{

    public class DesignLighting : MonoBehaviour
    {


        public Button defaultLightingButton;
        public UI_Knob angleKnob;
        /// <summary>
        /// Added to the knob's 0–360 reading before wrapping, so the knob's zero point need not
        /// match the light's zero angle.
        /// </summary>
        [Range(0, 365)] public float angleOffset;
        public Color currentLightColour;
        /// <summary>
        /// Extra rotation used only for the indicator, on top of the light's wrapped angle.
        /// </summary>
        public float visualOffset;

        /// <summary>
        /// Lerp weight from background towards light colour; at 0.1 a black background under a pure
        /// red light becomes (0.1, 0, 0).
        /// </summary>
        public float lightColourToBackgroundRatio = 0.1f;
        public float visualIndicatorVisibleDuration = 1.5f;

        private void OnDisable()
        {
            // Cancels the pending timed hide before hiding at once, so a stale Invoke cannot fire
            // while the object is disabled.
            CancelInvoke("HideLightingVisual");
            HideLightingVisual();
        }

        public void AngleKnobUpdated()
        {
            // Example: knob 0.5 and offset 270 gives 180 + 270 = 450, which Repeat wraps to 90;
            // the light is then turned by −90 degrees about Z.
            var angle = Mathf.Repeat(angleKnob.KnobValue * 360 + angleOffset, 360);
            ReferenceManagerEditor.Instance.directionalLighting.transform.localEulerAngles = -Vector3.forward * angle;
            ShowVisualLighting();
            if (DesignManager.Instance.ShouldBeEditable())
            {
                var design = ShapeManager.Instance.GetDesign();
                if (design != null)
                {
                    // Stores the Z angle read back from the transform, not the local angle
                    // variable.
                    design.lightAngle = ReferenceManagerEditor.Instance.directionalLighting.transform.localEulerAngles.z;
                }
            }
        }

        private void ShowVisualLighting()
        {
            CancelInvoke("HideLightingVisual");
            // The inner Repeat matches the light angle in AngleKnobUpdated; visualOffset is added
            // afterwards and the sum is wrapped again.
            var angle = Mathf.Repeat(Mathf.Repeat(angleKnob.KnobValue * 360 + angleOffset, 360) + visualOffset, 360);
            ReferenceManagerEditor.Instance.lightingRotationOrigin.localEulerAngles = -Vector3.forward * angle;
            ReferenceManagerEditor.Instance.lightingVisualObject.SetActive(true);

            // Each call restarts the countdown, so the indicator stays visible until the knob has
            // been still for visualIndicatorVisibleDuration seconds.
            Invoke("HideLightingVisual", visualIndicatorVisibleDuration);
        }

        private void HideLightingVisual()
        {
            // The manager singleton may be gone when this runs from OnDisable during teardown.
            if (ReferenceManagerEditor.Instance != null)
            {
                ReferenceManagerEditor.Instance.lightingVisualObject.SetActive(false);
            }
        }

        public void SetLightingButtonPressed(Button button)
        {
            // Each colour button is expected to have children named "Image (Colour)" and
            // "SelectedObject"; the swatch colour is taken from the image.
            Image image = button.transform.Find("Image (Colour)").GetComponent<Image>();
            if (DesignManager.Instance.workspace.selectedLightingColourButton != button)
            {
                //Someother colour button was selected.
                DesignManager.Instance.workspace.selectedLightingColourButton = button;
                foreach (Button colourButton in DesignManager.Instance.workspace.lightingColourButtons)
                {
                    // Only the button that owns the pressed swatch shows its selection marker.
                    colourButton.transform.Find("SelectedObject").gameObject.SetActive(image.transform
                        .IsChildOf(colourButton.transform));
                }

                SetDesignLightColour(image.color);
                ShowVisualLighting();
            }
            else
            {
                //Already selected, so show colour picker
                if (button == defaultLightingButton)
                {
                    // A second press on the default button does nothing; on any other button it
                    // opens the custom colour picker.
                    return;
                }

                DesignManager.Instance.customColour.OpenCustomColourPicker(image.color, CustomColourType.Lighting);
            }
        }

        public void SetDesignLightColour(string hexCode)
        {
            // An empty or null code becomes white, and a missing '#' is added before parsing.
            if (string.IsNullOrEmpty(hexCode)) hexCode = "FFFFFF";
            if (!hexCode.StartsWith("#")) hexCode = "#" + hexCode;
            Color colour = Color.white;
            ColorUtility.TryParseHtmlString(hexCode, out colour);
            SetDesignLightColour(colour);
        }


        public void SetDesignLightColour(Color colour)
        {
            ReferenceManagerEditor.Instance.platformLight.color = colour;

            foreach (var lensMat in ReferenceManagerEditor.Instance.lightingVisualLensMaterials)
            {
                lensMat.color = colour;
            }
            
            currentLightColour = colour;

            var design = ShapeManager.Instance.GetDesign();
            if (design != null)
            {
                design.lightColor = ColorUtility.ToHtmlStringRGB(colour);

                //Update background colour
                Color oldBackgroundColour = Color.white;
                // Background defaults to white when the design has no stored bgColor.
                if (!string.IsNullOrEmpty(design.bgColor))
                {
                    string backgroundHexCode = design.bgColor;
                    if (!backgroundHexCode.StartsWith("#")) backgroundHexCode = "#" + backgroundHexCode;
                    ColorUtility.TryParseHtmlString(backgroundHexCode, out oldBackgroundColour);
                }

                DesignManager.Instance.SetBackgroundColor(oldBackgroundColour, false);
            }
        }

        public Color GetLightInfluencedBackgroundColour(Color originalColour)
        {
            // A pure white light leaves the background untouched; any other colour blends by
            // lightColourToBackgroundRatio.
            if (currentLightColour == Color.white)
            {
                return originalColour;
            }
            else
            {
                return Color.Lerp(originalColour, currentLightColour, lightColourToBackgroundRatio);
            }
        }
        
        public void SetLightingAngle(float angle)
        {
            ReferenceManagerEditor.Instance.directionalLighting.transform.localEulerAngles = Vector3.forward * angle;
            SetAngleKnobToAngle(angle);
        }

        public void SetAngleKnobToAngle(float angle)
        {
            // Inverts the knob mapping for clockwise rotation; with angle 90 and offset 0 the knob
            // value is 1 − 0.25 = 0.75.
            float knobValue = 1 - ((angle + angleOffset) / 360); // Clockwise
            angleKnob.SetKnobValue(knobValue, 0, false);
        }
        
        
    }
}
