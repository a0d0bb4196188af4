/*
 * Tints a slider's fill and handle graphics between a low and a high colour according to the
 * slider's position.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlanetCollab_SliderColourLerp : MonoBehaviour
{
    [SerializeField] private Slider slider;
    [SerializeField] private Color low;
    [SerializeField] private Color high;
    [SerializeField] private Graphic colourTarget;
    [SerializeField] private Graphic handleTarget;

    private void Start()
    {
        slider.onValueChanged.AddListener(UpdateColor);
        // Applies the colour once at start, since the listener only fires on later changes.
        UpdateColor(slider.value);
    }

    public void UpdateColor(float f)
    {
        // Scales the value to 0–1 within the slider's range; for a 0–10 slider, 5 gives t = 0.5,
        // the midpoint colour.
        float t = Mathf.InverseLerp(slider.minValue, slider.maxValue, f);
        colourTarget.color = Color.Lerp(low, high, t);
        handleTarget.color = Color.Lerp(low, high, t);
    }
}
