/*
 * Starts or stops a list of NGUI tweeners as a group, with the visual renderer kept alongside.
 */
using System.Collections.Generic;
using UnityEngine;
namespace CyneRa.Legacy
{
    public class SnapIndicator : MonoBehaviour
    {
        public List<UITweener> uITweeners;
        public Renderer visualRenderer;

        /// <summary>
        /// Rewinds each tweener before enabling it, so it replays from the start.
        /// </summary>
        public void EnableTweeners()
        {
            foreach (var uITweener in uITweeners)
            {
                uITweener.ResetToBeginning();
                uITweener.enabled = true;
            }
        }
        public void DisableTweeners()
        {
            foreach (var uITweener in uITweeners)
            {
                // Playing forward and then rewinding leaves each tweener at its start state while
                // it is disabled.
                uITweener.PlayForward();
                uITweener.ResetToBeginning();
                uITweener.enabled = false;
            }
        }
    }
}
