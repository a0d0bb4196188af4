// Stand-in for CameraBounds (Drag Camera 2D package): the rectangle (corners pointa and pointb, in world x/z) a top-down camera is kept inside.
using UnityEngine;

public class CameraBounds : MonoBehaviour
{
    public Vector3 pointa;
    public Vector3 pointb;
}
