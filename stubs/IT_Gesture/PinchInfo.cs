// Stand-in for PinchInfo (IT_Gesture input toolkit): one pinch step.
using UnityEngine;

public class PinchInfo
{
    public float magnitude;
    public Vector2 pos1;
    public Vector2 pos2;
}
