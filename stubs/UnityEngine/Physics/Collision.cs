// Stand-in for UnityEngine.Collision (Unity engine): the other body of a contact, as passed to OnCollisionEnter/Stay/Exit.
namespace UnityEngine
{
    public class Collision
    {
        public Collision() { }
        public Collision(Collider collider) { this.collider = collider; }

        public Collider collider { get; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Vector3 relativeVelocity { get; set; }
    }
}
