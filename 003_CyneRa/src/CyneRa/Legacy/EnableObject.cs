/*
 * Fires tweens at random intervals. It runs in edit mode, but all behaviour is limited to play
 * mode by Application.isPlaying. With repeat set, Update calls PerformAction every timeDelayMin to
 * timeDelayMax seconds and schedules the next call after each one. PerformAction resets the
 * TweenRotation components on each listed tweener's object, filtered by tweenGroup, and sets their
 * enabled state to stateToSet. With autoAddObjects and an empty list, Start fills the list from
 * this object's tweeners in autoAddGroup.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CyneRa.Legacy
{
    [ExecuteInEditMode]
    public class EnableObject : MonoBehaviour
    {
        public List<UITweener> tweenersToEnable;
        /// <summary>
        /// -1 matches every group; autoAddGroup uses the same rule.
        /// </summary>
        public int tweenGroup = -1;
        public int autoAddGroup = -1;
        public bool autoAddObjects, repeat;
        public bool stateToSet = true;
        /// <summary>
        /// Read on every scheduling, so a change, such as EmmieCharacter's, takes effect from the
        /// next action.
        /// </summary>
        public float timeDelayMin = 5f, timeDelayMax = 15f;

        private float nextEnable;

        void Start()
        {
            if (Application.isPlaying)
            {
                ScheduleEnable();
                if (autoAddObjects && tweenersToEnable.Count == 0)
                {
                    foreach (UITweener tween in GetComponents<UITweener>())
                    {
                        if (autoAddGroup == -1 || tween.tweenGroup == autoAddGroup)
                        {
                            tweenersToEnable.Add(tween);
                        }
                    }
                }
            }
        }
        void ScheduleEnable()
        {
            // Example: at Time.time 10 with a range of 5 to 15, the next action falls between 15
            // and 25.
            nextEnable = Time.time + Random.Range(timeDelayMin, timeDelayMax);
        }

        public void PerformAction()
        {
            foreach (UITweener tween in tweenersToEnable)
            {
                if (tween)
                {
                    // Only the TweenRotation components on the listed tweener's GameObject are
                    // affected, and not the listed tweener itself unless it is one of them.
                    UITweener[] tweeners = tween.gameObject.GetComponents<TweenRotation>();
                    foreach (UITweener tweener in tweeners)
                    {
                        if ((tweenGroup == -1 || tweener.tweenGroup == tweenGroup))
                        {
                            tweener.ResetToBeginning();
                            tweener.enabled = stateToSet;
                        }
                    }
                }
            }
        }

        public void SetTweenersEnabledState(bool opt)
        {
            foreach (UITweener tween in tweenersToEnable)
            {
                if (tween == null)
                {
                    continue;
                }
                // Each listed object must have a TweenTransform, which is then switched on or off.
                tween.GetComponent<TweenTransform>().enabled = opt;
            }
        }

        void Update()
        {
            if (Application.isPlaying)
            {
                if (repeat)
                {
                    if (Time.time > nextEnable)
                    {
                        PerformAction();
                        ScheduleEnable();
                    }
                }
            }
        }
    }
}
