/*
 * Base back button. `Awake` wires `_backButton` to `OnBackButtonListener`, which by default sends
 * `PlanetCollab_OnChangePreviousGameState` on the external notifier. Subclasses override the
 * listener to go somewhere else, and `OnDestroy` clears it.
 */
using Custom.PriorityEventService;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_UIBackButtonBase : MonoBehaviour
    {
        [SerializeField]
        protected Button _backButton;
        [SerializeField]
        protected EventNotifier _externalEventNotifier;

        #region Unity Callback Methods...
        protected virtual void Awake()
        {
            InitButtonListeners(true);
        }
        protected virtual void OnDestroy()
        {
            InitButtonListeners(false);
        }
        #endregion

        #region Button Feature Methods...
        /// <summary>
        /// A missing button is skipped. `RemoveAllListeners` clears only listeners added from code,
        /// so handlers assigned in the inspector remain.
        /// </summary>
        protected virtual void InitButtonListeners(bool isAdd)
        {
            if (_backButton != null)
            {
                _backButton.onClick.RemoveAllListeners();
                if (isAdd)
                {
                    _backButton.onClick.AddListener(OnBackButtonListener);
                }
            }
        }
        protected virtual void OnBackButtonListener()
        {
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangePreviousGameState");
        }
        #endregion
    }
}
