/*
 * Draws one textured Linefy line, built from the position and direction fields, for the sketch
 * stereo camera on the 3DScene layer every frame, in the editor as well. The Lines object is
 * created on the first Update and disposed on disable, so field changes take effect only after the
 * component is re-enabled.
 */
using Linefy;
using UnityEngine;
using Sketch.Core;

namespace Sketch.Components.UI
{
    [ExecuteInEditMode]
    public class LinefyArrow : MonoBehaviour
    {
        Lines lines;

        public Vector3   position;
        public Vector3   direction;
        public Texture2D texture;

        void Update()
        {
            if (lines == null)
            {
                lines                = new Lines(1);
                lines.widthMultiplier = 40;
                lines.texture        = texture;
                lines[0]             = new Line(position, direction);
                lines.SetTextureOffset(0, 0, 1);
            }

            int layer = LayerMask.NameToLayer("3DScene");
            lines.Draw(Matrix4x4.identity, SketchCameraManager.Instance.StereoCamera, layer);
        }

        void OnDisable()
        {
            if (lines != null)
            {
                lines.Dispose();
                lines = null;
            }
        }
    }
}
