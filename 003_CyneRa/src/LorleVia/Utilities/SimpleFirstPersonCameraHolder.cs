using UnityEngine;

namespace LorleVia.Utilities
{
	/// <summary>
	/// A sample template camera holder script to control camera starting position
	/// </summary>
	public class SimpleFirstPersonCameraHolder : MonoBehaviour
	{
		[Tooltip("Camera Position transform empty game object")]
		[SerializeField] private Transform cameraPosition;   //A reference to the camera holder

		void LateUpdate()
		{
			// This runs in LateUpdate so it copies the holder's position after it moved this
			// frame. cameraPosition must be assigned.
			transform.position = cameraPosition.position;
		}
	}
}
