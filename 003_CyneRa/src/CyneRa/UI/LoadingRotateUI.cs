/*
 * Spins the object about its local z axis by rotateSpeed degrees per second. FinishLoading resets
 * the angle and removes only this component, leaving the GameObject.
 */
using UnityEngine;

namespace CyneRa.UI
{
    public class LoadingRotateUI : MonoBehaviour
    {
        public float rotateSpeed;

        void Update()
        {
            transform.Rotate(Vector3.forward * (rotateSpeed * Time.deltaTime), Space.Self);
        }

        public void FinishLoading()
        {
            transform.localEulerAngles = Vector3.zero;
            Destroy(this);
        }
    }
}
