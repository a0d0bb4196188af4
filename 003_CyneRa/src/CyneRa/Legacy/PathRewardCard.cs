/*
 * Shows a reward card on the challenge path as full or emptied, with its value, a points or tokens
 * icon and a lock. CollectReward asks ChallengeManager to grant the reward behind a loading panel.
 * VisuallyCollectReward hides that panel, plays the opening effects and, for a newly completed
 * challenge, advances numCompleted and calls ShowPathStatus.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class PathRewardCard : PathCardBase
    {
        public GameObject fullRewardObject, emptyRewardObject;
        public Animator collectRewardAnimator;
        public ParticleSystem collectRewardParticle;
        public TweenScale fullRewardTweenScale;
        public UILabel valueLabel;
        public UITexture rewardIconTex;
        public Texture2D pointsIconTexture, tokensIconTexture;
        public GameObject readyToCollectObject;

        /// <summary>
        /// Set when the open animation plays, so the next ConfigureToStatus fires the Open trigger
        /// once more and then clears it.
        /// </summary>
        private bool _open = false;

        public override void SetLoadingState(bool loading)
        {
            loadingPanel.SetActive(loading);
        }

        public override void SetValues(Challenge challenge)
        {
            this.challenge = challenge;
            ConfigureToStatus();
        }

        public override void ConfigureToStatus(bool fromEditor = false)
        {
            fullRewardObject.SetActive(challenge.Status != "complete");
            emptyRewardObject.SetActive(challenge.Status == "complete");
            // For example, a reward value of 50 shows +50; any reward type other than points uses
            // the tokens icon.
            valueLabel.text = "+" + challenge.rewardValue;
            rewardIconTex.mainTexture = challenge.rewardType == Challenge.RewardType.points ? pointsIconTexture : tokensIconTexture;
            idx = challenge.idx;
            bool unlocked = (challenge.idx <= ChallengeManager.Instance.numCompleted);

            // Uses the same idx <= numCompleted unlock rule as challenge cards; the pulse and
            // ready marker show only on an unlocked, uncollected reward.
            fullRewardTweenScale.enabled = challenge.Status != "complete" && unlocked == true;
            readyToCollectObject.SetActive(unlocked && challenge.Status != "complete");
            lockedPanel.SetActive(!unlocked);

            if(_open)
            {
                collectRewardAnimator.SetTrigger("Open");
                _open = false;
            }
        }

        public void CollectReward()
        {
            loadingPanel.SetActive(true);
            ChallengeManager.Instance.activeChallenge = challenge;
            ChallengeManager.Instance.GrantActiveReward(false);
        }

        public void VisuallyCollectReward()
        {
            loadingPanel.SetActive(false);
            collectRewardParticle.Play();
            collectRewardAnimator.SetTrigger("Open");
            _open = true;
            if (ChallengeManager.Instance.activeChallenge.newlyCompleted)
            {
                TODOList.Instance.Invoke("DidBasicTraining", 1.5f);
                ChallengeManager.Instance.CenterOnChallengeObject(challenge.id);
                // Incrementing numCompleted unlocks the next card under the idx rule before
                // ShowPathStatus is called.
                ChallengeManager.Instance.numCompleted++;
                ChallengeManager.Instance.ShowPathStatus();
            }
        }

        public override void SetHighlightedState(bool highlighted)
        {
        }

        public override void Unlock()
        {
            lockedPanel.SetActive(false);
            fullRewardTweenScale.enabled = true;
            readyToCollectObject.SetActive(true);
        }
    }
}
