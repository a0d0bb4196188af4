/*
 * Builds the pointer ray for a runtime editor window whose camera may render into a texture sized
 * differently from the screen. The screen point is first scaled by texture size over screen size,
 * then bounds-checked and cast. A zero-sized pixel rect or a point outside it returns a ray far
 * above the scene pointing up.
 */
using UnityEngine;
using Battlehub.RTCommon;
using Battlehub.RTHandles;
using Battlehub.Utils;
using System;
using UnityEngine.Serialization;

namespace CyneRa.PlanetCollabScene.RuntimeEditor
{
    public class PlanetRTEScenePointer : Pointer
    {
        public override Ray Ray
        {
            get
            {
                Vector2 screenPoint = ScreenPoint;                
                Rect pixelRect = m_window.Camera.pixelRect;
                if (pixelRect.width == 0 || pixelRect.height == 0)
                {
                    return new Ray(Vector3.up * float.MaxValue, Vector3.up);
                }

                Camera camera = m_window.Camera;
                if (camera != null && camera.targetTexture != null)
                {
                    RenderTexture targetTexture = camera.targetTexture;

                    // For a 960x540 texture on a 1920x1080 screen both factors are 0.5, so point
                    // (800, 600) becomes (400, 300).
                    float xFactor = targetTexture.width / (float)Screen.width;
                    float yFactor = targetTexture.height / (float)Screen.height;

                    screenPoint = new Vector2(screenPoint.x * xFactor, screenPoint.y * yFactor);
                }

                if (m_clampToCameraPixelRect && !pixelRect.Contains(screenPoint))
                {
                    return new Ray(Vector3.up * float.MaxValue, Vector3.up);
                }
                
                    
                return m_window.Camera.ScreenPointToRay(screenPoint);
            }
        }
    }
}
