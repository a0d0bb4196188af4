using UnityEngine;

namespace ECM2.Examples
{
	/// <summary>
	/// Implements a basic character input.
	/// Handles first person and third person movement input.
	/// Movement input is always relative to forward camera axis (first person / third person).
	/// Useful for both prototyping and production.
	/// </summary>

	public class CharacterInput : MonoBehaviour
	{
		private Character _character;

		private void Awake()
		{
			// A Character must be on the same GameObject, otherwise Update throws.
			_character = GetComponent<Character>();
		}

		// Update is called each frame

		private void Update()
		{
			// Construct movement axis

			var movementAxis = new Vector2
			{
				x = Input.GetAxisRaw("Horizontal"),
				y = Input.GetAxisRaw("Vertical")
			};

			// Movement relative to forward axis (camera forward axis for first person or free look third person)

			var movementDirection = Vector3.zero;

			// Raw axes are not smoothed, and the vector is not normalized here, so a diagonal has
			// a length of about 1.41.
			movementDirection += Vector3.right * movementAxis.x;
			movementDirection += Vector3.forward * movementAxis.y;

			// Without a camera, input stays in world x and z.
			if (_character.camera)
				movementDirection = movementDirection.relativeTo(_character.cameraTransform, true);

			// Set final movement direction

			_character.SetMovementDirection(movementDirection);

			// Crouch handling

			if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.C))
				_character.Crouch();
			else if (Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.C))
				_character.UnCrouch();

			// Jump button

			if (Input.GetButtonDown("Jump"))
				_character.Jump();
			else if (Input.GetButtonUp("Jump"))
				_character.StopJumping();
		}
	}
}
