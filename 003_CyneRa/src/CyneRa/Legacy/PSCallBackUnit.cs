/*
 * When its particle system stops, restores the editor viewport and slide panel, returns the
 * replayer to the learn page with a cleared description, and may advance one step.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class PSCallBackUnit : MonoBehaviour
	{
		public virtual void OnParticleSystemStopped()
		{
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.editorBottomRight;
			ShapeManager.Instance.ShowHideEditorSlidePanel(true);
			ReplayManager.Instance.ReplayerUIManager.SetReplayerUIPage(ReplayerUIPage.LearnUI, true);
			ReplayManager.Instance.ReplayerUIManager.UpdateDescriptionLabel(null);
			// Auto-advances only from step 0, and only when a next step exists.
			if (!ReplayManager.Instance.HasNextStep() || ReplayManager.Instance.CurrentStep != 0)
			{
				return;
			}
			(ReplayManager.Instance.ReplayerUIManager.replayerUIDictionary[ReplayerUIPage.LearnUI] as ReplayLearnUIUnit).OnNextButtonClickListener(true);
		}
	}
}
