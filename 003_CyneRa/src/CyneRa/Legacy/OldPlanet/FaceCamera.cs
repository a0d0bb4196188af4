/*
 * Each frame turns this object so its forward axis points at the assigned camera, then zeroes its
 * local roll; with no camera it does nothing.
 */
using UnityEngine;

namespace CyneRa.Legacy.OldPlanet
{
    public class FaceCamera : MonoBehaviour
    {
         public Camera camera;
         void Update()
         {
             if (camera)
             {
                 var dir = (camera.transform.position - transform.position).normalized;
                 transform.rotation = Quaternion.LookRotation(dir);
                 transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, 0f);
             }
         }
    }
}
