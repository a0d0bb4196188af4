/*
 * Drives an orbit camera around a target using an azimuth x about the Z axis, an elevation y, a
 * distance and a pan offset totalPositionShift. Input methods such as DoOrbit, DoPan and DoZoom
 * change these values and call UpdateExternalValues, which turns them into a camera pose, or into
 * the end pose of the active TweenTransform. UpdateInternalValues does the reverse and reads the
 * values back from the camera's transform after tweens, spins or lerps. Update eases distance and
 * pan back inside their limits, animates field-of-view zooms and starts the delayed idle spin,
 * which parents the camera under a temporary pivot that DOTween rotates. Planet and AR modes
 * switch the pose math to local coordinates.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace CyneRa.Legacy
{
    using CyneRa.Legacy.OldPlanet;

    public class CameraOrbit : MonoBehaviour
    {
        public Camera _camera;

        /// <summary>
        /// Pivot of the orbit. The camera is placed at target.position plus totalPositionShift plus
        /// the orbit offset, or at the local equivalents in planet and AR modes.
        /// </summary>
        public Transform target;
        public float zOffset = 20f;
        /// <summary>
        /// Orbit radius in world units. UpdateExternalValues raises it to minDistance, and Update
        /// pulls values above maxDistance back by 1% per frame.
        /// </summary>
        public float distance = 10f;
        public float minDistance = 10f;
        public float maxDistance = 400f;

        /// <summary>
        /// Scales raw orbit deltas into degrees: at the default 0.3, a drag of (10, 5) changes x by
        /// 3 and y by -1.5.
        /// </summary>
        public float rotationSpeedMultiplier = .3f;

        /// <summary>
        /// Passed to ShapeManager and the terrain on every camera move; what it switches is decided
        /// there.
        /// </summary>
        public bool doWireframeWhenInsideShapes = false;

        /// <summary>
        /// Idle spin state. ActivateConstantRotation arms it, Update calls StartConstantRotation
        /// once Time.time passes constantRotationStartTime, and StopConstantRotation clears it.
        /// </summary>
        public bool constantRotationActive = false;
        private bool constantRotationStarted = false;
        private float constantRotationStartTime;
        /// <summary>
        /// Seconds per full turn once the spin has reached full speed.
        /// </summary>
        public float constantRotationDuration = 44;
        public bool constantRotationAutoStart = true;
        private float constantRotationCurrentDuration = 1000; //Longer than constantRotationDuration for the slowdown effect
        /// <summary>
        /// Temporary pivot created at the orbit centre. The camera is parented to it while
        /// spinning, and it is destroyed when the spin stops.
        /// </summary>
        private GameObject constantRotationParent;
        private Quaternion constantRotationInitialRotation;
        private Vector3 constantRotationInitialPosition;
        /// <summary>
        /// Parent captured in Start and restored when the spin stops.
        /// </summary>
        private Transform initialParent;
        private Coroutine constantRotationCoroutine;

        public int requireMouseButton;

        /// <summary>
        /// Azimuth in degrees about the Z axis: x = 0 puts the camera on the -Y side of the pivot
        /// and x = 90 on the -X side.
        /// </summary>
        public float x = 0f;
        /// <summary>
        /// Elevation in degrees. Positive values move the camera toward -Z, so y = 90 places it
        /// straight along -Z from the pivot.
        /// </summary>
        public float y = 0f;

        public float yMinLimit = -20f;
        public float yMaxLimit = 80f;

        /// <summary>
        /// Defaults captured in Start and overwritten by ResetDefaultPosition or
        /// UpdateDefaultPosition; ResetView restores them.
        /// </summary>
        private float _initialX;
        private float _initialY;
        private float _initialDistance;
        private float _initialFieldOfView;

        private float _initialMinDistance;
        private float _initialMaxDistance;

        /// <summary>
        /// Pose recorded in Awake, used only by RevertToOriginalPositionAndRotation.
        /// </summary>
        private Vector3 _initialPosition;
        private Vector3 _initialPositionShift = Vector3.zero;
        private Quaternion _initialRotation;

        /// <summary>
        /// Platform collider state, recalculated on most camera moves from the elevation y compared
        /// with -5.
        /// </summary>
        private bool _visiblePlatform;

        private float _fadePerSecond = 5;

        private string _currentMaterialStyle = "Opaque";

        /// <summary>
        /// While true, UpdateExternalValues leaves the transform alone. DoOrbit and DoPan call
        /// StopLerp first, which rereads the orbit values from the transform.
        /// </summary>
        public bool cameraLerping;
        public float lerpSpeed;

        /// <summary>
        /// Most recent TweenTransform passed to TweenToPosition. While it is active and enabled,
        /// UpdateExternalValues retargets its end pose instead of moving the camera.
        /// </summary>
        private TweenTransform lastKnownActiveTween;
        private DepthOfField _depthOfField;
        private GameObject _focalTransformObject;

        /// <summary>
        /// Pan offset from target.position to the orbit centre. Update shrinks it by 1% per frame
        /// while its length exceeds twice maxDistance.
        /// </summary>
        public Vector3 totalPositionShift = Vector3.zero;

        /// <summary>
        /// Zoom animates field of view rather than distance; Update lerps toward this value while
        /// _zooming is set.
        /// </summary>
        private float _targetFieldOfView;
        private bool _zooming;
        /// <summary>
        /// Lerp factor per second. At 60 fps, 3.5 * 0.0167 ≈ 0.058, so each frame closes about 6%
        /// of the remaining field-of-view gap.
        /// </summary>
        public float zoomSpeed = 0.0035f * 1000f;

        /// <summary>
        /// Set by UpdateExternalValues. If it is true before Start, the angles were already
        /// applied, and Start keeps them instead of reading them from the transform.
        /// </summary>
        private bool _valuesUpdated;

        /// <summary>
        /// Duration and easing for MoveCamera's DOTween move and rotate.
        /// </summary>
        public float tweenTime = .5f;
        public Ease moveEaseType = Ease.OutCubic;
        public Ease rotateEaseType = Ease.OutCubic;

        private void Awake()
        {
            // Recorded before anything moves the camera, so RevertToOriginalPositionAndRotation
            // can return to the scene pose.
            _initialPosition = transform.position;
            _initialRotation = transform.rotation;
            _depthOfField = GetComponent<DepthOfField>();

            if (_depthOfField)
            {
                //create a focal point object in case depth of field is set up
                _focalTransformObject = new GameObject();
                _focalTransformObject.name = "focal_transform";
                _depthOfField.focalTransform = _focalTransformObject.transform;
            }

            //find the camera attached
            if (_camera == null)
            {
                // Falls back to a Camera on this object when none was assigned in the inspector.
                // Most methods use _camera directly, so a Camera must exist by then.
                _camera = gameObject.GetComponent<Camera>();
            }
        }

        // Use this for initialization
        void Start()
        {
            // Derives the angles from the transform only if nothing has set them through
            // UpdateExternalValues yet.
            if (!_valuesUpdated)
            {
                ResetAngles();
            }

            // Taken after the angles are known, so ResetView returns to the start-up view.
            _initialX = x;
            _initialY = y;
            _initialDistance = distance;
            InitialFieldOfView = _camera.fieldOfView;
            _initialPositionShift = totalPositionShift;
            initialParent = transform.parent;

            _initialMinDistance = minDistance;
            _initialMaxDistance = maxDistance;

            // Stops physics from rotating the camera when a Rigidbody is attached.
            if (GetComponent<Rigidbody>())
            {
                GetComponent<Rigidbody>().freezeRotation = true;
            }
        }

        /// <summary>
        /// Only changes the stored defaults; the camera moves on the next ResetView. Voxel designs
        /// get a closer, angled preset, and any other design, or no design, gets the wider preset.
        /// </summary>
        public void ResetDefaultPosition()
        {
            DesignInfo currentdesign = ShapeManager.Instance.GetDesign();
            if (currentdesign != null && currentdesign.designType == EnuDesignType.Voxel)
            {
                _initialX = 37;
                _initialY = 45;
                _initialDistance = 55;
                InitialFieldOfView = 60;
                _initialPositionShift = Vector3.zero;
            }
            else
            {
                _initialX = 0;
                _initialY = 50;
                _initialDistance = 120;
                InitialFieldOfView = 60;
                _initialPositionShift = Vector3.zero;
            }
        }

        /// <summary>
        /// Makes the current orbit the view that ResetView returns to.
        /// </summary>
        public void UpdateDefaultPosition()
        {
            _initialX = x;
            _initialY = y;
            _initialDistance = distance;
            InitialFieldOfView = _camera.fieldOfView;
            _initialPositionShift = totalPositionShift;
        }

        /// <summary>
        /// Arms the idle spin, which Update starts once initialWaitTime seconds have passed. A
        /// second call while armed or spinning is ignored. Resetting the current duration to 1000
        /// makes the spin begin very slowly and speed up.
        /// </summary>
        public void ActivateConstantRotation(float initialWaitTime = 0f)
        {
            if (constantRotationActive) return;

            this.constantRotationActive = true;
            this.constantRotationStartTime = Time.time + initialWaitTime;
            this.constantRotationStarted = false;
            this.constantRotationCurrentDuration = 1000;
        }

        /// <summary>
        /// Centres the pivot on the orbit centre and parents the camera to it, so rotating the
        /// pivot swings the camera around that centre and keeps its offset. The coroutine is
        /// started only if none is recorded.
        /// </summary>
        private void StartConstantRotation()
        {
            constantRotationStarted = true;

            if (constantRotationParent == null)
                constantRotationParent = new GameObject();

            constantRotationParent.transform.position = target.transform.position + totalPositionShift;
            constantRotationInitialRotation = transform.rotation;
            constantRotationInitialPosition = transform.position;
            transform.parent = constantRotationParent.transform;
            if (constantRotationCoroutine == null)
            {
                constantRotationCoroutine = StartCoroutine(SpeedUpRotation());
            }
        }

        /// <summary>
        /// Every 0.2 s, moves the turn period halfway toward constantRotationDuration. With the
        /// defaults the period goes from 1000 to 522, 283, 163.5, 103.75, 73.9, 58.9, 51.5 and then
        /// 47.7. That last value is within 5 of 44, so it snaps to 44, the final tween starts and
        /// the loop ends.
        /// </summary>
        public IEnumerator SpeedUpRotation()
        {
            while (constantRotationActive)
            {
                if (constantRotationStarted)
                {
                    constantRotationCurrentDuration =
                        0.5f * constantRotationCurrentDuration + 0.5f * constantRotationDuration;
                    if (constantRotationCurrentDuration < constantRotationDuration + 5)
                    {
                        constantRotationCurrentDuration = constantRotationDuration;
                    }

                    // A new relative, infinitely looping tween replaces the previous one every 0.2 s
                    // while the spin speeds up; it makes one full turn about -Z per period.
                    constantRotationParent.transform.DOKill();
                    constantRotationParent.transform.DORotate(-Vector3.forward * 360, constantRotationCurrentDuration,
                            RotateMode.FastBeyond360)
                        .SetLoops(-1, LoopType.Incremental)
                        .SetRelative()
                        .SetEase(Ease.Linear);

                    // Exact float equality holds here because the value was just assigned from
                    // constantRotationDuration.
                    if (constantRotationCurrentDuration == constantRotationDuration) break;
                }

                yield return new WaitForSeconds(0.2f);
            }
        }

        /// <summary>
        /// Called when the user orbits. It stops a running spin and, with auto start, re-arms it to
        /// begin again 2 s later. A spin that is armed but not yet started is left as it is.
        /// </summary>
        public void ResetConstantRotation()
        {
            if (constantRotationStarted)
            {
                StopConstantRotation();
                if (constantRotationAutoStart)
                    ActivateConstantRotation(2f);
            }
        }

        /// <summary>
        /// The parent is restored before the pivot is destroyed, so the camera is not destroyed
        /// with it. UpdateInternalValues then reads x, y, distance and pan from wherever the spin
        /// left the camera, so orbiting resumes from that pose.
        /// </summary>
        public void StopConstantRotation()
        {
            transform.parent = initialParent;
            Destroy(constantRotationParent);
            this.constantRotationParent = null;
            UpdateInternalValues();
            constantRotationActive = false;
            constantRotationStarted = false;
            if (constantRotationCoroutine != null)
                StopCoroutine(constantRotationCoroutine);
            constantRotationCoroutine = null;

        }

        void Update()
        {
            // Mathf.Approximately ends the zoom once the field of view is within float precision
            // of the target. StopZoom or DoOrbit can end it earlier.
            if (_zooming)
            {
                _camera.fieldOfView = Mathf.Lerp(_camera.fieldOfView, _targetFieldOfView, Time.deltaTime * zoomSpeed);
                if (Mathf.Approximately(_camera.fieldOfView, _targetFieldOfView))
                {
                    _zooming = false;
                }
            }

            // Soft limits: pan and distance are eased back over several frames instead of being
            // clamped. A distance of 440 with maxDistance 400 drops by 1% per frame and is back
            // within range after 10 frames.
            if (totalPositionShift.magnitude > maxDistance * 2)
            {
                totalPositionShift *= .99f;
                UpdateExternalValues();
            }

            // A distance below minDistance is first raised to at least half of it and grown by 1%.
            // UpdateExternalValues then raises anything still below minDistance to minDistance.
            if (distance < minDistance)
            {
                if (distance < minDistance / 2f)
                {
                    distance = minDistance / 2f;
                }

                distance *= 1.01f;
                UpdateExternalValues();
            }

            if (distance > maxDistance)
            {
                distance *= .99f;
                UpdateExternalValues();
            }

            // Delayed start of the armed idle spin.
            if (constantRotationActive && !constantRotationStarted && Time.time > constantRotationStartTime)
            {
                StartConstantRotation();
            }

            // While a MoveCamera or TweenToPosition tween runs, ShapeManager.EvaluateMode is
            // called every frame.
            if (tweening)
            {
                ShapeManager.Instance.EvaluateMode();
            }
        }

        /// <summary>
        /// Starts an animated field-of-view change that Update carries out; distance is not
        /// touched.
        /// </summary>
        public void AdjustFieldOfView(float newFOV)
        {
            _targetFieldOfView = newFOV;
            _zooming = true;
        }

        public void StopZoom()
        {
            _zooming = false;
        }

        /// <summary>
        /// Ends a lerp and rereads the orbit values from the transform, so the next input continues
        /// from the current pose.
        /// </summary>
        public void StopLerp()
        {
            cameraLerping = false;
            UpdateInternalValues();
        }

        public float InitialFieldOfView
        {
            get { return _initialFieldOfView; }
            set { _initialFieldOfView = value; }
        }

        /// <summary>
        /// Reads the angles straight from the camera's Euler angles: x from the Z rotation, and y
        /// as the X rotation minus 270, so an X rotation of 300 gives y = 30. Unlike
        /// UpdateInternalValues, it ignores position and pan.
        /// </summary>
        private void ResetAngles()
        {
            var euler = _camera.transform.eulerAngles;
            x = euler.z;
            y = euler.x - 270;
        }

        /// <summary>
        /// Restores the Awake pose and field of view, then rederives x and y from it. Distance and
        /// pan are left unchanged.
        /// </summary>
        public void RevertToOriginalPositionAndRotation()
        {
            transform.position = _initialPosition;
            transform.rotation = _initialRotation;
            _camera.fieldOfView = InitialFieldOfView;

            ResetAngles();
        }

        private void CameraNeedsLerp()
        {
            if (!SocialManager.Instance.isImageMaker)
                cameraLerping = true;
        }

        /// <summary>
        /// Ignored in the Competition module and forced off during part sub-editing. Only the
        /// collider on platformRoot is switched here.
        /// </summary>
        public void SetPlatformVisibility(bool isVisible)
        {
            if (DesignManager.Instance.currentModule == EnuDesignType.Competition)
            {
                return;
            }

            _visiblePlatform = isVisible;
            if (HeroEditor.Instance.inPartSubedit)
            {
                _visiblePlatform = false;
            }

            var platformCollider = ReferenceManagerEditor.Instance.platformRoot.GetComponent<Collider>();
            if (platformCollider != null)
            {
                platformCollider.enabled = _visiblePlatform;
            }
        }

        /// <summary>
        /// During part sub-editing the inner base collider is switched off. Otherwise only the
        /// editor shapes camera with a design updates it. Competition, Hero, HeroLook and Curator
        /// designs never show it. For other designs it is on when y is at least -5 or the design is
        /// empty, and off when y is below -5.
        /// </summary>
        public void UpdatePlatformVisibility()
        {
            if (HeroEditor.Instance.inPartSubedit)
            {
                var colider = ReferenceManagerEditor.Instance.baseInnerRenderer.gameObject.GetComponent<Collider>();
                _visiblePlatform = false;

                if (colider != null)
                {
                    colider.enabled = false;
                }

                return;
            }

            if (ReferenceManagerSplash.Instance.editorShapesCamera != _camera) return;
            if (ShapeManager.Instance.GetDesign() == null) return;

            var designType = ShapeManager.Instance.GetDesign().designType;

            if (designType == EnuDesignType.Competition ||
                designType == EnuDesignType.Hero ||
                designType == EnuDesignType.HeroLook ||
                designType == EnuDesignType.Curator)
            {
                //Platform is not visible on Competition, Hero neither on Avatar anymore
                _visiblePlatform = false;

                ReferenceManagerEditor.Instance.baseInnerRenderer.gameObject.GetComponent<Collider>().enabled = false;
            }
            else
            {
                if ((y >= -5 && !_visiblePlatform) || DesignManager.Instance.DesignIsEmpty(ShapeManager.Instance.GetDesign()))
                {
                    _visiblePlatform = true;
                }
                else if (y < -5 && _visiblePlatform)
                {
                    _visiblePlatform = false;
                }

                var platformCollider =
                    ReferenceManagerEditor.Instance.baseInnerRenderer.gameObject.GetComponent<Collider>();

                if (platformCollider != null)
                {
                    platformCollider.enabled = _visiblePlatform;
                }
            }
        }

        /// <summary>
        /// Ignored while the active game locks the camera. Below 10 units the step is scaled by
        /// distance / 10, so a delta of 2 at distance 5 moves 1 unit, giving finer control close
        /// in. UpdateExternalValues then enforces minDistance.
        /// </summary>
        public void DoZoom(float delta)
        {
            if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.cameraLocked)
            {
                return;
            }

            if (distance < 10)
            {
                delta *= (float)distance / 10.0f;
            }

            if (distance < 0.02f && delta < 0)
                delta = 0;

            distance += delta;
            UpdateExternalValues();
        }

        /// <summary>
        /// Turns a drag into orbit angles. For the editor shapes camera it first cancels MoveCamera
        /// tweens, honours the game's camera lock and restarts any idle spin. For every camera it
        /// then stops zooming and lerping.
        /// </summary>
        public void DoOrbit(Vector2 delta)
        {
            if (_camera == ReferenceManagerSplash.Instance.editorShapesCamera)
            {
                if (tweening)
                {
                    transform.DOKill();
                    tweening = false;
                }

                if (GameMaker.Instance && GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.cameraLocked)
                {
                    return;
                }

                if (constantRotationActive)
                {
                    ResetConstantRotation();
                }
            }


            if (_zooming)
                _zooming = false;

            if (cameraLerping)
            {
                StopLerp();
            }

            delta = rotationSpeedMultiplier * delta;
            x += delta.x;
            y -= delta.y;
            // Elevation is wrapped once by 360 and clamped to yMinLimit..yMaxLimit; azimuth x has
            // no limit.
            if (!cameraLerping)
                y = ClampAngle(y, yMinLimit, yMaxLimit);

            UpdateExternalValues();

            // When EvaluateMode returns false and shapes are selected, their bounds are
            // recalculated. Otherwise, voxel designs get their manipulation controls rebuilt for
            // the new view.
            if (!ShapeManager.Instance.EvaluateMode() && ShapeManager.Instance.selectedShapes.Count > 0)
            {
                ShapeManager.Instance.CalculateBounds();
            }
            else
            {
                if (ShapeManager.Instance.GetDesign() != null &&
                    ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                    ShapeManager.Instance.CreateVoxelManipulationControls(VoxelPersistance.BrushSourceBounds,
                        VoxelPersistance.BrushRotationQuantised, true);
            }

            ShapeManager.Instance.viewRotatedSinceSave = true;

            if (_camera == ReferenceManagerSplash.Instance.editorShapesCamera)
            {
                HandleDesignBoundsVisibilty();
            }
        }

        /// <summary>
        /// Shows each base bounds bar only when every condition holds: a test point just past the
        /// bar lies outside the hitbox collider bounds, the image maker is off, the design type
        /// qualifies, the print area is visible and no planet root is active. With no design the
        /// type is treated as Hero, which hides every bar.
        /// </summary>
        public void HandleDesignBoundsVisibilty()
        {
            for (int i = 0; i < ReferenceManagerEditor.Instance.baseBoundsBars.Length; i++)
            {
                var b = ReferenceManagerEditor.Instance.baseBoundsBars[i];

                // The nudge follows the direction from camera to bar, so the test point sits 0.1
                // units behind the bar as seen from the camera.
                var nudgedPositionToCheckCollision = b.transform.position +
                                                     (ReferenceManagerEditor.Instance.baseBoundsBars[i].transform
                                                          .position - transform.position).normalized * 0.1f;

                EnuDesignType designType = ShapeManager.Instance.GetDesign() != null
                    ? ShapeManager.Instance.GetDesign().designType
                    : EnuDesignType.Hero;

                bool resultOfConditional;

                // && binds tighter than ||, so the boundBarsForShaper check applies only to Shaper
                // designs, while every Voxel bar qualifies.
                if (!ReferenceManagerEditor.Instance.hitboxCollider.bounds.Contains(nudgedPositionToCheckCollision) &&
                    !SocialManager.Instance.isImageMaker &&
                    (designType == EnuDesignType.Voxel ||
                     designType == EnuDesignType.Shaper &&
                     ReferenceManagerEditor.Instance.boundBarsForShaper.Contains(b))
                    && DesignManager.Instance.workspace.printAreaVisible &&
                    (PlanetManager.Instance == null || !PlanetManager.Instance.planetRoot.activeSelf))
                {
                    resultOfConditional = true;
                }
                else
                {
                    resultOfConditional = false;
                }

                ReferenceManagerEditor.Instance.baseBoundsBars[i].SetActive(resultOfConditional);
            }
        }

        /// <summary>
        /// Adds a pan step to the orbit centre. When a shape canvas exists, the step is converted
        /// into the canvas's local axes and multiplied by its lossy scale, so for a uniformly
        /// scaled canvas only its rotation changes the step.
        /// </summary>
        public void DoPan(Vector3 positionShift)
        {
            if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.cameraLocked)
            {
                return;
            }

            if (cameraLerping)
            {
                StopLerp();
            }

            if (ShapeManager.Instance.shapeCanvas != null && ShapeManager.Instance.shapeCanvas.canvas != null)
            {
                positionShift = Vector3.Scale(
                    ShapeManager.Instance.shapeCanvas.canvas.transform.worldToLocalMatrix.MultiplyVector(positionShift),
                    ShapeManager.Instance.shapeCanvas.canvas.transform.lossyScale);
            }

            totalPositionShift += positionShift;
            UpdateExternalValues();

            if (_camera == ReferenceManagerSplash.Instance.editorShapesCamera)
            {
                HandleDesignBoundsVisibilty();
            }

            ShapeManager.Instance.EvaluateMode();
        }

        /// <summary>
        /// newCentre becomes the pan offset relative to target, not a world position, and distance
        /// is raised to at least minDistance. Without a tween the camera jumps; with one it
        /// animates.
        /// </summary>
        public void SetTargetPosition(Vector3 newCentre, float distance = 120f, TweenTransform tween = null)
        {
            this.totalPositionShift = newCentre;
            this.distance = Mathf.Max(distance, minDistance);

            if (tween == null)
            {
                UpdateExternalValues();
                return;
            }

            TweenToPosition(tween);
        }

        /// <summary>
        /// Point distance units ahead of the camera, which is the orbit centre whenever the pose
        /// matches x, y and distance.
        /// </summary>
        public Vector3 GetCurrentTargetPos()
        {
            return _camera.transform.position + _camera.transform.forward * distance;
        }

        //Determines x, y and total position shift depending on distance value (i.e curve sceane centres)
        public void UpdateInternalValues(bool keepDistanceValue = false)
        {
            Vector3 targetPos;
            if (!keepDistanceValue)
            {
                // .one - https://forum.unity.com/threads/cameratransform-forward-z-inconsistency-after-rotation-by-a-quaternion.571174/#post-3795918
                // Compute vector between camera and target, project onto camera forward, that's the distance to maintain for pivot
                Vector3 targetDistance = Vector3.Dot(Vector3.zero - _camera.transform.position,
                    _camera.transform.forward) * _camera.transform.forward;
                // Projects the camera-to-world-origin vector onto the view direction: a camera at
                // (0, 0, -50) looking along +Z gets distance 50. The pivot is thus placed where
                // the view ray comes closest to the world origin.
                distance = targetDistance.magnitude;
                distance = Mathf.Min(120, distance); //Scene Select weirdness overrides distance
            }

            targetPos = _camera.transform.position + _camera.transform.forward * distance;
            // The pan offset is whatever remains between target and the derived orbit centre.
            totalPositionShift = targetPos - target.position;


            var dirMe = _camera.transform.position - targetPos;
            // In planet mode, or in AR mode while not stopping, the calculation is redone in the
            // camera parent's local space to match the local pose that UpdateExternalValues
            // writes.
            if (PlanetManager.Instance != null && PlanetManager.Instance.planetRoot.activeSelf ||
                ARManager.Instance != null && ARManager.Instance.isAREnabled &&
                ARManager.Instance.arState != ARManager.ARState.Stopping)
            {
                Vector3 targetDirection = _camera.transform.parent.worldToLocalMatrix
                    .MultiplyVector(_camera.transform.forward)
                    .normalized;
                float targetDistance = distance;
                targetPos = _camera.transform.localPosition + targetDirection * targetDistance;

                totalPositionShift = targetPos - target.localPosition;
                dirMe = _camera.transform.localPosition - targetPos;
            }

            // Inverts UpdateExternalValues. y is the angle between the offset and its XY
            // projection, negative when the camera is on the +Z side. x is the angle of that
            // projection from -Y, negative for +X. An offset of (-d, 0, 0) gives x = 90 and y = 0.
            Vector3 _z = new Vector3(dirMe.x, dirMe.y, 0);
            y = Vector3.Angle(_z, dirMe);
            if (dirMe.z > 0f)
            {
                y = -y;
            }

            x = Vector3.Angle(_z, Vector3.down);
            if (dirMe.x > 0f)
            {
                x = -x;
            }

            UpdatePlatformVisibility();
        }

        /// <summary>
        /// Returns (x, y) for the camera's current facing without changing any state. The offset is
        /// minus forward times a length, and Vector3.Angle ignores length, so the result depends
        /// only on the view direction, not on position or pan.
        /// </summary>
        public Vector2 GetRotation()
        {
            float _distance = Mathf.Min(120, _camera.transform.position.magnitude); //This is terrible
            Vector3 targetPos = _camera.transform.position + _camera.transform.forward * _distance;

            var dirMe = _camera.transform.position - targetPos;

            Vector3 _z = new Vector3(dirMe.x, dirMe.y, 0);
            float newY = Vector3.Angle(_z, dirMe);
            if (dirMe.z > 0f)
            {
                newY = -newY;
            }

            float newX = Vector3.Angle(_z, Vector3.down);
            if (dirMe.x > 0f)
            {
                newX = -newX;
            }

            return new Vector2(newX, newY);
        }

        /// <summary>
        /// Converts the orbit values into a pose. Starting from (0, -distance, 0), the offset is
        /// turned -x degrees about Z, then -y degrees about the axis perpendicular to it and Z. The
        /// camera sits at target + totalPositionShift + offset and looks back along -offset. With x
        /// = 0, y = 90 and distance 120, the offset is (0, 0, -120).
        /// </summary>
        public void UpdateExternalValues()
        {
            if (distance < minDistance)
            {
                distance = minDistance;
            }

            Vector3 dir = Quaternion.Euler(0, 0, -x) * new Vector3(0, -distance, 0);
            Vector3 axis = Vector3.Cross(dir, new Vector3(0, 0, 1));
            dir = Quaternion.AngleAxis(-y, axis) * dir;

            UpdatePlatformVisibility();

            // Skipped while lerping, so only the distance floor and the platform update run then.
            if (!cameraLerping)
            {
                // An active tween has its end pose retargeted, so input during the animation
                // changes where it lands.
                if (lastKnownActiveTween != null && lastKnownActiveTween.isActiveAndEnabled)
                {
                    if (PlanetManager.Instance != null && PlanetManager.Instance.planetRoot.activeSelf ||
                        ARManager.Instance != null && ARManager.Instance.isAREnabled)
                    {
                        lastKnownActiveTween.to.localPosition = target.localPosition + totalPositionShift + dir;
                        lastKnownActiveTween.to.localRotation = Quaternion.LookRotation(-dir, Vector3.Cross(dir, axis));
                    }
                    else
                    {
                        lastKnownActiveTween.to.position = target.position + totalPositionShift + dir;
                        lastKnownActiveTween.to.rotation = Quaternion.LookRotation(-dir, Vector3.Cross(dir, axis));
                    }

                    // Shapes and terrain are given the world position of the pose being set, in
                    // both the local and world branches.
                    ShapeManager.Instance.OnCameraMove(lastKnownActiveTween.to.position, doWireframeWhenInsideShapes);
                    World.Instance.modifyTerrain.OnCameraMove(lastKnownActiveTween.to.position, doWireframeWhenInsideShapes);
                }
                else
                {
                    if (PlanetManager.Instance != null && PlanetManager.Instance.planetRoot.activeSelf ||
                        ARManager.Instance != null && ARManager.Instance.isAREnabled)
                    {
                        _camera.transform.localRotation = Quaternion.LookRotation(-dir, Vector3.Cross(dir, axis));
                        _camera.transform.localPosition = target.localPosition + totalPositionShift + dir;
                    }
                    else
                    {
                        _camera.transform.rotation = Quaternion.LookRotation(-dir, Vector3.Cross(dir, axis));
                        _camera.transform.position = target.position + totalPositionShift + dir;
                    }

                    ShapeManager.Instance.OnCameraMove(_camera.transform.position, doWireframeWhenInsideShapes);
                    World.Instance.modifyTerrain.OnCameraMove(_camera.transform.position, doWireframeWhenInsideShapes);
                }
            }

            _valuesUpdated = true;
        }

        /// <summary>
        /// Set by MoveCamera and TweenToPosition, and cleared by StopTweens, TweenComplete and a
        /// user orbit.
        /// </summary>
        public bool tweening = false;

        /// <summary>
        /// Replaces any running tweens on this transform with a DOTween move and rotate over
        /// tweenTime; dir holds Euler angles. Completion of the move, not the rotation, clears
        /// tweening and rereads the orbit values. The optional callback fires when the rotation
        /// finishes.
        /// </summary>
        public void MoveCamera(Vector3 point, Vector3 dir, TweenCallback callback = null)
        {
            transform.DOKill();

            tweening = true;
            transform.DOMove(point, tweenTime).SetEase(moveEaseType).OnComplete(TweenComplete);
            if (callback != null)
            {
                transform.DORotate(dir, tweenTime).SetEase(rotateEaseType).OnComplete(callback);
            }
            else
            {
                transform.DORotate(dir, tweenTime).SetEase(rotateEaseType);
            }
        }

        /// <summary>
        /// Kills every DOTween tween on this transform without rereading the orbit values.
        /// </summary>
        public void StopTweens()
        {
            transform.DOKill();
            tweening = false;
        }

        /// <summary>
        /// Pause and resume act on every DOTween tween that targets this transform.
        /// </summary>
        public void PauseTweens()
        {
            transform.DOPause();
        }

        public void ResumeTweens()
        {
            transform.DOPlay();
        }


        /// <summary>
        /// Keeps distance and rereads the angles and pan from where the tween ended.
        /// </summary>
        private void TweenComplete()
        {
            tweening = false;
            UpdateInternalValues(true);
        }


        /// <summary>
        /// Animates from the camera's current pose to the pose for the current x, y, distance and
        /// pan, using the same offset formula as UpdateExternalValues. The tween is remembered so
        /// later input retargets it, and TweenComplete runs when it finishes.
        /// </summary>
        public void TweenToPosition(TweenTransform t)
        {
            lastKnownActiveTween = t;

            EventDelegate.Add(t.onFinished, TweenComplete);

            Vector3 dir, axis;
            dir = Quaternion.Euler(0, 0, -x) * new Vector3(0, -distance, 0);
            axis = Vector3.Cross(dir, new Vector3(0, 0, 1));
            dir = Quaternion.AngleAxis(-y, axis) * dir;

            UpdatePlatformVisibility();

            // Planet and AR modes tween local poses; here AR counts even while it is stopping.
            if (PlanetManager.Instance != null && PlanetManager.Instance.planetRoot.activeSelf ||
                ARManager.Instance != null && ARManager.Instance.isAREnabled)
            {
                t.from.localPosition = _camera.transform.localPosition;
                t.from.localRotation = _camera.transform.localRotation;

                t.to.localRotation = Quaternion.LookRotation(-dir, Vector3.Cross(dir, axis));
                t.to.localPosition = target.localPosition + totalPositionShift + dir;

                ShapeManager.Instance.OnCameraMove(t.to.localPosition, doWireframeWhenInsideShapes);
                World.Instance.modifyTerrain.OnCameraMove(t.to.localPosition, doWireframeWhenInsideShapes);
            }
            else
            {
                t.from.position = _camera.transform.position;
                t.from.rotation = _camera.transform.rotation;

                t.to.rotation = Quaternion.LookRotation(-dir, Vector3.Cross(dir, axis));
                t.to.position = target.position + totalPositionShift + dir;

                ShapeManager.Instance.OnCameraMove(t.to.position, doWireframeWhenInsideShapes);
                World.Instance.modifyTerrain.OnCameraMove(t.to.position, doWireframeWhenInsideShapes);
            }

            // Restarting from the beginning makes the tween run from the pose just captured.
            t.ResetToBeginning();
            t.PlayForward();


            tweening = true;
        }

        /// <summary>
        /// Top view: y = 90 places the camera straight along -Z from the target at distance 120,
        /// with no pan and the default azimuth.
        /// </summary>
        public void BirdsEyeView(TweenTransform t = null)
        {
            y = 90;
            x = _initialX;

            totalPositionShift = Vector3.zero;

            distance = 120;

            if (t == null)
            {
                UpdateExternalValues();
                return;
            }

            TweenToPosition(t);
        }

        /// <summary>
        /// Uses the TweenTransform on this object. The values become the new orbit state before the
        /// tween reads them.
        /// </summary>
        public void TweenTo(float x, float y, float dist)
        {
            this.x = x;
            this.y = y;
            this.distance = dist;
            TweenToPosition(GetComponent<TweenTransform>() as TweenTransform);
        }

        /// <summary>
        /// Restores the saved defaults, including the distance limits and the field of view (set at
        /// once, not zoomed), shows the platform, then jumps or tweens. If the active tutorial step
        /// waits for a camera reset, the tutorial moves on to the next step.
        /// </summary>
        public void ResetView(TweenTransform tween = null)
        {
            x = _initialX;
            y = _initialY;

            totalPositionShift = _initialPositionShift;
            distance = _initialDistance;

            _camera.fieldOfView = InitialFieldOfView;

            minDistance = _initialMinDistance;
            maxDistance = _initialMaxDistance;

            SetPlatformVisibility(true);

            if (tween == null)
            {
                UpdateExternalValues();
            }
            else
            {
                TweenToPosition(tween);
            }

            if (PopupTutorials.Instance.ActiveTutorial != null)
            {
                var advanceTutorialOnAction =
                    PopupTutorials.Instance.ActiveTutorial.steps[PopupTutorials.Instance.ActiveTutorialStep].panel
                        .GetComponent<AdvanceTutorialOnAction>();
                if (advanceTutorialOnAction != null &&
                    advanceTutorialOnAction.action == AdvanceTutorialOnAction.ActionType.ResetCamera)
                {
                    PopupTutorials.Instance.NextPressed(false);
                }
            }
        }

        /// <summary>
        /// Keeps distance and pan; only the angles change before the tween.
        /// </summary>
        public void tweenToRotation(Vector2 to)
        {
            tweenToRotation(to.x, to.y);
        }

        public void tweenToRotation(float x, float y)
        {
            this.x = x;
            this.y = y;
            TweenToPosition(GetComponent<TweenTransform>() as TweenTransform);
        }

        /// <summary>
        /// True when the values differ by less than 1, for example 10 and 10.9.
        /// </summary>
        private static bool RoughlyEqual(float a, float b)
        {
            float epsilon = 1f;
            return Math.Abs(a - b) < epsilon;
        }

        /// <summary>
        /// Wraps once, then clamps. With the default limits, 370 becomes 10 and stays 10, and -400
        /// becomes -40 and is clamped to -20.
        /// </summary>
        static float ClampAngle(float angle, float min, float max)
        {
            if (angle < -360F)
                angle += 360F;
            if (angle > 360F)
                angle -= 360F;
            return Mathf.Clamp(angle, min, max);
        }
    }
}
