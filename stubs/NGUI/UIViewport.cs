// Stand-in for NGUI's UIViewport (NGUI): keeps the corners that set a camera's viewport; the camera's rect is set from them on update.
using UnityEngine;

public class UIViewport : MonoBehaviour
{
    public Camera sourceCamera;
    public Transform topLeft;
    public Transform bottomRight;
    public float fullSize = 1f;

    public void OneShotUpdate() { }
}
