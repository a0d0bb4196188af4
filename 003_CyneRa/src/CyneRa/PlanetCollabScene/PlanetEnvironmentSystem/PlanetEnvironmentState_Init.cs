/*
 * Chooses the terrain-generation queue and loads the planet environment config. An inspector flag
 * can select the editor pipeline or a local config. Otherwise the event data gives the environment
 * key, from which download URLs and cache file paths are built. A cached config is kept or
 * refreshed depending on the updated_at reported by the environment list; a missing one is
 * downloaded and cached. When the config asks for custom terrain data, the data file is also
 * cached and its path is published. Each branch ends by sending PlanetEnvironmentFSM_SetUpNewQueue
 * with the queue that matches the config.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Custom.Tool;
using Custom.PriorityEventService;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem
{

    public class PlanetEnvironmentState_Init : PlanetEnvironmentState
    {
        public const string StateName = "PlanetEnvironmentState_Init";
        public override string GetStateName { get => StateName; }
        [Header("Standard Queue for generating terrain")]
        [SerializeField] private List<CustomEventStateGeneric> _standardStateQueue = new List<CustomEventStateGeneric>();
        [Header("Custom Queue for generating terrain")]
        [SerializeField] private List<CustomEventStateGeneric> _customStateQueue = new List<CustomEventStateGeneric>();
        [Header("Custom Queue for Editing terrain")]
        [SerializeField] private List<CustomEventStateGeneric> _editorStateQueue = new List<CustomEventStateGeneric>();

        [Header("For In Editor Testing Purposes only! LEAVE FALSE")]
        [SerializeField] private bool _loadLocalEditorConfig;
        [SerializeField] private PlanetEnvironmentConfig _localConfig;

        [Header("For Toggling Terrain Editor Pipeline! LEAVE FALSE")]
        [SerializeField] private bool _loadTerrainEditorPipeline;
        [SerializeField] private PlanetEnvironmentConfig _editorBaseConfig;

        [Header("Servers (not rebuilt here: these point at this machine)")]
        [SerializeField] private string _environmentStorageUrl = "http://127.0.0.1:8080/planets/environments/";
        [SerializeField] private string _environmentListUrl = "http://127.0.0.1:8080/planet_environments/list";

        /// <summary>
        /// Set by ConfigureURLAndPaths; the list check matches entries whose title equals this key.
        /// </summary>
        private string _environmentKey;

        private string _configURL;
        private string _dataURL;

        /// <summary>
        /// Cache files under persistentDataPath; their last write times are compared with server
        /// times to decide on a download.
        /// </summary>
        private string _configPath;
        private string _dataPath;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            Debug.Log("[PLANET_ENVIRONMENT_FSM] - Enter " + GetStateName);
            _localEventNotifier.NotifyEvent("PlanetCollab_LoadingBarStepSet", 6);
            _localEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~Downloading all planet resources~");

            // The editor pipeline flag is checked first, so it wins when both flags are set.
            if (_loadTerrainEditorPipeline)
            {
                LoadEditor();
                return;
            }

            if (_loadLocalEditorConfig)
            {
                LoadLocal();
                return;
            }

            // dataObj must be a CustomEventData: its string is the environment key and its generic
            // data is stored under the PlanetEnvironmentFSM_RequiredAppVersion key.
            CustomEventData customDataSring = dataObj as CustomEventData;

            // URLs and paths must be set before either coroutine starts, since both read them.
            ConfigureURLAndPaths(customDataSring.CustomStringData);
            _localDataBlackBoard.TryAddData("PlanetEnvironmentFSM_RequiredAppVersion", customDataSring.GenericData);

            Debug.Log("<color=blue>[EnvironmentInit]</color>]: <color=red> Get Config: " + _configURL + "</color>");
            if (ConfigIsCachedLocally())
            {
                StartCoroutine(CheckCacheConfig());
            }
            else
            {
                StartCoroutine(DownloadJSON());
            }
        }

        public override void Execute(object dataObj)
        {

        }

        /// <summary>
        /// Uses the inspector config and picks the queue from its customTerrainData flag; no
        /// download or cache is involved.
        /// </summary>
        private void LoadLocal()
        {
            _localDataBlackBoard.TryAddData("PlanetEnvironmentFSM_Config", _localConfig);

            if (_localConfig.customTerrainData)
            {
                _localEventNotifier.NotifyEvent("PlanetEnvironmentFSM_SetUpNewQueue", _customStateQueue);
                return;
            }

            _localEventNotifier.NotifyEvent("PlanetEnvironmentFSM_SetUpNewQueue", _standardStateQueue);
        }

        private void LoadEditor()
        {
            _localDataBlackBoard.TryAddData("PlanetEnvironmentFSM_Config", _editorBaseConfig);
            _localEventNotifier.NotifyEvent("PlanetEnvironmentFSM_SetUpNewQueue", _editorStateQueue);
        }

        /// <summary>
        /// Downloads the config, caches it and publishes it. If customTerrainData is set, it
        /// continues with the data file; otherwise it sends the standard queue. On failure it only
        /// logs, so no queue is sent.
        /// </summary>
        public IEnumerator DownloadJSON()
        {
            UnityWebRequest request = UnityWebRequest.Get(_configURL);
            request.SendWebRequest();

            float timer = 0f;
            bool timedOut = false;
            while (!request.isDone)
            {
                // Time.deltaTime is summed each frame, so the limit is roughly 60 seconds of
                // scaled game time; the flag is needed because the request is still unfinished
                // after the break.
                if (timer > 60f)
                {
                    timedOut = true;
                    break;
                }
                timer += Time.deltaTime;

                Debug.Log("Download JSON Progress: " + request.downloadProgress);
                yield return null;
            }

            if (timedOut || request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError ||
                request.result == UnityWebRequest.Result.DataProcessingError)
            {
                Debug.LogError("ERROR GETTING JSON GLB LIST " + _configURL + " Error: " + request.error);
                request.Dispose();
            }
            else
            {
                string j = request.downloadHandler.text;
                request.Dispose();

                // Replaces Infinity with float.MaxValue in invariant form and -Infinity with
                // -100000 before parsing.
                j = System.Text.RegularExpressions.Regex.Replace(j, "-?Infinity", match =>
                {
                    if (!match.Value.StartsWith("-")) return float.MaxValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    return (-100000).ToString();
                });

                // The patched text is what gets written to disk, so LoadCachedConfig later reads
                // it without repeating the replacement.
                CacheConfig(ref j, out PlanetEnvironmentConfig config);

                _localDataBlackBoard.TryAddData("PlanetEnvironmentFSM_Config", config);

                // tell environment generator we need terrain data from nother json
                if (config.customTerrainData)
                {
                    if (DataIsCachedLocally())
                    {
                        CheckCacheData(config.dataLastModifiedTime);
                    }
                    else
                    {
                        StartCoroutine(DownloadAndCacheData());
                    }
                }
                else
                {
                    _localEventNotifier.NotifyEvent("PlanetEnvironmentFSM_SetUpNewQueue", _standardStateQueue);
                }
            }
        }

        bool DataIsCachedLocally()
        {
            if (System.IO.File.Exists(_dataPath)) return true;
            return false;
        }

        void CheckCacheData(System.DateTime lastUpdated)
        {
            // A cached data file written earlier than the config's dataLastModifiedTime is deleted
            // and downloaded again; otherwise its path is published as is.
            if (System.IO.File.GetLastWriteTime(_dataPath).CompareTo(lastUpdated) < 0)
            {
                System.IO.File.Delete(_dataPath);
                StartCoroutine(DownloadAndCacheData());
            }
            else
            {
                _localDataBlackBoard.TryAddData("PlanetEnvironmentFSM_DataPath", _dataPath);
                _localEventNotifier.NotifyEvent("PlanetEnvironmentFSM_SetUpNewQueue", _customStateQueue);
            }
        }

        IEnumerator DownloadAndCacheData()
        {
            UnityWebRequest request = UnityWebRequest.Get(_dataURL);
            request.SendWebRequest();

            float timer = 0f;
            bool timedOut = false;
            while (!request.isDone)
            {
                if (timer > 60f)
                {
                    timedOut = true;
                    break;
                }
                timer += Time.deltaTime;

                Debug.Log("Download Data Progress: " + request.downloadProgress);
                yield return null;
            }

            if (timedOut || request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError ||
                request.result == UnityWebRequest.Result.DataProcessingError)
            {
                Debug.LogError("ERROR GETTING ENVIRONMENT DATA " + _dataURL + " Error: " + request.error);
                request.Dispose();
            }
            else
            {
                // Creates the cache folder on first use; FileMode.Create overwrites any existing
                // file at _dataPath.
                string path = Application.persistentDataPath + "/PlanetEnvironmentConfigs";

                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                using (System.IO.FileStream fileStream = new System.IO.FileStream(_dataPath, System.IO.FileMode.Create))
                {
                    using (var streamWriter = new System.IO.StreamWriter(fileStream))
                    {
                        streamWriter.Write(request.downloadHandler.text);
                    }
                }
                request.Dispose();

                // Only the file path is published; later states read the data from disk.
                _localDataBlackBoard.TryAddData("PlanetEnvironmentFSM_DataPath", _dataPath);
                _localEventNotifier.NotifyEvent("PlanetEnvironmentFSM_SetUpNewQueue", _customStateQueue);
            }
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            Debug.Log("[PLANET_ENVIRONMENT_FSM] - Exit " + GetStateName);
        }

        /// <summary>
        /// Writes the text to _configPath, overwriting any earlier copy, then returns the object
        /// that JsonConvert produces from the same text.
        /// </summary>
        void CacheConfig(ref string configData, out PlanetEnvironmentConfig config)
        {
            string path = Application.persistentDataPath + "/PlanetEnvironmentConfigs";

            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            using (System.IO.FileStream fileStream = new System.IO.FileStream(_configPath, System.IO.FileMode.Create))
            {
                using (var streamWriter = new System.IO.StreamWriter(fileStream))
                {
                    streamWriter.Write(configData);
                }
            }

            config = ScriptableObject.CreateInstance<PlanetEnvironmentConfig>();
            config = JsonConvert.DeserializeObject<PlanetEnvironmentConfig>(configData);           
        }

        bool ConfigIsCachedLocally()
        {
            if (System.IO.File.Exists(_configPath)) return true;
            return false;
        }

        /// <summary>
        /// Fetches the environment list and compares this key's updated_at to the cached config. If
        /// the key is not in the list, or the request fails, the cached config is used as is.
        /// </summary>
        IEnumerator CheckCacheConfig()
        {
            UnityWebRequest request = UnityWebRequest.Get(_environmentListUrl);
            request.SendWebRequest();

            float timer = 0f;
            bool timedOut = false;
            while (!request.isDone)
            {
                if (timer > 60f)
                {
                    timedOut = true;
                    break;
                }
                timer += Time.deltaTime;

                Debug.Log("Download environment config list Progress: " + request.downloadProgress);
                yield return null;
            }

            if (timedOut || request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError ||
                request.result == UnityWebRequest.Result.DataProcessingError)
            {
                Debug.LogError("ERROR GETTING ENVIRONMENT CONFIG LISTError: " + request.error);
                request.Dispose();
                LoadCachedConfig();
            }
            else
            {
                // The list endpoint returns a bare JSON array, so it is wrapped in an object with
                // an environments field to match EnvironmentListWrapper.
                string v = "{ \"environments\": " + request.downloadHandler.text + " }";
                request.Dispose();

                var environmentList = JsonConvert.DeserializeObject<EnvironmentListWrapper>(v);

                foreach (EnvironmentListChunk chunkysues in environmentList.environments)
                {
                    if (chunkysues.title == _environmentKey)
                    {
                        // updated_at is parsed with DateTime.Parse and compared with the cached
                        // file's local write time.
                        if (IsNewConfigRequired(System.DateTime.Parse(chunkysues.updated_at)))
                        {
                            StartCoroutine(DownloadJSON());
                            yield break;
                        }
                        else
                        {
                            LoadCachedConfig();
                            yield break;
                        }
                    }
                }
                // Reached when no entry's title matches the key.
                LoadCachedConfig();
            }
        }

        /// <summary>
        /// Deletes the cached config before returning true, so until DownloadJSON succeeds no
        /// cached copy exists.
        /// </summary>
        bool IsNewConfigRequired(System.DateTime lastUpdated)
        {
            if (System.IO.File.GetLastWriteTime(_configPath).CompareTo(lastUpdated) < 0)
            {
                System.IO.File.Delete(_configPath);
                return true;
            }
            return false;
        }

        void LoadCachedConfig()
        {
            // Reads the cached config that CacheConfig wrote; it runs after a successful list
            // check and also after a failed list request.
            string data = System.IO.File.ReadAllText(_configPath);
            PlanetEnvironmentConfig config = ScriptableObject.CreateInstance<PlanetEnvironmentConfig>();
            config = JsonConvert.DeserializeObject<PlanetEnvironmentConfig>(data);
            _localDataBlackBoard.TryAddData("PlanetEnvironmentFSM_Config", config);
            if (config.customTerrainData)
            {
                // Downloads the data file if it is not cached alongside the config; unlike the
                // download path, its time is not checked here.
                if (!DataIsCachedLocally())
                {
                    StartCoroutine(DownloadAndCacheData());
                    return;
                }
                _localDataBlackBoard.TryAddData("PlanetEnvironmentFSM_DataPath", _dataPath);
                _localEventNotifier.NotifyEvent("PlanetEnvironmentFSM_SetUpNewQueue", _customStateQueue);
                return;
            }

            _localEventNotifier.NotifyEvent("PlanetEnvironmentFSM_SetUpNewQueue", _standardStateQueue);
        }

        /// <summary>
        /// Only the presence of the staging key matters, not its value. In staging, key K gives
        /// …/STAGING/Config/K_Config.json and a cache file K_Config.enviroSTAGING, so staging and
        /// normal caches never overwrite each other.
        /// </summary>
        void ConfigureURLAndPaths(string environmentKey)
        {
            string testChannel = "";
            if (_localDataBlackBoard.TryGetData("PlanetEnvironmentFSM_StagingMode", out object testObj))
            {
                testChannel = "STAGING/";
            }
            _environmentKey = environmentKey;
            _dataURL = _environmentStorageUrl + (string.IsNullOrEmpty(testChannel) ? "" : testChannel) + "Data/" + environmentKey + "_Data.json";
            _configURL = _environmentStorageUrl + (string.IsNullOrEmpty(testChannel) ? "" : testChannel) + "Config/" + environmentKey + "_Config.json";

            _configPath = Application.persistentDataPath + "/PlanetEnvironmentConfigs/" + environmentKey + "_Config.enviro" + (string.IsNullOrEmpty(testChannel) ? "" : "STAGING");
            _dataPath = Application.persistentDataPath + "/PlanetEnvironmentConfigs/" + environmentKey + "_Data.enviro" + (string.IsNullOrEmpty(testChannel) ? "" : "STAGING");
        }

        /// <summary>
        /// Wraps the list array so it deserializes into a single object.
        /// </summary>
        [System.Serializable]
        private class EnvironmentListWrapper
        {
            public EnvironmentListChunk[] environments;
        }

        /// <summary>
        /// One entry in the environment list; only title and updated_at are read here.
        /// </summary>
        [System.Serializable]
        private class EnvironmentListChunk
        {
            public int id;
            public string title;
            public string url;
            public string created_at;
            public string updated_at;
            public string full_url;
            public EnvironmentListChunk(int id, string title, string url, string created_at, string updated_at, string full_url)
            {
                this.id = id;
                this.title = title;
                this.url = url;
                this.created_at = created_at;
                this.updated_at = updated_at;
                this.full_url = full_url;
            }
        }
    }
}
