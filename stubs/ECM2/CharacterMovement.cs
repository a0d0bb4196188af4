// Stand-in for ECM2.CharacterMovement (Easy Character Movement 2): keeps the collision layers and the collider filter set (no collision is resolved).
using UnityEngine;

namespace ECM2
{
    public class CharacterMovement : MonoBehaviour
    {
        public delegate bool ColliderFilterCallback(Collider collider);

        public LayerMask collisionLayers = 1;
        public ColliderFilterCallback colliderFilterCallback;
    }
}
