/*
 * Base camera state whose Enter, Execute, Exit and Dispose hooks are empty for derived states to
 * override. It also holds orbit angles, a focus target and a timed angle interpolation shared by
 * derived states, and DeltaTime follows the profile's UseUnscaledTime choice.
 */
using UnityEngine;

namespace Custom.Tool
{
	public class CustomCameraState : ICustomStateGeneric
	{
        #region Properties
        public float SlerpTime { get; set; } = 0.5f;
		public int OrbitTouchFingerCount { get; protected set; } = 1;
		public int PanTouchFingerCount { get; protected set; } = 2;
		public Transform FocusTarget { get; protected set; }
		public CustomCameraSettingProfile SettingProfile { get; protected set; }
		public float DeltaTime
		{
			get
			{
				// Reads SettingProfile, which this class never assigns, so a derived state must
				// set it before DeltaTime is used.
				return SettingProfile.UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
			}
		}
		#endregion

		#region ObritFields
		public Vector2 OrbitAngles;
        #endregion
		#region SlerpFields
		public bool IsSlerpAnimating { get; protected set; }
		public Vector2 TargetSlerpToAngle { get; protected set; }
		public float SlerpTimer { get; protected set; }
		public Vector2 SlerpStartAngle { get; protected set; }
		#endregion

		#region Methods
		public virtual void Enter(object dataObj) { }

		public virtual void Execute(object dataObj) { }

		public virtual void Exit(object dataObj) { }

		public virtual void Dispose() { }

        public virtual void SetFocusTarget(Transform target)
		{
			FocusTarget = target;
		}

		/// <summary>
		/// Advances the blend on each call while IsSlerpAnimating is set; derived states start it
		/// through the protected setters of the flag, start angle and target. Example: with
		/// SlerpTime 0.5, start (0,0) and target (90,0), x is 45 after 0.25 s and y stays 0 because
		/// it already matches. Once the timer reaches 0.5, the angles snap to the target and the
		/// timer and start reset.
		/// </summary>
		protected virtual void HandleSlerpAnimation()
		{
			if (IsSlerpAnimating)
			{
				SlerpTimer += DeltaTime;

				float slerpAngleX = OrbitAngles.x;
				float slerpAngleY = OrbitAngles.y;

				// An axis already equal to its target is left as is. LerpAngle clamps the fraction
				// to 0..1 and takes the shorter way round.
				if (slerpAngleX != TargetSlerpToAngle.x)
				{
					slerpAngleX = Mathf.LerpAngle(SlerpStartAngle.x, TargetSlerpToAngle.x, (SlerpTimer / SlerpTime));
				}

				if (slerpAngleY != TargetSlerpToAngle.y)
				{
					slerpAngleY = Mathf.LerpAngle(SlerpStartAngle.y, TargetSlerpToAngle.y, (SlerpTimer / SlerpTime));
				}

				OrbitAngles = new Vector2(slerpAngleX, slerpAngleY);

				if (SlerpTimer >= SlerpTime)
				{
					IsSlerpAnimating = false;
					OrbitAngles = TargetSlerpToAngle;
					SlerpStartAngle = OrbitAngles;
					SlerpTimer = 0;
				}
			}
		}
		#endregion
	}
}
