/*
 * Every LateUpdate, gives this object the assigned camera's forward and up axes so it stays turned
 * toward the viewer; it does nothing while no camera is set.
 */
using UnityEngine;

namespace Sketch.Tool
{
    public class FaceCameraBillboard : MonoBehaviour
    {
        [SerializeField] private Camera _camera;
        private void LateUpdate()
        {
            if (_camera == null) return;
            
            var camTr = _camera.transform;
            transform.rotation = Quaternion.LookRotation(camTr.forward, camTr.up);
        }
    }
}
