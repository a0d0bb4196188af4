/*
 * Shows a floating name plate with a randomly generated name and level, and keeps it facing a
 * camera. Each Update tries to fill the labels until an attempt succeeds, and after that _isLoaded
 * stays true. LateUpdate then turns the plate toward the camera passed in through SetData. The
 * generated values are packed into a comma-separated GameRoomPlayerInfo string and then parsed
 * back by SetFieldValues.
 */
namespace CyneRa.PlanetCollabScene.UI
{
    using CyneRa.FishNetModule.Common;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class PlanetCollab_InSceneRandomNameUI : MonoBehaviour, PlanetCollab_ISceneUI
    {
        [Header("Components")]
        [SerializeField] TextMeshPro _levelText;
        [SerializeField] TextMeshPro _nameText;
        [SerializeField] TextMeshPro _levelTextShadow;
        [SerializeField] TextMeshPro _nameTextShadow;
        [SerializeField, Custom.Editor.InspectorReadOnly] Camera _trackingCamera;

        [Header("Settings")]
        [SerializeField] bool _enableLogs;

        [SerializeField, Custom.Editor.InspectorReadOnly] bool _isLoaded;
        [SerializeField, Custom.Editor.InspectorReadOnly] GameObject _localFollowTargetObject;
        [SerializeField] bool _autoFaceCamera = true;
        [SerializeField] bool _horizontalRotateOnly = true;

        string[] randomNameOfFruts = { "Apple", "Banana", "Cherry", "Kiwi", "Lemon", "Mango", "Orange" };
        string[] randomNameOfAnimals = { "Bear", "Cat", "Dog", "Eagle", "Fox", "Lion", "Owl", "Tiger" };

        /// <summary>
        /// Returns null when the plate has no parent. The handler compares this value with a
        /// request's target object to find an older plate on the same object.
        /// </summary>
        public GameObject TrackingParent => (this.transform == null) || (this.transform.parent == null) ? null : this.transform.parent.gameObject;

        public bool IsValid => (this != null) && (this.gameObject != null);
        /// <summary>
        /// Always true, so the handler hides any existing plate of the same type on the same parent
        /// before it keeps a new one.
        /// </summary>
        public bool IsSingleton => true;

        public string GetUIType => "PlanetCollab_InSceneRandomNameUI";



        private void Update()
        {
            // Polling here fills the labels on the first frame this component updates, whether or
            // not SetData has run yet.
            this.LoadUIData();
        }

        private void LateUpdate()
        {
            // LateUpdate runs after every Update call in the frame, so the facing uses positions
            // that were already moved this frame.
            this.AutoFaceCamera();
        }



        public bool SetData(object data)
        {
            if (data == null) return false;
            // Accepts only the boxed (InSceneUIRequest, Camera) tuple that the handler builds. Any
            // other shape returns false, and the handler then destroys the new instance.
            if (data is not (InSceneUIRequest _request, Camera _camera)) return false;
            if (_request.targetObject == null) return false;


            this._trackingCamera = _camera;

            this._localFollowTargetObject = _request.targetObject;
            return true;
        }

        private void LoadUIData()
        {
            if (this._isLoaded) return;


            this._isLoaded = SetupLocalPlayerNamePlateUI();
        }










        private void AutoFaceCamera()
        {
            if (!this._isLoaded) return;
            if (!this._autoFaceCamera) return;

            Vector3 directionTowardsCamera = (this._trackingCamera.transform.position - this.transform.position).normalized;

            // Points the plate's forward axis along the line from the plate to the camera.
            this.transform.rotation = Quaternion.LookRotation(directionTowardsCamera);


            // In horizontal-only mode both pitch and roll are cleared, so the plate stays upright.
            // Otherwise only roll is cleared and the plate can tilt toward the camera.
            if (this._horizontalRotateOnly)
            {
                this.transform.localEulerAngles = new Vector3(0f, this.transform.localEulerAngles.y, 0); // keep only horizontal rotation (around the vertical axis)

            }
            else
            {

                this.transform.localEulerAngles = new Vector3(this.transform.localEulerAngles.x, this.transform.localEulerAngles.y, 0); // remove z-axis rotation
            }



        }

        /// <summary>
        /// Reads fields by position from the comma-separated text: index 1 is the name and index 2
        /// is the level. With exactly two parts only the name labels change, and with fewer parts
        /// nothing changes. For example, "AutoClient,Apple.Bear.42,17" sets the name to
        /// "Apple.Bear.42" and the level to "17".
        /// </summary>
        private void SetFieldValues(in GameRoomPlayerInfo targetPlayerInfo)
        {
            string[] splitedArray = targetPlayerInfo.playerInfo.Split(",");
            if (splitedArray == null) return;
            if (splitedArray.Length < 2) return;

            string playerName = splitedArray[1];
            this._nameText.text = playerName;
            this._nameTextShadow.text = playerName;

            if (splitedArray.Length < 3) return;
            string playerLevel = splitedArray[2];
            _levelText.text = playerLevel;
            _levelTextShadow.text = playerLevel;
        }



        private bool SetupLocalPlayerNamePlateUI()
        {


            // Random.Range with int arguments excludes the upper bound, so every entry of each
            // array can be picked.
            int nameIndex = Random.Range(0, this.randomNameOfFruts.Length);
            int animalIndex = Random.Range(0, this.randomNameOfAnimals.Length);

            // Builds names in the form fruit.animal.number, for example "Kiwi.Fox.512". The number
            // ranges from 0 to 998, and the level below ranges from 0 to 98.
            string playerNameString = string.Format("{0}.{1}.{2}", this.randomNameOfFruts[nameIndex], this.randomNameOfAnimals[animalIndex], Random.Range(0, 999));
            int levelExperience = Random.Range(0, 99);

            // Uses the layout that SetFieldValues parses: a fixed first field, then the name, then
            // the level.
            GameRoomPlayerInfo localPlayerInfo = new GameRoomPlayerInfo()
            {
                playerInfo = string.Format("AutoClient,{0},{1}", playerNameString, levelExperience),
            };


            this.SetFieldValues(localPlayerInfo);

            // Always reports success, so the labels are generated once and are not regenerated.
            return true;
        }



        public void HideUI(bool instant)
        {
            // Ignores the instant flag and destroys the plate outright. Unity completes the
            // destruction at the end of the frame, and IsValid turns false after that.
            Destroy(this.gameObject);
        }


    }
}
