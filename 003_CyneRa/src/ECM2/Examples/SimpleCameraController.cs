using UnityEngine;

namespace ECM2.Examples
{
	public sealed class SimpleCameraController : MonoBehaviour
	{
		[SerializeField]
		private Transform _target;

		[SerializeField]
		private float _distanceToTarget = 10f;

		[SerializeField]
		private float _smoothTime = 0.1f;

		private Vector3 _followVelocity;

		// The target we are following
		
		public Transform target
		{
			get { return _target; }
			set { _target = value; }
		}
		
		// The distance in the local x-z plane to the target

		public float distanceToTarget
		{
			get { return _distanceToTarget; }
			set { _distanceToTarget = Mathf.Max(0f, value); }
		}

		// Called on inspector values changes
		
		public void OnValidate()
		{
			// Routing the inspector value through the setter clamps negative distances to 0.
			distanceToTarget = _distanceToTarget;
		}

		// Use this for initialization

		public void Start()
		{
			if (_target == null)
				return;

			// Snap into place at start so the first frames don't smooth in from the scene
			// position.
			transform.position = target.position - transform.forward * distanceToTarget;
		}

		// Called after all Update functions have been called, this is useful to order script execution
		// For example a follow camera should always be implemented in LateUpdate because it tracks objects 
		// that might have moved inside Update

		public void LateUpdate()
		{
			if (_target == null)
				return;

			var followPosition = target.position - transform.forward * distanceToTarget;

			// The offset follows the camera's own forward, so rotating the camera moves it around
			// the target. _followVelocity must persist between frames for SmoothDamp.
			transform.position = Vector3.SmoothDamp(transform.position, followPosition, ref _followVelocity, _smoothTime);
		}
	}
}
