/*
 * Collects the mesh's name, price and description, and forwards each value as a mesh-import event
 * as soon as its field is submitted or loses focus. The Next button only fires once the name and
 * description fields hold text; otherwise the empty field shakes. Price text is reduced to its
 * first number and must parse to a whole value from 0 to 99 before it is sent. Page switching
 * itself happens in the popup, which listens for the Next and Back events raised here.
 */
using Custom.PriorityEventService;
using DG.Tweening;
using NodeCanvas.Framework;
using System.Text.RegularExpressions;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.MeshImportScene
{
    public class MeshImportPopPage_Description : MeshImportPopPage_Base
    {
         [Header("External Components")]
         [SerializeField] private TMP_InputField _meshNameInputField = null;
         [SerializeField] private TMP_InputField _meshPriceInputField = null;
         [SerializeField] private TMP_InputField _meshDescriptionInputField = null;
         [SerializeField] private Button _backBtn = null;
         [SerializeField] private Button _nextBtn = null;

        public override string PageName { get; } = LocalPageName;
        public const string LocalPageName = "MeshImportPopPage_Description";
        
        //Global BlackBoard For Data Transference
        private GlobalBlackboard _meshImporterBlackboard = null;

        private bool HasMeshNameSet => !string.IsNullOrEmpty(_meshNameInputField.text);
        private bool HasMeshDescriptionSet => !string.IsNullOrEmpty(_meshDescriptionInputField.text);

#region  LifeCycle methods
        private void Start()
        {
            InitListeners(true);
            InitLocalBlackboard();
        }

        private void OnDestroy()
        {
            InitListeners(false);
            DisposePage();
        }

#endregion  //  LifeCycle methods

#region  Local methods
        /// <summary>
        /// Every listener is cleared first so repeated calls never stack handlers; passing false
        /// stops after the clearing, which is how OnDestroy detaches the page. For each field,
        /// submit and end-of-edit go to the same handler.
        /// </summary>
        private void InitListeners(bool isAdd)
        {
            _nextBtn.onClick.RemoveAllListeners();
            _backBtn.onClick.RemoveAllListeners();
            _meshNameInputField.onSubmit.RemoveAllListeners();
            _meshNameInputField.onEndEdit.RemoveAllListeners();
            _meshPriceInputField.onSubmit.RemoveAllListeners();
            _meshPriceInputField.onEndEdit.RemoveAllListeners();
            _meshDescriptionInputField.onSubmit.RemoveAllListeners();
            _meshDescriptionInputField.onEndEdit.RemoveAllListeners();
            
            if (isAdd == false) return;

            _nextBtn.onClick.AddListener(OnNextBtnClickListener);
            _backBtn.onClick.AddListener(OnBackBtnClickListener);
            
            _meshNameInputField.onSubmit.AddListener(OnMeshNameSubmitListener);
            _meshNameInputField.onEndEdit.AddListener(OnMeshNameSubmitListener);
            
            _meshPriceInputField.onSubmit.AddListener(OnMeshPriceSubmitListener);
            _meshPriceInputField.onEndEdit.AddListener(OnMeshPriceSubmitListener);
            
            _meshDescriptionInputField.onSubmit.AddListener(OnMeshDescriptionSubmitListener);
            _meshDescriptionInputField.onEndEdit.AddListener(OnMeshDescriptionSubmitListener);
        }

        private void InitLocalBlackboard()
        {
            // The lookup by name runs only once; later calls keep the cached blackboard.
            if (_meshImporterBlackboard != null) return;
            _meshImporterBlackboard = GlobalBlackboard.Find("CyneRaBlackBoard");
        }

        private void OnNextBtnClickListener()
        {
            if (HasMeshNameSet == false)
            {
                // Shakes for half a second with strength 1, vibrato 10 and randomness 90 as the
                // only feedback that the name is missing; the description is not checked until a
                // name is present.
                _meshNameInputField.transform.DOShakePosition(0.5f, 1f, 10, 90, false, true);
                _meshNameInputField.transform.DOShakeScale(0.5f, 1f, 10, 90);
                return;
            }
            
            if (HasMeshDescriptionSet == false)
            {
                _meshDescriptionInputField.transform.DOShakePosition(0.5f, 1f, 10, 90, false, true);
                _meshDescriptionInputField.transform.DOShakeScale(0.5f, 1f, 10, 90);
                return;
            }
            
            MeshImporterEventService.TriggerEvent("MeshImport_UIEvent_OnNextBtnClick");
        }

        private void OnBackBtnClickListener()
        {
            MeshImporterEventService.TriggerEvent("MeshImport_UIEvent_OnBackBtnClick");
        }

        private void OnMeshNameSubmitListener(string meshName)
        {
            MeshImporterEventService.TriggerEvent("MeshImport_UIEvent_OnMeshNameSubmit", new CustomEventData(meshName));
        }

        private void OnMeshPriceSubmitListener(string priceInputStr)
        {
            // Takes the first number-like run in the text, so "$45 each" yields "45", and text
            // with no digits yields an empty string.
            var numericalsOnly = Regex.Match(priceInputStr, @"(-?(\d+(\.\d+)?)|(\.\d+))|(-?(\.\d+))").Value;
            
            // AllowDecimalPoint lets "12.0" parse as 12, but a non-zero fraction such as "12.5"
            // fails; on failure priceInt is 0 and the flag is already false.
            bool isValidPrice = int.TryParse(numericalsOnly, NumberStyles.Integer | NumberStyles.AllowDecimalPoint, CultureInfo.GetCultureInfo("en-US"), out var priceInt);
            // Accepted prices run from 0 to 99: "150" parses but is rejected here, and so is "-5".
            if ((priceInt < 0) || (priceInt >= 100)) isValidPrice = false;
            
            if (isValidPrice == false)
            {
                _meshPriceInputField.transform.DOShakePosition(0.5f, 1f, 10, 90, false, true);
                return;
            }
            
            MeshImporterEventService.TriggerEvent("MeshImport_UIEvent_OnMeshPriceSubmit", new CustomEventData(priceInt));
        }

        private void OnMeshDescriptionSubmitListener(string meshDescription)
        {
            MeshImporterEventService.TriggerEvent("MeshImport_UIEvent_OnMeshDescriptionSubmit", new CustomEventData(meshDescription));
        }
#endregion  //  Local methods
    }
}
