/*
 * Drives a 3D board preview. Drags change spin and pitch angles, and Update eases the target
 * toward them every frame. Scroll and pinch change the camera's field of view, and below the
 * normal field of view the camera can be shifted, both to keep the point under the cursor fixed
 * and for panning. Every shift is clamped so that the visible area stays inside the view corners
 * captured in Start, so Start must run before zooming or panning. Zoom changes also enable or
 * disable the two zoom buttons on ShapeManager.Instance.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class SkateboardTouchActions : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last instance to wake wins.
        /// </summary>
        public static SkateboardTouchActions Instance;


        public float speed = 1F;
        public float scaleMultiplier = 0.001f;
        public bool rotateXAxis = true;

        public Camera cam;
        public GameObject trucks;
        public Transform target;
        public float minZ = 0.01F;
        public float maxZ = 0.1F;
        public float maxPitch = 30F;
        /// <summary>
        /// cameraMaxScale is the lower field-of-view bound (closest zoom) and cameraMinScale the
        /// upper one; OnPinchOccurred clamps between them.
        /// </summary>
        public float cameraMaxScale = 5F;
        public float cameraMinScale = 120F;
        public float cameraNormalScale = 80F;
        public float zoomInStep = 20F;
        public bool rotateYAxis;
        public bool resetZRotation;
        public float spinAngle;
        public float pitchAngle;
        public float spinVelocity;

        /// <summary>
        /// World-space view corners at the target's depth, taken at the starting zoom, used as the
        /// limits for every camera shift.
        /// </summary>
        Vector3 initialBottomLeftPosition;
        Vector3 initialTopRightPosition;
        Vector3 initialCenter;
        Quaternion initialRotation;

        public MeshRenderer deckRenderer;

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            if (target == null)
                target = transform;

            EventManager.skateboard3DCamera = cam;
            if (ShapeManager.Instance && ShapeManager.Instance.trucksCheckbox)
            {
                EventDelegate.Add(ShapeManager.Instance.trucksCheckbox.onChange, OnTrucksShowOrHide);
            }

            var camTransform = cam.transform;

            // The target's z is the depth handed to ScreenToWorldPoint; every later corner and
            // cursor lookup uses the same depth, so the comparisons stay consistent.
            initialBottomLeftPosition =
                cam.ScreenToWorldPoint(
                    new Vector3(0, 0, target.position.z));
            initialTopRightPosition =
                cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, target.position.z));
            initialCenter = camTransform.localPosition;
            initialRotation = camTransform.localRotation;

            // Round-tripping through JPG gives the renderer its own copy of the texture. The
            // source must be readable, and any alpha is lost.
            if (deckRenderer)
            {
                Texture2D tx = deckRenderer.material.mainTexture as Texture2D;
                Texture2D newTx = new Texture2D(tx.width, tx.height);
                newTx.LoadImage(tx.EncodeToJPG());
                newTx.name = "clonedDeckTexture size: " + newTx.width + "x" + newTx.height;
                newTx.Apply();

                deckRenderer.material.mainTexture = newTx;
            }
        }

        void OnTrucksShowOrHide()
        {
            trucks.SetActive(UIToggle.current.value);
        }

        protected void Update()
        {
            float mouseScrollWheel = Input.GetAxis("Mouse ScrollWheel");
            if (mouseScrollWheel != 0)
            {
                // A scroll of 0.1 becomes -25, which is -0.025 degrees of field of view after
                // scaleMultiplier, so scrolling up zooms in.
                OnPinchOccurred(-mouseScrollWheel * 250, true);
            }

            // Blends 20% toward the goal each frame, so the easing speed depends on frame rate.
            // Pitch turns about the camera's right axis, after the spin.
            target.localRotation = Quaternion.Slerp(target.localRotation,
                initialRotation * Quaternion.Euler(0, spinAngle, 0) *
                Quaternion.AngleAxis(pitchAngle, cam.transform.right),
                0.2f);
        }

        public void OnDragOccurred(Vector2 delta)
        {
            // Two touches or the middle mouse button mean pinch or pan, not rotation.
            if (Input.touchCount == 2 || Input.GetMouseButton(2))
                return;

            // Removes any roll from the base rotation.
            if (resetZRotation)
            {
                var euler = initialRotation.eulerAngles;
                initialRotation = Quaternion.Euler(new Vector3(euler.x, euler.y, 0));
            }


            spinVelocity = delta.x;

            // With speed 1, a drag of delta.x 10 moves spinAngle by -10 degrees.
            if (rotateXAxis)
                spinAngle += -speed * spinVelocity;

            // The sign follows which way the board's right axis points, and the result stays
            // within ±maxPitch (±30 by default).
            if (rotateYAxis)
                pitchAngle = Mathf.Clamp(pitchAngle + delta.y * speed * (transform.right.x > 0 ? 1 : -1),
                    -maxPitch, maxPitch);
        }

        public void ZoomEvent(bool zoomAtTouchPosition)
        {
            // An exact float comparison: only a field of view of exactly cameraNormalScale counts
            // as normal.
            if (cam.fieldOfView == cameraNormalScale)
                ZoomIn(zoomAtTouchPosition);
            else
                ZoomToNormal();
        }

        public void ZoomIn(bool zoomAtTouchPosition = false)
        {
            // Dividing by scaleMultiplier cancels the scaling in OnPinchOccurred: -20 / 0.001 =
            // -20000, which becomes a 20-degree field-of-view drop, for example 80 to 60.
            OnPinchOccurred(-zoomInStep / scaleMultiplier, zoomAtTouchPosition);
        }

        public void ZoomToNormal()
        {
            cam.transform.localPosition = initialCenter;
            cam.fieldOfView = cameraNormalScale;

            // ShapeManager.Instance must exist here; only the buttons are checked for null.
            if (ShapeManager.Instance.button3DZoomNormal)
                ShapeManager.Instance.button3DZoomNormal.isEnabled = false;
            if (ShapeManager.Instance.button3DZoomIn)
                ShapeManager.Instance.button3DZoomIn.isEnabled = true;
        }

        public void OnPinchOccurred(float val, bool zoomAtTouchPosition = false)
        {
            // Returns at once when already at the bound in the requested direction.
            if (val > 0 && cam.fieldOfView == cameraMinScale || val < 0 && cam.fieldOfView == cameraMaxScale)
                return;
            float adjustment = val * scaleMultiplier;
            // The cursor's world point before and after the field-of-view change; their difference
            // is the camera shift that keeps that point under the cursor.
            Vector3 oldTouchWorldPosition = cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x,
                Input.mousePosition.y,
                target.position.z));

            cam.fieldOfView = Mathf.Clamp(cam.fieldOfView + adjustment, cameraMaxScale, cameraMinScale);
            Vector3 newTouchWorldPosition = cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x,
                Input.mousePosition.y,
                target.position.z));

            // At or above normal zoom the camera stays centred.
            if (cam.fieldOfView >= cameraNormalScale)
                cam.transform.localPosition = initialCenter;
            else
            {
                var delta = newTouchWorldPosition - oldTouchWorldPosition;
                // When zooming out, the shift is trimmed so the new view corners, moved by -delta,
                // do not pass the initial corners. For example, a left edge that would land 0.2
                // beyond the initial left edge has delta.x reduced by 0.2.
                if (val > 0)
                {
                    Vector3 currentBottomLeftPosition =
                        cam.ScreenToWorldPoint(new Vector3(0, 0, target.position.z));
                    Vector3 currentTopRightPosition =
                        cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, target.position.z));
                    if (currentBottomLeftPosition.x - delta.x < initialBottomLeftPosition.x)
                    {
                        delta += new Vector3(
                            currentBottomLeftPosition.x - delta.x - initialBottomLeftPosition.x,
                            0, 0);
                    }

                    if (currentBottomLeftPosition.y - delta.y < initialBottomLeftPosition.y)
                    {
                        delta += new Vector3(0,
                            currentBottomLeftPosition.y - delta.y - initialBottomLeftPosition.y, 0);
                    }

                    if (currentTopRightPosition.x - delta.x > initialTopRightPosition.x)
                    {
                        delta += new Vector3(
                            currentTopRightPosition.x - delta.x - initialTopRightPosition.x,
                            0, 0);
                    }

                    if (currentTopRightPosition.y - delta.y > initialTopRightPosition.y)
                    {
                        delta += new Vector3(0,
                            currentTopRightPosition.y - delta.y - initialTopRightPosition.y, 0);
                    }
                }

                if (zoomAtTouchPosition)
                {
                    cam.transform.localPosition -= new Vector3(delta.x, delta.y, 0);
                }
            }

            // Zoom-to-normal is offered whenever the field of view differs from normal, and
            // zoom-in while it is above the closest bound.
            if (ShapeManager.Instance.button3DZoomNormal)
                ShapeManager.Instance.button3DZoomNormal.isEnabled = cam.fieldOfView != cameraNormalScale;
            if (ShapeManager.Instance.button3DZoomIn)
                ShapeManager.Instance.button3DZoomIn.isEnabled = cam.fieldOfView > cameraMaxScale;
        }

        public void OnPanAroundOccurred(Vector3 positionDelta)
        {
            // Panning only works while zoomed in past normal.
            if (cam.fieldOfView >= cameraNormalScale)
                return;

            Vector3 currentBottomLeftPosition =
                cam.ScreenToWorldPoint(new Vector3(0, 0, target.position.z));
            Vector3 currentTopRightPosition =
                cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, target.position.z));

            // The camera moves by -positionDelta, so each check trims the delta until that edge of
            // the view sits exactly on its initial edge.
            if (currentBottomLeftPosition.x - positionDelta.x < initialBottomLeftPosition.x)
            {
                positionDelta += new Vector3(
                    currentBottomLeftPosition.x - positionDelta.x - initialBottomLeftPosition.x,
                    0, 0);
            }

            if (currentBottomLeftPosition.y - positionDelta.y < initialBottomLeftPosition.y)
            {
                positionDelta += new Vector3(0,
                    currentBottomLeftPosition.y - positionDelta.y - initialBottomLeftPosition.y, 0);
            }

            if (currentTopRightPosition.x - positionDelta.x > initialTopRightPosition.x)
            {
                positionDelta += new Vector3(
                    currentTopRightPosition.x - positionDelta.x - initialTopRightPosition.x,
                    0, 0);
            }

            if (currentTopRightPosition.y - positionDelta.y > initialTopRightPosition.y)
            {
                positionDelta += new Vector3(0,
                    currentTopRightPosition.y - positionDelta.y - initialTopRightPosition.y, 0);
            }

            cam.transform.localPosition -= positionDelta;
        }
    }
}
