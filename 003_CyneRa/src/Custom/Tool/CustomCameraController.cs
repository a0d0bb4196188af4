/*
 * Picks and runs one camera behaviour at a time. Camera registrations live in a static dictionary
 * keyed by string id. SwitchToCamera checks the id, then SwitchToCamState clones that camera's
 * setting profile, fills in its camera and root, and picks the state class from the profile's
 * runtime type before passing both to ChangeState. The active state's Execute runs each
 * LateUpdate, and a static helper gives the distance at which a bounds volume fits the camera's
 * view.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Custom.Tool
{
	public class CustomCameraController : CustomStateMachineGeneric
	{
		#region Properties
        /// <summary>
        /// Static, so one registry is shared by every controller and filled by CustomCameraRegister
        /// components. A key that is already present keeps its first entry.
        /// </summary>
        public static Dictionary<string, CustomCameraRegister> RegisteredCameras { get; set; } = new Dictionary<string, CustomCameraRegister>();
        public CustomCameraRegister LastActiveCamera { get; protected set; }
        public CustomCameraRegister CurrentActiveCamera { get; protected set; }
		/// <summary>
		/// Null when no state is active or when the active state is not a CustomCameraState.
		/// </summary>
		public CustomCameraState CurrentCamState { get { return CurrentState as CustomCameraState; } }
		#endregion

		#region Methods
		/// <summary>
		/// Overridden as empty and does not call the base, so states execute only in LateUpdate,
		/// after all Update calls of the frame.
		/// </summary>
		protected override void Update() { }

		protected virtual void LateUpdate()
		{
			if (CurrentState != null)
			{
                CurrentState.Execute(null);
			}
		}

		protected virtual void SwitchToCamState(string uniqueId)
		{
			if (string.IsNullOrEmpty(uniqueId))
			{
				ChangeState(new CustomCameraState(), null, null);
				return;
			}

			if (CurrentActiveCamera != null)
			{
                LastActiveCamera = CurrentActiveCamera;
			}

            CurrentActiveCamera = RegisteredCameras[uniqueId];
            // The profile asset is cloned, so assigning the scene camera and root below changes
            // the copy and not the shared asset.
            var profileSetting = Instantiate(CurrentActiveCamera.ProfileSetting);
            profileSetting.targetCamera = CurrentActiveCamera.TargetCamera;
            profileSetting.targetCameraRoot = CurrentActiveCamera.TargetCameraRoot;

			if (profileSetting is CustomOrbitSettingProfile)
			{
				ChangeState(new CustomOrbitState(), null, profileSetting);
				return;
			}

			if (profileSetting is CustomTopDownSettingProfile)
			{
				ChangeState(new CustomTopDownState(), null, profileSetting);
				return;
			}

			if (profileSetting is CustomFreeFlySettingProfile)
			{
				ChangeState(new CustomFreeFlyState(), null, profileSetting);
				return;
			}
			
			// Reached when the profile is none of the three handled types. The active-camera
			// fields are already updated at this point, but the state is left unchanged.
			Debug.LogError("CustomCameraController: state not implemented");
		}

		public virtual bool SwitchToCamera(string uniqueId)
		{
			// An empty id clears the state by passing null and still reports success. An unknown
			// id returns false without touching the current state.
			if (string.IsNullOrEmpty(uniqueId))
			{
				ChangeState(null, null, null);
				return true;
			}
			
			if (RegisteredCameras.ContainsKey(uniqueId))
			{
                SwitchToCamState(uniqueId);
				return true;
			}

			return false;
		}

		public void SetFocusTarget(Transform target)
		{
            CurrentCamState.SetFocusTarget(target);
		}

        public static void RegisterCamera(string keyId, CustomCameraRegister cameraProfile)
        {
            if (!RegisteredCameras.ContainsKey(keyId))
            {
                RegisteredCameras.Add(keyId, cameraProfile);
            }
        }

        public static void DeregisterCamera(string keyId)
        {
            if (RegisteredCameras.ContainsKey(keyId))
            {
                RegisteredCameras.Remove(keyId);
            }
        }
		#endregion

		#region StaticMethods
		/// <summary>
		/// The extents magnitude is half the box diagonal. Example: FOV 60 and aspect 16:9 give a
		/// half vertical angle of 30° (sin 0.5) and a half horizontal angle of about 45.7° (sin
		/// about 0.716). With an extents magnitude of 2 these give 4 and about 2.79, so 4 is
		/// returned.
		/// </summary>
		public static float GetFullViewDistance(Camera targetCam, Bounds targetBounds)
		{
			float boundDiameter = targetBounds.extents.magnitude;
			float halfFOV = targetCam.fieldOfView * 0.5f * Mathf.Deg2Rad;
			float halfHFOV = Mathf.Atan(Mathf.Tan(halfFOV) * targetCam.aspect);
			float boundsRadiusPerpToCam = boundDiameter / Mathf.Sin(halfFOV);
			float boundsRadiusPerpToCamHor = boundDiameter / Mathf.Sin(halfHFOV);
			return Mathf.Max(boundsRadiusPerpToCam, boundsRadiusPerpToCamHor);
		}
		#endregion
	}
}
