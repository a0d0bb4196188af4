/*
 * Records from a microphone into a looping clip and updates a loudness value every frame while
 * recording. StartRecording picks a device once and caches it, preferring one whose name contains
 * "Microphone", or shows a popup when none exists; enabling the component starts it when
 * shouldAutoRecord is set. Update samples the latest 128 samples through LevelMax, and disabling
 * or destroying the component stops the device.
 */
using System.Collections;
using UnityEngine;

namespace CyneRa.Legacy
{
	[RequireComponent(typeof(AudioSource))]
    public class MicrophoneInput : MonoBehaviour
    {
        public int clipDuration = 60;
        public bool shouldLoopRecordingIntoClip = true;
        public bool shouldAutoRecord = true;

        public float MicLoudness;
        private AudioClip _clipRecord;
        private string _device;
        private bool _isRecording;
        private bool haveWarnedAboutMicrophone;

        public IEnumerator StartRecording(System.Action onRecordingStarted = null)
        {
            if (_device == null)
            {
                if (Microphone.devices.Length > 0)
                {
                    foreach (string mic in Microphone.devices)
                    {
                        // The first device is taken, then replaced by the first later one whose
                        // name contains "Microphone"; for devices "A", "B Microphone" and "C
                        // Microphone" the choice is "B Microphone".
                        if (_device == null || 
                            (!_device.Contains("Microphone") && mic.Contains("Microphone")))
                        {
                            _device = mic;
                        }
                    }                    
                }
                else
                {
                    Debug.LogWarning("StartRrecording - no devices found");
                }
            }

            if (_device == null)
            {
                var localisationManager = global::SmartLocalization.LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(
                    localisationManager.GetTextValue("PopupTitleMicrophoneNotAvailable"),
                    localisationManager.GetTextValue("PopupContentMicrophoneNotAvailable"),
                    localisationManager.GetTextValue("ButtonOk"));
                yield break;
            }

            // Records at 22050 Hz into a clip of clipDuration seconds, overwriting from the start
            // when looping is on.
            _clipRecord = Microphone.Start(_device, shouldLoopRecordingIntoClip, clipDuration, 22050);

            _isRecording = true;

            if (onRecordingStarted != null)
            {
                onRecordingStarted();
            }
        }

        public AudioClip ClipRecord
        {
            get { return _clipRecord; }
        }

        public void StopRecording()
        {
            _isRecording = false;

            Microphone.End(_device);
        }

        /// <summary>
        /// Returns the square root of the largest absolute sample among the latest 128; a peak of
        /// 0.25 squares to 0.0625, and two square roots bring it to 0.5.
        /// </summary>
        private float LevelMax()
        {
            int sampleWindow = 128;

            float[] waveData = new float[sampleWindow];
            // The window ends one sample behind the write position; until the position exceeds 129
            // nothing is read, the buffer stays zero and the result is 0, with the warning logged
            // only once.
            int micPosition = Microphone.GetPosition(_device) - (sampleWindow + 1);

            try
            {
                if (micPosition > 0)
                {
                    _clipRecord.GetData(waveData, micPosition);
                }
                else if (!haveWarnedAboutMicrophone)
                {
                    Debug.LogWarning("Microphone not ready yet");
                    Debug.LogWarning("Microphone Device : " + _device);
                    Debug.LogWarning("Microphone Position : " + micPosition);
                    haveWarnedAboutMicrophone = true;
                }
            }
            catch(System.Exception e)
            {
                Debug.LogError(e.Message);
            }

            float levelMax = 0;
            for (int micReadingIndex = 0; micReadingIndex < sampleWindow; micReadingIndex++)
            {
                float wavePeak = waveData[micReadingIndex] * waveData[micReadingIndex];
                if (levelMax < wavePeak)
                {
                    levelMax = wavePeak;
                }
            }

            return Mathf.Sqrt(Mathf.Sqrt(levelMax));
        }

        void Update()
        {
            if (_isRecording)
                MicLoudness = LevelMax();
        }

        void OnEnable()
        {
            if (shouldAutoRecord)
                StartCoroutine(StartRecording());
        }

        void OnDisable()
        {
            StopRecording();
        }

        void OnDestroy()
        {
            StopRecording();
        }
    }
}
