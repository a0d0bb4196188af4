/*
 * Each frame it writes this object's up direction as the grid plane normal and the active sketch
 * camera's right and up axes into the shared grid material.
 */
using UnityEngine;

namespace Sketch.Graphics
{
    public class SetGridPlaneNormal : MonoBehaviour
    {
        public Material gridMaterial;

        // Update is called once per frame
        void Update()
        {
            var up = transform.up;
            up.Normalize();

            gridMaterial.SetVector("_GridPlaneNormal", up);

            // Update camera basis vectors
            Camera cam;
            // Picks StereoCamera when the manager reports the stereo camera as current, and
            // SketchCamera otherwise.
            if (Core.SketchCameraManager.Instance.CurrentCam == Core.SketchModuleCamType.StereoCamera)
                cam = Core.SketchCameraManager.Instance.StereoCamera;
            else
                cam = Core.SketchCameraManager.Instance.SketchCamera;

            // With no camera, the material keeps the camera axes written on an earlier frame.
            if (cam != null)
            {
                var camRight = cam.transform.right;
                var camUp = cam.transform.up;
                gridMaterial.SetVector("_CameraRight", camRight);
                gridMaterial.SetVector("_CameraUp", camUp);
            }
        }
    }
}
