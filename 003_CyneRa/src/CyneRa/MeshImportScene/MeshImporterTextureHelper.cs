using UnityEngine;

namespace CyneRa.MeshImportScene
{
    /// <summary>
    /// Resizes a texture on the GPU by drawing it into a render texture and reading the pixels
    /// back.
    /// </summary>
    public static class MeshImporterTextureHelper
    {
        public static Texture2D Scaled(Texture2D src, int width, int height, FilterMode mode = FilterMode.Trilinear)
        {
            Rect texR = new Rect(0,0,width,height);
            _gpu_scale(src,width,height,mode);
			
            //Get rendered data back to a new texture
            Texture2D result = new Texture2D(width, height, TextureFormat.ARGB32, true);
            // ReadPixels copies from the render target that the scaling step made active, so the
            // two calls must run in this order.
            result.Reinitialize(width, height);
            result.ReadPixels(texR,0,0,true);
            result.Apply(true);
            RenderTexture rtt = RenderTexture.active;
            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(rtt);
            return result;
        }
        
        // Internal unility that renders the source texture into the RTT - the scaling method itself.
        static void _gpu_scale(Texture2D src, int width, int height, FilterMode fmode)
        {
            //We need the source texture in VRAM because we render with it
            src.filterMode = fmode;
            // Apply uploads the source to the GPU, because the draw samples the GPU copy.
            src.Apply(true);
			
            //Using RTT for best quality and performance. Thanks, Unity 5
            RenderTexture rtt = RenderTexture.GetTemporary(width, height, 32);
			
            //Set the RTT in order to render to it
            Graphics.SetRenderTarget(rtt);
			
            //Setup 2D matrix in range 0..1, so nobody needs to care about sized
            GL.LoadPixelMatrix(0,1,1,0);
			
            //Then clear & draw the texture to fill the entire RTT.
            GL.Clear(true,true,new Color(0,0,0,0));
            // The rectangle from 0 to 1 fills the whole target because of the pixel matrix set
            // above.
            Graphics.DrawTexture(new Rect(0,0,1,1),src);
        }
    }
}
