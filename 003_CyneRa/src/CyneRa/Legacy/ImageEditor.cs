/*
 * Lets the user pan and zoom a photo behind a fixed-aspect crop box, then captures the boxed
 * screen area as a new texture for the selected design. SetTexture sizes the photo to fit the
 * screen and centres the four corner handles around it. Corner drags resize the box with its
 * aspect locked and its size at least minimalSize, the move button drags the whole box, and
 * background gestures pan, zoom or reset the photo. Every box change ends in OnViewportChanged,
 * which recentres the crop camera and buttons. Accept hides the handles and buttons, and
 * SaveSelectionAndClose reads the screen pixels inside the box, then destroys the editor.
 */
using System.Collections;
using UnityEngine;
using Screen = UnityEngine.Screen;

namespace CyneRa.Legacy
{
    public class ImageEditor : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake to the editor instance that woke most recently.
        /// </summary>
        public static ImageEditor Instance;

        /// <summary>
        /// Tolerance in local units around a corner handle's centre; the drag constraints in
        /// OnControlDragged count the pointer as past a handle only when it is more than this far
        /// beyond it.
        /// </summary>
        private float halfOfControlSize = 22f;

        public GameObject controlTopLeft;
        public GameObject controlTopRight;
        public GameObject controlBottomLeft;
        public GameObject controlBottomRight;
        public GameObject moveButton;
        public GameObject acceptButton;
        public GameObject cancelButton;
        /// <summary>
        /// Parent of the accept button; it follows the crop box centre and is hidden as a whole on
        /// accept.
        /// </summary>
        Transform buttonParent;

        public GameObject background;
        public UITexture texture;

        /// <summary>
        /// Transform of cameraViewport, cached in Awake; OnViewportChanged moves it to the crop box
        /// centre.
        /// </summary>
        Transform cropCameraTransform;
        public UIViewport cameraViewport;

        public GameObject overlay;

        /// <summary>
        /// Largest allowed texture scale; OnPinchOccurred clamps localScale.x to this.
        /// </summary>
        public float zoomMax = 10f;
        /// <summary>
        /// The smallest allowed texture scale is the reciprocal of this value, so 5 permits zooming
        /// out to 0.2.
        /// </summary>
        public float zoomMin = 5f;

        /// <summary>
        /// Smallest crop box size in local units; its x to y ratio also fixes the aspect ratio of
        /// the box.
        /// </summary>
        public Vector2 minimalSize;

        /// <summary>
        /// Width divided by height of minimalSize, or 1 when minimalSize.y is zero; every corner
        /// drag keeps the box at this ratio.
        /// </summary>
        float aspectRatio;
        /// <summary>
        /// Half the screen size, read once in Awake; handles and pointer positions are measured
        /// from the screen centre, so the screen edges lie at plus or minus these values.
        /// </summary>
        float halfOfScreenWidth;
        float halfOfScreenHeight;

        void Awake()
        {
            Instance = this;

            // A zero height would make the division infinite or NaN, so the box falls back to
            // square.
            if (minimalSize.y != 0)
            {
                aspectRatio = minimalSize.x / minimalSize.y;
            }
            else
            {
                aspectRatio = 1;
            }

            halfOfScreenWidth = Screen.width * 0.5f;
            halfOfScreenHeight = Screen.height * 0.5f;

            cropCameraTransform = cameraViewport.transform;
            // The viewport renders through the shared popups camera, which OnPinchOccurred also
            // uses for its screen-to-world conversion.
            cameraViewport.sourceCamera = ReferenceManagerSplash.Instance.popupsCamera;
        }

        void Start()
        {
            // Background drags pan the photo, move-button drags shift the whole box, and all four
            // corner handles share one resize handler that tells them apart by the GameObject it
            // receives.
            UIEventListener.Get(acceptButton.gameObject).onClick += OnAcceptButtonClicked;
            UIEventListener.Get(cancelButton.gameObject).onClick += OnCancelButtonClicked;
            UIEventListener.Get(background).onDoubleClick += OnBackgroundDoubleClicked;
            UIEventListener.Get(moveButton.gameObject).onDrag += OnSelectionDragged;

            UIEventListener.Get(background).onDrag += OnBackgroundDragged;
            UIEventListener.Get(controlTopLeft).onDrag += OnControlDragged;
            UIEventListener.Get(controlTopRight).onDrag += OnControlDragged;
            UIEventListener.Get(controlBottomLeft).onDrag += OnControlDragged;
            UIEventListener.Get(controlBottomRight).onDrag += OnControlDragged;

            buttonParent = acceptButton.transform.parent;
        }

        void OnDestroy()
        {
            // The editor owns the texture given to SetTexture: destroying the editor, by cancel or
            // after saving, destroys that source texture too.
            if (texture)
            {
                Destroy(texture.mainTexture);
            }
        }

        public void SetTexture(Texture2D newTexture)
        {
            // A missing texture closes the editor at once through the cancel path.
            if (newTexture == null)
            {
                OnCancelButtonClicked(null);
                return;
            }

            // Screen width scaled to a 768-unit screen height in integer arithmetic; on a
            // 1920x1080 screen this is 1920*768/1080 = 1365.
            int maxdimension = Screen.width * 768 / Screen.height;
            int minimumdimension = 768;
            int textureWidth = newTexture.width;
            int textureHeight = newTexture.height;
            float textureAspectRatio = (float)newTexture.width / (float)newTexture.height;

            // A too-small photo is first grown to minimalSize keeping its aspect ratio, then
            // shrunk to 90% of the scaled screen width and of 768 in height; the shrink steps run
            // last, so they win over the minimum.
            if (textureWidth < minimalSize.x)
            {
                textureWidth = (int)minimalSize.x;
                textureHeight = (int)(textureWidth / textureAspectRatio);
            }
            if (textureHeight < minimalSize.y)
            {
                textureHeight = (int)minimalSize.y;
                textureWidth = (int)(textureHeight * textureAspectRatio);
            }

            // Example: a 4000x3000 photo on that 1920x1080 screen has width 4000 > 1228.5, so it
            // becomes 1228x921; height 921 > 691.2 then makes it 921x691.
            if (textureWidth > maxdimension * 0.9f)
            {
                textureWidth = (int)(maxdimension * 0.9f);
                textureHeight = (int)(textureWidth / textureAspectRatio);
            }
            if (textureHeight > minimumdimension * 0.9f)
            {
                textureHeight = (int)(minimumdimension * 0.9f);
                textureWidth = (int)(textureHeight * textureAspectRatio);
            }

            texture.SetDimensions(textureWidth, textureHeight);
            texture.mainTexture = newTexture;

            int mulX, mulY;
            mulX = textureWidth;
            mulY = textureHeight;

            // Cross-multiplied aspect test, true when the displayed photo is wider than the box
            // ratio; the box then takes the photo's height (or the screen height when the photo is
            // not shorter than the screen) and derives its width from aspectRatio, otherwise it
            // starts from the width. With a square minimalSize and the 921x691 photo the box
            // becomes 691x691, centred at the origin.
            if (mulX * minimalSize.y > mulY * minimalSize.x)
            {
                float hCS = Screen.height > mulY ? mulY * 0.5f : halfOfScreenHeight;
                float wCS = hCS * aspectRatio;

                controlTopLeft.transform.localPosition = new Vector3(-wCS, hCS, 0f);
                controlTopRight.transform.localPosition = new Vector3(wCS, hCS, 0f);
                controlBottomLeft.transform.localPosition = new Vector3(-wCS, -hCS, 0f);
                controlBottomRight.transform.localPosition = new Vector3(wCS, -hCS, 0f);
            }
            else
            {
                float wCS = Screen.width > mulX ? mulX * 0.5f : halfOfScreenWidth;
                float hCS = wCS / aspectRatio;

                controlTopLeft.transform.localPosition = new Vector3(-wCS, hCS, 0f);
                controlTopRight.transform.localPosition = new Vector3(wCS, hCS, 0f);
                controlBottomLeft.transform.localPosition = new Vector3(-wCS, -hCS, 0f);
                controlBottomRight.transform.localPosition = new Vector3(wCS, -hCS, 0f);
            }
        }

        void OnAcceptButtonClicked(GameObject go)
        {
            // Top-right and bottom-left handles are switched off, top-left and bottom-right only
            // lose their children, and buttons and overlay are hidden, all before
            // SaveSelectionAndClose reads the screen.
            controlTopRight.SetActive(false);
            controlBottomLeft.SetActive(false);
            foreach(Transform child in controlTopLeft.transform)
            {
                child.gameObject.SetActive(false);
            }
            foreach (Transform child in controlBottomRight.transform)
            {
                child.gameObject.SetActive(false);
            }

            buttonParent.gameObject.SetActive(false);
            overlay.SetActive(false);

            // The capture runs as a coroutine because it has to wait for frames rendered after
            // these objects were hidden.
            StartCoroutine(SaveSelectionAndClose());
        }

        public void OnCancelButtonClicked(GameObject go)
        {
            // Destroying the editor also destroys the source photo through OnDestroy.
            Destroy(gameObject);
        }

        void OnBackgroundDoubleClicked(GameObject go)
        {
            // Resets both pan and zoom of the photo.
            texture.transform.localPosition = Vector3.zero;
            texture.transform.localScale = Vector3.one;
        }

        public void OnBackgroundDragged(GameObject go, Vector2 delta)
        {
            // The drag delta is added straight to the local position, so the photo follows the
            // pointer one to one only when local units match screen pixels.
            texture.transform.localPosition += (Vector3)delta;
        }

        void OnControlDragged(GameObject go, Vector2 delta)
        {
            // Pointer position converted to the handles' centred coordinates by subtracting half
            // the screen size.
            Vector2 mousePosition = new Vector2(Input.mousePosition.x - halfOfScreenWidth, Input.mousePosition.y - halfOfScreenHeight);
            float x = delta.x;
            float y = delta.y;
            // Current box width and height, taken from the top-right handle against its top-left
            // and bottom-right neighbours.
            float distX = controlTopRight.transform.localPosition.x - controlTopLeft.transform.localPosition.x;
            float distY = controlTopRight.transform.localPosition.y - controlBottomRight.transform.localPosition.y;

            if (go == controlTopLeft)
            {
                // Making constrain if widget size < minimal size
                if (delta.x < 0 && mousePosition.x > go.transform.localPosition.x + halfOfControlSize)
                {
                    // Outward drags are ignored on an axis while the pointer has moved past the
                    // handle into the box, as after the handle stopped at minimal size; the handle
                    // resumes once the pointer is back over it.
                    delta = new Vector2(0, delta.y);
                }
                if (delta.y > 0 && mousePosition.y < go.transform.localPosition.y - halfOfControlSize)
                {
                    delta = new Vector2(delta.x, 0);
                }

                // The larger delta axis drives the resize and the other is derived from
                // aspectRatio, with signs set so the top-left handle moves up as it moves left.
                // Example with aspectRatio 1: delta (-10, 3) gives x = -10, y = 10, growing the
                // box by 10 each way.
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                {
                    x = delta.x;
                    y = -x / aspectRatio;
                }
                else
                {
                    y = delta.y;
                    x = -y * aspectRatio;
                }

                // Limits are tried in order and only the first that applies is used: a box that
                // would drop under minimalSize snaps to exactly that size, else the handle stops
                // at the left or top screen edge with the other axis recomputed. Example: width
                // 210, minimal 200 and x = 15 would give 195, so x becomes 10.
                if (distX - x < minimalSize.x || distY + y < minimalSize.y)
                {
                    x = distX - minimalSize.x;
                    y = minimalSize.y - distY;
                }
                else if (go.transform.localPosition.x + x < -halfOfScreenWidth)
                {
                    x = -go.transform.localPosition.x - halfOfScreenWidth;
                    y = -x / aspectRatio;
                }
                else if (go.transform.localPosition.y + y > halfOfScreenHeight)
                {
                    y = halfOfScreenHeight - go.transform.localPosition.y;
                    x = -y * aspectRatio;
                }
            }
            else if (go == controlTopRight)
            {
                // Making constrain if widget size < minimal size
                if (delta.x > 0 && mousePosition.x < go.transform.localPosition.x - halfOfControlSize)
                {
                    // Mirror of the top-left constraint for a handle that grows the box to the
                    // right and up.
                    delta = new Vector2(0, delta.y);
                }
                if (delta.y > 0 && mousePosition.y < go.transform.localPosition.y - halfOfControlSize)
                {
                    delta = new Vector2(delta.x, 0);
                }

                // Right is also up for this handle, so x and y share a sign.
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                {
                    x = delta.x;
                    y = x / aspectRatio;
                }
                else
                {
                    y = delta.y;
                    x = y * aspectRatio;
                }

                // Width grows with x and height with y here; the edge checks use the right and top
                // screen limits.
                if (distX + x < minimalSize.x || distY + y < minimalSize.y)
                {
                    x = minimalSize.x - distX;
                    y = minimalSize.y - distY;
                }
                else if (go.transform.localPosition.x + x > halfOfScreenWidth)
                {
                    x = halfOfScreenWidth - go.transform.localPosition.x;
                    y = x / aspectRatio;
                }
                else if (go.transform.localPosition.y + y > halfOfScreenHeight)
                {
                    y = halfOfScreenHeight - go.transform.localPosition.y;
                    x = y * aspectRatio;
                }
            }
            else if (go == controlBottomLeft)
            {
                // Making constrain if widget size < minimal size
                if (delta.x < 0 && mousePosition.x > go.transform.localPosition.x + halfOfControlSize)
                {
                    // Mirror of the constraint for the bottom-left handle, which grows the box
                    // left and down.
                    delta = new Vector2(0, delta.y);
                }
                if (delta.y < 0 && mousePosition.y > go.transform.localPosition.y + halfOfControlSize)
                {
                    delta = new Vector2(delta.x, 0);
                }

                // Left is also down here, so x and y share a sign.
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                {
                    x = delta.x;
                    y = x / aspectRatio;
                }
                else
                {
                    y = delta.y;
                    x = y * aspectRatio;
                }

                // Both growth terms subtract, as moving left and down enlarges the box; the edge
                // checks use the left and bottom limits.
                if (distX - x < minimalSize.x || distY - y < minimalSize.y)
                {
                    x = distX - minimalSize.x;
                    y = distY - minimalSize.y;
                }
                else if (go.transform.localPosition.x + x < -halfOfScreenWidth)
                {
                    x = -go.transform.localPosition.x - halfOfScreenWidth;
                    y = x / aspectRatio;
                }
                else if (go.transform.localPosition.y + y < -halfOfScreenHeight)
                {
                    y = -go.transform.localPosition.y - halfOfScreenHeight;
                    x = y * aspectRatio;
                }
            }
            else
            {
                // BottomRight

                // Making constrain if widget size < minimal size
                if (delta.x > 0 && mousePosition.x < go.transform.localPosition.x - halfOfControlSize)
                {
                    // Mirror of the constraint for the bottom-right handle, which grows the box
                    // right and down.
                    delta = new Vector2(0, delta.y);
                }
                if (delta.y < 0 && mousePosition.y > go.transform.localPosition.y + halfOfControlSize)
                {
                    delta = new Vector2(delta.x, 0);
                }

                // Right means down for this handle, so y takes the opposite sign of x.
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                {
                    x = delta.x;
                    y = -x / aspectRatio;
                }
                else
                {
                    y = delta.y;
                    x = -y * aspectRatio;
                }

                // Width grows with x and height with minus y; the edge checks use the right and
                // bottom limits.
                if (distX + x < minimalSize.x || distY - y < minimalSize.y)
                {
                    x = minimalSize.x - distX;
                    y = distY - minimalSize.y;
                }
                else if (go.transform.localPosition.x + x > halfOfScreenWidth)
                {
                    x = halfOfScreenWidth - go.transform.localPosition.x;
                    y = -x / aspectRatio;
                }
                else if (go.transform.localPosition.y + y < -halfOfScreenHeight)
                {
                    y = -go.transform.localPosition.y - halfOfScreenHeight;
                    x = -y * aspectRatio;
                }
            }

            // The dragged handle moves, then its two neighbours follow along the shared edges, one
            // taking only y and the other only x; the opposite corner stays put as the anchor of
            // the resize.
            go.transform.localPosition += new Vector3(x, y, 0);
            if (go == controlTopLeft)
            {
                controlTopRight.transform.localPosition += new Vector3(0, y, 0);
                controlBottomLeft.transform.localPosition += new Vector3(x, 0, 0);
            }
            else if (go == controlTopRight)
            {
                controlTopLeft.transform.localPosition += new Vector3(0, y, 0);
                controlBottomRight.transform.localPosition += new Vector3(x, 0, 0);
            }
            else if (go == controlBottomLeft)
            {
                controlBottomRight.transform.localPosition += new Vector3(0, y, 0);
                controlTopLeft.transform.localPosition += new Vector3(x, 0, 0);
            }
            else
            {
                controlBottomLeft.transform.localPosition += new Vector3(0, y, 0);
                controlTopRight.transform.localPosition += new Vector3(x, 0, 0);
            }

            // Keeps the crop camera and buttons centred on the new box.
            OnViewportChanged();
        }

        /// <summary>
        /// Moves all four handles by one delta, first shrinking each axis so the box stops at the
        /// screen edge; right and bottom are checked on the bottom-right handle, left and top on
        /// the top-left. Example: bottom-right at x = 950, half width 960 and delta.x = 20 give x =
        /// 10.
        /// </summary>
        public void OnSelectionDragged(GameObject go, Vector2 delta)
        {
            float x = delta.x;
            float y = delta.y;
            if (x != 0)
            {
                if (x > 0)
                {
                    if (controlBottomRight.transform.localPosition.x + x > halfOfScreenWidth)
                    {
                        x = halfOfScreenWidth - controlBottomRight.transform.localPosition.x;
                    }
                }
                else
                {
                    if (controlTopLeft.transform.localPosition.x + x < -halfOfScreenWidth)
                    {
                        x = -controlTopLeft.transform.localPosition.x - halfOfScreenWidth;
                    }
                }
            }
            if (y != 0)
            {
                if (y > 0)
                {
                    if (controlTopLeft.transform.localPosition.y + y > halfOfScreenHeight)
                    {
                        y = halfOfScreenHeight - controlTopLeft.transform.localPosition.y;
                    }
                }
                else
                {
                    if (controlBottomRight.transform.localPosition.y + y < -halfOfScreenHeight)
                    {
                        y = -controlBottomRight.transform.localPosition.y - halfOfScreenHeight;
                    }
                }
            }

            controlTopLeft.transform.localPosition += new Vector3(x, y, 0);
            controlTopRight.transform.localPosition += new Vector3(x, y, 0);
            controlBottomLeft.transform.localPosition += new Vector3(x, y, 0);
            controlBottomRight.transform.localPosition += new Vector3(x, y, 0);

            OnViewportChanged();
        }

        public void OnViewportChanged()
        {
            // The box centre is the midpoint of the top-left and bottom-right handles; the button
            // group is placed at the same point.
            cropCameraTransform.localPosition = (controlTopLeft.transform.localPosition + controlBottomRight.transform.localPosition) * 0.5f;
            buttonParent.localPosition = cropCameraTransform.localPosition;
        }

        public IEnumerator SaveSelectionAndClose()
        {
            // Two end-of-frame waits give the hidden handles, buttons and overlay time to reach
            // the rendered frame before its pixels are read.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // distances for selection
            float distX = controlTopRight.transform.localPosition.x - controlTopLeft.transform.localPosition.x;
            float distY = controlTopRight.transform.localPosition.y - controlBottomRight.transform.localPosition.y;
            // The read origin is the bottom-left handle shifted by half the screen, turning
            // centred coordinates into screen pixels counted from the lower-left corner, as
            // ReadPixels addresses the screen.
            float topLeftX = controlBottomLeft.transform.localPosition.x + halfOfScreenWidth;
            float topLeftY = controlBottomLeft.transform.localPosition.y + halfOfScreenHeight;

            // The target is square with side distX; ReadPixels writes the distY rows starting
            // (distX - distY) / 2 rows up, centring the selection vertically. With a 400x300 box
            // rows 50 to 349 are filled; a square box gets no offset.
            Texture2D tempTexture = new Texture2D((int)distX, (int)distX, TextureFormat.RGB24, false);

            tempTexture.ReadPixels(new Rect(topLeftX, topLeftY, (int)distX, (int)distY), 0, (int)((distX - distY) * 0.5));
            tempTexture.Apply();
            tempTexture.name = "ImageEditor SaveSelectionAndClose";

            // The capture is then passed to TextureScale.Bilinear with a 512 by 512 size.
            TextureScale.Bilinear(tempTexture, 512, 512);

            DesignInfo design = DesignManager.Instance.selectedDesign;
            // With a selected design the capture becomes its photo, is uploaded as JPG under the
            // design's globalUID and earns points; the design then holds that texture.
            if (design != null)
            {
                design.currentPhotoTexture = tempTexture;
                SocialManager.Instance.AddDesignPhoto(design.globalUID, tempTexture.EncodeToJPG(), null, HandleSocialEvents.Instance.gameObject);
                SocialManager.Instance.AwardPoints("add_design_photo", null);
            }

            // The name is reassigned just before the texture is destroyed or kept by the design.
            tempTexture.name = "CroppedPhoto  size: " + tempTexture.width + "x" + tempTexture.height;

            // Without a design nothing holds the capture, so it is destroyed here; the editor goes
            // next, which also destroys the source photo.
            if (tempTexture && design == null)
            {
                Destroy(tempTexture);
            }

            Destroy(gameObject);
        }

        public void OnPinchOccurred(float value, bool zoomAtTouchPosition = false)
        {
            // The pinch value is added to the x and y scale, and the result is clamped between 1 /
            // zoomMin and zoomMax, judged on x only.
            texture.transform.localScale += new Vector3(value, value, 0);

            if (texture.transform.localScale.x < 1f / zoomMin)
            {
                texture.transform.localScale = new Vector3(1f / zoomMin, 1f / zoomMin, 1);
            }
            if (texture.transform.localScale.x > zoomMax)
            {
                texture.transform.localScale = new Vector3(zoomMax, zoomMax, 1);
            }

            if (zoomAtTouchPosition)
            {
                // Value is divided by the new scale, the pinch centre is the average of all touch
                // positions (or the mouse with no touches), and the texture moves away from that
                // point by the world offset times value, countering the drift that scaling about
                // the pivot causes.
                value /= texture.transform.localScale.x;
                Vector2 pinchCenterPos = Vector3.zero;
                if (Input.touchCount > 0)
                {
                    foreach (Touch touch in Input.touches)
                    {
                        pinchCenterPos += touch.position;
                    }
                    pinchCenterPos = pinchCenterPos * (1f / Input.touchCount);
                }
                else pinchCenterPos = Input.mousePosition;

                Vector3 screenPoint = new Vector3(pinchCenterPos.x, pinchCenterPos.y, 0f);
                Vector3 offset = ReferenceManagerSplash.Instance.popupsCamera.ScreenToWorldPoint(screenPoint) - texture.transform.position;
                offset.z = 0;
                texture.transform.position -= offset * value;
            }
        }
    }
}
