/*
 * Registers a scene camera, together with its setting profile, Camera and root Transform, in
 * CustomCameraController's static registry on Start and removes it on destroy. While registered,
 * the controller can switch to it by its string id.
 */
using System;
using UnityEngine;

namespace Custom.Tool
{
    public class CustomCameraRegister : MonoBehaviour
    {
        #region Properties
        #region ReadOnlyProperty
        public string UniqueStrId => _uniqueStrId;
        public CustomCameraSettingProfile ProfileSetting => _profileSetting;
        public Camera TargetCamera => _targetCamera;
        public Transform TargetCameraRoot => _targetCameraRoot;
        #endregion
        [Header("Camera Settings")]
        [SerializeField] protected string _uniqueStrId;
        [SerializeField] private CustomCameraSettingProfile _profileSetting;
        [SerializeField] private Camera _targetCamera;
        [SerializeField] private Transform _targetCameraRoot;
        #endregion
        #region Methods
        protected virtual void Start()
        {
            InitComponents();
        }

        private void OnDestroy()
        {
            DisposeComponents();
        }

        protected virtual void InitComponents()
        {
            if (string.IsNullOrEmpty(_uniqueStrId))
            {
                // An empty id is replaced by a new GUID's hash code written in decimal. The id
                // therefore differs per run and may begin with a minus sign.
                _uniqueStrId = Guid.NewGuid().GetHashCode().ToString();
            }
            
            CustomCameraController.RegisterCamera(UniqueStrId, this);
        }

        protected virtual void DisposeComponents()
        {
            // Removes the entry by key alone, whichever register added it.
            CustomCameraController.DeregisterCamera(UniqueStrId);
        }
        #endregion
    }
}
