/*
 * Runs a carousel that steps left and right through a list of planet designs, one window per
 * design, driven by string-named events on the local notifier. An Init event supplies the count,
 * and the ID list is read from the local blackboard; the view then creates a centred window and
 * requests the design panel's details. Each navigation step wraps the index, spawns an incoming
 * window at a side anchor and runs a 0.2 second sequence that swaps it with the current one, after
 * which EndSequence makes it current. Windows call back to request and release textures, and the
 * initialised flag gates most methods between Initialise and teardown by refresh or disable.
 */
using CyneRa.PlanetCollabScene.AudioSystem;
using UnityEngine;
using UnityEngine.UI;
using Custom.PriorityEventService;
using System.Collections.Generic;
using DG.Tweening;
using Custom.Editor;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_TourModeViewUI : PlanetCollab_BaseViewUI
    {
        [SerializeField] private Button leftNavButton;
        [SerializeField] private Button rightNavButton;
        [SerializeField] private PlanetCollab_TourModeViewDesignPanel designPanel;
        [SerializeField] private GameObject designPanelObject;
        [SerializeField] private CyneRa.PlanetCollabScene.AudioSystem.PlanetCollab_AudioEventEmitter _audioEmitter;
        [SerializeField] private GameObject emptyPopupPanel;
        [SerializeField] private PlanetCollab_TourModeViewWindow _currentWindow;
        [SerializeField] private PlanetCollab_TourModeViewWindow _incWindow;
        [InspectorReadOnly] private int totalDesignsCount;
        /// <summary>
        /// Set true only in Initialise, once the design IDs are loaded, and cleared by OnEnable,
        /// RefreshStart and OnDisable; while false, Update, navigation and the window callbacks do
        /// nothing.
        /// </summary>
        private bool initialised;
        [SerializeField] private DataBlackboard _localBlackboard;
        [SerializeField] private RectTransform anchorL;
        [SerializeField] private RectTransform anchorR;
        [SerializeField] private RectTransform anchorC;
        public PlanetCollab_TourModeViewWindow windowPreFabNew;
        [SerializeField] private Slider slider;
        [SerializeField] private GameObject refreshIcon;
        [SerializeField] private GameObject savePanel;
        [SerializeField] private CanvasGroup _tourImagePanel;

        /// <summary>
        /// Z rotation in degrees for the balloon shake, negated for right navigation.
        /// </summary>
        [SerializeField] private float angle = 30;
        [SerializeField] private float duration = 0.15f;

        [Header("Component for animate ballon"), SerializeField] private RectTransform _bigBalloon;
        [SerializeField] private CanvasGroup _bigBalloonImage;
        [SerializeField] private RectTransform _smallBalloon;



        private void OnEnable()
        {
            // The view stays inactive until an Init event arrives; the design panel starts
            // transparent so Update can fade it in.
            initialised = false;
            designPanel.SetAlpha(0);
            _bigBalloonImage.alpha = 1;
            _tourImagePanel.alpha = 1;
            emptyPopupPanel.SetActive(false);
            InitListeners(true);
         
        }
        private void InitListeners(bool isAdd)
        {
            // Removing before adding keeps a single subscription even if this runs twice; with
            // isAdd false it only unsubscribes.
            _localEventNotifier.OnEventNotified -= OnLocalEventNotified;
            if (!isAdd) return;
            _localEventNotifier.OnEventNotified += OnLocalEventNotified;
        }
        private void OnLocalEventNotified(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName)) return;
            // The Init payload must be a boxed int, since it is cast directly.
            if (eventName == "PlanetCollab_Planet_TourMode_Init")
            {             
                Initialise((int)eventData);

            }
            else if (eventName == "PlanetCollab_Planet_TourMode_RequestRefresh")
            {
                RefreshStart();
            }
            else if (eventName == "PlanetCollab_Planet_TourMode_RightNavigation")
            {
                RightNavigation();
                ShakeBalloon(true);
            }
            else if (eventName == "PlanetCollab_Planet_TourMode_LeftNavigation")
            {
                LeftNavigation();
                ShakeBalloon(false);
            }
            else if (eventName == "PlanetCollab_Planet_TourMode_SendUpdateDesignPanel")
            {
                // Payloads that are not a (name, author) string tuple are ignored.
                if (!(eventData is System.ValueTuple<string, string> designData)) return;
                UpdateDesignPanel(designData.Item1, designData.Item2);
            }
        }

        public void Initialise(int count)
        {
            // Zero or negative counts show the empty popup instead of any window.
            if (count <= 0)
            {
                EmptySetUp();
                return;
            }
            refreshIcon.SetActive(false);
            totalDesignsCount = count;
            slider.gameObject.SetActive(true);
            designPanelObject.SetActive(true);
            // The slider runs from 0 to count - 1, one step per design, matching the index range.
            slider.maxValue = totalDesignsCount - 1;
            // If the blackboard has no ID list, the method stops here with the slider and panel
            // shown but initialised still false, so nothing else responds.
            if (!_localBlackboard.TryGetData("PlanetCollab_Planet_TourMode_DesignIDS", out var designIdsData)) return;
            this.planetIDS = designIdsData as List<string>;
            // The index survives refresh and disable, so it is clamped into the new range; for
            // example, index 7 with a new count of 5 becomes 4.
            _lrNavIndex = Mathf.Clamp(_lrNavIndex, 0, totalDesignsCount - 1);
            _currentWindow = Instantiate(windowPreFabNew);
            _currentWindow.GetComponent<RectTransform>().SetParent(savePanel.transform);
            // Set before the window's Init so that any call it makes back into the guarded
            // methods, such as RequestTexture, is not dropped.
            initialised = true;
            _currentWindow.Init(_lrNavIndex, planetIDS[_lrNavIndex], this);
            _currentWindow.Move(anchorC.position);
            _currentWindow.Scale(Vector3.one);
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_TourMode_RequestUpdateDesignPanel", planetIDS[_lrNavIndex]);
        }
        private void EmptySetUp()
        {
            emptyPopupPanel.SetActive(true);
            slider.gameObject.SetActive(false);
            refreshIcon.SetActive(false);
            designPanelObject.SetActive(false);
            _tourImagePanel.alpha = 0;
            _bigBalloonImage.alpha = 0;
          

        }
        public void Update()
        {
            if (!initialised) return;
            UpdateSlider();
            // Fades the panel toward opaque; at 60 frames per second the factor is about 0.17, so
            // each frame closes about a sixth of the remaining gap. Navigation resets alpha to 0
            // to fade in again.
            designPanel.SetAlpha(Mathf.Lerp(designPanel.GetAlpha(), 1, Time.deltaTime * 10f));
        }
        private void UpdateDesignPanel(string name, string author)
        {
            if (!initialised) return;
            // Blank or whitespace names fall back to a placeholder; the author is shown as given.
            if (string.IsNullOrEmpty(name) || string.IsNullOrWhiteSpace(name))
            {
                designPanel.SetDesignName("Untitled Design");
            }
            else
            {
                designPanel.SetDesignName(name);
            }
            designPanel.SetDesignAuthor(author);
        }
        private void OnDisable()
        {
            // A running slide is finished at once so the incoming window is promoted before the
            // deletions below.
            if (_lrNavTween != null)
            {
                _lrNavTween.Kill();
                EndSequence(_incWindow);
            }
            DOTween.Kill(_bigBalloon);
            DOTween.Kill(_smallBalloon);
            initialised = false;
            InitListeners(false);
            if(_currentWindow != null)
            {
                _currentWindow.Delete();    
            }
            if (_incWindow != null)
            {
                _incWindow.Delete();
            }
         
            // Destroy is deferred to the end of the frame, so the child count stays constant while
            // this loop walks every child, including windows not held in the two fields.
            for (int i = 0; i < savePanel.transform.childCount; i++)
            {
                DOTween.Kill(savePanel.transform.GetChild(i).gameObject);
                Destroy(savePanel.transform.GetChild(i).gameObject);
            }
            planetIDS = new List<string>();

        }
        private void UpdateSlider()
        {
            // Eases the slider toward the index, so a wrap from the last design to 0 slides back
            // across the whole range.
            slider.value = Mathf.Lerp(slider.value, _lrNavIndex, Time.deltaTime * 10f);
        }
        public void RequestTexture(string planetID, PlanetCollab_TourModeViewWindow window)
        {
            if (!initialised) return;
            // The window's GameObject travels with the ID so the texture responder can tell which
            // window to fill.
            CustomEventData data = new CustomEventData();
            data.CustomStringData = planetID;
            data.GenericData = window.gameObject;
            _localEventNotifier.NotifyEvent
              ("PlanetCollab_Planet_TourMode_RequestTexture", data);
        }

        public void GoToDesign(string planetID)
        {
            if (!initialised) return;
            // An empty ID means the design in the centred window.
            if (string.IsNullOrEmpty(planetID))
            {
                planetID = _currentWindow.GetPlanetDesignID();
            }
            _audioEmitter.FireEvent();
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_TourMode_SelectedDesign", planetID);
        }
        public void RefreshStart()
        {
            // Unlike OnDisable, this keeps the listeners subscribed so the next Init event is
            // still received.
            if (_lrNavTween != null)
            {
                EndSequence(_incWindow);
            }
            DOTween.Kill(_bigBalloon);
            DOTween.Kill(_smallBalloon);
            initialised = false;
            // The refresh icon stays visible until Initialise hides it.
            refreshIcon.SetActive(true);
            
            if (_currentWindow != null)
            {
                _currentWindow.Delete();
            }
            
            if (_incWindow != null)
            {
                _incWindow.Delete();
            }
            for (int i = 0; i < savePanel.transform.childCount; i++)
            {
                DOTween.Kill(savePanel.transform.GetChild(i).gameObject);
                Destroy(savePanel.transform.GetChild(i).gameObject);
            }
            // The ID list and index are left as they were for the next Initialise.
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_TourMode_RefreshRequestFinish", null);
        }
        public void RightNavigation()
        {
            if (!initialised) return;
            // A step taken mid-slide first snaps the previous slide to its end state, so only one
            // incoming window exists at a time.
            if (_lrNavTween != null)
            {
                EndSequence(_incWindow);
            }
            // Wraps past the last design: with 3 designs, index 2 goes to 0.
            if (_lrNavIndex == totalDesignsCount - 1)
            {
                _lrNavIndex = 0;
            }
            else
            {
                _lrNavIndex += 1;
            }
            designPanel.SetAlpha(0);
            // The incoming window starts at the right anchor at zero scale, matching path position
            // 1.
            _incWindow = Instantiate(windowPreFabNew, savePanel.transform);
            _incWindow.Init(_lrNavIndex, planetIDS[_lrNavIndex], this);
            _incWindow.Move(anchorR.position);
            _incWindow.Scale(Vector3.zero);

            // Locals fix which windows the callbacks and OnComplete act on, even after the fields
            // change.
            PlanetCollab_TourModeViewWindow current = _currentWindow;
            PlanetCollab_TourModeViewWindow incoming = _incWindow;
            _lrNavTween = DOTween.Sequence();
            // Both tweens start at time 0 and run for 0.2 seconds on a path where 0 is the left
            // anchor, 0.5 is the centre at full scale and 1 is the right anchor: the incoming
            // window goes from 1 to 0.5, while the current one goes from 0.5 to 0.
            _lrNavTween.Insert(0, DOVirtual.Float(1, 0.5f, 0.2f, (x) =>
            {
                if (incoming != null)
                {
                    incoming.Move(Slerp3(anchorL.position, anchorC.position, anchorR.position, x));
                    incoming.Scale(Slerp3(Vector3.zero, Vector3.one, Vector3.zero, x));
                }
            }).SetTarget(incoming));
            _lrNavTween.Insert(0, DOVirtual.Float(0.5f, 0, 0.2f, (x) =>
            {
                if (current != null)
                {
                    current.Move(Slerp3(anchorL.position, anchorC.position, anchorR.position, x));
                    current.Scale(Slerp3(Vector3.zero, Vector3.one, Vector3.zero, x));
                }
            }).SetTarget(current));
            _lrNavTween.SetTarget(current);
            _lrNavTween.SetLink(gameObject, LinkBehaviour.KillOnDestroy);
            // When the slide ends, the incoming window becomes current and the old one is deleted.
            _lrNavTween.OnComplete(() => EndSequence(incoming));
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_TourMode_RequestUpdateDesignPanel", planetIDS[_lrNavIndex]);
        }
        public void LeftNavigation()
        {
            if (!initialised) return;
            if (_lrNavTween != null)
            {
                EndSequence(_incWindow);
            }
           
            // Wraps below zero: index 0 goes to the last design.
            if (_lrNavIndex == 0)
            {
                _lrNavIndex = totalDesignsCount - 1;
            }
            else
            {
                _lrNavIndex -= 1;
            }
            designPanel.SetAlpha(0);
            _incWindow = Instantiate(windowPreFabNew, savePanel.transform);
            _incWindow.Init(_lrNavIndex, planetIDS[_lrNavIndex], this);
            _incWindow.Move(anchorL.position);
            _incWindow.Scale(Vector3.zero);
            PlanetCollab_TourModeViewWindow current = _currentWindow;
            PlanetCollab_TourModeViewWindow incoming = _incWindow;
            _lrNavTween = DOTween.Sequence();
            // Mirror of RightNavigation: the incoming window moves from 0 to 0.5 out of the left,
            // and the current one moves from 0.5 to 1 off to the right.
            _lrNavTween.Insert(0, DOVirtual.Float(0, 0.5f, 0.2f, (x) =>
            {
                if(incoming != null)
                {
                    incoming.Move(Slerp3(anchorL.position, anchorC.position, anchorR.position, x));
                    incoming.Scale(Slerp3(Vector3.zero, Vector3.one, Vector3.zero, x));
                }
            }).SetTarget(incoming));
            _lrNavTween.Insert(0, DOVirtual.Float(0.5f, 1, 0.2f, (x) =>
            {
                if (current != null)
                {
                    current.Move(Slerp3(anchorL.position, anchorC.position, anchorR.position, x));
                    current.Scale(Slerp3(Vector3.zero, Vector3.one, Vector3.zero, x));
                }               
            }).SetTarget(incoming));
            _lrNavTween.SetLink(gameObject, LinkBehaviour.KillOnDestroy);
            _lrNavTween.OnComplete(() => EndSequence(incoming));
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_TourMode_RequestUpdateDesignPanel", planetIDS[_lrNavIndex]);
        }
        /// <summary>
        /// A piecewise linear path through three points: t from 0 to 0.5 runs from a to b, and t
        /// from 0.5 to 1 runs from b to c. For example, t = 0.75 gives the midpoint of b and c, so
        /// Slerp3(zero, one, zero, 0.75) gives a scale of 0.5.
        /// </summary>
        private Vector3 Slerp3(Vector3 a, Vector3 b, Vector3 c, float t)
        {
            if (t <= 0.5f)
            {
                return Vector3.Lerp(a, b, t * 2);
            }
            else
            {
                return Vector3.Lerp(b, c, (t - 0.5f) * 2);
            }
        }
        private void ShakeBalloon(bool isRight)
        {
            // Unity's overloaded bool checks skip the shake if either balloon has been destroyed.
            if (!_bigBalloon || !_smallBalloon) return;
            if (!_bigBalloon.gameObject || !_smallBalloon.gameObject) return;
            
            float offset = isRight ? -angle :angle;
            // Existing tweens are killed first, so repeated presses restart the shake from the
            // current rotation.
            _bigBalloon.DOKill();
            _smallBalloon.DOKill();
            // A local sequence, separate from the navigation field of the same name.
            Sequence _lrNavTween = DOTween.Sequence();
            _lrNavTween.SetTarget(_bigBalloon);
            _lrNavTween.SetLink(_bigBalloon.gameObject, LinkBehaviour.KillOnDestroy);
            // The big balloon tilts to the offset and then back, one after the other; the small
            // one is inserted at 0 and at duration so it moves in step. With the default 0.15, the
            // whole shake takes 0.3 seconds.
            _lrNavTween.Append(_bigBalloon.DOLocalRotate(new Vector3(0,0, offset), duration));
            _lrNavTween.Append(_bigBalloon.DOLocalRotate(Vector3.zero, duration));
            _lrNavTween.Insert(0,_smallBalloon.DOLocalRotate(new Vector3(0, 0, offset), duration));
            _lrNavTween.Insert(duration, _smallBalloon.DOLocalRotate(Vector3.zero, duration));
        }

        public void WindowTextureCallback(string planetID)
        {
            if (!initialised) return;
            
            if (string.IsNullOrEmpty(planetID)) return;
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_TourMode_TextureRequestFinish", planetID);
        }

        public void RequestReleaseTexture(string planetID)
        {
            if (!initialised) return;
            if (string.IsNullOrEmpty(planetID)) return;
            // Unlike the texture-finish event, this one wraps the ID in CustomEventData.
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_TourMode_ReleaseTexture", new CustomEventData() { CustomStringData = planetID });
            
        }
        /// <summary>
        /// Design IDs in display order, read from the blackboard in Initialise.
        /// </summary>
        private List<string> planetIDS = new List<string>();
        private int _lrNavIndex;
        /// <summary>
        /// Non-null only while a navigation slide runs; EndSequence sets it back to null.
        /// </summary>
        private Sequence _lrNavTween;

        /// <summary>
        /// Ends a slide at once. Killing the sequence does not run its OnComplete, so this method
        /// does that work itself: it deletes the outgoing window and snaps the incoming one to the
        /// centre at full scale as the new current window.
        /// </summary>
        private void EndSequence(PlanetCollab_TourModeViewWindow incoming)
        {
            _lrNavTween.Kill();
            if (_currentWindow != null)
            {
                DOTween.Kill(_currentWindow);
                _currentWindow.Delete();
            }
            if (incoming != null)
            {
                DOTween.Kill(incoming);
                _currentWindow = incoming;
                _currentWindow.Move(anchorC.position);
                _currentWindow.Scale(Vector3.one);
            }         
            _lrNavTween = null;
            _incWindow = null;
        }
    }
}
