// Stand-in for NGUI's UISlider (NGUI): a progress bar the user drags: dragged to a value, it is dragged while its value changes (onChange) and the drag's end runs onDragFinished.
public class UISlider : UIProgressBar
{
    bool mDragged;

    public bool isDragged { get { return mDragged; } }
    public float sliderValue { get { return value; } set { this.value = value; } }

    /// <summary>The user's drag of its thumb to a value: pressed, moved there (its change while dragged), released (its drag's end).</summary>
    public void DragTo(float val)
    {
        mDragged = true;
        try { value = val; }
        finally { mDragged = false; }
        FinishDrag();
    }
}
