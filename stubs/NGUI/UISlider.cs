// Stand-in for NGUI's UISlider (NGUI): a progress bar the user drags.
public class UISlider : UIProgressBar
{
    public bool isDragged { get { return false; } }
    public float sliderValue { get { return value; } set { this.value = value; } }
}
