/*
 * Shows a tutorial popup configured by a SketchTutorialInfoContainer, and also hosts a
 * measurement-unit dropdown that reads and writes DrawingManager.CurrentMeasurementUnit. The
 * dropdown options are rebuilt from UnitOptions, so an index means the same array entry both when
 * showing the current unit and when applying a choice. Start wires the close button, the value
 * listener and a PointerClick EventTrigger entry. Each click on the dropdown schedules a pass, one
 * frame later, that makes the spawned list items opaque white and grows the list to fit its
 * content. OnDisable removes that entry and stops any pending pass.
 */
using System.Collections;
using System.Collections.Generic;
using Custom.Tool;
using CyneRa.Legacy;
using Sketch.Core;
using Sketch.Helper;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace Sketch.UI
{
    public class SketchTutorialPopupUI : UIPopupExtension
    {
        [SerializeField] private TextMeshProUGUI _headerText = default;
        [SerializeField] private TextMeshProUGUI _messageText = default;
        [SerializeField] private Button _CloseBtn = default;

        [Header("Settings Controls")]
        [Tooltip("Measurement unit selector. Options are labelled with the MeasurementUnit member names and built in enum order, so the dropdown index maps directly to the enum value.")]
        [SerializeField] private TMP_Dropdown _measurementUnitDropdown = default;

        /// <summary>
        /// This order defines the dropdown indices: 0 is Centimeter, 1 is Millimeter and 2 is Inch.
        /// </summary>
        private static readonly MeasurementUnit[] UnitOptions = 
        {
            MeasurementUnit.Centimeter,
            MeasurementUnit.Millimeter,
            MeasurementUnit.Inch
        };

        /// <summary>
        /// The entry added to the dropdown's EventTrigger, kept so it can be removed again rather
        /// than piling up.
        /// </summary>
        private EventTrigger.Entry _unitDropdownClickEntry;
        /// <summary>
        /// Handle of the pending next-frame reset, or null once it has run or been stopped.
        /// </summary>
        private Coroutine _resetDropdownItemAlphasRoutine;
        private SketchTutorialInfoContainer _messageInfo;

        public override void Awake()
        {
            base.Awake();
        }

        public override void Start()
        {
            base.Start();

            _CloseBtn.onClick.AddListener(() =>
            {
                // 3 is the close case in OnBtnClicked, which runs OnCloseAction and then hides the
                // popup.
                OnBtnClicked(3);
            });

            if (_measurementUnitDropdown != null)
            {
                // Removing before adding keeps a single subscription even if this runs more than
                // once.
                _measurementUnitDropdown.onValueChanged.RemoveListener(OnMeasurementUnitDropdownChanged);
                _measurementUnitDropdown.onValueChanged.AddListener(OnMeasurementUnitDropdownChanged);
            }
            // The options must exist before an index is selected; RefreshUnitDropdownOptions
            // already selects one, and the next call repeats the same selection.
            RegisterUnitDropdownClickHook();
            RefreshUnitDropdownOptions();
            RefreshUnitDropdownSelection();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            UnregisterUnitDropdownClickHook();
        }

        public override void SetData(object dataObj)
        {
            _messageInfo = dataObj as SketchTutorialInfoContainer;
            ConfigurePopupMode(_messageInfo);
            SetTextDisplay(_messageInfo);
            // Syncs the dropdown again on every SetData, so it shows a unit that was changed
            // elsewhere since Start.
            RefreshUnitDropdownSelection();
        }

        private void SetTextDisplay(SketchTutorialInfoContainer textInfo)
        {
            SetLocalisedTextDisplay(_headerText, textInfo.TitleTextLocalised);
            SetLocalisedTextDisplay(_messageText, textInfo.BodyTextLocalised);
        }

        private void ResetAllBtns()
        {
            _CloseBtn.gameObject.SetActive(false);
        }

        private void ConfigurePopupMode(SketchTutorialInfoContainer textInfo)
        {
            ResetAllBtns();
            
            // Mode 2 is the only value that shows the close button; any other value leaves it
            // hidden.
            switch (textInfo.Mode)
            {
                case 2:
                    _CloseBtn.gameObject.SetActive(true);
                    break;
            }
        }

        private void OnMeasurementUnitDropdownChanged(int index)
        {
            // Indices outside UnitOptions, such as -1 or 3, are ignored; index 2 sets Inch.
            if (index < 0 || index >= UnitOptions.Length)
            {
                return;
            }

            DrawingManager.CurrentMeasurementUnit = UnitOptions[index];
        }

        /// <summary>
        /// Rebuilds the dropdown entries from UnitOptions so the dropdown index maps to the same unit.
        /// </summary>
        private void RefreshUnitDropdownOptions()
        {
            if (_measurementUnitDropdown == null)
            {
                return;
            }

            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>(UnitOptions.Length);
            foreach (MeasurementUnit unit in UnitOptions)
            {
                // Option labels are the enum member names from ToString, e.g. "Centimeter".
                options.Add(new TMP_Dropdown.OptionData(unit.ToString()));
            }

            _measurementUnitDropdown.ClearOptions();
            _measurementUnitDropdown.AddOptions(options);
            // After the option list is replaced, the selection is applied again to match the
            // current unit.
            RefreshUnitDropdownSelection();
        }

        private void RefreshUnitDropdownSelection()
        {
            if (_measurementUnitDropdown == null)
            {
                return;
            }

            int currentIndex = System.Array.IndexOf(UnitOptions, DrawingManager.CurrentMeasurementUnit);
            // A unit not in UnitOptions is shown as index 0, Centimeter, without changing
            // DrawingManager.CurrentMeasurementUnit.
            if (currentIndex < 0)
            {
                currentIndex = 0;
            }

            // SetValueWithoutNotify keeps OnMeasurementUnitDropdownChanged from firing, so showing
            // the unit never writes it back; RefreshShownValue updates the caption to the new
            // index.
            _measurementUnitDropdown.SetValueWithoutNotify(currentIndex);
            _measurementUnitDropdown.RefreshShownValue();
        }

        private void RegisterUnitDropdownClickHook()
        {
            if (_measurementUnitDropdown == null)
            {
                return;
            }

            // Reuses an EventTrigger already on the dropdown and adds one only if none exists.
            EventTrigger eventTrigger = _measurementUnitDropdown.gameObject.GetComponent<EventTrigger>();
            if (eventTrigger == null)
            {
                eventTrigger = _measurementUnitDropdown.gameObject.AddComponent<EventTrigger>();
            }

            // An earlier entry from this component is removed first, so calling this again leaves
            // only one click hook from it.
            if (_unitDropdownClickEntry != null)
            {
                eventTrigger.triggers.Remove(_unitDropdownClickEntry);
            }

            _unitDropdownClickEntry = new EventTrigger.Entry
            {
                eventID = EventTriggerType.PointerClick
            };
            _unitDropdownClickEntry.callback.AddListener(OnUnitDropdownClicked);
            eventTrigger.triggers.Add(_unitDropdownClickEntry);
        }

        private void UnregisterUnitDropdownClickHook()
        {
            // Also works when the hook was never registered: the entry is then null, and only the
            // coroutine check runs.
            if (_measurementUnitDropdown != null && _unitDropdownClickEntry != null)
            {
                EventTrigger eventTrigger = _measurementUnitDropdown.gameObject.GetComponent<EventTrigger>();
                if (eventTrigger != null)
                {
                    eventTrigger.triggers.Remove(_unitDropdownClickEntry);
                }
            }

            // Cleared so that a later RegisterUnitDropdownClickHook has no old entry to remove.
            _unitDropdownClickEntry = null;

            if (_resetDropdownItemAlphasRoutine != null)
            {
                StopCoroutine(_resetDropdownItemAlphasRoutine);
                _resetDropdownItemAlphasRoutine = null;
            }
        }

        private void OnUnitDropdownClicked(BaseEventData _)
        {
            // The reset runs on the next frame, once the dropdown list has been spawned.
            if (_resetDropdownItemAlphasRoutine != null)
            {
                // A click while a reset is still pending stops that reset, so only the latest
                // click's reset runs.
                StopCoroutine(_resetDropdownItemAlphasRoutine);
            }
            _resetDropdownItemAlphasRoutine = StartCoroutine(ResetDropdownItemAlphasNextFrame());
        }

        private IEnumerator ResetDropdownItemAlphasNextFrame()
        {
            // Yielding null resumes on the next frame.
            yield return null;
            ResetDropdownItemAlphas();
            // Cleared after running so that later stop calls do not target a finished coroutine.
            _resetDropdownItemAlphasRoutine = null;
        }

        /// <summary>
        /// Sets every active CanvasRenderer under the dropdown's list back to opaque white, then grows the list
        /// to the preferred height of its content when that is taller than the list.
        /// </summary>
        private void ResetDropdownItemAlphas()
        {
            if (_measurementUnitDropdown == null)
            {
                return;
            }

            // Looks for a direct child named "Dropdown List"; if none is found, the method returns
            // without changing anything.
            Transform dropdownList = _measurementUnitDropdown.transform.Find("Dropdown List");
            if (dropdownList == null)
            {
                return;
            }

            // Passing false skips inactive objects, so only active items are reset.
            CanvasRenderer[] renderers = dropdownList.GetComponentsInChildren<CanvasRenderer>(false);
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].SetColor(Color.white);
                renderers[i].SetAlpha(1f);
            }

            // Resizing needs the list to be a RectTransform with a Viewport/Content child;
            // otherwise only the colours are reset.
            RectTransform overlayRect = dropdownList as RectTransform;
            RectTransform contentRect = dropdownList.Find("Viewport/Content") as RectTransform;
            if (overlayRect != null && contentRect != null)
            {
                float requiredHeight = LayoutUtility.GetPreferredHeight(contentRect);
                // The list only grows. For example, content preferring 180 in a list 150 tall sets
                // sizeDelta.y to 180, while content preferring 120 leaves the size unchanged.
                if (requiredHeight > overlayRect.rect.height)
                {
                    Vector2 resizedSize = overlayRect.sizeDelta;
                    resizedSize.y = requiredHeight;
                    overlayRect.sizeDelta = resizedSize;
                }
            }
        }

        void OnBtnClicked(int type)
        {
            // The close button passes 3. Cases 0 to 2 run the matching callback when it is set,
            // and Hide follows in every case.
            switch (type)
            {   
                case 0: //OKBtn
                    _messageInfo.OnOKAction?.Invoke();
                    break;
                case 1: //Yes
                    _messageInfo.OnYesAction?.Invoke();
                    break;
                case 2: //No
                    _messageInfo.OnNoAction?.Invoke();
                    break;
                case 3: //Close
                    _messageInfo.OnCloseAction?.Invoke();
                    break;
            }
            
            Hide();
        }
    }
}
