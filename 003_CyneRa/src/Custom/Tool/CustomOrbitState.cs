/*
 * Moves a camera root so it orbits a focus point at a set distance, aiming along pitch and yaw
 * orbit angles. Enter binds the settings profile and must run before Execute, which clamps the
 * profile's limits, calls HandleSlerpAnimation, then reads the distance and rotation input axes to
 * place the root. The point the camera follows is a lagged, smoothed copy of the target's
 * position. Yaw follows the input axes, or, when StayBehindTarget is set, turns toward the
 * target's horizontal travel. An optional box cast pulls the camera closer when geometry blocks
 * the line between target and camera.
 */
using UnityEngine;

namespace Custom.Tool
{
    public class CustomOrbitState : CustomCameraState
    {
        /// <summary>
        /// Reinterprets the base profile as an orbit profile; if the stored profile is another
        /// type, this returns null and the members below that dereference it throw.
        /// </summary>
        public CustomOrbitSettingProfile SettingProfile { get => base.SettingProfile as CustomOrbitSettingProfile; protected set => base.SettingProfile = value; }
        /// <summary>
        /// Smoothed target position that the camera actually orbits; it trails the real target
        /// according to TargetDeviation and TargetCentering.
        /// </summary>
        protected Vector3 _lateTargetPosition;
        /// <summary>
        /// Value of _lateTargetPosition one frame earlier, so the difference gives the target's
        /// last per-frame movement used by the stay-behind yaw.
        /// </summary>
        protected Vector3 _previousTargetPosition;

        /// <summary>
        /// Time of the last manual rotation input, on the same clock as DeltaTime; stay-behind
        /// alignment waits StayBehindDelay after it.
        /// </summary>
        protected float _lastRotationTime;

        public float DeltaTime => SettingProfile.UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        /// <summary>
        /// Half width and height of the near clip plane, used as the box size for the collision
        /// cast: y = near * tan(fov/2), x = y * aspect. Example: near 0.3, fov 60 gives y ≈ 0.173,
        /// and aspect 16/9 gives x ≈ 0.308.
        /// </summary>
        protected Vector3 _cameraHalfExtends => new Vector3(
        z: 0f,
        y: SettingProfile.targetCamera.nearClipPlane *
              Mathf.Tan(0.5f * Mathf.Deg2Rad * SettingProfile.targetCamera.fieldOfView),
        x: SettingProfile.targetCamera.nearClipPlane *
              Mathf.Tan(0.5f * Mathf.Deg2Rad * SettingProfile.targetCamera.fieldOfView) *
              SettingProfile.targetCamera.aspect);
        /// <summary>
        /// Expects an orbit profile as dataObj; the lagged position starts exactly at the target so
        /// the first frame does not drift in from the origin.
        /// </summary>
        public override void Enter(object dataObj)
        {
            SettingProfile = dataObj as CustomOrbitSettingProfile;
            if (SettingProfile.obitTarget != null)
            {
                _lateTargetPosition = SettingProfile.obitTarget.position;
            }
            // Default start view: 45 degrees of pitch, yaw 0.
            OrbitAngles = new Vector2(45f, 0f);

            // The Vector2-to-Vector3 cast sets z to 0, so x is pitch, y is yaw and there is no
            // roll.
            SettingProfile.targetCameraRoot.rotation = Quaternion.Euler((Vector3)OrbitAngles);

        }

        /// <summary>
        /// Validation runs first so that the distance and angle limits used later in the frame are
        /// already consistent.
        /// </summary>
        public override void Execute(object dataObj)
        {
            ValidateSettings();
            HandleSlerpAnimation();
            HandlePositionAndRotation();
        }

        /// <summary>
        /// The orbit always follows a separate dummy transform holding a copy of the given target's
        /// pose, not the target itself; later moves of the target are only picked up when this is
        /// called again.
        /// </summary>
        public override void SetFocusTarget(Transform target)
        {
            if (FocusTarget == null)
            {
                var dummyTarget = InitDummyFocusTarget(target);
                base.SetFocusTarget(dummyTarget);
                // Points the profile at whatever FocusTarget holds after the base call, so
                // HandlePositionAndRotation tracks the dummy.
                if (SettingProfile != null)
                    SettingProfile.obitTarget = FocusTarget;
            }
            else
                UpdateDummyFocusTargetPosition(target);
        }

        /// <summary>
        /// Does nothing until SetFocusTarget has created a focus transform.
        /// </summary>
        public void SetFocusTargetDirect(Vector3 centre, Quaternion rotation)
        {
            if (FocusTarget == null)
                return;
            FocusTarget.SetPositionAndRotation(centre, rotation);
        }

        /// <summary>
        /// Creates a new scene object at the target's pose on each call; SetFocusTarget only calls
        /// this when no focus target exists.
        /// </summary>
        public Transform InitDummyFocusTarget(Transform target)
        {
            var go = new GameObject("OrbitCameraDummyTarget")
            {
                transform =
                {
                    position = target.position,
                    rotation = target.rotation,
                }
            };
            return go.transform;
        }

        public void UpdateDummyFocusTargetPosition(Transform target)
        {
            FocusTarget.transform.position = target.position;
            FocusTarget.transform.rotation = target.rotation;
        }

        /// <summary>
        /// Maps a named view to (pitch, yaw) angles: pitch 90 looks down from above and -90 looks
        /// up from below, and yaw -90, 0, 90 and 180 face the front, left, back and right sides.
        /// Diagonals use 45 degree steps, e.g. FrontTopRight is (45, -135). Any enum value not
        /// listed leaves (0, 0).
        /// </summary>
        public virtual void SetToViewDirection(CustomViewDirection viewDir, bool forceAnimating = true)
        {
            Vector2 newOrbitAngle = Vector2.zero;
            switch (viewDir)
            {
                case CustomViewDirection.Top:
                    newOrbitAngle = new Vector2(90f, -90f);
                    break;
                case CustomViewDirection.Bot:
                    newOrbitAngle = new Vector2(-90f, -90f);
                    break;
                case CustomViewDirection.Left:
                    newOrbitAngle = new Vector2(0f, 0f);
                    break;
                case CustomViewDirection.Right:
                    newOrbitAngle = new Vector2(0f, 180f);
                    break;
                case CustomViewDirection.Front:
                    newOrbitAngle = new Vector2(0f, -90f);
                    break;
                case CustomViewDirection.Back:
                    newOrbitAngle = new Vector2(0f, 90f);
                    break;
                case CustomViewDirection.FrontTop:
                    newOrbitAngle = new Vector2(45f, -90f);
                    break;
                case CustomViewDirection.FrontBot:
                    newOrbitAngle = new Vector2(-45f, -90f);
                    break;
                case CustomViewDirection.BackTop:
                    newOrbitAngle = new Vector2(45f, 90f);
                    break;
                case CustomViewDirection.BackBot:
                    newOrbitAngle = new Vector2(-45f, 90f);
                    break;
                case CustomViewDirection.RightTop:
                    newOrbitAngle = new Vector2(45f, 180f);
                    break;
                case CustomViewDirection.RightBot:
                    newOrbitAngle = new Vector2(-45f, 180f);
                    break;
                case CustomViewDirection.LeftTop:
                    newOrbitAngle = new Vector2(45f, 0f);
                    break;
                case CustomViewDirection.LeftBot:
                    newOrbitAngle = new Vector2(-45f, 0f);
                    break;
                case CustomViewDirection.FrontRight:
                    newOrbitAngle = new Vector2(0, -135f);
                    break;
                case CustomViewDirection.FrontLeft:
                    newOrbitAngle = new Vector2(0, -45f);
                    break;
                case CustomViewDirection.BackRight:
                    newOrbitAngle = new Vector2(0, 135f);
                    break;
                case CustomViewDirection.BackLeft:
                    newOrbitAngle = new Vector2(0f, 45f);
                    break;
                case CustomViewDirection.FrontTopRight:
                    newOrbitAngle = new Vector2(45f, -135f);
                    break;
                case CustomViewDirection.FrontTopLeft:
                    newOrbitAngle = new Vector2(45f, -45f);
                    break;
                case CustomViewDirection.FrontBotRight:
                    newOrbitAngle = new Vector2(-45f, -135f);
                    break;
                case CustomViewDirection.FrontBotLeft:
                    newOrbitAngle = new Vector2(-45f, -45f);
                    break;
                case CustomViewDirection.BackTopRight:
                    newOrbitAngle = new Vector2(45f, 135f);
                    break;
                case CustomViewDirection.BackTopLeft:
                    newOrbitAngle = new Vector2(45f, 45f);
                    break;
                case CustomViewDirection.BackBotRight:
                    newOrbitAngle = new Vector2(-45f, 135f);
                    break;
                case CustomViewDirection.BackBotLeft:
                    newOrbitAngle = new Vector2(-45f, 45f);
                    break;
            }
            // Animated mode only primes the slerp fields from the current angles and a zeroed
            // timer; the angles themselves change later, through the slerp handling.
            if (forceAnimating)
            {
                SlerpTimer = 0f;
                SlerpStartAngle = OrbitAngles;
                TargetSlerpToAngle = newOrbitAngle;
                IsSlerpAnimating = true;
            }
            else
            {
                // Without animation, the angles are assigned directly.
                OrbitAngles = newOrbitAngle;
            }
        }

        /// <summary>
        /// The value is still subject to the Min/Max clamp in ValidateSettings on the next Execute.
        /// </summary>
        public void ForceSetCamDistance(float toDistance)
        {
            SettingProfile.TargetDistance = toDistance;
        }

        /// <summary>
        /// Translate works in the focus target's local space: moveDelta.x moves along its local x
        /// axis and moveDelta.y along its local z axis, with no vertical motion.
        /// </summary>
        protected virtual void HandlePanAction(Vector2 moveDelta)
        {
            if (FocusTarget == null)
            {
                return;
            }
            FocusTarget.Translate(moveDelta.x, 0f, moveDelta.y);
        }

        /// <summary>
        /// Nothing moves until a profile and an orbit target exist.
        /// </summary>
        protected virtual void HandlePositionAndRotation()
        {
            if (SettingProfile != null && SettingProfile.obitTarget != null)
            {
                // A positive distance axis value brings the camera closer; see
                // HandleTargetDistance.
                float distanceDelta = Input.GetAxis(SettingProfile.DistanceAxis);
                HandleTargetDistance(distanceDelta);
                CalculateNextFrameCamPosition();

                // The vertical axis is negated so that positive vertical input lowers the pitch
                // angle.
                Vector2 delta = new Vector2(
                    Input.GetAxis(SettingProfile.HorizontalAxis) * SettingProfile.HorizontalSensitivity,
                    -Input.GetAxis(SettingProfile.VerticalAxis) * SettingProfile.VerticalSensitivity);

                Quaternion rotation;
                // Only one of the two rotation sources runs each frame. When it reports no change,
                // the root keeps its current rotation, and the clamp and wrap below are skipped.
                if (SettingProfile.StayBehindTarget ? CalculateNextFrameOrbitBehind() : CalculateNextFrameCamRotation(delta))
                {
                    // Pitch stays within the profile's vertical range; yaw is wrapped by one 360
                    // step, e.g. -10 becomes 350 and 365 becomes 5.
                    OrbitAngles.x = Mathf.Clamp(OrbitAngles.x, SettingProfile.MinVerticalAngle, SettingProfile.MaxVerticalAngle);
                    if (OrbitAngles.y < 0f)
                    {
                        OrbitAngles.y += 360f;
                    }
                    else if (OrbitAngles.y >= 360f)
                    {
                        OrbitAngles.y -= 360f;
                    }
                    rotation = Quaternion.Euler((Vector3)OrbitAngles);
                }
                else
                {
                    rotation = SettingProfile.targetCameraRoot.rotation;
                }

                Vector3 direction = rotation * Vector3.forward;
                // The camera sits TargetDistance units behind the smoothed target, opposite to its
                // viewing direction.
                Vector3 idealPosition = _lateTargetPosition - direction * SettingProfile.TargetDistance;

                // The cast runs from the real target position toward the point where the near clip
                // plane would sit, using a box the size of the near plane and the camera's
                // rotation.
                if (SettingProfile.CollideWithEnvironment)
                {
                    var offsetFromCamZ = direction * SettingProfile.targetCamera.nearClipPlane;
                    var curCamPos = idealPosition + offsetFromCamZ;
                    var targetPos = (Vector3)SettingProfile.obitTarget.position;
                    var diff = curCamPos - targetPos;
                    var distance = diff.magnitude;
                    var diffNorm = diff / distance;
                    if (Physics.BoxCast(targetPos, _cameraHalfExtends, diffNorm, out RaycastHit hit,
                            rotation, distance, SettingProfile.ObstructionMask))
                    {
                        // On a hit, the camera is pulled in so its near plane rests at the hit
                        // distance, clamped to the distance limits. Example: distance 10, near
                        // plane 0.3 and a hit at 4 put the camera about 4.3 units from the target,
                        // when the smoothed and real targets coincide.
                        float resultDis = Mathf.Clamp(hit.distance, SettingProfile.MinTargetDistance, SettingProfile.MaxTargetDistance);
                        idealPosition = (Vector3)targetPos + diffNorm * resultDis - offsetFromCamZ;
                    }
                }
                SettingProfile.targetCameraRoot.SetPositionAndRotation(idealPosition, rotation);
            }
        }

        /// <summary>
        /// A positive axis value subtracts and a negative one adds. The step is either DistanceStep
        /// itself or DistanceStep scaled by the axis magnitude, e.g. step 0.5 and axis 2 move by 1.
        /// The result is always clamped to the min/max range.
        /// </summary>
        protected virtual void HandleTargetDistance(float distanceDelta)
        {
            if (distanceDelta > 0f)
            {
                SettingProfile.TargetDistance -= !SettingProfile.MultiplyByDistanceAxis ?
                    SettingProfile.DistanceStep : Mathf.Abs(SettingProfile.DistanceStep * distanceDelta);
            }

            else if (distanceDelta < 0f)
            {
                SettingProfile.TargetDistance += !SettingProfile.MultiplyByDistanceAxis ?
                    SettingProfile.DistanceStep : Mathf.Abs(SettingProfile.DistanceStep * distanceDelta);

            }
            SettingProfile.TargetDistance = Mathf.Clamp(SettingProfile.TargetDistance, SettingProfile.MinTargetDistance, SettingProfile.MaxTargetDistance);
        }

        /// <summary>
        /// The previous lagged position is saved before it is overwritten, so the stay-behind yaw
        /// sees this frame's movement.
        /// </summary>
        protected void CalculateNextFrameCamPosition()
        {
            Vector3 newTargetPos = SettingProfile.obitTarget.position;

            _previousTargetPosition = _lateTargetPosition;
            if (SettingProfile.UseTargetDeviation)
            {
                if (SettingProfile.TargetDeviation > 0f)
                {
                    float distance = Vector3.Distance(newTargetPos, _lateTargetPosition);
                    float alpha = 1f;
                    // alpha is the weight kept on the old lagged position, 1 meaning no movement.
                    // TargetCentering c gives alpha = (1-c)^DeltaTime, which is frame-rate
                    // independent: c = 0.5 closes half the gap per second. Gaps of 0.01 or less
                    // get no centering.
                    if (distance > 0.01f && SettingProfile.TargetCentering > 0f)
                    {
                        alpha = Mathf.Pow(1 - SettingProfile.TargetCentering, DeltaTime);
                    }
                    // Caps the lag: alpha is at most TargetDeviation/distance, so the lagged point
                    // stays within TargetDeviation of the target. Example: deviation 1 and
                    // distance 4 give alpha 0.25, leaving the point 1 unit behind.
                    if (distance > SettingProfile.TargetDeviation)
                    {
                        alpha = Mathf.Min(alpha, SettingProfile.TargetDeviation / distance);
                    }
                    _lateTargetPosition = Vector3.Lerp(newTargetPos, _lateTargetPosition, alpha);
                }
                else
                {
                    _lateTargetPosition = newTargetPos;
                }
            }
            else
            {
                _lateTargetPosition = newTargetPos;
            }
        }

        /// <summary>
        /// Any axis component beyond Epsilon changes the angles by OrbitSpeed * DeltaTime * delta
        /// and records the time, which delays stay-behind alignment.
        /// </summary>
        protected virtual bool CalculateNextFrameCamRotation(Vector2 delta)
        {
            if (delta.x < -Mathf.Epsilon || delta.x > Mathf.Epsilon || delta.y < -Mathf.Epsilon || delta.y > Mathf.Epsilon)
            {
                OrbitAngles += SettingProfile.OrbitSpeed * DeltaTime * delta;
                _lastRotationTime = SettingProfile.UseUnscaledTime ? Time.unscaledTime : Time.time;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false, leaving the rotation as it is, while the delay since the last manual
        /// rotation has not passed or while the lagged target barely moved on the XZ plane.
        /// </summary>
        protected bool CalculateNextFrameOrbitBehind()
        {
            if ((SettingProfile.UseUnscaledTime ? Time.unscaledTime : Time.time) - _lastRotationTime < SettingProfile.StayBehindDelay)
            {
                return false;
            }

            var oTargetPos = new Vector2(_lateTargetPosition.x - _previousTargetPosition.x, _lateTargetPosition.z - _previousTargetPosition.z);

            if (oTargetPos.sqrMagnitude < Mathf.Epsilon)
            {
                return false;
            }

            float targetAngle = this.GetAngleFromDirection(oTargetPos / Mathf.Sqrt(oTargetPos.sqrMagnitude));
            float angleDelta = Mathf.Abs(Mathf.DeltaAngle(OrbitAngles.y, targetAngle));
            // Turning speed scales with the smaller of the frame time and the squared travel, so
            // slow target motion turns the camera slowly.
            float speed = SettingProfile.OrbitSpeed * Mathf.Min(DeltaTime, oTargetPos.sqrMagnitude);

            // Eases off near alignment and near the opposite heading. Example: AlignSmoothRange 45
            // and a 15 degree difference cut the speed to one third.
            if (angleDelta < SettingProfile.AlignSmoothRange)
            {
                speed *= angleDelta / SettingProfile.AlignSmoothRange;
            }
            else if (180f - angleDelta < SettingProfile.AlignSmoothRange)
            {
                speed *= (180f - angleDelta) / SettingProfile.AlignSmoothRange;
            }
            // Moves yaw by at most speed degrees along the shorter way around the circle.
            OrbitAngles.y = Mathf.MoveTowardsAngle(OrbitAngles.y, targetAngle, speed);
            return true;
        }

        /// <summary>
        /// Takes a unit (x, z) direction and returns a heading in degrees measured from +z: (0,1)
        /// gives 0, (1,0) gives 90 and (-1,0) gives 270. The constant converts radians to degrees,
        /// and negative x mirrors acos's 0 to 180 range into 180 to 360.
        /// </summary>
        protected float GetAngleFromDirection(Vector2 direction)
        {
            float result = Mathf.Acos(direction.y) * 57.29578f;
            if (direction.x >= 0f)
            {
                return result;
            }
            return 360f - result;
        }

        /// <summary>
        /// Repairs the profile in place: max distance is pushed 0.05 above min when not larger, min
        /// distance is raised to 0 if negative, the current distance is clamped, and max pitch is
        /// raised to min pitch if below it.
        /// </summary>
        protected void ValidateSettings()
        {
            if (SettingProfile.MaxTargetDistance <= SettingProfile.MinTargetDistance)
            {
                SettingProfile.MaxTargetDistance = SettingProfile.MinTargetDistance + 0.05f;
            }

            if (SettingProfile.MinTargetDistance < 0f)
            {
                SettingProfile.MinTargetDistance = 0f;
            }

            SettingProfile.TargetDistance = Mathf.Clamp(SettingProfile.TargetDistance, SettingProfile.MinTargetDistance, SettingProfile.MaxTargetDistance);

            if (SettingProfile.MaxVerticalAngle < SettingProfile.MinVerticalAngle)
            {
                SettingProfile.MaxVerticalAngle = SettingProfile.MinVerticalAngle;
            }
        }
    }
}
