// Stand-in for NGUI's UIDragCamera (NGUI): forwards drags to a draggable camera.
using UnityEngine;

public class UIDragCamera : MonoBehaviour
{
    public UIDraggableCamera draggableCamera;
}
