using UnityEngine;

namespace RuntimeGizmos
{
    public abstract class TransformGizmo : MonoBehaviour
    {
    }
}
