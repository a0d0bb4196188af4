namespace CyneRa.Legacy
{
    using ArabicSupport;
    using UnityEngine;
    using SmartLocalization;
    using DarkTonic.MasterAudio;
		
    public class PopupTODOComplete : MonoBehaviour
    {
        public UnityEngine.Transform boxTransform;
        public UILabel taskLabel;
        public UIButton getRewardButton;
        public GameObject loadingIcon;
        public Transform particleParent;
        public GameObject explodeParticlePrefab;
        public GameObject shieldObject;
        public GameObject buttonSprites;
        public UILabel collectingLabel;
        private TODOTask _task;
        private bool _closing;

        /// <summary>
        /// Opening this popup closes the other popups first.
        /// </summary>
        private void Start()
        {
            PopupManager.Instance.CloseAllPopups();
        }
        
        public void SetTask(TODOTask task)
        {
            string label = task.title;

            // Arabic titles are reshaped and wrapped to the label's width, font and Arabic font
            // size before being assigned.
            if (ArabicFixer.HasArabicCharacters(label))
            {
                label = ArabicFixer.Fix(label, true);
                label = ArabicFixer.GetCorrectMultiLineText(label, taskLabel.width, taskLabel.font, taskLabel.ArabicFontSize);

            }
            taskLabel.text = label;

            _task = task;
        }

        public void CollectReward()
        {
            if (!TODOList.Instance.hasCompletedOnboardingTasks)
            {
                RewardReceived();
            }
            else
            {
                buttonSprites.SetActive(false);
                getRewardButton.enabled = false;
                iTween.Stop(shieldObject);
                // A y value of -1 with looptype loop keeps the shield making one full turn every
                // 0.2 seconds until it is stopped or the popup is destroyed.
                iTween.RotateBy(shieldObject, iTween.Hash("y", -1f, "time", 0.2f, "easetype", "linear", "looptype", "loop"));
                collectingLabel.text = LanguageManager.Instance.GetTextValue("TODOGettingPoints");
                collectingLabel.color = Colours.Instance.turquoise;
            }
            SocialManager.Instance.CompleteTODOTask(_task.TODOTaskId, HandleSocialEvents.Instance.gameObject);
        }

        public void RewardReceived()
        {
            // _closing makes this run once, so RewardCollected is not applied twice even when the
            // reward was already granted early during onboarding.
            if (_closing)
                return;

            getRewardButton.gameObject.SetActive(false);
            loadingIcon.SetActive(false);
            collectingLabel.gameObject.SetActive(false);
            Instantiate(explodeParticlePrefab, particleParent.position, Quaternion.identity);
            iTween.ShakePosition(boxTransform.gameObject, iTween.Hash("x", 10f, "islocal", true, "time", 1f));
            TODOList.Instance.RewardCollected(_task);
            // Close is invoked by name after one second so the particles and shake can play;
            // renaming Close breaks this call without a compile error.
            Invoke("Close", 1f);
            _closing = true;
        }

        public void FailedToCollectReward()
        {
            if (!TODOList.Instance.hasCompletedOnboardingTasks)
            {
                MakerAssets.Instance.GetUserTODOTaskForTaskId(_task.TODOTaskId).isSynced = false;
                Close();
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Oh no!", "We had a problem completing your task. You can collect it from your profile when you are back online.", "OK", null, "", PopupType.message, "", "");
                Close();
            }
        }

        private void Close()
        {
            Destroy(gameObject);
        }
    }
}
