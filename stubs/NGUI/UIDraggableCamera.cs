// Stand-in for NGUI's UIDraggableCamera (NGUI): a camera dragged over a root; reset keeps its position.
using UnityEngine;

public class UIDraggableCamera : MonoBehaviour
{
    public Transform rootForBounds;
    public Vector2 scale = Vector2.one;
    public void ResetToTop() { }
}
