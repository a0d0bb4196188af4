/*
 * Each frame turns this object's UIAnchor on or off, depending on whether _camera's viewport
 * rectangle still overlaps the screen.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class EnableAnchorWhenOnScreen : MonoBehaviour
    {
        public Camera _camera;
        protected UIAnchor anchor;
        void Start()
        {
            anchor = this.gameObject.GetComponent<UIAnchor>();
        }

        void Update()
        {
            anchor.enabled = IsCameraOnScreen();
        }

        bool IsCameraOnScreen()
        {
            //check if outside play ground
            if (_camera.rect.x > 1 || _camera.rect.y > 1)
            {
                return false;
            }

            if (_camera.rect.x < 0)
            {
                // A rect that starts left of the screen is off it when its width never reaches 0.
                // For example, x = -0.5 with width 0.4 ends at -0.1.
                if (_camera.rect.width < -_camera.rect.x)
                {
                    return false;
                }
            }

            if (_camera.rect.y < 0)
            {
                if (_camera.rect.height < -_camera.rect.y)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
