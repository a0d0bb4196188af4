/*
 * Plays the pause popup's intro animation and offers calls that pause or resume app-wide activity.
 * On Start it plays a woosh sound and schedules two DOTween animations: the hand scales up and the
 * text slides up, each after its own delay. Each tween enables its renderer and plays its sound
 * only when it actually begins.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using CyneRa.Legacy;
using TMPro;
using UnityEngine;

namespace CyneRa.UI
{
    public class AppPausePopup : UIPopupExtension
    {
        #region Variables

        public TextMeshProUGUI text;
        public float handDelay = 0.33f;
        public float handDuration = 0.66f;
        public Ease handEase = Ease.OutBack;
        public MeshRenderer hand;
        public float textDelay = 0.66f;
        public float textYMovement = 124f;
        public float textDuration = 0.66f;
        public Ease textEase = Ease.OutCirc;
        public string wooshVariation = "";
        public string slapSound = "";
        public string slideSound = "";

        #endregion
        
        #region MonoBehaviormethods

        public override void Start()
        {
            base.Start();
            MasterAudio.PlaySoundAndForget("Woosh", 1f, variationName: wooshVariation);
            TweenHand();
            TweenText();
        }
        #endregion

        #region Utility Methods
        
        /// <summary>
        /// Shows the invisible UI blocker and asks video playback to pause through the shared
        /// status flag. ResumeAllAppActions reverses both steps.
        /// </summary>
        public void PauseAllAppActions()
        {
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(true);
            UnityVideoPlayPopup.GlobalVideoPlayStatus = GlobalVideoPlayStatusType.RequestToPause;
        }

        public void ResumeAllAppActions()
        {
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(false);
            UnityVideoPlayPopup.GlobalVideoPlayStatus = GlobalVideoPlayStatusType.RequestToUnpause;
        }

        private void TweenHand()
        {
            // Independent update lets the tween run while Time.timeScale is zero. With the default
            // values it starts at 0.33 s and ends at 0.99 s.
            hand.transform.DOScale(1f, handDuration).SetEase(handEase).SetDelay(handDelay).OnStart(EnableHand).SetUpdate(isIndependentUpdate: true);
        }

        private void EnableHand()
        {
            hand.enabled = true;
            // The fourth argument delays the slap by handDuration minus 0.1, which is 0.56 s with
            // the defaults, so it lands just before the scale-in finishes.
            MasterAudio.PlaySoundAndForget(slapSound, 1f, null, handDuration - 0.1f, null);
        }

        private void TweenText()
        {
            // SetRelative makes the 124-unit rise an offset from the text's current local Y. With
            // the defaults it runs from 0.66 s to 1.32 s.
            text.transform.DOLocalMoveY(textYMovement, textDuration).SetRelative().SetEase(textEase).SetDelay(textDelay).OnStart(EnableText).SetUpdate(isIndependentUpdate: true);
        }

        private void EnableText()
        {
            text.enabled = true;
            MasterAudio.PlaySoundAndForget(slideSound, 1f);
        }
        #endregion
    }
}
