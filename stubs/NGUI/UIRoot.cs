// Stand-in for NGUI's UIRoot (NGUI): the UI root; pixel size adjustment is 1.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public enum Scaling { Flexible, Constrained, ConstrainedOnMobiles }
    public Scaling scalingStyle = Scaling.Flexible;
    public int manualWidth = 1280;
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;

    public float pixelSizeAdjustment { get { return 1f; } }
    public int activeHeight { get { return Screen.height; } }
    public void UpdateScale(bool updateAnchors = true) { }
}
