// Stand-in for DragInfo (IT_Gesture input toolkit): one drag step.
using UnityEngine;

public class DragInfo
{
    public Vector2 pos;
    public Vector2 delta;
    public int index;
    public int fingerCount = 1;
    public bool isMouse;

    public DragInfo() { }

    public DragInfo(Vector2 pos, Vector2 delta, int fingerCount)
    {
        this.pos = pos;
        this.delta = delta;
        this.fingerCount = fingerCount;
    }

    public DragInfo(Vector2 pos, Vector2 delta, int index, int fingerCount, bool isMouse)
    {
        this.pos = pos;
        this.delta = delta;
        this.index = index;
        this.fingerCount = fingerCount;
        this.isMouse = isMouse;
    }
}
