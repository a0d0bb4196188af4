// Stand-in for RotateInfo (IT_Gesture input toolkit): one two-finger rotation step.
using UnityEngine;

public class RotateInfo
{
    public float magnitude;
    public Vector2 pos1;
    public Vector2 pos2;
}
