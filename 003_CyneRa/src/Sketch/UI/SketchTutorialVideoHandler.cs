/*
 * Binds tutorial video buttons to URLs. Each dictionary key that has a non-null button and an
 * entry in TutorialVideoLinkHelper.TutorialLinks gets a click that hides the tutorial popup and
 * plays that link in the video popup. When the video popup closes, a new tutorial popup with Mode
 * 2 and empty texts is queued through PopupGenerator.
 */
using System.Collections.Generic;
using Custom.Tool;
using CyneRa.UI;
using Sketch.Helper;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class SketchTutorialVideoHandler : MonoBehaviour
    {
        [Header("Popup Components")]
        [SerializeField] private SketchTutorialPopupUI _parentPopup;
        [SerializeField] private UnityVideoPlayPopup _unityVideoPlayerPopup;
        [SerializeField] private SketchTutorialVideoDictionary _videoDictionary;

        private void Start()
        {
            InitDictionary();
        }

        private void InitDictionary()
        {
            foreach (KeyValuePair<string, Button> pair in _videoDictionary)
            {
                if (pair.Value == null)
                {
                    continue;
                }

                if (!TutorialVideoLinkHelper.TutorialLinks.ContainsKey(pair.Key))
                {
                    continue;
                }
                
                var tempVideoLink = TutorialVideoLinkHelper.TutorialLinks[pair.Key];
                // Existing listeners are cleared so that the button plays only this link.
                pair.Value.onClick.RemoveAllListeners();
                pair.Value.onClick.AddListener(() =>
                {
                    PlayVideo(tempVideoLink);
                });
            }
        }

        private void PlayVideo(string url)
        {   
            _parentPopup.Hide();
            // The popup object is activated before SetData and Show are called on it.
            _unityVideoPlayerPopup.gameObject.SetActive(true);
            _unityVideoPlayerPopup.SetData(url);
            _unityVideoPlayerPopup.Show();

            // Unsubscribing first keeps a single subscription when several videos are played in
            // turn.
            _unityVideoPlayerPopup.OnVideoPopupClose -= OnVideoPopupClosedListener;
            _unityVideoPlayerPopup.OnVideoPopupClose += OnVideoPopupClosedListener;
        }
        
        private void OnVideoPopupClosedListener()
        {
            // The listener removes itself, so each played video queues the tutorial popup only
            // once.
            _unityVideoPlayerPopup.OnVideoPopupClose -= OnVideoPopupClosedListener;
            
            SketchTutorialInfoContainer tutorialInfoData = new SketchTutorialInfoContainer
            {
                TitleTextLocalised = string.Empty,
                BodyTextLocalised = string.Empty,
                Mode = 2,
            };
            PopupGenerator.QueuePopupWithData("SketchTutorialPopup", tutorialInfoData);
        }
    }
}
