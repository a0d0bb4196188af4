// Stand-in for SVBoxSlider (HSV Color Picker): the saturation/value square of the picker; its texture is not drawn.
using UnityEngine;

public class SVBoxSlider : MonoBehaviour
{
    public void RegenerateSVTexture() { }
}
