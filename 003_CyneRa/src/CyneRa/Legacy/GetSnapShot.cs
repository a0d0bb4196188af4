/*
 * Runs as a coroutine that captures a screen rectangle from the editor shapes camera into
 * snapShotTexture, so callers read that field once it finishes. Unless the social manager is in
 * image-maker mode, active panels in panelsToHide are switched off for the capture, and only those
 * are switched back on. A single Instance is kept, and a later duplicate component destroys itself
 * in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace CyneRa.Legacy {
	public class GetSnapShot : MonoBehaviour
	{
		
		public List<GameObject> panelsToHide = new List<GameObject>();
		[HideInInspector]
		public Texture2D snapShotTexture;
		public static GetSnapShot Instance { get; private set; }
		
		const int TargetAntialiasingSamples = 8;
		const int RenderTextureDepth = 24;
		
		const TextureFormat GeneratorOrAlphaFormat = TextureFormat.ARGB32;
		const TextureFormat GeneralFormat = TextureFormat.RGB24;

		void Awake()
		{
			if (Instance != null && Instance != this)
			{
				Destroy(this);
				return;
			}

			Instance = this;
		}

		public IEnumerator TakeScreenshotSection(int offsetX, int offsetY, int width, int height, bool transparent = false)
		{
			int resultWidth = width;
			int resultHeight = height;
			
			// A negative offset shrinks both sizes by twice the overshoot and moves both offsets
			// inward by it. For example, offsetX -10 with a 100x80 request gives 80x60 at (0,
			// offsetY+10).
			if (offsetX < 0)
			{
				resultWidth += 2 * offsetX;
				resultHeight += 2 * offsetX;

				offsetY -= offsetX;
				offsetX -= offsetX;
			}

			if (offsetY < 0)
			{
				resultWidth += 2 * offsetY;
				resultHeight += 2 * offsetY;

				offsetX -= offsetY;
				offsetY -= offsetY;
			}

			if (resultWidth > Screen.width)
			{
				resultWidth = Screen.width;
			}

			if (resultHeight > Screen.height)
			{
				resultHeight = Screen.height;
			}
 
			// panelsToHide
			List<GameObject> hiddenPanels = new List<GameObject>();
			if (!SocialManager.Instance.isImageMaker)
			{
				foreach (var panel in panelsToHide)
				{
					if (panel != null && panel.activeSelf)
					{
						panel.SetActive(false);
						hiddenPanels.Add(panel);
					}
				}
			}

			yield return new WaitForEndOfFrame();

			// Renders the whole screen size with 8x MSAA into a temporary target, then reads the
			// requested rectangle from it while it is the active render texture.
			RenderTexture antiAliasedRenderTexture = new RenderTexture(Screen.width, Screen.height, RenderTextureDepth);
			antiAliasedRenderTexture.antiAliasing = TargetAntialiasingSamples;
			antiAliasedRenderTexture.useMipMap = false;
			antiAliasedRenderTexture.autoGenerateMips = false;

			Camera cam = ReferenceManagerSplash.Instance.editorShapesCamera;
			
			cam.targetTexture = antiAliasedRenderTexture;
			cam.Render();
			
			RenderTexture.active = antiAliasedRenderTexture;

			Rect rect = new Rect(offsetX, offsetY, resultWidth, resultHeight);
			
			// Alpha-capable ARGB32 is used when transparency is requested or for image-maker mesh
			// rendering; otherwise RGB24.
			TextureFormat usedFormat = ((SocialManager.Instance.isImageMaker && ProductCreator.meshRendering) || transparent) 
				? GeneratorOrAlphaFormat
				: GeneralFormat;

			var screenCap = new Texture2D(resultWidth, resultHeight, usedFormat, mipChain: false);
			screenCap.ReadPixels(rect, 0, 0);
			screenCap.Apply();

			// The camera target and active render texture are cleared before the temporary texture
			// is destroyed.
			cam.targetTexture = null;
			RenderTexture.active = null;
			DestroyImmediate(antiAliasedRenderTexture);
			
			screenCap.name = $"snapshot {resultWidth} x {resultHeight}";
			snapShotTexture = screenCap;

			// Only the panels hidden by this capture are turned on again.
			if (!SocialManager.Instance.isImageMaker)
			{
				foreach (var panel in hiddenPanels)
				{
					if (panel != null)
					{
						panel.SetActive(true);
					}
				}
			}
		}
	}
}
