/*
 * An animation-event handler that plays a footstep sound: variation FootstepL when intParameter is
 * 0, FootstepR otherwise.
 */
using UnityEngine;
using DarkTonic.MasterAudio;


namespace CyneRa.Legacy
{
	public class FootstepAudio : MonoBehaviour
	{
		public void Footstep(AnimationEvent animationEvent)
		{
			// Clips blended at weight 0.5 or less are ignored, so at most one blended clip sounds
			// its step.
			if (animationEvent.animatorClipInfo.weight > 0.5f)
			{
				bool left = animationEvent.intParameter == 0;
				MasterAudio.PlaySound("Footstep", 1f, null, 0f, left ? "FootstepL" : "FootstepR");
			}
		}
	}
}
