using System;
using System.Collections;
using Custom.Tool;
using CyneRa.Legacy;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.Core
{
    /// <summary>
    /// Encapsulates the snapshot (thumbnail/preview texture) capture logic for a sketch design.
    /// Owns all snapshot state and coroutine management.
    /// </summary>
    public class SketchSnapshotHandler : MonoBehaviour
    {
        // Side length (px) of the square thumbnail written to the gallery design.
        private const int GallerySnapshotSize = 512;

        /// <summary>
        /// Only one capture runs at a time; a new request stops the old coroutine before it
        /// finishes, so its callback never fires.
        /// </summary>
        private Coroutine _getAndSaveSketchSnapshotCoroutine;
        /// <summary>
        /// Holds the uncropped screen capture when a separate square thumbnail was made; destroyed
        /// at the start of the next run so captures don't pile up.
        /// </summary>
        private Texture2D _lastFullResSnapshotTexture;

        /// <summary>
        /// The maximum distance (in world units) the snapshot camera is allowed to pull back to fit the whole design.
        /// Caps the "shapes scattered everywhere" case so a single outlier shape can't shrink the design to a tiny dot.
        /// </summary>
        [Header("Snapshot framing")]
        [SerializeField]
        [Tooltip("Maximum world-units the snapshot camera may pull back to fit the whole design. " +
                 "Caps the 'shapes scattered everywhere' case so the design can't shrink to nothing. " +
                 "The camera still frames the design from the user's current view angle.")]
        private float _maxSnapshotDistance = 200f;

        /// <summary>
        /// Captures a snapshot (preview texture) of the current design.
        /// Stops any in-progress snapshot coroutine before starting a new one.
        /// </summary>
        /// <param name="OnSnapshotComplete">Called with the resulting texture when done.</param>
        /// <param name="isFullScreen">True for full-screen capture (save dialog), false for gallery thumbnail.</param>
        /// <param name="useCurrentCameraView">
        /// If true, captures from the user's current camera position and orientation instead of
        /// auto-orbiting to fit the design.
        /// </param>
        public void GetAndSaveSketchSnapshot(Action<Texture2D> OnSnapshotComplete, bool isFullScreen = false, bool useCurrentCameraView = false)
        {
            // Stopping mid-run can leave the surfaces root hidden and the camera away from its
            // usual target, since the restore steps sit after the yields.
            if (_getAndSaveSketchSnapshotCoroutine != null)
            {
                StopCoroutine(_getAndSaveSketchSnapshotCoroutine);
                _getAndSaveSketchSnapshotCoroutine = null;
            }

            _getAndSaveSketchSnapshotCoroutine = StartCoroutine(GetAndSaveSketchSnapshotIEum(OnSnapshotComplete, isFullScreen, useCurrentCameraView));
        }

        /// <summary>
        /// Computes the combined axis-aligned bounds of all visible solids in the current design.
        /// </summary>
        public static Bounds GetDesignTotalBounds()
        {
            // With no visible solids this default stays a zero-size box at the origin, so framing
            // then centres on the origin.
            var totalBounds = new Bounds();
            var encapsulateFirst = false;
            foreach (Transform child in DrawingManager.SolidObjectsParentRoot)
            {
                if (child == null)
                {
                    continue;
                }

                var solidShape = child.GetComponent<Components.SolidShape>();
                if (solidShape == null || !solidShape.gameObject.activeInHierarchy)
                {
                    continue;
                }

                // The first solid seeds the bounds rather than encapsulating into the default box,
                // which would always pull the origin into the result.
                if (!encapsulateFirst)
                {
                    totalBounds = solidShape.AttachedMeshRenderer.bounds;
                    encapsulateFirst = true;
                }
                else
                {
                    totalBounds.Encapsulate(solidShape.AttachedMeshRenderer.bounds);
                }
            }

            return totalBounds;
        }

        private IEnumerator GetAndSaveSketchSnapshotIEum(Action<Texture2D> OnSnapshotComplete, bool isFullScreen, bool useCurrentCameraView)
        {
            var currentLoadedDesign = DrawingManager.SketchDesignDataHandler.LoadedDesign;
            if (currentLoadedDesign == null)
            {
                yield break;
            }

            // Dispose the previous full-resolution capture before taking a new one; the caller
            // that got it last time loses that texture.
            if (_lastFullResSnapshotTexture != null)
            {
                Destroy(_lastFullResSnapshotTexture);
                _lastFullResSnapshotTexture = null;
            }

            // Switch to 3D state so the surface snaps to close, then let the UI animations settle. Without this
            // wait the snapshot can be captured mid-animation.
            DrawingManager.SketchStateHandler.ChangeState(SketchStateType.Move3DShape);
            yield return new WaitForSeconds(0.1f);
            // Clearing the selection removes selection visuals from the picture; the second wait
            // lets that settle before the camera is read.
            UI.ContextWheel.SketchInteractableElement.SetSelectedObjects(null);
            yield return new WaitForSeconds(0.5f);
            var camera = SketchCameraManager.Instance.StereoCamera;
            var snapshotRotation = camera.transform.rotation;
            Vector3 snapshotPosition;

            if (useCurrentCameraView)
            {
                // User-chosen: capture from whatever angle/distance they currently have. No auto-reframing.
                snapshotPosition = camera.transform.position;
            }
            else
            {
                // Default: orbit straight back along the user's current look direction (never to one side of the design)
                // and pull back far enough that the whole design is in frame.
                var designBounds = GetDesignTotalBounds();
                // Thumbnails get a much wider margin (3x the size) than full-screen (1.1x), so the
                // design sits small and centred inside the later square crop.
                var expandFactor = isFullScreen ? 1.1f : 3.0f;
                // Expand adds the full amount to the size, so a 10-unit box grows by 20 to 30
                // units for factor 3.0.
                designBounds.Expand((expandFactor - 1.0f) * designBounds.size);

                var distance = CustomCameraController.GetFullViewDistance(camera, designBounds);
                // Clamp after expanding, so a far-off outlier can only push the camera back to the
                // configured maximum.
                distance = Mathf.Min(distance, _maxSnapshotDistance);

                // The camera keeps its user rotation; only the position is repositioned. It sits at
                // center - forward * distance, looking back toward the design center.
                snapshotPosition = designBounds.center - camera.transform.forward * distance;

                Debug.Log($"[<color=blue>{nameof(SketchSnapshotHandler)}</color>] <color=green>Bounds = {designBounds}, Distance = {distance}</color>");
            }

            // These values come from the live camera, not the computed snapshot position, so the
            // stored view is the user's view.
            currentLoadedDesign.cameraPosition = camera.transform.localPosition;
            currentLoadedDesign.cameraRotation = camera.transform.localEulerAngles;
            currentLoadedDesign.cameraFOV = camera.fieldOfView;
            yield return null;

            // The section rect to read back. Current-view mode and full-screen mode capture the whole screen;
            // the thumbnail path is limited to a fixed-size square.
            var fullScreenRequest = isFullScreen || useCurrentCameraView;
            var width = fullScreenRequest
                ? Screen.width
                : (Screen.width > GallerySnapshotSize ? GallerySnapshotSize : Screen.width);
            // Thumbnail height equals width, so the section starts square; on a 1080x1920 screen
            // it is 512x512 at offset (284, 704).
            var height = fullScreenRequest ? Screen.height : width;
            var offsetX = (int)(0.5f * (Screen.width - width));
            var offsetY = (int)(0.5f * (Screen.height - height));

            // Hide the drawing surfaces so they don't appear in the captured picture; they are
            // shown again after the capture.
            if (DrawingManager.SurfacesRoot != null)
            {
                DrawingManager.SurfacesRoot.gameObject.SetActive(false);
            }

            yield return StartCoroutine(TakeScreenshotSection(
                offsetX,
                offsetY,
                width,
                height,
                currentLoadedDesign,
                snapshotPosition,
                snapshotRotation));

            if (DrawingManager.SurfacesRoot != null)
            {
                DrawingManager.SurfacesRoot.gameObject.SetActive(true);
            }

            // Report the separately kept full-resolution capture if there is one, otherwise the design's stored snapshot.
            OnSnapshotComplete?.Invoke(
                _lastFullResSnapshotTexture != null ? _lastFullResSnapshotTexture : currentLoadedDesign.snapshotTexture);
        }

        private IEnumerator TakeScreenshotSection(int offsetX, int offsetY, int width, int height, DesignInfo snapShotSaveTarget, Vector3 snapshotPosition, Quaternion snapshotRotation, bool transparent = false, float delay = 0)
        {
            var srcWidth = width;
            var srcHeight = height;
            // A negative offset means the section is larger than the screen; both sides shrink by
            // twice the overflow to stay square and centred.
            if (offsetX < 0)
            {
                srcWidth += 2 * offsetX;
                srcHeight += 2 * offsetX;
                offsetY -= offsetX;
                offsetX -= offsetX;
            }

            if (offsetY < 0)
            {
                srcWidth += 2 * offsetY;
                srcHeight += 2 * offsetY;
                offsetX -= offsetY;
                offsetY -= offsetY;
            }

            // Final clamp to the screen, since the render texture below is exactly screen-sized.
            if (srcWidth > Screen.width)
            {
                srcWidth = Screen.width;
            }

            if (srcHeight > Screen.height)
            {
                srcHeight = Screen.height;
            }

            // An alpha format is used only for transparent captures or the image-maker
            // mesh-rendering path; otherwise RGB24.
            var resultTex = SocialManager.Instance.isImageMaker && ProductCreator.meshRendering || transparent
                ? new Texture2D(srcWidth, srcHeight, TextureFormat.RGBA32, mipChain: false)
                : new Texture2D(srcWidth, srcHeight, TextureFormat.RGB24, mipChain: false);

            // Read back after the frame finishes rendering so the UI and scene state are final.
            yield return new WaitForEndOfFrame();
            var rt = new RenderTexture(Screen.width, Screen.height, 24);

            // Temporarily move camera to the snapshot position
            var camera = SketchCameraManager.Instance.StereoCamera;
            // The camera is moved only for this one manual render and put back right after, so the
            // user's view is unchanged.
            var originalPosition = camera.transform.position;
            var originalRotation = camera.transform.rotation;
            camera.transform.SetPositionAndRotation(snapshotPosition, snapshotRotation);

            camera.targetTexture = rt;
            camera.Render();
            RenderTexture.active = rt;
            var rect = new Rect(offsetX, offsetY, srcWidth, srcHeight);
            resultTex.ReadPixels(rect, 0, 0);
            resultTex.Apply();

            camera.targetTexture = null;
            RenderTexture.active = null;
            // Clearing targetTexture and the active RT before destroying keeps later renders from
            // pointing at a freed texture.
            DestroyImmediate(rt);

            // Restore original camera position
            camera.transform.SetPositionAndRotation(originalPosition, originalRotation);

            resultTex.name = $"snapshot {srcWidth} x {srcHeight}";

            var finalTexture = resultTex;

            if (snapShotSaveTarget != null)
            {
                // Square off and shrink the capture for the stored snapshot.
                finalTexture = BuildSquareThumbnail(resultTex, GallerySnapshotSize);
                snapShotSaveTarget.snapshotTexture = finalTexture;
                snapShotSaveTarget.snapshotThumbnail = finalTexture;
            }

            // Track the full-resolution screen capture so it can be disposed on the next snapshot run.
            _lastFullResSnapshotTexture = finalTexture != resultTex ? resultTex : null;
        }

        /// <summary>
        /// Builds a square (1:1) thumbnail from a captured screen texture. Crops the captured texture to a centered square
        /// and shrinks it to a fixed side length.
        /// </summary>
        private static Texture2D BuildSquareThumbnail(Texture2D source, int size)
        {
            if (source == null)
            {
                return null;
            }

            // Already square at or below the target: keep as-is (no extra crop/scale, no texture churn).
            if (source.width == source.height && source.width <= size)
            {
                // A capture already square and no larger than the target is returned as-is, so
                // callers may get the very same texture.
                return source;
            }

            // Center-crop to the largest square the capture allows.
            var side = Mathf.Min(source.width, source.height);
            // Integer halving puts an odd leftover pixel on the right/top side.
            var cropX = (source.width - side) / 2;
            var cropY = (source.height - side) / 2;

            var square = new Texture2D(side, side, source.format, mipChain: false);
            square.SetPixels(source.GetPixels(cropX, cropY, side, side));
            square.Apply();

            // Shrink the square to the final thumbnail size.
            if (side != size)
            {
                // Scales in place; a smaller square is scaled up to the target size.
                TextureScale.Bilinear(square, size, size);
            }

            square.name = $"snapshot thumbnail {size}x{size}";
            return square;
        }
    }
}
