/*
 * Copies Unity log messages of selected types into a text file in the persistent data folder.
 * Start deletes the previous file, opens a writer, writes a block of device information,
 * subscribes to Unity's log event and the save-log event, and starts a coroutine. The log callback
 * only queues formatted text; the coroutine drains the queue into the writer, then flushes and
 * sleeps when the queue is empty. OnDestroy unsubscribes, writes whatever is still queued and
 * closes the file.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Custom.Editor;
using CyneRa.Legacy;
using CyneRa.Utilities;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.PersistentScene
{
    public class DeviceLogFileHandler : MonoBehaviour
    {
        // Variables:
        [Header("Settings")]
        [SerializeField]
        private float _readingInternal = 2f;
        [SerializeField]
        private List<LogType> _allowedLogType = new List<LogType>();
        [InspectorReadOnly]
        [SerializeField]
        private string _filename = $"CyneRaLog_{Application.platform}.txt";
        [InspectorReadOnly]
        [SerializeField]
        private string _pathCache;

        // Cache:
        private StreamWriter _logWriter = null;
        private Coroutine _logCoroutine = null;
        /// <summary>
        /// Passes messages from the log callback to the coroutine, so the callback itself never
        /// touches the file.
        /// </summary>
        private readonly ConcurrentQueue<string> _logQueue = new ConcurrentQueue<string>();
        
        // Unity Methods:
        private void Start()
        {
            InitHandler();
        }
        
        private void OnDestroy()
        {
            StopHandler();
        }
        
        // Methods:
        private void OnInitSaveLogProcess(Custom.PriorityEventService.CustomEventData eventData)
        {
            // Success here means only that InitHandler set a path; nothing extra is written or
            // copied.
            OnSavedLog(!string.IsNullOrEmpty(_pathCache));
        }

        private void HandleLog(string logString, string stackTrace, LogType type)
        {
            if (!_allowedLogType.Contains(type))
            {
                return;
            }

            // Each entry is the time, type and message, with the stack trace on the following
            // line.
            _logQueue.Enqueue($"[{DateTime.Now}][{type}]: {logString}\n{stackTrace}");
        }

        private IEnumerator FlushLogRoutine()
        {
            while (true)
            {
                // This branch has no yield, so each pass drains the whole queue within one frame
                // before it flushes.
                if (_logQueue.TryDequeue(out var line))
                {
                    _logWriter.WriteLine(line);
                }
                else
                {
                    _logWriter.Flush();
                    yield return new WaitForSeconds(_readingInternal);
                }
            }
        }

        private void InitHandler()
        {
            // Stops any earlier coroutine so that a repeated init does not leave two drains
            // writing to files.
            if (_logCoroutine != null)
            {
                StopCoroutine(_logCoroutine);
            }
            
            _pathCache = Path.Combine(Application.persistentDataPath, _filename);
            
            // Runs before the append-mode writer opens, so each session starts a new file. If the
            // delete fails, the writer appends to the old file.
            DeletePreviousLogFile();
            
            _logWriter = new StreamWriter(_pathCache, true) { AutoFlush = false };
            
            ParseBasicDeviceInfo();
            
            ME_EventService.AddListener("ME_TryInitSaveLocalLogFileProcess", OnInitSaveLogProcess, 0);
            Application.logMessageReceived += HandleLog;
            // Subscribed after the device block is written, so that block sits at the top of the
            // file.
            _logCoroutine = StartCoroutine(FlushLogRoutine());
        }

        private void StopHandler()
        {
            ME_EventService.RemoveListener("ME_TryInitSaveLocalLogFileProcess", OnInitSaveLogProcess);
            
            if (_logCoroutine != null)
            {
                StopCoroutine(_logCoroutine);
            }

            // Unsubscribing first means no new message joins the queue while it is being emptied.
            Application.logMessageReceived -= HandleLog;
            // Messages still queued at shutdown are written before the writer closes.
            while (_logWriter != null && _logQueue.TryDequeue(out var line))
            {
                _logWriter.WriteLine(line);
            }
            _logWriter?.Close();
        }

        private void ParseBasicDeviceInfo()
        {
            _logWriter.WriteLine($"[{DateTime.Now}][Basic Info]: deviceName = | {SystemInfo.deviceName} |");
            _logWriter.WriteLine($"[{DateTime.Now}][Basic Info]: deviceModel = | {SystemInfo.deviceModel} |");
            _logWriter.WriteLine($"[{DateTime.Now}][Basic Info]: deviceType = | {SystemInfo.deviceType} |");
            _logWriter.WriteLine($"[{DateTime.Now}][Basic Info]: operatingSystemFamily = | {SystemInfo.operatingSystemFamily} |");
            _logWriter.WriteLine($"[{DateTime.Now}][Basic Info]: operatingSystem = | {SystemInfo.operatingSystem} |");
            _logWriter.WriteLine($"[{DateTime.Now}][Basic Info]: processorType = | {SystemInfo.processorType} |");
            _logWriter.WriteLine($"[{DateTime.Now}][Basic Info]: processorCount = | {SystemInfo.processorCount} |");
            _logWriter.WriteLine($"[{DateTime.Now}][Basic Info]: processorFrequency = | {SystemInfo.processorFrequency} |");
            _logWriter.WriteLine($"[{DateTime.Now}][Basic Info]: systemMemorySize = | {SystemInfo.systemMemorySize} |");
            _logWriter.WriteLine($"[{DateTime.Now}][Basic Info]: graphicsMemorySize = | {SystemInfo.graphicsMemorySize} |");
            _logWriter.WriteLine($"[{DateTime.Now}][Basic Info]: graphicsDeviceID = | {SystemInfo.graphicsDeviceID} |");
            _logWriter.WriteLine($"[{DateTime.Now}][Basic Info]: graphicsDeviceName = | {SystemInfo.graphicsDeviceName} |");
            _logWriter.WriteLine($"[{DateTime.Now}][Basic Info]: graphicsDeviceType = | {SystemInfo.graphicsDeviceType} |");
            _logWriter.WriteLine($"[{DateTime.Now}][Basic Info]: graphicsDeviceVersion = | {SystemInfo.graphicsDeviceVersion} |");

            // Flushed at once so the device block reaches the disk even if no log entry follows.
            _logWriter.Flush();
        }

        /// <summary>
        /// Errors are logged, not thrown, and the finally message prints whether or not the delete
        /// worked.
        /// </summary>
        private void DeletePreviousLogFile()
        {
            if (!File.Exists(_pathCache))
            {
                return;
            }
            
            try
            {
                File.Delete(_pathCache);
            }
            catch (Exception e)
            {
                Debug.LogError($"[DeviceLogFileHandler]: found error while deleting old log file = {e.Message}");
            }
            finally
            {
                Debug.Log("[DeviceLogFileHandler]: deleting old log file process complete...");
            }
        }
        
        private void OnSavedLog(bool isSuccess)
        {
            // Only the title goes through the localization manager; the message and button label
            // are fixed English.
            PopupManager.Instance.ShowInfoPopup(
                title: LanguageManager.Instance.GetTextValue("Notification"),
                message: isSuccess ? "Save log file success. (" + _pathCache + ")" : "Failed to save log file, please try again...",
                buttonLabel: "OK",
                popupStyle: PopupType.message);
            
            Debug.Log(isSuccess ? "[DeviceLogFileHandler]: save log file success..." : "[DeviceLogFileHandler]: fail to save log file...");
        }
    }
}
