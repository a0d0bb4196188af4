/*
 * Shows the selected design's title and author on a panel. Each enable resets the panel to
 * transparent and listens on the local notifier. A set-panel event carrying a (name, author)
 * string tuple fills both texts, uses "Untitled Design" for a null or empty name, and starts the
 * title marquee and the show animation.
 */
using CyneRa.Legacy;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_ViewDesignViewUI : PlanetCollab_BaseViewUI
    {

        [SerializeField] CanvasGroup _designPanel;
        [SerializeField] TMP_Text _designTitle;
        [SerializeField] TMP_Text _authorTitle;
        [SerializeField] PlanetCollab_TextMarquee _designTitleMarquee;
        private RectTransform _rt;
        [SerializeField] PlanetCollab_ShowUIAnimation _uiAnimator;


        private void OnEnable()
        {
            _designPanel.alpha = 0;
            _rt = _designPanel.GetComponent<RectTransform>();
            // This is added on every enable and removed again on disable.
            _localEventNotifier.OnEventNotified += OnLocalEventReceived;
            
        }

        private void OnDisable()
        {
            // Pairs with the add in OnEnable, so re-enabling does not stack handlers.
            _localEventNotifier.OnEventNotified -= OnLocalEventReceived;
        }

        private void OnDestroy()
        {
            _localEventNotifier.OnEventNotified -= OnLocalEventReceived;
        }

        void OnLocalEventReceived(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            switch (eventName)
            {
                case "PlanetCollab_ViewDesign_SetDesignPanel":
                    // Any payload that is not that tuple, including null, becomes null here and is
                    // ignored.
                    var pass = eventData as (string planetName,string planetAuthor)?;
                    if (pass == null)
                    {
                        break;
                    }
                    UpdateDesignPanelValues(pass.Value.planetName, pass.Value.planetAuthor);
                    break;
            }
        }

        void UpdateDesignPanelValues(string designName, string authorName)
        {
            _designTitle.text = designName == null || designName == "" ? "Untitled Design" : designName;
            _authorTitle.text = authorName;
            _designTitleMarquee.StartTextMarquee();
            _uiAnimator.StartAnimation();
        }
    }
}
