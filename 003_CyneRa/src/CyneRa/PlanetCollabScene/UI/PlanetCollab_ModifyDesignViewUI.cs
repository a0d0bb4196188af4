/*
 * Toolbar for editing a placed design. The scale, move and rotate buttons send tool index 0, 1 or
 * 2 on the local notifier and highlight the chosen button. The X/Y/Z fields send parsed values
 * when editing ends. Reset, undo, redo and save-exit send bare events. Incoming
 * `PlanetCollab_UpdateUIView` events carry a `Vector3` that refills the fields, and move is
 * reselected every time the view is enabled.
 */
using Custom.PriorityEventService;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_ModifyDesignViewUI : PlanetCollab_BaseViewUI
    {
        public Button scaleButton;
        public TMP_Text scaleText;
        public Button moveButton;
        public TMP_Text moveText;
        public Button rotateButton;
        public TMP_Text rotateText;

        public TMP_InputField xComponentValue;
        public Button xComponentReset;
        public TMP_InputField yComponentValue;
        public Button yComponentReset;
        public TMP_InputField zComponentValue;
        public Button zComponentReset;
        public Button undoButton;
        public Button redoButton;

        public Button saveExitButton;

        /// <summary>
        /// Tint for the active tool button; the other two get `nonActiveColor`.
        /// </summary>
        [SerializeField]
        private Color currentSelectedColor;
        [SerializeField]
        private Color nonActiveColor;

        /// <summary>
        /// On first activation `OnEnable` has already selected move. It is selected again here,
        /// after the button listeners are wired.
        /// </summary>
        private void Start()
        {
            InitButtonListeners(true);

            // We add event listener...
            // Remember to remove the one each time we add...
            _localEventNotifier.OnEventNotified -= UpdateComponentValues;
            _localEventNotifier.OnEventNotified += UpdateComponentValues;

            OnMoveButtonClick();
        }

        private void OnEnable()
        {
            OnMoveButtonClick();
        }

        #region Data Communication Features...
        /// <summary>
        /// Skips the refresh while any field is focused, so a value being typed is not overwritten.
        /// The payload must be `CustomEventData` whose `GenericData` is a boxed `Vector3`, or the
        /// cast throws. For example, 2.5 shows as "2.50".
        /// </summary>
        private void UpdateComponentValues(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName)) return;

            if (eventName != "PlanetCollab_UpdateUIView") return;

            if (xComponentValue.isFocused) return;
            if (yComponentValue.isFocused) return;
            if (zComponentValue.isFocused) return;

            Vector3 newRefValue = (Vector3)(eventData as CustomEventData).GenericData;
            xComponentValue.text = newRefValue.x.ToString("F2");
            yComponentValue.text = newRefValue.y.ToString("F2");
            zComponentValue.text = newRefValue.z.ToString("F2");
        }
        #endregion
        #region Button Feature Methods...
        /// <summary>
        /// With `isAdd` false it only clears listeners. The fields report through `onEndEdit`, so a
        /// value is sent once editing ends, not on every keystroke.
        /// </summary>
        private void InitButtonListeners(bool isAdd)
        {
            scaleButton.onClick.RemoveAllListeners();
            moveButton.onClick.RemoveAllListeners();
            rotateButton.onClick.RemoveAllListeners();
            xComponentReset.onClick.RemoveAllListeners();
            yComponentReset.onClick.RemoveAllListeners();
            zComponentReset.onClick.RemoveAllListeners();
            undoButton.onClick.RemoveAllListeners();
            redoButton.onClick.RemoveAllListeners();

            xComponentValue.onValueChanged.RemoveAllListeners();
            yComponentValue.onValueChanged.RemoveAllListeners();
            zComponentValue.onValueChanged.RemoveAllListeners();

            saveExitButton.onClick.RemoveAllListeners();
            if (isAdd)
            {
                scaleButton.onClick.AddListener(OnScaleButtonClick);
                moveButton.onClick.AddListener(OnMoveButtonClick);
                rotateButton.onClick.AddListener(OnRotateButtonClick);
                xComponentReset.onClick.AddListener(OnXResetClick);
                yComponentReset.onClick.AddListener(OnYResetClick);
                zComponentReset.onClick.AddListener(OnZResetClick);
                undoButton.onClick.AddListener(OnUndoClick);
                redoButton.onClick.AddListener(OnRedoClick);

                xComponentValue.onEndEdit.AddListener(OnXValueChange);
                yComponentValue.onEndEdit.AddListener(OnYValueChange);
                zComponentValue.onEndEdit.AddListener(OnZValueChange);

                saveExitButton.onClick.AddListener(OnSaveExitClick);
            }
        }
        /// <summary>
        /// Tool indices are 0 scale, 1 move, 2 rotate. Colours are reset before the chosen button
        /// is highlighted.
        /// </summary>
        private void OnScaleButtonClick()
        {
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_ModifyDesignSwapTool", 0);
            ResetColors();
            scaleButton.image.color = currentSelectedColor;
        }
        private void OnMoveButtonClick()
        {
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_ModifyDesignSwapTool", 1);
            ResetColors();
            moveButton.image.color = currentSelectedColor;
        }
        private void OnRotateButtonClick()
        {
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_ModifyDesignSwapTool", 2);
            ResetColors();
            rotateButton.image.color = currentSelectedColor;
        }
        /// <summary>
        /// Reset events carry no value; whoever handles the event decides the reset value.
        /// </summary>
        private void OnXResetClick()
        {
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_ModifyDesignResetXField");
        }
        private void OnYResetClick()
        {
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_ModifyDesignResetYField");
        }
        private void OnZResetClick()
        {
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_ModifyDesignResetZField");
        }
        private void OnUndoClick()
        {
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_ModifyDesignUndoAction");
        }
        private void OnRedoClick()
        {
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_ModifyDesignRedoAction");
        }
        /// <summary>
        /// Text that fails to parse, such as empty or "abc", sends nothing. The field keeps that
        /// text until the next update event refills it.
        /// </summary>
        private void OnXValueChange(string sData)
        {
            if (!float.TryParse(sData, out float xValue)) return;
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_ModifyDesignXField", xValue);
        }
        private void OnYValueChange(string sData)
        {
            if (!float.TryParse(sData, out float yValue)) return;
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_ModifyDesignYField", yValue);
        }
        private void OnZValueChange(string sData)
        {
            if (!float.TryParse(sData, out float zValue)) return;
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_ModifyDesignZField", zValue);
        }
        private void OnSaveExitClick()
        {
            _localEventNotifier.NotifyEvent("PlanetCollab_Planet_ModifyDesignSaveAndExitAction");
        }
        #endregion
        #region Reset Feature Methods...
        /// <summary>
        /// `Color.clear` hides the three tool labels while they still take up layout space.
        /// </summary>
        private void HideNames()
        {
            scaleText.color = Color.clear;
            moveText.color = Color.clear;
            rotateText.color = Color.clear;
        }
        /// <summary>
        /// Sets all three tool buttons to `nonActiveColor` so that only the button highlighted next
        /// stands out.
        /// </summary>
        private void ResetColors()
        {
            scaleButton.image.color = nonActiveColor;
            moveButton.image.color = nonActiveColor;
            rotateButton.image.color = nonActiveColor;
        }
        #endregion
    }
}
