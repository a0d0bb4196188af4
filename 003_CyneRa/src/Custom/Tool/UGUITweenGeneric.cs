/*
 * Abstract base for UI tweeners that holds the target GameObject and lazily supplies a CanvasGroup
 * on it, leaving show, hide, reset and instant-hide behaviour to subclasses.
 */
using UnityEngine;

namespace Custom.Tool
{
    public abstract class UGUITweenGeneric : MonoBehaviour, ICustomTweener
    {

        /// <summary>
        /// Get or setup the canvas group component on the target object.
        /// </summary>
        [Tooltip("Get or setup the canvas group component on the target object.")]
        public CanvasGroup RootCanvasGroup 
        {
            get
            {
                // The first read reuses a CanvasGroup already on the target or adds one, then
                // caches it; tweenTarget must be set before this, and a destroyed cached group
                // counts as missing and is fetched again.
                if (!this._rootCanvasGroup)
                {
                    this._rootCanvasGroup = this.tweenTarget.GetComponent<CanvasGroup>();

                    if (!this._rootCanvasGroup)
                    {
                        this._rootCanvasGroup = this.tweenTarget.AddComponent<CanvasGroup>();
                   
                    }
                }

                return _rootCanvasGroup;
            }
        }

        [Tooltip("The target object to apply tween action.")]
        public GameObject tweenTarget;
        protected CanvasGroup _rootCanvasGroup;

        public GameObject TweenTarget 
        {
            get 
            {
                return this.tweenTarget;
            }

            set 
            {
                this.tweenTarget = value;
            }
        }

        public abstract void ShowUI();
        public abstract void HideUI();
        public abstract void ResetUI();
        public abstract void InstantHide();
    }

}
