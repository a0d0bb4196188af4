/*
 * At start, when PerfManager reports a small screen, overrides this object's local position,
 * rotation and scale, each only if its flag is set.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class TransformOnSmallScreens : MonoBehaviour
	{
		public bool changePosition;
		public Vector3 newPosition;

		public bool changeRotation;
		public Vector3 newEulerAngles;

		public bool changeScale;
		public Vector3 newScale = Vector3.one;

		private void Start()
		{
			if (PerfManager.Instance.isSmallScreen)
			{
				if (changePosition) transform.localPosition = newPosition;
				// The stored Euler angles, in degrees, are turned into the quaternion that
				// localRotation needs.
				if (changeRotation) transform.localRotation = Quaternion.Euler(newEulerAngles);
				if (changeScale) transform.localScale = newScale;
			}
		}
	}
}
