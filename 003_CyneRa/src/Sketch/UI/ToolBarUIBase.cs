/*
 * Shared behavior of the sketch toolbars: a side drawer, tool panels and tool buttons looked up by
 * string key, and a list of expandable button groups. Start wires click listeners onto the
 * expandable root buttons and the keyed tool buttons, and OnDestroy strips them again. Each click
 * routes to a virtual handler and then clears the UI selection. Opening a tool shows only its
 * panel and opens the drawer. The close methods hide panels, reset the expandables and either
 * close the drawer through the drawer component or slide it with a custom tween.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Custom.ExpendableButton;
using Custom.SerializableDictionary;
using Doozy.Engine.UI;
using DG.Tweening;
using DG.Tweening.Core;

namespace Sketch.UI
{
    public class ToolBarUIBase : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] protected UIDrawer _sideDrawer;
        /// <summary>
        /// Panels and buttons are matched through the same string key, so a tool's panel and button
        /// entries must use identical keys.
        /// </summary>
        [SerializeField] protected StringToGameobjectSerializableDictionary _toolPanelsDictionary;                 //(key, variable)
        [SerializeField] protected StringToGameobjectSerializableDictionary _toolBtnDictionary;                    //(key, variable)
        /// <summary>
        /// Expandable button groups; opening one resets the others, so one stays open at a time.
        /// </summary>
        [SerializeField] protected List<CustomExpendableButton> _expendableBtns = new List<CustomExpendableButton>();

        /// <summary>
        /// Listeners are bound on Start and removed on OnDestroy, not per enable, so a disabled
        /// toolbar keeps its bindings.
        /// </summary>
        protected virtual void Start()
        {
            InitExpendableButtons(true);
            InitToolButtons(true);
        }

        protected virtual void OnDestroy()
        {
            InitExpendableButtons(false);
            InitToolButtons(false);
        }

        public void CloseAll(bool isInstant = false)
        {
            // Closes the drawer through the drawer component and resets every expandable, none
            // excepted.
            CloseInternalPanels(isInstant);
            CloseExpendables(null, isInstant);
        }

        public void CloseInternalPanels(bool isInstant = false)
        {
            // Unlike SlideDrawer, this uses the drawer's own Close and then hides every panel at
            // once.
            _sideDrawer.Close(isInstant);
            if (_toolPanelsDictionary == null)
            {
                return;
            }
            if (_toolPanelsDictionary.Count == 0)
            {
                return;
            }

            foreach (KeyValuePair<string, GameObject> tempPanelPair in _toolPanelsDictionary)
            {
                if (tempPanelPair.Value == null)
                {
                    continue;
                }

                tempPanelPair.Value.SetActive(false);
            }
        }

        protected void CloseInternalPanelsKeepDrawer()
        {
            // Hides panels but leaves the drawer where it is, for use after a custom slide.
            if (_toolPanelsDictionary == null)
            {
                return;
            }
            if (_toolPanelsDictionary.Count == 0)
            {
                return;
            }

            foreach (KeyValuePair<string, GameObject> tempPanelPair in _toolPanelsDictionary)
            {
                if (tempPanelPair.Value == null)
                {
                    continue;
                }

                tempPanelPair.Value.SetActive(false);
            }
        }

        /// <summary>
        /// Slide the UI Drawer, since unable to controll the close action for drawer
        /// Created this function to custom the drawer slide 
        /// </summary>
        protected void SlideDrawer(bool open, bool isInstant = false, Action onComplete = null)
        {
            // A missing drawer or container still invokes onComplete, so chained steps such as
            // hiding panels run anyway.
            if (_sideDrawer == null)
            {
                onComplete?.Invoke();
                return;
            }
            if (_sideDrawer.Container == null || _sideDrawer.Container.RectTransform == null)
            {
                onComplete?.Invoke();
                return;
            }

            RectTransform tempDrawerRect = _sideDrawer.Container.RectTransform;
            // Kills any running tween on the rect first, so an opening and a closing slide never
            // fight over its position.
            tempDrawerRect.DOKill();

            Vector3 targetPosition = open 
                ? _sideDrawer.Container.OpenedPosition : _sideDrawer.Container.ClosedPosition;
            
            // The container is enabled before moving so an opening slide is visible for its whole
            // run. It is disabled only once a close has reached its target.
            if (open == true)
            {
                _sideDrawer.Container.Enable();
            }

            if (isInstant)
            {
                tempDrawerRect.anchoredPosition3D = targetPosition;
                if (!open)
                {
                    _sideDrawer.Container.Disable();
                }

                onComplete?.Invoke();
                return;
            }

            // The animated slide takes 0.3 seconds, easing out when opening and in when closing.
            tempDrawerRect.DOAnchorPos3D(targetPosition, 0.3f)
                .SetEase(open ? Ease.OutCubic : Ease.InCubic)
                .OnComplete(() =>
                {
                    if (!open)
                    {
                        _sideDrawer.Container.Disable();
                    }
                    onComplete?.Invoke();
                });
        }

        public void SequencedClose(bool isInstant = false)
        {
            // Instant close snaps the drawer, hides panels and resets the expandables at once.
            // Animated close only hides panels after the slide finishes and leaves the expandables
            // as they are.
            if (isInstant)
            {
                SlideDrawer(false, true);
                CloseInternalPanelsKeepDrawer();
                CloseExpendables(null, true);
            }
            else
            {
                SlideDrawer(false, false, () =>
                {
                    CloseInternalPanelsKeepDrawer();
                });
            }

        }

        public void CloseExpendables(CustomExpendableButton clickedBtn, bool isInstant = false)
        {
            // Resets every expandable except clickedBtn; passing null resets all of them.
            if (_expendableBtns == null)
            {
                return;
            }
            if (_expendableBtns.Count == 0)
            {
                return;
            }

            foreach (CustomExpendableButton tempButton in _expendableBtns)
            {
                if (tempButton == null)
                {
                    continue;
                }

                if (tempButton == clickedBtn)
                {
                    continue;
                }

                tempButton.ResetToInitial(isInstant);
            }
        }

        protected virtual void InitExpendableButtons(bool isAdd)
        {
            if (_expendableBtns == null)
            {
                return;
            }
            if (_expendableBtns.Count == 0)
            {
                return;
            }


            foreach (CustomExpendableButton tempExpendableBtn in _expendableBtns)
            {
                if (tempExpendableBtn == null)
                {
                    continue;
                }

                // Clearing listeners and unsubscribing before the optional re-add keeps each
                // button at one handler, and calling with false leaves them unbound.
                tempExpendableBtn.rootButton.onClick.RemoveAllListeners();
                tempExpendableBtn.OnHideButtonClicked -= OnExpandableHideRequestedInternal;
                if (isAdd)
                {
                    // foreach gives each iteration its own tempExpendableBtn, so each lambda
                    // reports the button it was attached to.
                    tempExpendableBtn.rootButton.onClick.AddListener(() =>
                    {
                        OnExpendableButtonClicked(tempExpendableBtn);
                        ClearUiSelection();
                    });

                    tempExpendableBtn.OnHideButtonClicked += OnExpandableHideRequestedInternal;
                }
            }
        }

        protected virtual void OnExpandableHideRequested()
        {
            // Default hide closes the drawer and every panel; derived toolbars override this.
            CloseInternalPanels(false);
        }

        private void OnExpandableHideRequestedInternal()
        {
            // Wraps the virtual hook so the UI selection is cleared whatever an override does.
            OnExpandableHideRequested();
            ClearUiSelection();
        }

        protected void ClearUiSelection()
        {
            // Deselecting after a click keeps the clicked button from staying selected.
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        protected virtual void OnExpendableButtonClicked(CustomExpendableButton clickedBtn)
        {
            //Close other opened expendable tool
            CloseExpendables(clickedBtn, true);

            //Close/Open interanl tool panel
            clickedBtn.Toggle(false);
        }

        protected virtual void InitToolButtons(bool isAdd)
        {
            if (_toolBtnDictionary == null)
            {
                return;
            }
            if (_toolBtnDictionary.Count == 0)
            {
                return;
            }

            // Iterates over a copy of the keys, so the dictionary is not enumerated while
            // listeners are rebound.
            List<string> keys = new List<string>(_toolBtnDictionary.Keys);

            foreach (string tempKey in keys)
            {
                if (_toolBtnDictionary.ContainsKey(tempKey))
                {
                    GameObject tempBtnObj = _toolBtnDictionary[tempKey];
                    if (tempBtnObj == null)
                    {
                        continue;
                    }
                    Button tempBtn = tempBtnObj.GetComponent<Button>();
                    if (tempBtn == null)
                    {
                        continue;
                    }

                    tempBtn.onClick.RemoveAllListeners();
                    if (isAdd)
                    {
                        // Each lambda captures its own tempKey, so a button always reports the key
                        // it is stored under.
                        tempBtn.onClick.AddListener(() =>
                        {
                            OnToolBtnClicked(tempKey);
                            ClearUiSelection();
                        });
                    }
                }
            }
        }

        protected virtual void OnToolBtnClicked(string key)
        {
            // Default tool click shows the matching panel, hides the rest and opens the drawer
            // through the drawer component; derived toolbars override it with toggle logic.
            if (_toolPanelsDictionary == null)
            {
                return;
            }
            if (_toolPanelsDictionary.Count == 0)
            {
                return;
            }

            foreach (KeyValuePair<string, GameObject> tempPanelPair in _toolPanelsDictionary)
            {
                if (tempPanelPair.Value == null)
                {
                    continue;
                }

                if (tempPanelPair.Key == key)
                {
                    tempPanelPair.Value.SetActive(true);
                }
                else
                {
                    tempPanelPair.Value.SetActive(false);
                }
            }

            _sideDrawer.Open(false);
        }
    }
}
