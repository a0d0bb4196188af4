/*
 * Maps the left toolbar's tool-button keys to sketch tool modes on DrawingManager. Clicking a key
 * that isn't active makes it the active key, sets its mode, activates only that key's panel and
 * highlight, and slides the drawer. Clicking the active key again, or a hide request, sets the
 * mode to None, clears the key and all highlights, and closes. In preview mode, enabling makes
 * every expandable root button non-interactable. Disabling forgets the active key, so the next
 * click on any key opens it.
 */
using Custom.ExpendableButton;
using Custom.Tool;
using CyneRa.Common;
using Sketch.Core;
using UnityEngine;

namespace Sketch.UI
{
    public class SketchView_ToolBarLeftUI : ToolBarUIBase
    {
        /// <summary>
        /// Key of the open tool. Empty or null means none is open. It is compared with each clicked
        /// key to decide between opening and toggling off.
        /// </summary>
        private string _activeKey;

        private void OnEnable()
        {
            ConfigureToolBarMode(DrawingManager.IsInPreviewMode);
        }

        private void OnDisable()
        {
            _activeKey = string.Empty;
            SequencedClose();
        }

        private void ConfigureToolBarMode(bool isPreviewMode)
        {
            // Only preview mode changes anything here. Outside it this method leaves the buttons'
            // interactable state as it already is.
            if(!isPreviewMode) return;
            
            if(_expendableBtns == null) return;
            if(_expendableBtns.Count == 0) return;

            foreach (var btn in _expendableBtns)
            {
                btn.rootButton.interactable = false;
            }
        }
        
        protected override void OnToolBtnClicked(string key)
        {
            bool toOpen = false;

            #region Checks if button is already active → toggle off if true

            // Second click on the same key closes. For example, clicking "SketchToolModeType.Line"
            // sets Line, and clicking it again drops to None through the else branch below.
            if (_activeKey == key)
            {
                toOpen = false;
            }
            else
            {
                // Update active key
                _activeKey = key;
                toOpen = true;
            }

            #endregion

            if (toOpen)
            {
                // Keys are matched as literal strings. A key not listed here leaves the tool mode
                // unchanged but still activates its panel and highlight below.
                switch (_activeKey)
                {
                    case "SketchToolModeType.None":
                        DrawingManager.Instance.SetSketchToolMode(SketchToolModeType.None);
                        break;

                    case "SketchToolModeType.Scale":
                        DrawingManager.Instance.SetSketchToolMode(SketchToolModeType.Scale);
                        break;

                    case "SketchToolModeType.Line":
                        DrawingManager.Instance.SetSketchToolMode(SketchToolModeType.Line);
                        break;

                    case "SketchToolModeType.Circle":
                        DrawingManager.Instance.SetSketchToolMode(SketchToolModeType.Circle);
                        break;

                    case "SketchToolModeType.Rectangle":
                        DrawingManager.Instance.SetSketchToolMode(SketchToolModeType.Rectangle);
                        break;

                    case "SketchToolModeType.Polygon":
                        DrawingManager.Instance.SetSketchToolMode(SketchToolModeType.Polygon);
                        break;

                    case "SketchToolModeType.Spline":
                        DrawingManager.Instance.SetSketchToolMode(SketchToolModeType.Spline);
                        break;
                }
            }
            else
            {
                // The closing path returns early, so the panel and highlight loops and SlideDrawer
                // below run only when a tool is being opened.
                DrawingManager.Instance.SetSketchToolMode(SketchToolModeType.None);
                _activeKey = string.Empty;
                ClearAllToolButtonHighlights();
                SequencedClose(false);
                return;
            }

            #region Panel Handling

            if (_toolPanelsDictionary != null && _toolPanelsDictionary.Count > 0)
            {
                foreach (var item in _toolPanelsDictionary)
                {
                    if (item.Value == null) continue;

                    // toOpen is always true at this point because the close path has returned.
                    // Only the clicked key's panel ends up active, and every other panel is
                    // deactivated.
                    if (item.Key == key && toOpen != false)
                    {
                        item.Value.SetActive(true);
                    }
                    else
                    {
                        item.Value.SetActive(false);
                    }
                }
            }

            #endregion

            #region Button Handling

            if (_toolBtnDictionary != null && _toolBtnDictionary.Count > 0)
            {
                foreach (var item in _toolBtnDictionary)
                {
                    if (item.Value == null) continue;
                    
                    // Highlights live on a CustomExpendableButtonItem component. Entries without
                    // that component or without a highlight object are skipped.
                    CustomExpendableButtonItem button = item.Value.GetComponent<CustomExpendableButtonItem>();

                    if(button == null) continue;
                    if(button.highlight == null) continue;
                    
                    if (item.Key == key && toOpen != false)
                    {
                        button.highlight.SetActive(true);
                    }
                    else
                    {
                        button.highlight.SetActive(false);
                    }
                }
            }

            #endregion

            // Reached only after a tool was opened.
            SlideDrawer(true, false);
        }

        /// <summary>
        /// Same reset as the toggle-off path, so hiding the expandable clears the tool mode and
        /// highlights as well.
        /// </summary>
        protected override void OnExpandableHideRequested()
        {
            DrawingManager.Instance.SetSketchToolMode(SketchToolModeType.None);
            _activeKey = string.Empty;
            ClearAllToolButtonHighlights();
            SequencedClose(false);
        }

        /// <summary>
        /// Turns every highlight off, skipping null entries, missing components and missing
        /// highlight objects.
        /// </summary>
        private void ClearAllToolButtonHighlights()
        {
            if (_toolBtnDictionary == null || _toolBtnDictionary.Count == 0) return;

            foreach (var item in _toolBtnDictionary)
            {
                if (item.Value == null) continue;

                CustomExpendableButtonItem button = item.Value.GetComponent<CustomExpendableButtonItem>();

                if (button == null) continue;
                if (button.highlight == null) continue;

                button.highlight.SetActive(false);
            }
        }
    }
}
