/*
 * Serializable settings for one player-control request: the action to take, plus the movement and
 * rotation modes it may apply.
 */
using System;

namespace CyneRa.PlanetCollabScene.PlanetPlayerControlSystem
{
	[Serializable]
	public class PlanetPlayerControllerSetting
	{
		public ECM2.Character.MovementMode movementMode;
		public ECM2.Character.RotationMode rotationMode;
		public PlayerControlAction playerControlAction;

		public enum PlayerControlAction
		{
			Enable,
			SetMovementMode,
			SetRotationMode,
			Disable 
		} 
	}
}
