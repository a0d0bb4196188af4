/*
 * Reveal page of the replayer. Showing it hides the editor slide panel and widens the shapes
 * camera viewport to full screen. It then tweens the learn UI's commenter character to an
 * on-screen avatar spot and plays its "scared" animation. Hiding it tweens the character off
 * screen.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using Options = DG.Tweening.Plugins.Options.VectorOptions;

namespace CyneRa.Legacy
{
    public class ReplayRevealUI : ReplayUIBase
    {
        public GameObject revealPanel;
        public UIWidget overlay;
        public float authorScale = 0.45f;

        public override void InitUI()
        {
            // Anchors the overlay to the other UI camera so the overlay follows that camera's
            // screen area.
            overlay.SetAnchor(ReferenceManagerStart.Instance.otherUICamera.transform);
        }

        public override void SetDisplay(bool to)
        {
            revealPanel.SetActive(to);
            // Hiding only moves the author away and leaves the slide panel and viewport unchanged.
            // ReplayManager.UseLife restores both of them.
            if (to)
            {            
                ShapeManager.Instance.ShowHideEditorSlidePanel(false);
                ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.fullScreenBottomRight;
                ShowAuthor();
            }
            else
            {
                HideAuthor();
            }
        }

        void ShowAuthor()
        {
            if (ReplayManager.Instance.ReplayerUIManager.GetLearnUI().commenterObject != null)
            {
                ReplayManager.Instance.ReplayerUIManager.GetLearnUI().commenterObject.SetActive(true);
                ReplayManager.Instance.ReplayerUIManager.GetLearnUI().commenterObject.transform.localScale =
                    Vector3.one * authorScale;
                // Kills any running tween on the transform, such as an earlier HideAuthor move, so
                // the new move is not fought by an old one.
                ReplayManager.Instance.ReplayerUIManager.GetLearnUI().commenterObject.transform.DOKill();
                HeroEditor.Instance.commenterLight.enabled = true;
                ReplayManager.Instance.ReplayerUIManager.GetLearnUI().commenterObject.transform
                    .DOMove(HeroEditor.Instance.avatarBottomLeftScreenTransform.position, 1f)
                    .SetEase(Ease.OutQuad);
                ReplayManager.Instance.ReplayerUIManager.GetLearnUI().commenterObject
                    .GetComponent<MECharacter>().PlayAnimation("scared", 0f);
            }
        }

        void HideAuthor()
        {
            if (ReplayManager.Instance.ReplayerUIManager.GetLearnUI().commenterObject != null)
            {
                ReplayManager.Instance.ReplayerUIManager.GetLearnUI().commenterObject.transform
                    .DOMove(HeroEditor.Instance.avatarOffScreenTransform.position, 1f);
            }
        }
    }
}
