/*
 * Lazily created singleton that records which input device is in use; Awake turns an UNSET device
 * into DESKTOP before running input setup.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class UserInput : MonoBehaviour
	{
		public enum UserInputDevice
		{
			UNSET,
			EDITOR,
			DESKTOP,
			MOBILE,
			OTHER
		}

		private static UserInput _instance;

		public UserInputDevice userInputDevice;

		public GameObject touchBasedInputManager;

		public GameObject desktopBasedInputManager;

		public static UserInput Instance
		{
			get
			{
				// _instance is assigned only here, so Instance returns an object it created itself
				// on first access.
				if (_instance == null)
				{
					GameObject instanceObject = new GameObject("UserInput");
					_instance = instanceObject.AddComponent<UserInput>();
				}
				return _instance;
			}
		}

		protected void Awake()
		{
			if (userInputDevice == UserInputDevice.UNSET)
			{
				userInputDevice = UserInputDevice.DESKTOP;
			}
			SetupInputManagement();
		}

		private void SetupInputManagement()
		{
		}
	}
}
