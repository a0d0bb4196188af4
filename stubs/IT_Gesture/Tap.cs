// Stand-in for Tap (IT_Gesture input toolkit): a tap or long touch.
using UnityEngine;

public class Tap
{
    public Vector2 pos;
    public int count = 1;
    public int fingerCount = 1;
    public bool isMouse;
}
