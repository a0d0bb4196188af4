using UnityEngine;

namespace ECM2.Examples
{
	/// <summary>
	/// Implements a basic character pause.
	/// </summary>

	public class CharacterPause : MonoBehaviour
	{
		private Character _character;

		private void Awake()
		{
			_character = GetComponent<Character>();
		}

		// Update is called each frame

		private void Update()
		{
			// P toggles pause, and it also pauses character movement.
			if (Input.GetKeyDown(KeyCode.P))
				_character.Pause(pause: !_character.isPaused, pauseCharacterMovement: true);
		}
	}
}
