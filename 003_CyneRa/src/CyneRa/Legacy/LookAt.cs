using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Turns a character's head toward lookAtTargetPosition while looking is on, easing at speed,
    /// and back to its rest pose when off.
    /// </summary>
    public class LookAt : MonoBehaviour
    {
        public Transform head;
        public bool looking;
        public Vector3 lookAtTargetPosition;
        public float speed = 5f;

        private Quaternion _restRotation;

        private void Awake()
        {
            if (head == null)
            {
                head = transform;
            }
            _restRotation = head.localRotation;
        }

        private void LateUpdate()
        {
            float t = Mathf.Clamp01(speed * Time.deltaTime);
            Vector3 toTarget = lookAtTargetPosition - head.position;
            if (looking && toTarget.sqrMagnitude > 0f)
            {
                head.rotation = Quaternion.Slerp(head.rotation, Quaternion.LookRotation(toTarget), t);
            }
            else
            {
                head.localRotation = Quaternion.Slerp(head.localRotation, _restRotation, t);
            }
        }
    }
}
