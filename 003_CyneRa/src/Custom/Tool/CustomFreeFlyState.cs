/*
 * Flies a camera root around, driven by Execute each frame after Enter has received its
 * CustomFreeFlySettingProfile. OrbitAngles keeps pitch in x and yaw in y between frames. Enter and
 * SetFocusTarget both rebuild these angles from the root's current rotation, so the next
 * mouse-look starts from where the camera actually points instead of snapping.
 */
using UnityEngine;

namespace Custom.Tool
{
    /// <summary>
    /// A free-flying camera: while the right mouse button is held the mouse turns it (yaw and
    /// clamped pitch); W/S, A/D and E/Q move it forward, sideways and up, faster with Shift.
    /// </summary>
    public class CustomFreeFlyState : CustomCameraState
    {
        /// <summary>
        /// Hides the base property with the derived profile type. Enter also writes the base
        /// property, so base-class code sees the same object.
        /// </summary>
        public new CustomFreeFlySettingProfile SettingProfile { get; protected set; }

        public new float DeltaTime => SettingProfile.UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

        public override void Enter(object dataObj)
        {
            // Enter expects a CustomFreeFlySettingProfile. With other data the cast yields null
            // and the next lines fail.
            SettingProfile = dataObj as CustomFreeFlySettingProfile;
            base.SettingProfile = SettingProfile;
            Vector3 euler = SettingProfile.targetCameraRoot.rotation.eulerAngles;
            // eulerAngles.x lies in 0..360. DeltaAngle turns a pitch of 350 into -10, so it stays
            // inside MinPitch..MaxPitch instead of being clamped to 89.
            OrbitAngles = new Vector2(Mathf.DeltaAngle(0f, euler.x), euler.y);
        }

        public override void Execute(object dataObj)
        {
            Transform root = SettingProfile.targetCameraRoot;

            if (Input.GetMouseButton(1))
            {
                OrbitAngles.y += Input.GetAxis("Mouse X") * SettingProfile.LookSensitivity;
                // Mouse Y is subtracted, so moving the mouse up lowers x, which tilts the camera
                // up.
                OrbitAngles.x = Mathf.Clamp(OrbitAngles.x - Input.GetAxis("Mouse Y") * SettingProfile.LookSensitivity, SettingProfile.MinPitch, SettingProfile.MaxPitch);
                root.rotation = Quaternion.Euler(OrbitAngles.x, OrbitAngles.y, 0f);
            }

            Vector3 move = Vector3.zero;
            if (Input.GetKey(KeyCode.W)) move += root.forward;
            if (Input.GetKey(KeyCode.S)) move -= root.forward;
            if (Input.GetKey(KeyCode.D)) move += root.right;
            if (Input.GetKey(KeyCode.A)) move -= root.right;
            if (Input.GetKey(KeyCode.E)) move += Vector3.up;
            if (Input.GetKey(KeyCode.Q)) move -= Vector3.up;
            // With no movement keys held, there is no move to normalize.
            if (move == Vector3.zero) return;

            float speed = SettingProfile.MoveSpeed * (Input.GetKey(KeyCode.LeftShift) ? SettingProfile.BoostMultiplier : 1f);
            // Normalizing keeps diagonal moves, such as W plus E, at the same speed as one key.
            // With MoveSpeed 5 and BoostMultiplier 3, Shift moves the root 15 units per second.
            root.position += move.normalized * speed * DeltaTime;
        }

        /// <summary>
        /// Focusing looks at the target from where the camera is.
        /// </summary>
        public override void SetFocusTarget(Transform target)
        {
            base.SetFocusTarget(target);
            if (target == null) return;
            SettingProfile.targetCameraRoot.LookAt(target);
            Vector3 euler = SettingProfile.targetCameraRoot.rotation.eulerAngles;
            OrbitAngles = new Vector2(Mathf.DeltaAngle(0f, euler.x), euler.y);
        }
    }
}
