using UnityEngine;

namespace CyneRa.Legacy
{
    public class TransformOnPlatforms : MonoBehaviour
    {
        void Start()
        {
            DoAction();
        }

        void Update()
        {
            DoAction();
        }

        void DoAction()
        {
            // THIS SCRIPT SHOULD ONLY BE USED TO CLEAN UP 
            // HARDWARE MISLABELS

            string deviceModel = SystemInfo.deviceModel.ToLower();

            var isChromeBook = (Input.touchSupported && deviceModel.Contains("google") && !deviceModel.Contains("pixel"));

#if UNITY_IOS

            if (iOS) {
                if (disable) {
                    gameObject.SetActive (false);
                }

                if (changePosition) {
                    transform.localPosition = newPosition;
                }

                if (changeRotation) {
                    transform.localRotation = Quaternion.Euler (newEulerAngles);
                }

                if (changeScale) {
                    transform.localScale = newScale;
                }
            }

#endif

#if UNITY_ANDROID

            if (android)
            {

                if (disable)
                {
                    gameObject.SetActive(false);
                }

                if (changePosition)
                {
                    transform.localPosition = newPosition;
                }

                if (changeRotation)
                {
                    transform.localRotation = Quaternion.Euler(newEulerAngles);
                }

                if (changeScale)
                {
                    transform.localScale = newScale;
                }
            }

#endif

#if UNITY_STANDALONE_OSX
            
            if (mac)
            {
                if (disable)
                {
                    gameObject.SetActive(false);
                }

                if (changePosition)
                {
                    transform.localPosition = newPosition;
                }

                if (changeRotation)
                {
                    transform.localRotation = Quaternion.Euler(newEulerAngles);
                }

                if (changeScale)
                {
                    transform.localScale = newScale;
                }
            }

#endif

#if UNITY_STANDALONE_WIN


            if (windows)
            {
                if (disable)
                {
                    gameObject.SetActive(false);
                }

                if (changePosition)
                {
                    transform.localPosition = newPosition;
                }

                if (changeRotation)
                {
                    transform.localRotation = Quaternion.Euler(newEulerAngles);
                }

                if (changeScale)
                {
                    transform.localScale = newScale;
                }
            }

#endif

#if UNITY_EDITOR

            if (editor)
            {

                if (disable)
                {
                    gameObject.SetActive(false);
                }

                if (changePosition)
                {
                    transform.localPosition = newPosition;
                }

                if (changeRotation)
                {
                    transform.localRotation = Quaternion.Euler(newEulerAngles);
                }

                if (changeScale)
                {
                    transform.localScale = newScale;
                }
            }

#endif

#if UNITY_WEBGL


            if (windows)
            {
                if (!skipChromebook || !isChromeBook)
                {
                    if (disable)
                    {
                        gameObject.SetActive(false);
                    }

                    if (changePosition)
                    {
                        transform.localPosition = newPosition;
                    }

                    if (changeRotation)
                    {
                        transform.localRotation = Quaternion.Euler(newEulerAngles);
                    }

                    if (changeScale)
                    {
                        transform.localScale = newScale;
                    }
                }
            }

#endif
        }

        // make these public so we can change them per platform from the inspector
        public bool changePosition;
        public Vector3 newPosition;
        public bool changeRotation;
        public Vector3 newEulerAngles;
        public bool changeScale;
        public Vector3 newScale = Vector3.one;
        public bool disable;
        public bool iOS;
        public bool android;
        public bool windows;
        public bool mac;
        public bool editor;
        public bool skipChromebook;

    }
}
