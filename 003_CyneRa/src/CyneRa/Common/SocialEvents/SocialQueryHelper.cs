/*
 * Runs server queries, texture downloads and mesh downloads as MEC coroutines on a Unity
 * component, sending each one through a native web pipe, a shared HttpClient wrapper or Unity's
 * WWW/UnityWebRequest, depending on flags that Start reads from a NodeCanvas global blackboard.
 * Each public Request method starts its coroutine paused and stores it with its enqueue time;
 * Update resumes at most three of the oldest every half second, with one queue for queries and
 * another for textures and meshes. A query coroutine adds a ReplyToProcess to a shared dictionary,
 * and PrepareReply turns the raw text into a dictionary, on a new thread for a successful response
 * and inline for an aborted one. Update then hands one completed reply per frame to its receiver
 * through SendMessage("HandleReplies"). Texture and mesh coroutines message their receivers
 * directly when they finish.
 */
using CyneRa.Legacy;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using System.Text;
using MEC;
using NodeCanvas.Framework;
using UnityEngine.Networking;
using UniTask = Cysharp.Threading.Tasks.UniTask;
using UnifiedHttpClient = CyneRa.Utilities.UnifiedHttpClient;
using OutputUtilities = CyneRa.Utilities.OutputUtilities;
using CyneRa.Utilities;
using System.Threading.Tasks;
using System.Threading;
using Random = UnityEngine.Random;
using System.Net.Http;
using System.Linq;

namespace CyneRa.Common.SocialEvents {
    /// <summary>
    /// Needs to sit on an active GameObject so that Start loads the blackboard values and Update
    /// drives both queues and the reply handover; without Update, queued coroutines stay paused
    /// forever.
    /// </summary>
    public class SocialQueryHelper : MonoBehaviour
    {
        /// <summary>
        /// With _simulationType set to PerformQueryFails or BothFail, the query and texture
        /// coroutines (not the mesh coroutine) fake a failure after each finished request.
        /// </summary>
        [Header("Debug Settings")]
        [SerializeField] private bool _isDebugMode;
        /// <summary>
        /// The roll is Random.Range(0, 101), which gives 0 to 100, and a failure happens when the
        /// roll is below this value: 100 fails on 100 of 101 rolls, and 0 never fails.
        /// </summary>
        [SerializeField] private int _simulatedOfflineFailChance = 100;
        [SerializeField] private SimulatedNetworkType _simulationType;


        //properties
        public WebPipeClient WebPipeClient { get; private set; }

        /// <summary>
        /// All properties below are copied from the blackboard once, in GetLocalConfigs, and hold
        /// type defaults until Start has run; GetToken(false) returns this one.
        /// </summary>
        public string ClientSessionToken { get; private set; }

        public string SessionToken { get; private set; }

        public string LocalUserDisplayName { get; private set; }

        public int LocalUserID { get; private set; }

        public string LocalServiceUrl { get; private set; }

        public bool IsLoggedIn { get; private set; }

        public string AppVersion { get; private set; }

        public string DeviceModel { get; private set; }

        public string OperatingSystem { get; private set; }

        /// <summary>
        /// When both flags are set, the senders try the native pipe first, then the unified client,
        /// then Unity's own request types.
        /// </summary>
        public bool UsingUnifiedHttpClient { get; private set; }

        public bool UsingNativeRequest { get; private set; }

        /// <summary>
        /// Gates texture loading, which stops at once without it, and picks the error-dictionary
        /// shapes in PrepareReply.
        /// </summary>
        public bool UseWWW { get; private set; }

        /// <summary>
        /// When true, query coroutines wait for IsRequestInProgress to clear before sending, so at
        /// most one query is on the wire at a time; a special server reply turns it on for the rest
        /// of this component's life.
        /// </summary>
        public bool UseSingleRequestMode { get; private set; }

        public bool IsRequestInProgress { get; private set; }

        public string AssetRootUrl { get; private set; }

        public string DesignPath { get; private set; }

        /// <summary>
        /// Keyed by requestId and written from the main thread and from reply threads, which is why
        /// Add and Remove are done under a lock on the dictionary; a second reply with an id still
        /// pending makes Add throw.
        /// </summary>
        private Dictionary<string, ReplyToProcess> _repliesPending = new Dictionary<string, ReplyToProcess>();

        /// <summary>
        /// Hold the UTF-8 text of the latest form body and a short summary of the latest reply.
        /// </summary>
        private String _lastQuery;
        private String _lastResponse;

        //md5 hash algo
        private System.Security.Cryptography.MD5CryptoServiceProvider _md5Hash = new System.Security.Cryptography.MD5CryptoServiceProvider();

        //secure random number
        private System.Security.Cryptography.RNGCryptoServiceProvider _randGenerator = new System.Security.Cryptography.RNGCryptoServiceProvider();

        /// <summary>
        /// SendUnifiedHttpRequest compares these with the upper-cased method, so only POST and PUT
        /// get a request body.
        /// </summary>
        public const string RequestMode_GET = "GET";
        public const string RequestMode_POST = "POST";
        public const string RequestMode_PUT = "PUT";

        /// <summary>
        /// The first attempt is free; attempt 2 and later count as retries in the logs (retry =
        /// attempts - 1), and a legacy request error is retried only while attempts are at most
        /// this value, so once.
        /// </summary>
        private const int _allowedErrorAttempts = 1;

        /// <summary>
        /// Set only when the blackboard was found; until then ProcessPendingReplies delivers
        /// nothing.
        /// </summary>
        private bool _hasInitialized;

        /// <summary>
        /// Throttle for queued queries: every 0.5 s of unscaled time the three oldest are resumed,
        /// so 7 queued queries start at 0.5 s (3), 1.0 s (3) and 1.5 s (1).
        /// </summary>
        private float _requestQueryTimeThreshold = 0.50f;
        private int _maxQueryRequestHanldePerPeroid = 3;
        /// <summary>
        /// Accumulates only while the queue holds entries, so the first batch after an idle spell
        /// waits a full period.
        /// </summary>
        private float _requestQueryTimer;

        /// <summary>
        /// The same throttle for textures and mesh downloads, which share one queue.
        /// </summary>
        private float _textureRequestTimeThreshold = 0.50f;
        private int _maxTextureRequestCanHandlePerPeriod = 3;
        private float _textureRequestTimer;

        /// <summary>
        /// requestId → (enqueue time used to pick the oldest, paused coroutine handle); an entry is
        /// removed as soon as its coroutine is resumed.
        /// </summary>
        private Dictionary<string, (DateTime dateTime, CoroutineHandle coroutineHandle)> _queryRequestQueue = new Dictionary<string, (DateTime dateTime, CoroutineHandle coroutineHandle)>();
        private Dictionary<string, (DateTime dateTime, CoroutineHandle coroutineHandle)> _textureRequestQueue = new Dictionary<string, (DateTime dateTime, CoroutineHandle coroutineHandle)>();
        /// <summary>
        /// Receivers waiting for each mesh requestId, so several callers asking for the same mesh
        /// share one download and are all told the result.
        /// </summary>
        private Dictionary<string, HashSet<GameObject>> _missingMeshRequesters = new Dictionary<string, HashSet<GameObject>>();

        /// <summary>
        /// A duplicate requestId still queued makes the Add below throw after the coroutine has
        /// already been created.
        /// </summary>
        public void RequestNewQuery(string requestId, string sMethod, string requestUrl, WWWForm requestForm, GameObject callBackReceiver, float wwwTimeout = 20)
        {
            var _ = Timing.RunCoroutine(PerformNewQueryIEum(requestId, sMethod, requestUrl, requestForm, callBackReceiver, wwwTimeout));
            // Pausing at once keeps the coroutine from sending until ProcessQueryQueue resumes it.
            Timing.PauseCoroutines(_);
            _queryRequestQueue.Add(requestId, (DateTime.Now, _));
        }

        /// <summary>
        /// clientData comes back in the reply dictionary under "clientData", and extraUrlDebug is
        /// appended to the query-string tag built in PerformLegacyQueryIEum.
        /// </summary>
        public void RequestLegacyQuery(string requestId, string requestUrl, WWWForm requestForm, string requestMethodName, GameObject callBackReceiver, float wwwTimeout = 20, int retries = 3, string clientData = null, string extraUrlDebug = null)
        {
            var _ = Timing.RunCoroutine(PerformLegacyQueryIEum(requestId, requestUrl, requestForm, requestMethodName, callBackReceiver, wwwTimeout, retries, clientData, extraUrlDebug));
            Timing.PauseCoroutines(_);
            _queryRequestQueue.Add(requestId, (DateTime.Now, _));
        }

        /// <summary>
        /// A non-empty cachePath receives the raw texture data of a PVR download.
        /// </summary>
        public void RequestLegacyTextureQuery(string requestId, string sLocation, GameObject pReceiver, int retries = 2, string cachePath = "")
        {
            var _ = Timing.RunCoroutine(LoadTexturePerformQueryIEum(requestId, sLocation, pReceiver, retries, cachePath));
            Timing.PauseCoroutines(_);
            _textureRequestQueue.Add(requestId, (DateTime.Now, _));
        }

        /// <summary>
        /// With newToken, 24 bytes from the cryptographic generator are hashed to a 32-character
        /// lowercase hex string; the new token is returned but not stored, and ClientSessionToken
        /// is unchanged.
        /// </summary>
        public String GetToken(Boolean newToken = false)
        {
            if (newToken)
            {
                //generated new token for client to send to server to identify the client
                byte[] randomNumber = new byte[24];
                _randGenerator.GetBytes(randomNumber);
                return GetMd5Hash(randomNumber);
            } else
            {
                //get token for previously set session
                return ClientSessionToken;
            }
        }

        /// <summary>
        /// Only one download per requestId is queued while the id is still waiting; once it has
        /// been resumed and left the queue, a later call with the same id queues another download.
        /// </summary>
        public void RequestToGetMeshFile(string requestId, string meshUid, string url, GameObject callBackReceiver, float wwwTimeout = 120)
        {
            if(!_textureRequestQueue.ContainsKey(requestId))
            {
                var _ = Timing.RunCoroutine(GetMeshFileIEum(requestId, meshUid, url, wwwTimeout));
                Timing.PauseCoroutines(_);
                _textureRequestQueue.Add(requestId, (DateTime.Now, _));
            }

            // A HashSet ignores the same receiver registered twice, so it is messaged only once.
            if(_missingMeshRequesters.ContainsKey(requestId))
            {
                _missingMeshRequesters[requestId].Add(callBackReceiver);
            }
            else
            {
                _missingMeshRequesters.Add(requestId, new HashSet<GameObject>() { callBackReceiver });
            }
        }

        void Start()
        {
            GetLocalConfigs();
        }

        /// <summary>
        /// Queries are resumed before replies are handed over and textures after, all on the same
        /// frame.
        /// </summary>
        private void Update()
        {
            ProcessQueryQueue();
            ProcessPendingReplies();
            ProcessTextureQueue();
        }

        /// <summary>
        /// If the blackboard is missing, every property keeps its default and _hasInitialized stays
        /// false, so requests can still run but no query reply is ever delivered.
        /// </summary>
        private void GetLocalConfigs()
        {
            GlobalBlackboard localBlackBoard = GlobalBlackboard.Find("CyneRaBlackBoard");
            if (localBlackBoard == null)
            {
                Debug.LogError("[SocialQueryHelper]: global blackboard not found...");    
                return;
            }

            // GetVariableValue reads by name, so each string here must match a variable on the
            // "CyneRaBlackBoard" blackboard.
            WebPipeClient = localBlackBoard.GetVariableValue<WebPipeClient>("ME_WebPipeClient");
            ClientSessionToken = localBlackBoard.GetVariableValue<string>("ME_ClientSessionToken");
            SessionToken = localBlackBoard.GetVariableValue<string>("ME_SessionToken");
            LocalUserDisplayName = localBlackBoard.GetVariableValue<string>("ME_UserName");
            LocalUserID = localBlackBoard.GetVariableValue<int>("ME_UserID");
            LocalServiceUrl = localBlackBoard.GetVariableValue<string>("ME_ServerUrl");
            IsLoggedIn = localBlackBoard.GetVariableValue<bool>("ME_IsLoggedIn");
            AppVersion = localBlackBoard.GetVariableValue<string>("ME_AppVersion");
            DeviceModel = localBlackBoard.GetVariableValue<string>("ME_DeviceModel");
            OperatingSystem = localBlackBoard.GetVariableValue<string>("ME_OperatingSystem");
            UsingUnifiedHttpClient = localBlackBoard.GetVariableValue<bool>("ME_UsingUnifiedHttpClient");
            UsingNativeRequest = localBlackBoard.GetVariableValue<bool>("ME_UsingNativeRequest");
            UseWWW = localBlackBoard.GetVariableValue<bool>("ME_UseWWW");
            UseSingleRequestMode = localBlackBoard.GetVariableValue<bool>("ME_SingleRequestMode");
            IsRequestInProgress = localBlackBoard.GetVariableValue<bool>("ME_RequestInProgress");
            DesignPath = localBlackBoard.GetVariableValue<string>("ME_PATH_DESIGNS");
            AssetRootUrl = localBlackBoard.GetVariableValue<string>("ME_AssetRootURL");

            _hasInitialized = true;
        }

        /// <summary>
        /// Resumes the oldest queued query coroutines, at most _maxQueryRequestHanldePerPeroid per
        /// period.
        /// </summary>
        private void ProcessQueryQueue()
        {
            if(_queryRequestQueue == null)
            {
                return;
            }

            if(_queryRequestQueue.Count == 0)
            {
                return;
            }

            // Unscaled time keeps the throttle running while Time.timeScale is 0.
            _requestQueryTimer += Time.unscaledDeltaTime;

            if (_requestQueryTimer < _requestQueryTimeThreshold)
            {
                return;
            }

            _requestQueryTimer = 0;

            // A snapshot of ids sorted by enqueue time, oldest first, taken so the dictionary can
            // be changed inside the loop.
            List<string> idList = _queryRequestQueue.OrderBy(pair=>pair.Value.dateTime).Select(pair => pair.Key).ToList();
            int length = Mathf.Min(_maxQueryRequestHanldePerPeroid, idList.Count);
            for (int i = 0; i < length; i++)
            {
                string rtpKey = idList[i];
                if (_queryRequestQueue.ContainsKey(rtpKey))
                {
                    Timing.ResumeCoroutines(_queryRequestQueue[rtpKey].coroutineHandle);
                    _queryRequestQueue.Remove(rtpKey);
                }
            }
        }

        /// <summary>
        /// Same throttle as ProcessQueryQueue, applied to texture and mesh coroutines.
        /// </summary>
        private void ProcessTextureQueue()
        {
            if (_textureRequestQueue == null)
            {
                return;
            }

            if (_textureRequestQueue.Count == 0)
            {
                return;
            }

            _textureRequestTimer += Time.unscaledDeltaTime;

            if (_textureRequestTimer < _textureRequestTimeThreshold)
            {
                return;
            }

            _textureRequestTimer = 0;

            List<string> idList = _textureRequestQueue.OrderBy(pair => pair.Value.dateTime).Select(pair => pair.Key).ToList();
            int length = Mathf.Min(_maxTextureRequestCanHandlePerPeriod, idList.Count);
            for (int i = 0; i < length; i++)
            {
                string rtpKey = idList[i];
                if (_textureRequestQueue.ContainsKey(rtpKey))
                {
                    Timing.ResumeCoroutines(_textureRequestQueue[rtpKey].coroutineHandle);
                    _textureRequestQueue.Remove(rtpKey);
                }
            }
        }

        /// <summary>
        /// Retries the same POST until a usable reply arrives or the retry rules abort; each pass
        /// waits for the single-request slot, sends, polls for completion or timeout, sorts the
        /// outcome, disposes the request and frees the slot.
        /// </summary>
        private IEnumerator<float> PerformLegacyQueryIEum(string requestId, string requestUrl, WWWForm requestForm, string requestMethodName, GameObject callBackReceiver, float wwwTimeout = 20, int retries = 3, string clientData = null, string extraUrlDebug = null)
        {
            if (_isDebugMode)
            {
                Debug.Log("[<color=blue>SocialQueryHelper</color>]: <color=orange>request " + requestId + " initialized.</color>");
            }

            yield return Timing.WaitForOneFrame;

            if (_isDebugMode)
            {
                Debug.Log("[<color=blue>SocialQueryHelper</color>]: <color=green>request " + requestId + " started.</color>");
            }

            var connection = GetCurrentConnection();

            // A tag is appended for server logs: base URL "…/api", AppVersion "1.2", LocalUserID
            // 42 and method "getFeed" give "…/api?1.2-42-getFeed", plus "-" and extraUrlDebug when
            // that is given.
            requestUrl = requestUrl + "?" + AppVersion + "-" + LocalUserID + "-" + requestMethodName + (extraUrlDebug != null ? "-" + extraUrlDebug : "");

            if (requestForm != null)
            {
                _lastQuery = System.Text.Encoding.UTF8.GetString(requestForm.data);
            }

            int connectionAttempts = 0;

            bool connected = false;
            bool aborted = false;
            object request = null;
            while (!connected && !aborted)
            {
                // Waits only when single-request mode is on; otherwise several queries can
                // overlap.
                while (UseSingleRequestMode == true && IsRequestInProgress) {
                    yield return Timing.WaitForOneFrame;
                }

                IsRequestInProgress = true;

                // The form is reused across attempts, so the marker fields pile up: attempt 3
                // posts both connectionAttempt2 and connectionAttempt3 with the Time.time of each
                // retry.
                if (++connectionAttempts > _allowedErrorAttempts)
                {
                    if (requestForm != null)
                    {
                        requestForm.AddField("connectionAttempt" + connectionAttempts.ToString(), Time.time.ToString());
                    }

                    Debug.Log(string.Format("[<color=blue>{0}</color>]: <color=orange>PerformLegacyQuery - {1} | retry {2} | {3}</color>", nameof(SocialQueryHelper), requestMethodName, connectionAttempts - _allowedErrorAttempts, connection));
                }

                request = null;
                // wwwTimeout reaches only the native pipe; the other transports are bounded just
                // by the polling loop below.
                if (UsingNativeRequest) {
                    request = SendNativeRequest(requestUrl, requestForm != null ? requestForm.headers : null, requestForm != null ? requestForm.data : null, RequestMode_POST, (int)wwwTimeout);
                } else if (UsingUnifiedHttpClient) {
                    request = SendUnifiedHttpRequest(requestUrl, null, requestForm != null ? requestForm.data : null, requestForm != null ? requestForm.headers : null, RequestMode_POST);
                } else {
                    // Giving WWW a form makes it a POST; a null form makes it a GET.
                    var _request = new WWW(requestUrl, requestForm);
                    request = _request;
                }
                float timer = 0.0f;
                bool timedOut = false;
                bool hasFailed = false;
                // Polls once per frame; the timer adds scaled Time.deltaTime, so it follows
                // Time.timeScale and does not advance while it is 0.
                while (!IsRequestDone(request))
                {
                    if (timer > wwwTimeout)
                    {
                        timedOut = true;
                        Debug.LogError("[SocialQueryHelper]: PerformLegacyQuery - " + requestMethodName + " | " + connection + " | time out");
                        break;
                    }

                    timer += Time.deltaTime;
                    yield return Timing.WaitForOneFrame;
                    CheckNativeRequest(request);
                }

                // A simulated failure aborts right away, with no retry.
                switch (_simulationType) {
                    case SimulatedNetworkType.PerformQueryFails:
                    case SimulatedNetworkType.BothFail:
                        int chance = Random.Range(0, 101);
                        if (chance < _simulatedOfflineFailChance)
                        {
                            Debug.Log("[<color=blue>SocialQueryHelper</color>]: <color=orange>simulated fail - " + requestMethodName + " | " + connection + "</color>");
                            hasFailed = true;
                            aborted = true;
                        }
                        break;
                    default:
                        break;
                }

                // A timeout doubles the limit unless retries is -1 (20 s, 40 s, 80 s …) and
                // retries while attempts ≤ retries: with retries 3, attempts 1–3 retry and a
                // fourth timeout aborts; with retries -1 the first timeout aborts.
                if (timedOut) {
                    hasFailed = true;
                    if(retries != -1) {
                        wwwTimeout *= 2;
                    }
                    if (connectionAttempts <= retries) {
                        yield return Timing.WaitForOneFrame;
                    } else {
                        aborted = true;
                    }
                }

                if (!hasFailed) {
                    // The response text starts with a space, which is why the comparison below has
                    // one.
                    var tempResponseText = GetResponseText(request);
                    var tempRequestError = GetRequestError(request);

                    // This exact reply turns on single-request mode, then retries after two frames
                    // while attempts < 5 or attempts ≤ retries; with retries 3 that allows five
                    // attempts.
                    if (tempResponseText == " {\"result\":0,\"msg\":\"you have to let us know which method you want to call\"}") {
                        UseSingleRequestMode = true;
                        if (connectionAttempts < 5 || connectionAttempts <= retries) {
                            yield return Timing.WaitForOneFrame;
                            yield return Timing.WaitForOneFrame;
                        } else {
                            aborted = true;
                        }
                        Debug.LogError("[SocialQueryHelper]: PerformLegacyQuery request error | " + tempRequestError + " |");
                    } else if (!string.IsNullOrEmpty(tempRequestError)) {
                        if (connectionAttempts <= _allowedErrorAttempts) {
                            yield return Timing.WaitForOneFrame;
                        } else {
                            aborted = true;
                        }
                        Debug.LogError("[SocialQueryHelper]: PerformLegacyQuery request error | " + tempRequestError + " |");
                    } else {
                        connected = true;
                        // The request has been sent by this point, so wwwIsNull is false on this
                        // path.
                        ReplyToProcess rtp = new ReplyToProcess(requestId, requestMethodName, tempResponseText, callBackReceiver, clientData, request == null, false);
                        lock (this._repliesPending) { this._repliesPending.Add(requestId, rtp); }

                        // JSON parsing runs off the main thread; ProcessPendingReplies hands the
                        // reply over once PrepareReply marks it complete.
                        new Thread(delegate () {
                            PrepareReply(requestId);
                        }).Start();
                    }
                }

                // Every attempt disposes its own request, including one that timed out while still
                // running.
                DisposeRequest(request);
                CloseNativeRequest(request);

                if (aborted) {
                    // An aborted query still produces a reply, with no response text and both
                    // failure flags set, so the receiver always hears back; PrepareReply runs
                    // inline here.
                    ReplyToProcess rtp = new ReplyToProcess(requestId, requestMethodName, null, callBackReceiver, clientData, true, true);
                    lock (this._repliesPending) { this._repliesPending.Add(requestId, rtp); }
                    PrepareReply(requestId);
                }

                // Cleared after every attempt so another query waiting in single-request mode can
                // go.
                IsRequestInProgress = false;
            }
        }

        /// <summary>
        /// Loads an image or PVR texture and always messages the receiver with (requestId,
        /// texture), where the texture is null when every attempt failed, unless UseWWW is off and
        /// the coroutine ends with no message.
        /// </summary>
        private IEnumerator<float> LoadTexturePerformQueryIEum(string requestId, string sLocation, GameObject callBackReceiver, int retries = 2, string diskCachePath = "") {
            if (_isDebugMode)
            {
                Debug.Log("[<color=blue>SocialQueryHelper</color>]: <color=orange>texture request " + sLocation + " initialized.</color>");
            }

            yield return Timing.WaitForOneFrame;

            if (_isDebugMode)
            {
                Debug.Log("[<color=blue>SocialQueryHelper</color>]: <color=green>texture request " + sLocation + " started.</color>");
            }

            var connection = GetCurrentConnection();

            var connectionAttempts = 0;

            bool connected = false;
            bool aborted = false;
            var tempTargetLocation = sLocation;
            Texture2D outTexResult = null;
            while (!connected && !aborted) {
                // Only a relative path is expanded; a location that already starts with "http" or
                // "file" is used as it is.
                if (!tempTargetLocation.StartsWith("http") && !tempTargetLocation.StartsWith("file")) {
                    // Adds a folder named after the first three hex characters:
                    // "img/design/thumbnail/abc123.png" becomes
                    // "img/design/thumbnail/abc/abc123.png". Matching ignores case.
                    tempTargetLocation = System.Text.RegularExpressions.Regex.Replace(tempTargetLocation, @"img/design/thumbnail/([a-f0-9][a-f0-9][a-f0-9])([a-f0-9]+)([a-f0-9].*)", "img/design/thumbnail/$1/$1$2$3", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    // The same rule for full designs: "img/design/abc123.png" becomes
                    // "img/design/abc/abc123.png"; thumbnail paths don't match here because "thu"
                    // isn't hex.
                    tempTargetLocation = System.Text.RegularExpressions.Regex.Replace(tempTargetLocation, @"img/design/([a-f0-9][a-f0-9][a-f0-9])([a-f0-9]+)([a-f0-9].*)", "img/design/$1/$1$2$3", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    tempTargetLocation = AssetRootUrl + tempTargetLocation;
                }

                if (++connectionAttempts > _allowedErrorAttempts) {
                    Debug.LogError(string.Format("[{0}][SocialQueryHelper]: retry LoadTexturePerformQuery {1} | {2} | {3}", DateTime.Now.ToString("HH:mm:ss"), connectionAttempts - _allowedErrorAttempts, tempTargetLocation, connection));
                }

                // Without UseWWW no receiver is messaged, so callers waiting for this id never get
                // a reply.
                if (!UseWWW) {
                    Debug.LogError("[" + DateTime.Now.ToString("HH:mm:ss") + "][SocialQueryHelper]: BestHTTP removed");
                    yield break;
                }

                object request = null;
                if (UsingNativeRequest) {
                    request = SendNativeRequest(tempTargetLocation, null, null, RequestMode_GET);
                } else if (UsingUnifiedHttpClient && tempTargetLocation.StartsWith("http")) {
                    request = SendUnifiedHttpRequest(tempTargetLocation, null, null, null, RequestMode_GET);
                } else {
                    var _request = new WWW(tempTargetLocation);
                    request = _request;
                }
                float timer = 0.0f;
                bool timedOut = false;
                while (!IsRequestDone(request))
                {
                    // Textures use a fixed 20 s limit on the same scaled timer as queries.
                    if (timer > 20f)
                    {
                        timedOut = true;
                        break;
                    }

                    timer += Time.deltaTime;
                    yield return Timing.WaitForOneFrame;
                    CheckNativeRequest(request);
                }

                // Unlike queries, a simulated failure here counts as a timeout and is retried.
                switch (_simulationType) {
                    case SimulatedNetworkType.PerformQueryFails:
                    case SimulatedNetworkType.BothFail:
                        int chance = Random.Range(0, 101);
                        if (chance < _simulatedOfflineFailChance)
                        {
                            Debug.Log("[<color=blue>SocialQueryHelper</color>]: <color=orange>simulated fail | " + connection + "</color>");
                            timedOut = true;
                        }
                        break;
                    default:
                        break;
                }

                var tempRequestError = GetRequestError(request);
                // The request is disposed on this path, and also closed when it is native.
                if (timedOut || !string.IsNullOrEmpty(tempRequestError)) {
                    // Retries while attempts ≤ retries + 1, waiting 1 s between tries: with
                    // retries 2, attempts 1–3 retry and a fourth failure aborts with a null
                    // texture.
                    if (connectionAttempts <= retries + _allowedErrorAttempts) {
                        yield return Timing.WaitForSeconds(1);
                    } else {
                        aborted = true;
                    }
                    Debug.LogError("[SocialQueryHelper]: LoadTexturePerformQuery request error | " + tempRequestError + " |");
                    DisposeRequest(request);
                    CloseNativeRequest(request);
                    continue;
                }

                // The PVR branch is picked by the requested location, not the response, and needs
                // a WWW request.
                if (sLocation.Contains(".pvr")) {
                    WWW _request = request as WWW;
                    if (_request != null) {
                        // Size is guessed from the name: 256×256 when it contains "thumb",
                        // otherwise 512×512.
                        int width = sLocation.Contains("thumb") ? 256 : 512;
                        int textureHeaderOffset = 67;
                        // The first 67 bytes are skipped as header; a 512×512 PVRTC 4-bit texture
                        // needs 131072 bytes of data, so a 131139-byte download fits exactly.
                        int requestBytesLenght = _request.bytesDownloaded - textureHeaderOffset;
                        outTexResult = new Texture2D(width, width, TextureFormat.PVRTC_RGB4, false, true);
                        outTexResult.name = "pvr " + sLocation;
                        byte[] t_bytes = new byte[requestBytesLenght];
                        System.Buffer.BlockCopy(_request.bytes, textureHeaderOffset, t_bytes, 0, requestBytesLenght);
                        outTexResult.LoadRawTextureData(t_bytes);
                        outTexResult.Apply();
                        if (!string.IsNullOrEmpty(diskCachePath)) {
                            // The cache gets the data without its header, written over any
                            // existing file.
                            System.IO.File.WriteAllBytes(diskCachePath, t_bytes);
                            Debug.Log("[<color=blue>SocialQueryHelper</color>]: <color=green>cached texture to " + diskCachePath + "</color>");
                        }
                    } else {
                        Debug.LogError("[SocialQueryHelper]: LoadTexturePerformQuery only impelements WWW/Unity Web Request for PVR files");
                    }
                } else {
                    // LoadImage resizes the 1×1 placeholder to the decoded image. Bytes that are
                    // no image leave no texture.
                    outTexResult = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                    if (!outTexResult.LoadImage(this.GetRequestBytes(request))) {
                        // Destroying the placeholder frees the unused texture, and null tells the
                        // receiver the load failed.
                        Destroy(outTexResult);
                        outTexResult = null;
                    }

                    if (outTexResult != null) {
                        outTexResult.name = "image " + sLocation;
                    } else {
                        Debug.LogError("[SocialQueryHelper]: LoadTexturePerformQuery | " + connection + " | texture " + tempTargetLocation + " is null|");
                    }
                }

                // Counts as done even when decoding produced no texture, so bad image bytes are
                // not downloaded again.
                connected = true;
                DisposeRequest(request);
                CloseNativeRequest(request);
            }

            if (callBackReceiver != null) {
                var t = new ValueTuple<string, Texture2D>(requestId, outTexResult);
                callBackReceiver.SendMessage("HandleReplies", t);
            }
        }

        /// <summary>
        /// Sends one POST with no retries and no URL tag; sMethod only labels the reply. Any
        /// failure goes to the receiver as an aborted reply.
        /// </summary>
        private IEnumerator<float> PerformNewQueryIEum(string requestId, string sMethod, string requestUrl, WWWForm requestForm, GameObject callBackReceiver, float wwwTimeOut = 20)
        {
            if (_isDebugMode)
            {
                Debug.Log("[<color=blue>SocialQueryHelper</color>]: <color=orange>request " + requestId + " initialized.</color>");
            }

            yield return Timing.WaitForOneFrame;

            if (_isDebugMode)
            {
                Debug.Log("[<color=blue>SocialQueryHelper</color>]: <color=green>request " + requestId + " started.</color>");
            }

            var connection = GetCurrentConnection();

            if (requestForm != null)
            {
                _lastQuery = System.Text.Encoding.UTF8.GetString(requestForm.data);
            }

            while (UseSingleRequestMode == true && IsRequestInProgress) {
                yield return Timing.WaitForOneFrame;
            }

            IsRequestInProgress = true;

            object request = null;
            if(UsingNativeRequest) {
                request = SendNativeRequest(requestUrl, requestForm != null ? requestForm.headers : null, requestForm != null ? requestForm.data : null, RequestMode_POST, (int)wwwTimeOut);
            } else if (UsingUnifiedHttpClient) {
                request = SendUnifiedHttpRequest(requestUrl, null, requestForm != null ? requestForm.data : null, requestForm != null ? requestForm.headers : null, RequestMode_POST);
            } else {
                // UnityWebRequest.Post encodes the WWWForm body, and SendWebRequest starts it;
                // completion is polled below.
                var _request = UnityWebRequest.Post(requestUrl, requestForm);
                _request.SendWebRequest();
                request = _request;
            }
            float timer = 0.0f;
            bool aborted = false;
            while(!IsRequestDone(request))
            {
                if (timer > wwwTimeOut)
                {
                    aborted = true;
                    Debug.LogError("[SocialQueryHelper]: PerformNewQueryIEum - " + requestUrl + " | " + connection + " | time out");
                    break;
                }

                timer += Time.deltaTime;
                yield return Timing.WaitForOneFrame;
                CheckNativeRequest(request);
            }

            switch (_simulationType) {
                case SimulatedNetworkType.PerformQueryFails:
                case SimulatedNetworkType.BothFail:
                    int chance = Random.Range(0, 101);
                    if (chance < _simulatedOfflineFailChance)
                    {
                        Debug.Log("[<color=blue>SocialQueryHelper</color>]: <color=orange>simulated fail - " + requestUrl + " | " + connection + "</color>");
                        aborted = true;
                    }
                    break;
                default:
                    break;
            }

            if (!aborted) {
                var tempResponseText = GetResponseText(request);
                var tempRequestError = GetRequestError(request);

                // The same special reply as in the legacy path turns on single-request mode but
                // aborts this query instead of retrying.
                if (tempResponseText == " {\"result\":0,\"msg\":\"you have to let us know which method you want to call\"}") {
                    UseSingleRequestMode = true;
                    aborted = true;
                    Debug.LogError("[SocialQueryHelper]: PerformNewQueryIEum request error | " + tempRequestError + " |");
                } else if (!string.IsNullOrEmpty(tempRequestError)) {
                    aborted = true;
                    Debug.LogError("[SocialQueryHelper]: PerformNewQueryIEum request error | " + tempRequestError + " |");
                } else {
                    // clientData is the empty string here, so every reply from this path carries
                    // "clientData" = "".
                    ReplyToProcess rtp = new ReplyToProcess(requestId, sMethod, tempResponseText, callBackReceiver, string.Empty, request == null, false);
                    lock (this._repliesPending) { this._repliesPending.Add(requestId, rtp); }

                    new Thread(delegate () {
                        PrepareReply(requestId);
                    }).Start();
                }
            }

            DisposeRequest(request);
            CloseNativeRequest(request);

            if (aborted) {
                // The aborted reply runs through PrepareReply on this thread, so it is complete
                // before the slot is freed.
                ReplyToProcess rtp = new ReplyToProcess(requestId, sMethod, null, callBackReceiver, string.Empty, true, true);
                lock (this._repliesPending) { this._repliesPending.Add(requestId, rtp); }
                PrepareReply(requestId);
            }

            IsRequestInProgress = false;
        }

        /// <summary>
        /// Downloads a mesh to MakerAssets.PATH_MESHES and tells every registered requester whether
        /// it succeeded. A timeout or a request error counts as a failure, and nothing is written
        /// to the cache then.
        /// </summary>
        private IEnumerator<float> GetMeshFileIEum(string requestId, string meshUid, string url, float wwwTimeout = 120)
        {
            if (_isDebugMode)
            {
                Debug.Log("[<color=blue>SocialQueryHelper</color>]: <color=orange>request " + requestId + " initialized.</color>");
            }

            yield return Timing.WaitForOneFrame;

            if (_isDebugMode)
            {
                Debug.Log("[<color=blue>SocialQueryHelper</color>]: <color=green>request " + requestId + " started.</color>");
            }

            var connection = GetCurrentConnection();
            // Relative mesh paths are only prefixed with AssetRootUrl, with no hashed-folder
            // rewrite as for textures.
            if (!url.StartsWith("http") && !url.StartsWith("file") ) {
                url = AssetRootUrl + url;
            }

            // Mesh downloads make one attempt, with no retries and no simulated failure.
            var hasAborted = false;
            object request = null;
            if (UsingNativeRequest) {
                request = SendNativeRequest(url, null, null, RequestMode_GET);
            } else if (UsingUnifiedHttpClient && url.StartsWith("http")) {
                request = SendUnifiedHttpRequest(url, null, null, null, RequestMode_GET);
            } else {
                var _request = new WWW(url);
                request = _request;
            }
            float timer = 0.0f;
            while (!IsRequestDone(request))
            {
                // The default limit is 120 s on scaled time.
                if (timer > wwwTimeout)
                {
                    hasAborted = true;
                    Debug.LogError("[SocialQueryHelper]: | GetMeshInfo = " + meshUid + " | time out |");
                    break;
                }

                timer += Time.deltaTime;
                yield return Timing.WaitForOneFrame;
                CheckNativeRequest(request);
            }

            var tempRequestError = GetRequestError(request);
            if (hasAborted || !string.IsNullOrEmpty(tempRequestError))
            {
                hasAborted = true;
                Debug.LogError("[SocialQueryHelper]: | GetMeshInfo = " + meshUid + " | request error = " + tempRequestError + " |");
            }
            else
            {
                var bytes = GetRequestBytes(request);
                // meshUid must appear in url: ".../<uid>/model.bin" gives "<uid>/model.bin",
                // appended to MakerAssets.PATH_MESHES; without it IndexOf returns -1 and Substring
                // throws.
                string tempFilePath = url.Substring(url.IndexOf(meshUid));
                FileInfo dataFile = new FileInfo(MakerAssets.PATH_MESHES + tempFilePath);

                // CACHE MESH
                var meshStreamWrite = dataFile.OpenWrite();
                // OpenWrite does not truncate, so the length is reset first to keep an older,
                // longer file from leaving stale bytes after the new data.
                meshStreamWrite.SetLength(0);
                meshStreamWrite.Flush();
                meshStreamWrite.Write(bytes, 0, bytes.Length);
                meshStreamWrite.Close();

                Debug.Log("[<color=blue>SocialQueryHelper</color>]: <color=green> mesh " + meshUid + " has been cached to | " + dataFile.FullName + " |</color>");
            }
            var isSuccessful = !hasAborted;
            // Each receiver still alive gets (requestId, success); destroyed ones compare equal to
            // null in Unity and are skipped.
            if(_missingMeshRequesters.ContainsKey(requestId))
            {
                var missingMeshRequesters = _missingMeshRequesters[requestId];
                if(missingMeshRequesters != null && missingMeshRequesters.Count > 0)
                {
                    foreach(var mr in missingMeshRequesters)
                    {
                        if(mr == null)
                        {
                            continue;
                        }

                        var t = new ValueTuple<string, bool>(requestId, isSuccessful);
                        mr.SendMessage("HandleReplies", t);
                    }
                }

                // Removing the entry means a later request with this id starts with a fresh
                // receiver set.
                _missingMeshRequesters[requestId].Clear();
                _missingMeshRequesters.Remove(requestId);
            }

            DisposeRequest(request);
            CloseNativeRequest(request);
        }

        /// <summary>
        /// Hands over at most one completed reply per frame, and drops null entries along the way.
        /// </summary>
        private void ProcessPendingReplies() {
            if (!_hasInitialized) {
                return;
            }

            if (this._repliesPending == null)
            {
                return;
            }

            if (this._repliesPending.Count == 0)
            {
                return;
            }

            // A copy of the keys, because reply threads may add entries while this loop runs.
            var replyIDs = new List<string>(this._repliesPending.Keys);
            var readyToProcessReplyKeys = new List<string>();

            foreach (var rep in replyIDs) {

                if (!this._repliesPending.ContainsKey(rep))
                {
                    continue;
                }

                ReplyToProcess rtp = this._repliesPending[rep];
                if (rtp == null)
                {
                    readyToProcessReplyKeys.Add(rep);
                    continue;
                }
                // Setting processing first keeps a reply from being handed over twice.
                if (rtp.complete == true && rtp.processing == false) {
                    rtp.processing = true;
                    HandlePendingReply(rtp);
                    readyToProcessReplyKeys.Add(rep);
                    break;
                }
            }

            CleanUpProcessedPendingReplies(in readyToProcessReplyKeys);
        }

        /// <summary>
        /// Removes handed-over replies under the lock; a key that is already gone ends the loop and
        /// leaves the keys after it.
        /// </summary>
        private void CleanUpProcessedPendingReplies(in List<string> rtpKeys) {
            if(rtpKeys == null)
            {
                return;
            }

            if(rtpKeys.Count == 0)
            {
                return;
            }

            if (this._repliesPending == null)
            {
                return;
            }

            if (this._repliesPending.Count == 0)
            {
                return;
            }

            foreach (string rtpKey in rtpKeys)
            {
                if (!this._repliesPending.ContainsKey(rtpKey))
                {
                    return;
                }

                lock (this._repliesPending) { this._repliesPending.Remove(rtpKey); }
            }
        }

        /// <summary>
        /// Completes the reply dictionary and messages the receiver with (id, dictionary).
        /// </summary>
        private void HandlePendingReply(ReplyToProcess rtp) {
            if(rtp == null)
            {
                return;
            }
            GameObject pReceiver = rtp == null ? null : rtp.pReceiver;
            string sMethod = rtp == null ? string.Empty : rtp.sMethod;
            var clientData = rtp == null ? string.Empty : rtp.clientData;
            var aData = rtp == null ? null : rtp.aData;

            if (rtp.exception != null) {
                Debug.LogError("[SocialQueryHelper]: exception from processing " + sMethod + " | " + rtp.exception.Message);
                Debug.LogError(rtp.responseData);
            }

            // Summarises as the method name plus the result value, e.g. "getFeed1", or "null" or
            // "no result".
            _lastResponse = sMethod + (aData == null ? "null" : aData.ContainsKey("result") ? aData["result"] : "no result");

            // A reply with no parsed data still reaches the receiver as a failure with result 0.
            if ((aData == null)) {
                aData = new Dictionary<string, object>();
                aData.Add("result", 0);
                aData.Add("request_type", sMethod);
            }

            if (!aData.ContainsKey("result")) {
                aData.Add("result", 0);
                Debug.LogError("[SocialQueryHelper]: invliad aData result...");
            }

            int result;
            // The raw text is attached only to failures: a result of 0 or "0" parses to 0, and 1
            // does not.
            if (int.TryParse(aData["result"].ToString(), out result) && result == 0)
            {
                // A "rawResponseData" or "clientData" key already in the server JSON is
                // overwritten.
                aData["rawResponseData"] = rtp.responseData;
            }

            // clientData is null only when a legacy query was made without one, and then the key
            // is left out.
            if (clientData != null)
            {
                aData["clientData"] = clientData;
            }

            if (pReceiver != null)
            {
                var t = new ValueTuple<string, Dictionary<string, object>>(rtp.id, aData);
                pReceiver.SendMessage("HandleReplies", t);
            }
        }

        /// <summary>
        /// Turns the 16-byte MD5 digest into 32 lowercase hex characters.
        /// </summary>
        string GetMd5Hash(byte[] input)
        {
            // Compute the hash.
            byte[] data = _md5Hash.ComputeHash(input);
            
            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" pads each byte to two digits, so 0x0a becomes "0a".
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        /// <summary>
        /// A null or unknown request counts as done, so the polling loops end at once and the
        /// outcome is judged from whatever it reports.
        /// </summary>
        private bool IsRequestDone(object request) {
            if (request is WWW _www) {
                return _www.isDone;
            } else if (request is NativeWebRequest _wr) {
                return _wr.isDone;
            } else if (request is UnityWebRequest _uwr) {
                return _uwr.isDone;
            } else if (request is UnifiedHttpRequest _uhr) {
                return _uhr.isDone;
            }

            Debug.LogError("[SocialQueryHelper]: invalid call to IsRequestDone, return default value.");
            return true;
        }

        private void CheckNativeRequest(object request) {
        }

        /// <summary>
        /// Builds rtp.aData from the raw response, on a new thread for a successful query or inline
        /// for an aborted one; complete is set last, and ProcessPendingReplies takes only completed
        /// replies.
        /// </summary>
        private void PrepareReply(string rtpID) {
            if (this._repliesPending == null)
            {
                return;
            }

            if (this._repliesPending.Count == 0)
            {
                return;
            }

            ReplyToProcess rtp;
            // Only the lookup is locked; the reply object is then filled in without the lock.
            lock (this._repliesPending)
            {
                if (!this._repliesPending.TryGetValue(rtpID, out rtp))
                {
                    return;
                }
            }
            if (rtp == null)
            {
                Debug.LogError("[SocialQueryHelper]: reply null in PrepareReply for id " + rtpID);
                return;
            }
            rtp.threadStarted = true;

            // With UseWWW on, an aborted query (wwwIsNull is true) always becomes a timeout
            // dictionary with msgKey "ServerMessage104", whatever caused the abort.
            if (UseWWW && rtp.wwwIsNull) {
                rtp.aData = new Dictionary<string, object>();
                rtp.aData.Add("request_type", rtp.sMethod);
                rtp.aData.Add("timeout", true);
                rtp.aData.Add("msg", "Request timed out");
                rtp.aData.Add("msgKey", "ServerMessage104");
                rtp.aData.Add("connectionError", true);
                rtp.aData.Add("result", 0);
            } else if (UseWWW || (!UseWWW && rtp.responseData != "" && rtp.responseData != null)) {
                if (UseWWW && rtp.wwwHasError) {
                    rtp.aData = new Dictionary<string, object>();
                    rtp.aData.Add("request_type", rtp.sMethod);
                    if (rtp.responseData != null) {
                        var tempLocaseResponse = rtp.responseData.ToLower();
                        // Sorts error text by lower-case substrings: any known network phrase
                        // becomes a ConnectionError, and anything else keeps its text after a
                        // fixed prefix.
                        if (tempLocaseResponse.Contains("bad gateway") ||
                            tempLocaseResponse.Contains("resolve destination host") ||
                            tempLocaseResponse.Contains("resolve host") ||
                            tempLocaseResponse.Contains("offline") ||
                            tempLocaseResponse.Contains("timed out") ||
                            tempLocaseResponse.Contains("no network connection") ||
                            tempLocaseResponse.Contains("connect to host") ||
                            tempLocaseResponse.Contains("no internet connection") ||
                            tempLocaseResponse.Contains("kcferrordomaincfnetwork") ||
                            tempLocaseResponse.Contains("remote_name_could_not_be_resolved") ||
                            tempLocaseResponse.Contains("connect_to_the_remote_server")) {
                            rtp.aData.Add("msg", "No network connection available.");
                            rtp.aData.Add("msgKey", "ConnectionError");
                            rtp.aData.Add("connectionError", true);
                        } else {
                            var prefStr = "WWW error has occurred - ";
                            rtp.aData.Add("msg", prefStr + tempLocaseResponse);
                        }

                    } else {
                        rtp.aData.Add("msg", "Server response was empty");
                    }
                    rtp.aData.Add("result", 0);
                } else {
                    try {
                        // The exact error text GetResponseText gives for a WWW with no error and
                        // no bytes counts as no data.
                        if((string.IsNullOrEmpty(rtp.responseData)) || (rtp.responseData ==" WWW ERROR: null error")) {
                            rtp.aData = null;
                        } else {
                            // A JSON document that is not an object gives null from the as-cast
                            // and falls back to key=value parsing.
                            var outStr = OutputUtilities.CleanUnicode(rtp.responseData);
                            if (!string.IsNullOrEmpty(outStr)) {
                                rtp.aData = new Dictionary<string, object>();
                                rtp.aData = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize(outStr) as Dictionary<string, object>;
                            }
                        }
                    } catch (System.Exception e) {
                        rtp.exception = e;
                        rtp.aData = null;
                    }

                    if (rtp.aData == null) {
                        try {
                            rtp.aData = new Dictionary<string, object>();
                            if (rtp.responseData != null) {
                                // Fallback for url-encoded text: "a=1&b=2" gives {a:"1", b:"2"};
                                // values stay undecoded strings, and parts without exactly one '='
                                // are skipped.
                                string[] lines = rtp.responseData.Trim().Split('&');
                                foreach (string line in lines) {
                                    string[] keyValue = line.Split('=');
                                    if (keyValue.Length == 2) {
                                        // A repeated key throws; the catch records the exception
                                        // and keeps the pairs added so far.
                                        rtp.aData.Add(keyValue[0], keyValue[1]);
                                    }
                                }
                            }
                        } catch (System.Exception e) {
                            rtp.exception = e;
                            Debug.LogError("Exception (url encoding attempt) " + e.Message);
                        }
                    }

                    if (rtp.aData == null) {
                        rtp.aData = new Dictionary<string, object>();
                        rtp.aData.Add("request_type", rtp.sMethod);
                        string errorMsg = "Null result from json decode - raw text: " + (rtp.responseData != null ? rtp.responseData : "null");
                        rtp.aData.Add("msg", errorMsg);
                        rtp.aData.Add("result", 0);
                    } else {
                        // A "request_type" key already in the server JSON is replaced by the
                        // method name.
                        rtp.aData["request_type"] = rtp.sMethod;
                        // A reply without a result is treated as a failure with result 0, so
                        // HandlePendingReply attaches its raw text.
                        if (!rtp.aData.ContainsKey("result")) {
                            rtp.aData.Add("result", 0);
                        }
                    }
                }
            } else {
                rtp.aData = new Dictionary<string, object>();
                rtp.aData.Add("request_type", rtp.sMethod);
                rtp.aData.Add("timeout", true);
                rtp.aData.Add("msg", "No network connection available.");
                rtp.aData.Add("msgKey", "ConnectionError");
                rtp.aData.Add("connectionError", true);
                rtp.aData.Add("result", 0);
            }
            // Last step, so the main thread sees the reply only after aData is complete.
            rtp.complete = true;
        }

        /// <summary>
        /// Releases whichever request type was used; null or an unknown type only logs.
        /// </summary>
        private void DisposeRequest(object request)
        {
            if (request is WWW _www)
            {
                _www.Dispose();
            }
            else if (request is NativeWebRequest _wr)
            {
                _wr.Dispose();
            }
            else if (request is UnityWebRequest _uwr)
            {
                _uwr.Dispose();
            }
            else if (request is UnifiedHttpRequest _uhr)
            {
                _uhr.Dispose();
            } else {
                Debug.LogError("[SocialQueryHelper]: invalid request, return default value.");
            }
        }

        /// <summary>
        /// Native requests are also handed back to the WebPipeClient; callers do this after
        /// Dispose.
        /// </summary>
        private void CloseNativeRequest(object request) {
            if (request is NativeWebRequest _nwr) {
                WebPipeClient.CloseHttpWebRequest(_nwr);
            }
        }

        /// <summary>
        /// Success text is the UTF-8 body with a leading space (" {…}"); a failure or missing body
        /// gives a tagged error such as " WWW ERROR: …" instead of throwing.
        /// </summary>
        private string GetResponseText(object request) {
            if (request is WWW _www) {
                return _www.error != null || _www.bytes == null ? " WWW ERROR: " + (_www.error != null ? _www.error : "null error") : " " + System.Text.Encoding.UTF8.GetString(_www.bytes);
            } else if (request is NativeWebRequest _wr) {
                return _wr.error != null || _wr.bytes == null ? " NWR ERROR: " + (_wr.error != null ? _wr.error : "null error") : " " + System.Text.Encoding.UTF8.GetString(_wr.bytes);
            } else if (request is UnityWebRequest _uwr) {
                return _uwr.error != null || _uwr.downloadHandler.data == null ? " UWR ERROR: " + (_uwr.error != null ? _uwr.error : "null error") : " " + System.Text.Encoding.UTF8.GetString(_uwr.downloadHandler.data);
            } else if (request is UnifiedHttpRequest _uhr) {
                return _uhr.error != null || _uhr.bytes == null ? " UHR ERROR: " + (_uhr.error != null ? _uhr.error : "null error") : " " + System.Text.Encoding.UTF8.GetString(_uhr.bytes);
            }

            Debug.LogError("[SocialQueryHelper]: invalid request, return default value.");
            return string.Empty;
        }

        /// <summary>
        /// Returns null when the request reports no error; a UnityWebRequest error is prefixed with
        /// its result category.
        /// </summary>
        private string GetRequestError(object request) {
            if (request is WWW _www) {
                return _www.error == null ? _www.error : "WWW Error: " + _www.error;
            } else if (request is NativeWebRequest _wr) {
                return _wr.error == null ? _wr.error : "NWR Error: " + _wr.error;
            } else if (request is UnityWebRequest _uwr) {
                if (_uwr.result == UnityWebRequest.Result.ConnectionError) {
                    return "UWR Connection Error: " + _uwr.error;
                } else if (_uwr.result == UnityWebRequest.Result.ProtocolError) {
                    return "UWR ProtocolError: " + _uwr.error;
                } else if (_uwr.result == UnityWebRequest.Result.DataProcessingError) {
                    return "UWR DataProcessingError: " + _uwr.error;
                } else {
                    return _uwr.error;
                }
            } else if (request is UnifiedHttpRequest _uhr) {
                return _uhr.error == null ? _uhr.error : "UHR Error: " + _uhr.error;
            }

            Debug.LogError("[SocialQueryHelper]: invalid request, return default value.");
            return null;
        }

        /// <summary>
        /// Public raw-byte access for every request type, returning null for an unknown one.
        /// </summary>
        public byte[] GetRequestBytes(object request) {
            if (request is WWW _www) {
                return _www.bytes;
            } else if (request is NativeWebRequest _wr) {
                return _wr.bytes;
            } else if (request is UnityWebRequest _uwr) {
                return _uwr.downloadHandler.data;
            } else if (request is UnifiedHttpRequest _uhr) {
                return _uhr.bytes;
            } 

            Debug.LogError("[SocialQueryHelper]: invalid request, return default value.");
            return null;
        }

        /// <summary>
        /// Fills in a UnifiedHttpRequest on a pool thread and sets isDone last, so the polling
        /// coroutine reads bytes and error only after both are set.
        /// </summary>
        private async void SendUnifiedHttpRequestAsync(HttpRequestMessage requestMessage, UnifiedHttpRequest request) {
            request.responsedMessage = await UnifiedHttpClient.SendHttpRequest(requestMessage, 1, 3);

            if (request.responsedMessage == null) {
                request.error = "UnifiedHttpClient returns null response";
            }
            else if (!request.responsedMessage.IsSuccessStatusCode) {
                // A non-success status becomes the status name, e.g. "NotFound" for 404, which
                // GetRequestError then prefixes.
                request.error = request.responsedMessage.StatusCode.ToString();
            }
            else {
                request.bytes = await request.responsedMessage.Content.ReadAsByteArrayAsync();
            }
            request.isDone = true;
        }

        /// <summary>
        /// A transport label used only in log lines.
        /// </summary>
        private string GetCurrentConnection() {
            var connection = UsingNativeRequest ? "Native Web Request" : "Unity WWW";
            connection = UsingUnifiedHttpClient ? "Unified HttpClient" : connection;
            return connection;
        }

        /// <summary>
        /// Callers pass the WWWForm headers as content headers, so Content-Type goes on the body;
        /// postData must be non-null for POST or PUT, since ByteArrayContent throws on null.
        /// </summary>
        private UnifiedHttpRequest SendUnifiedHttpRequest(string url, Dictionary<string, string> requestHeaders, byte[] postData, Dictionary<string, string> contentHeaders, string method) {
            UnifiedHttpRequest request = new UnifiedHttpRequest();
            request.url = url;
            request.postData = postData;

            var requestMessage = new HttpRequestMessage(new HttpMethod(method.ToUpper()), url);
            requestMessage.Headers.Add("Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");
            if (requestHeaders != null) {
                foreach (var kvp in requestHeaders) {
                    requestMessage.Headers.Add(kvp.Key, kvp.Value);
                }
            }

            if (method.ToUpper() == RequestMode_POST || method.ToUpper() == RequestMode_PUT) {
                requestMessage.Content = new System.Net.Http.ByteArrayContent(postData);
                if (contentHeaders != null) {
                    foreach (var kvp in contentHeaders) {
                        requestMessage.Content.Headers.Add(kvp.Key, kvp.Value);
                    }
                }
            }

            // Returns at once; the caller polls isDone on the returned object.
            Task.Factory.StartNew(() => SendUnifiedHttpRequestAsync(requestMessage, request));

            return request; 
        }

        /// <summary>
        /// Adds a User-Agent when the caller gave none: AppVersion "1.2" and DeviceModel "PC=1"
        /// give "CyneRaWebPipe/1.2 (PC1) Windows (…)". DeviceModel and OperatingSystem must be
        /// non-null for the Replace calls.
        /// </summary>
        private object SendNativeRequest(string url, Dictionary<string, string> postHeaders, byte[] postData, string method, int timeout = 20) {
            if (postHeaders == null) {
                postHeaders = new System.Collections.Generic.Dictionary<string, string>();
            }

            if (!postHeaders.ContainsKey("User-Agent"))
            {
                postHeaders.Add("User-Agent", "CyneRaWebPipe/" + this.AppVersion + " (" + this.DeviceModel.Replace("=", "") + ") Windows (" + this.OperatingSystem.Replace("=", "") + ")");
            }

            return WebPipeClient.SendHttpWebRequest(url, postHeaders, postData, timeout, method);
        }

        /// <summary>
        /// Always false, like IsLowMemoryDevice.
        /// </summary>
        public static bool IsVeryLowMemoryDevice() {
            return false;
        }

        public static bool IsLowMemoryDevice() {
            return false;
        }

        /// <summary>
        /// Returns the first lowercase 8-4-4-4-12 hex UID in the URL; upper-case hex doesn't match,
        /// and null comes back with a logged error when there is none.
        /// </summary>
        public static string GetUIDFromURL(string url) {
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(url, @"[0-9a-f]{8}-([0-9a-f]{4}-){3}[0-9a-f]{12}");
            if (m.Success)
                return m.Value;
            Debug.LogError("[SocialQueryHelper]: get UID from URL(" + url + ") failed...");
            return null;
        }
    }
}
