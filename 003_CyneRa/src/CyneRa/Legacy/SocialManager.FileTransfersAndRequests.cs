/*
 * Downloads and uploads files over several interchangeable HTTP backends, tracking each transfer
 * inside a Unity coroutine. A request is held as a plain object that may be a WWW,
 * UnityWebRequest, NativeWebRequest or UnifiedHttpRequest. The static helpers cast it to find its
 * type before reading completion, progress, errors or bytes, so callers poll them each frame
 * instead of awaiting. GetFileCoroutine fetches meshes, design exports and audio, writes them
 * under the asset folders, then updates canvases, the pending shape and design loading.
 * UploadToAzure PUTs a blob and records the outcome in imageUploads, while DownloadCoroutine saves
 * a URL to disk with retries. All running coroutines share the download and upload lists, the
 * progress bar and the _abortMesh flag, and native requests are closed through the web pipe after
 * use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Battlehub.Utils;
using CyneRa;
using CyneRa.Utilities;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace CyneRa.Legacy {
    public partial class SocialManager : MonoBehaviour {
        /// <summary>
        /// Fetches one file as a coroutine and acts on it by kind: meshes (the default) go to the
        /// meshes folder and feed canvases, the importer and the pending shape; designDownload
        /// saves an .stl or .zip export and raises a notification; audioDownload saves an .ogg and
        /// loads it. When canvas is given, uid must be in its missingMeshes list, and the method
        /// settles that entry on success or failure.
        /// </summary>
        public IEnumerator GetFileCoroutine(string uid, string url, string filenameSuffix = "", bool importingMesh = false, bool loadingDesign = false, bool designDownload = false, bool isZip = false, ShapeCanvas canvas = null, GroupNotification groupNotification = null, bool audioDownload = false) {
            string connection = GetCurrentConnection();

            // Relative paths are resolved against the asset root; "http" also covers "https". For
            // example, "meshes/a.msh" becomes m_sAssetRootUrl + "meshes/a.msh".
            if (!url.StartsWith("http") && !url.StartsWith("file")) {
                url = this.m_sAssetRootUrl + url;
            }

            // The importer supplies its own bar. Otherwise a new popup bar is made only when none
            // exists and this is a plain mesh or design load, so concurrent downloads share one
            // bar.
            if (importingMesh)
            {
                this.downloadProgressBar = MeshImporter.Instance.loadingProgressBar;
            }
            else if (this.downloadProgressBar == null &&
                     !designDownload &&
                     !audioDownload &&
                     canvas == null)
            {
                if (loadingDesign)
                {
                    this.downloadProgressBar = PopupManager.CreateUploadProgressBar(ReferenceManagerSplash.Instance.popupsCamera.gameObject,
                        LanguageManager.Instance.GetTextValue("ProgressBarLoadingDesign"), delegate
                        {
                            CancelLoadDesign();
                        }).GetComponent<UploadProgressBar>();
                }
                else
                {
                    this.downloadProgressBar = PopupManager.CreateUploadProgressBar(
                            ReferenceManagerSplash.Instance.popupsCamera.gameObject,
                            LanguageManager.Instance.GetTextValue("ProgressBarAddingShape"),
                            delegate { CancelAddShape(); }).GetComponent<UploadProgressBar>();
                }
            }

            bool wasError = false;

            byte[] responseBytes = null;

            object request = null;

            // When _useWWW is false, request stays null and wasError stays false, and the rest of
            // the method runs on that null request.
            if (_useWWW)
            {
                if (usingNativeRequest)
                {
                    request = SendNativeRequest(url, null, null, "GET");
                }
                else if (usingUnifiedHttpClient && url.StartsWith("http"))
                {
                    HttpRequestMessage requestMessage = new HttpRequestMessage();
                    requestMessage.Method = HttpMethod.Get;
                    requestMessage.RequestUri = new Uri(url);
                    request = SendUnifiedHttpRequest(url, null, null, null, "GET");
                }
                else
                {
                    WWW www = new WWW(url);
                    request = www;
                }
                // The request goes into one of two lists so the completion check below and
                // OnDownloadProgress can count the mesh downloads still running. It is taken out
                // of that list again at the end of this method.
                if (designDownload || audioDownload)
                {
                    _activeFileDownloads.Add(request);
                }
                else
                {
                    _activeMeshDownloads.Add(request);
                }
                // Polls every 0.1 s. Logging out, a set _abortMesh, or a design load that is no
                // longer collecting meshes all stop the request and leave _abortMesh set for the
                // failure path below.
                while (!IsRequestDone(request))
                {
                    if (!HandleSocialEvents.Instance.isLoggedIn)
                    {
                        _abortMesh = true;
                    }
                    if (_abortMesh || (loadingDesign && !DesignManager.Instance.gettingMeshesForDesign))
                    {
                        _abortMesh = true;
                        DisposeRequest(request);
                        break;
                    }
                    OnDownloadProgress(request);
                    CheckNativeRequest(request);
                    yield return new WaitForSeconds(0.1f);
                }
                // GetRequestFailed also treats a finished request with an empty body as a failure.
                if (_abortMesh || GetRequestFailed(request))
                {
                    wasError = true;
                }
            }
            else
            {
                DebugLogUtils.LogErrorRelease("BestHTTP removed");
            }
            bool isDone = false;
            // For a canvas, the batch is done when its last missing mesh arrives: with
            // missingMeshes holding "a" and "b", finishing "a" leaves one, and finishing "b"
            // leaves zero and sets isDone.
            if (canvas != null)
            {
                if (!wasError)
                {
                    if (canvas.missingMeshes.Contains(uid))
                    {
                        canvas.missingMeshes.Remove(uid);
                    }
                    else
                    {
                        Debug.LogError("Design " + canvas.GetDesign().globalUID + " wasn't waiting for mesh " + uid);
                    }
                    if (canvas.missingMeshes.Count == 0)
                    {
                        isDone = true;
                    }
                    DebugLogUtils.LogRelease(connection + " - GetFileCoroutine: Download from " + url +
                                             " remaining meshes is now = " + canvas.missingMeshes.Count);
                }
            }
            else
            {
                DebugLogUtils.LogRelease(connection + " - GetFileCoroutine: Download " + url +
                                         " remaining downloads = " + _activeMeshDownloads.Count);
                // This request is still in _activeMeshDownloads, so a count of 1 means it is the
                // last mesh download running. Design and audio downloads always count as done.
                isDone = (_activeMeshDownloads.Count == 1) || designDownload || audioDownload;
            }
            // The importer's bar is only hidden, because it belongs to the importer. A popup bar
            // is deleted only once nothing else is still using it.
            if (importingMesh)
            {
                this.downloadProgressBar.gameObject.SetActive(false);
            }
            else if (isDone && this.downloadProgressBar != null)
            {
                this.downloadProgressBar.DeleteMe();
            }
            if (_abortMesh || wasError)
            {
                if (_abortMesh)
                {
                    DebugLogUtils.LogRelease(connection + " - GetFileCoroutine: Aborted downloading mesh - isLoggedIn: " +
                                             HandleSocialEvents.Instance.isLoggedIn + " loadingDesign: " +
                                             loadingDesign + " gettingMeshesForDesign: " +
                                             DesignManager.Instance.gettingMeshesForDesign);
                }
                else
                {
                    DebugLogUtils.LogRelease(connection + " - GetFileCoroutine: Failed to get .msh file from " + url);
                }
                // _abortMesh is shared with the other running downloads and is cleared here, once
                // this download has handled the abort.
                _abortMesh = false;
                // Even when the download failed, the last download of a design still finishes the
                // design load, so loading does not hang.
                if (isDone && DesignManager.Instance.gettingMeshesForDesign)
                {
                    if (isImageMaker)
                    {
                        ProductCreator.Instance.FinishLoadingDesign();
                    }
                    else
                    {
                        DesignManager.Instance.FinishLoadingDesign();
                    }
                }
                else if (canvas != null)
                {
                    Debug.LogWarningFormat(connection + " - GetFileCoroutine: failed getting missing mesh file {0} for {1}", uid, canvas.name);
                    // The failed uid moves from missingMeshes to failedMeshDownloads. When no
                    // meshes are still missing, the canvas retries the failed ones.
                    canvas.failedMeshDownloads.Add(uid);
                    canvas.missingMeshes.Remove(uid);
                    if (canvas.missingMeshes.Count == 0)
                    {
                        canvas.RetryFailedMissingMeshes();
                    }
                }
            }
            else
            {
                responseBytes = GetRequestBytes(request);
                if (designDownload || audioDownload)
                {
                    string saveFilename;
                    if (designDownload)
                    {
                        // filenameSuffix is placed after the uid here. For audio it is the whole
                        // path without an extension, so "sounds/x" is saved as "sounds/x.ogg".
                        saveFilename = MakerAssets.PATH_DESIGNS + uid + filenameSuffix + (isZip ? ".zip" : ".stl");
                    }
                    else
                    {
                        saveFilename = filenameSuffix + ".ogg";
                    }
                    string dirPath = Path.GetDirectoryName(saveFilename);
                    if (!Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }
                    // OpenWrite does not truncate, so SetLength(0) empties any existing file
                    // first. Otherwise a shorter download would keep the old file's trailing
                    // bytes.
                    FileStream stream = new FileInfo(saveFilename).OpenWrite();
                    stream.SetLength(0);
                    stream.Flush();
                    stream.Write(responseBytes, 0, responseBytes.Length);
                    stream.Close();

                    if (audioDownload)
                    {
                        // The coroutine waits until the saved .ogg has been loaded as a clip
                        // before it goes on to the request cleanup.
                        yield return StartCoroutine(GetOggAudioClip(uid, filenameSuffix + ".ogg"));
                    }
                    else
                    {
                        DesignInfo design = DesignManager.Instance.GetDesign(uid);
                        // The title comes from the known design, then from the group
                        // notification's param1, and otherwise falls back to "untitled". It
                        // replaces "<arg>" in the localised notification text.
                        string title = "";
                        if (design != null)
                        {
                            title = design.title;
                        }
                        else if (groupNotification != null)
                        {
                            title = groupNotification.param1;
                        }
                        if (title == string.Empty)
                        {
                            title = "untitled";
                        }
                        string notificationJsonKey = isZip ? "NotificationZipReady" : "NotificationStlReady";
                        string notificationType = isZip ? "design_zip_ready" : "design_stl_ready";
                        if (groupNotification != null)
                        {
                            groupNotification.downloading = false;
                            // If the messages panel is open for this group notification, the file
                            // input is shown instead of adding another in-app notification.
                            bool openMessages = NotificationsManager.Instance.MessagesOpenOnGroupNotification(groupNotification);
                            if (openMessages)
                            {
                                StartCoroutine(MakerAssets.Instance.ShowFileInput(FileInputType.Stl, 0));
                            }
                            else
                            {
                                NotificationsManager.Instance.AddInAppNotification(-97, notificationType, "",
                                    LanguageManager.Instance.GetTextValue(notificationJsonKey).Replace("<arg>", title), "",
                                    uid, title, "", "", 0, false, MakerAssets.PATH_DESIGNS + uid + (isZip ? ".zip" : ".stl"));
                            }
                        }
                        else
                        {
                            NotificationsManager.Instance.AddInAppNotification(-97, notificationType, "",
                                LanguageManager.Instance.GetTextValue(notificationJsonKey).Replace("<arg>", title), "",
                                uid, title, "", "", 0, false, MakerAssets.PATH_DESIGNS + uid + (isZip ? ".zip" : ".stl"));
                        }
                    }
                }
                else
                {
                    // The URL must contain uid. The saved name is the URL from the uid onward, so
                    // ".../meshes/abc.msh" with uid "abc" is saved as "abc.msh" in the meshes
                    // folder.
                    string uidString = url.Substring(url.IndexOf(uid));
                    Debug.Log("Saving mesh data with filename " + uidString);
                    FileStream stream = new FileInfo(MakerAssets.PATH_MESHES + uidString).OpenWrite();
                    stream.SetLength(0);
                    stream.Flush();
                    stream.Write(responseBytes, 0, responseBytes.Length);
                    stream.Close();

                    // Loads the base data of a mesh entry that is registered but not yet loaded,
                    // so the importer and shape code below can use it.
                    DataModelMesh meshData = MeshManager.Instance.GetMeshData(uid);
                    if (meshData != null && !meshData.isBaseDataLoaded)
                    {
                        meshData.GetBaseData();
                    }
                    if (MeshImporter.Instance.panel.activeSelf && MeshImporter.Instance.IsWaitingOnMesh(uid) && meshData != null)
                    {
                        MeshImporter.Instance.OnMeshDataReceived();
                    }
                    // The canvas stops waiting only when none of its meshes are still missing and
                    // none have failed. Otherwise it retries the failed ones.
                    if (canvas != null)
                    {
                        canvas.missingMeshes.Remove(uid);
                        if (canvas.missingMeshes.Count == 0)
                        {
                            if (canvas.failedMeshDownloads.Count > 0)
                            {
                                canvas.RetryFailedMissingMeshes();
                            }
                            else
                            {
                                canvas.isWaitingForMissingMeshes = false;
                            }
                        }
                    }
                    // A shape waiting on this mesh is added now: as a capture in voxel designs,
                    // otherwise at the origin and selected. shapeToAdd is then cleared so the
                    // shape is added only once.
                    if (ShapeManager.Instance.shapeToAdd == uid && ShapeManager.Instance.GetDesign() != null)
                    {
                        if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                        {
                            StartCoroutine(World.Instance.AddCapture(meshData));
                        }
                        else
                        {
                            ShapeManager.Instance.AddAndSelectShape(Vector3.zero, uid, true, ShapeManager.Instance.shouldStackOnOtherShapes);
                        }
                        ShapeManager.Instance.shapeToAdd = "";
                    }
                    // In image-maker mode, the design load finishes only for the main canvas or
                    // when no canvas is given. Otherwise it finishes when the editor is waiting.
                    // In both cases gettingMeshesForDesign is reset.
                    if (isDone && DesignManager.Instance.gettingMeshesForDesign)
                    {
                        if (Instance.isImageMaker)
                        {
                            if (canvas == null || canvas == ShapeManager.Instance.canvas)
                            {
                                ProductCreator.Instance.FinishLoadingDesign();
                            }
                        }
                        else if (ShapeManager.Instance.bWaitingToGoToEditor)
                        {
                            DesignManager.Instance.FinishLoadingDesign();
                        }
                        DesignManager.Instance.gettingMeshesForDesign = false;
                    }
                }
            }
            if (_useWWW)
            {
                // With no request object, null entries are pruned from the mesh list. Otherwise
                // the request is closed and taken out of whichever list it joined, which keeps the
                // last-download count above correct.
                if (request == null)
                {
                    _activeMeshDownloads = _activeMeshDownloads.Where(item => item != null).ToList();
                }
                else
                {
                    CloseNativeRequest(request);
                    if (designDownload || audioDownload)
                    {
                        _activeFileDownloads.Remove(request);
                    }
                    else
                    {
                        _activeMeshDownloads.Remove(request);
                    }
                }
            }
            else
            {
                DebugLogUtils.LogErrorRelease("BestHTTP removed");
            }
        }

        /// <summary>
        /// PUTs data as a block blob named blobName to the configured storage container and records
        /// "success" or "fail" in imageUploads[blobName]. Each pass of the loop sets either aborted
        /// or connected, so the upload is attempted once.
        /// </summary>
        private IEnumerator UploadToAzure(string blobName, byte[] data)
        {
            string connection = GetCurrentConnection();
            // The storage token is appended as the query string. Logs print only the part before
            // '?'.
            string Url = "https://" + storageAccount + ".blob.core.windows.net/" + storageContainer + "/" + blobName + "?" + storageToken;
            // China regions use the China cloud blob host instead of the global one.
            if (activeRegion is EnuRegion.China or EnuRegion.ChinaStaging)
            {
                Url = Url.Replace("blob.core.windows.net", "blob.core.chinacloudapi.cn");
            }
            Url = LocalServer.Redirect(Url); // the storage host is reached on this machine
            // These headers are required by the blob service for a block-blob PUT. x-ms-date uses
            // the RFC 1123 format given by "R".
            Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
            requestHeaders.Add("x-ms-version", "2017-04-17");
            requestHeaders.Add("x-ms-date", DateTime.UtcNow.ToString("R"));
            requestHeaders.Add("x-ms-blob-type", "BlockBlob");
            bool connected = false;
            bool aborted = false;
            while (!connected && !aborted)
            {
                object request;
                if (usingNativeRequest)
                {
                    // SendNativeRequest also adds a User-Agent entry to this same dictionary.
                    requestHeaders.Add("Content-Type", "text/plain; charset=UTF-8");
                    request = SendNativeRequest(Url, requestHeaders, data, "PUT");
                }
                else if (usingUnifiedHttpClient)
                {
                    // HttpClient accepts Content-Type only as a content header, so the unified
                    // path passes it separately from the request headers.
                    Dictionary<string, string> contentHeaders = new Dictionary<string, string>();
                    contentHeaders.Add("Content-Type", "text/plain; charset=UTF-8");
                    request = SendUnifiedHttpRequest(Url, requestHeaders, data, contentHeaders, "PUT");
                }
                else
                {
                    // On this path only .jpg and .jpeg blobs get a Content-Type, image/jpeg. The
                    // request is already complete after the yield, so the wait loop below returns
                    // at once.
                    FileInfo fileInfo = new FileInfo(blobName);
                    if (fileInfo.Extension.ToLower() == ".jpg" || fileInfo.Extension.ToLower() == ".jpeg")
                    {
                        requestHeaders.Add("Content-Type", "image/jpeg");
                    }
                    UnityWebRequest uwr = UnityWebRequest.Put(Url, data);
                    foreach (KeyValuePair<string, string> kvp in requestHeaders)
                    {
                        uwr.SetRequestHeader(kvp.Key, kvp.Value);
                    }

                    request = uwr;

                    yield return uwr.SendWebRequest();

                    if (uwr.result is UnityWebRequest.Result.ConnectionError or UnityWebRequest.Result.ProtocolError)
                    {
                        DebugLogUtils.LogRelease(uwr.error);
                    }
                }
                // Waits up to about 20 seconds of frame time, checking once per frame. Setting
                // m_bAbortConnectionTest ends the wait early without counting as a timeout.
                float timer = 0f;
                bool timedOut = false;
                while (!IsRequestDone(request) && !m_bAbortConnectionTest)
                {
                    if (timer > 20f)
                    {
                        timedOut = true;
                        break;
                    }
                    timer += Time.deltaTime;
                    yield return null;
                    CheckNativeRequest(request);
                }
                // Simulated offline mode forces a timeout by chance. Range(0, 101) yields 0 to
                // 100, so a chance of 30 fails for 30 of the 101 values.
                if (this.simulatedOfflineType is SimluatedOfflineType.PerformQueryFails or SimluatedOfflineType.BothFail)
                {
                    if (UnityEngine.Random.Range(0, 101) < simulatedOfflineFailChance)
                    {
                        timedOut = true;
                    }
                }
                if (timedOut || request == null || GetRequestError(request) != null)
                {
                    DebugLogUtils.LogRelease(connection + " - UploadToAzure: Error reply for " + Url.Split('?')[0] + " - " + GetRequestError(request));
                    aborted = true;
                    imageUploads[blobName] = "fail";
                }
                else
                {
                    // A reply without a transport error still counts as a failure if its text
                    // contains "Error". The match is case-sensitive.
                    if (GetResponseText(request).Contains("Error"))
                    {
                        imageUploads[blobName] = "fail";
                    }
                    else
                    {
                        imageUploads[blobName] = "success";
                    }
                    connected = true;
                }
                // Both calls run for every request type, and each one acts only on the types it
                // handles.
                CloseNativeRequest(request);
                DisposeRequest(request);
            }
        }

        /// <summary>
        /// Saves requestUri to filePath. A failed attempt is retried up to retries more times, with
        /// a 1 s pause on the request paths, so at most five attempts are made. On the last failure
        /// the method gives up and may switch the app offline.
        /// </summary>
        public IEnumerator DownloadCoroutine(string requestUri, string filePath) 
        {
            string connection = GetCurrentConnection();
            int connectionAttempts = 0;
            int retries = 3;
            bool connected = false;
            bool aborted = false;
            bool isWebClientDownloadFile = false;
            while (!connected && !aborted)
            {
                bool wroteFileDirectly = false;
                // connectionAttempts counts attempts starting at 1, so "Retry 1" is logged on the
                // second attempt.
                if (++connectionAttempts > 1)
                {
                    DebugLogUtils.LogRelease(DateTime.Now.ToString("HH:mm:ss") + " - Retry " + (connectionAttempts - 1) + " - " + connection + " - DownloadCoroutine " + requestUri);
                }
                object request = null;
                if (usingNativeRequest)
                {
                    request = SendNativeRequest(requestUri, null, null, "GET");
                }
                else if (usingUnifiedHttpClient)
                {
                    // The unified download writes the file itself, so the response bytes are not
                    // written again below.
                    request = DownloadFileUnifiedHttp(requestUri, filePath);
                    wroteFileDirectly = true;
                }
                else
                {
                    // WebClient.DownloadFile blocks until the file is written, so this path never
                    // waits in the polling loop.
                    try
                    {
                        using WebClient wc = new WebClient();
                        wc.DownloadFile(requestUri, filePath);
                    }
                    catch (Exception ex)
                    {
                        DebugLogUtils.LogErrorRelease("Exception in DownloadCoroutine at WebClient.DownloadFile: " + ex.Message);
                        // Attempts 1 to 4 continue the loop, and a fifth failure sets aborted,
                        // which ends it.
                        aborted = connectionAttempts > retries + 1;
                        continue;
                    }
                    // This is reached only when DownloadFile did not throw. A failed attempt is
                    // retried, or aborted after the last try, above.
                    isWebClientDownloadFile = true;
                    wroteFileDirectly = true;
                }
                float timer = 0f;
                bool timedOut = false;
                while (!isWebClientDownloadFile && !IsRequestDone(request) && !m_bAbortConnectionTest)
                {
                    if (timer > 20f)
                    {
                        timedOut = true;
                        break;
                    }
                    timer += Time.deltaTime;
                    yield return null;
                    CheckNativeRequest(request);
                }
                if (!isWebClientDownloadFile)
                {
                    if (timedOut || GetRequestFailed(request))
                    {
                        string error = GetRequestError(request);
                        DebugLogUtils.LogErrorRelease(connection + " - DownloadCoroutine: Error reply for " + requestUri + " - " + error);
                        // Attempts 1 to 4 close the request and try again after a second. Only the
                        // fifth failure reaches the offline check and aborts.
                        if (connectionAttempts <= retries + 1)
                        {
                            yield return new WaitForSeconds(1f);
                            CloseNativeRequest(request);
                            request = null;
                            continue;
                        }
                        if (request != null && error != null)
                        {
                            // Only name-resolution and connect failures in the error text switch
                            // the app into offline state.
                            if (error.Contains("remote_name_could_not_be_resolved") || error.Contains("connect_to_the_remote_server"))
                            {
                                SetOfflineState("DownloadCoroutine", error);
                            }
                        }
                        aborted = true;
                        CloseNativeRequest(request);
                        request = null;
                        continue;
                    }
                }
                if (!wroteFileDirectly)
                {
                    // Only the native path arrives here with bytes to save. A missing body is
                    // logged but still ends the loop as connected.
                    byte[] responseBytes = GetRequestBytes(request);
                    if (responseBytes == null)
                    {
                        DebugLogUtils.LogErrorRelease(connection + " - DownloadCoroutine: No response body for " + requestUri);
                    }
                    else
                    {
                        File.WriteAllBytes(filePath, responseBytes);
                    }
                }
                connected = true;
                CloseNativeRequest(request);
                request = null;
            }
        }

        /// <summary>
        /// Updates the shared bar only for WWW requests. With one mesh download the bar shows its
        /// progress. With several, only the first in the list writes the average, so the bar is set
        /// once per poll round: 0.2 and 0.6 show 0.4.
        /// </summary>
        private void OnDownloadProgress(object request)
        {
            WWW www = request as WWW;
            if (www != null && downloadProgressBar)
            {
                if (_activeMeshDownloads.Count == 1)
                {
                    downloadProgressBar.sliderValue = www.progress;
                }
                else if (_activeMeshDownloads.IndexOf(www) == 0)
                {
                    float progress = 0f;
                    foreach (WWW downloadWWW in _activeMeshDownloads)
                    {
                        progress += downloadWWW.progress;
                    }
                    float avgProgress = progress / _activeMeshDownloads.Count;
                    downloadProgressBar.sliderValue = avgProgress;
                }
            }
        }

        /// <summary>
        /// Counts an upload as running until its request finishes or reports an error, polling
        /// every 0.1 s. index is the list slot the request was just added to.
        /// </summary>
        private IEnumerator HandleUploadProgress(object request, string method) {
            ShowUploadProgressBar();
            numberOfRunningUploads++;
            int index = uploadRequests.Count;
            uploadRequests.Add(request);

            WWW www = request as WWW;
            if (www != null) {
                while (www != null && www.error == null && !www.isDone) {
                    yield return new WaitForSeconds(0.1f);
                }
            } else {
                UnityWebRequest uwr = request as UnityWebRequest;
                if (uwr != null) {
                    while (uwr != null && uwr.error == null && !uwr.isDone) {
                        yield return new WaitForSeconds(0.1f);
                    }
                } else {
                    NativeWebRequest nwr = request as NativeWebRequest;
                    if (nwr != null) {
                        while (nwr != null && nwr.error == null && !nwr.isDone) {
                            yield return new WaitForSeconds(0.1f);
                        }
                    } else {
                        UnifiedHttpRequest uhr = request as UnifiedHttpRequest;
                        if (uhr != null) {
                            while (uhr != null && uhr.error == null && !uhr.isDone) {
                                yield return new WaitForSeconds(0.1f);
                            }
                        }
                    }
                }
            }
            // The slot is set to null instead of removed, so indexes held by other uploads still
            // point to their own entries.
            uploadRequests[index] = null;
            numberOfRunningUploads--;
            yield return null;
        }

        /// <summary>
        /// Returns the isDone flag for whichever request type is passed. Any other object,
        /// including null, is reported as done, so polling loops end instead of spinning.
        /// </summary>
        public static bool IsRequestDone(object request) {
            WWW www = request as WWW;
            if (www != null) {
                return www.isDone;
            }
            NativeWebRequest nwr = request as NativeWebRequest;
            if (nwr != null) {
                return nwr.isDone;
            }
            UnityWebRequest uwr = request as UnityWebRequest;
            if (uwr != null) {
                return uwr.isDone;
            }
            UnifiedHttpRequest uhr = request as UnifiedHttpRequest;
            if (uhr != null) {
                return uhr.isDone;
            }
            DebugLogUtils.LogErrorRelease("Invalid call to IsRequestDone. Returning true");
            return true;
        }

        /// <summary>
        /// Returns the upload fraction for the request's type, or 0 for an unknown object.
        /// </summary>
        public static float GetUploadProgress(object request) {
            WWW www = request as WWW;
            if (www != null) {
                return www.uploadProgress;
            }
            UnityWebRequest uwr = request as UnityWebRequest;
            if (uwr != null) {
                return uwr.uploadProgress;
            }
            NativeWebRequest nwr = request as NativeWebRequest;
            if (nwr != null) {
                return nwr.uploadProgress;
            }
            UnifiedHttpRequest uhr = request as UnifiedHttpRequest;
            if (uhr != null) {
                return uhr.uploadProgress;
            }
            DebugLogUtils.LogErrorRelease("Invalid call to GetUploadProgress. Returning default 0");
            return 0f;
        }

        /// <summary>
        /// Decodes the body as UTF-8 with a leading space. On an error or a missing body it returns
        /// a text naming the type and the error, and it returns "" for an unknown object.
        /// </summary>
        public static string GetResponseText(object request) {
            WWW www = request as WWW;
            if (www != null) {
                if (www.error != null || www.bytes == null) {
                    return " WWW ERROR: " + (www.error != null ? www.error : "null error");
                }
                return " " + Encoding.UTF8.GetString(www.bytes);
            }
            UnityWebRequest uwr = request as UnityWebRequest;
            if (uwr != null) {
                if (uwr.error != null || uwr.downloadHandler.data == null) {
                    return " UWR ERROR: " + (uwr.error != null ? uwr.error : "null error");
                }
                return " " + Encoding.UTF8.GetString(uwr.downloadHandler.data);
            }
            NativeWebRequest nwr = request as NativeWebRequest;
            if (nwr != null) {
                if (nwr.error != null || nwr.bytes == null) {
                    return " NWR ERROR: " + (nwr.error != null ? nwr.error : "null error");
                }
                return " " + Encoding.UTF8.GetString(nwr.bytes);
            }
            UnifiedHttpRequest uhr = request as UnifiedHttpRequest;
            if (uhr != null) {
                if (uhr.error != null || uhr.bytes == null) {
                    return " UHR ERROR: " + (uhr.error != null ? uhr.error : "null error");
                }
                return " " + Encoding.UTF8.GetString(uhr.bytes);
            }
            DebugLogUtils.LogErrorRelease("Invalid call to GetResponseText. Returning empty string");
            return "";
        }

        /// <summary>
        /// For WWW and native requests, a finished request with an error or an empty body counts as
        /// failed, and an unfinished one does not. UnityWebRequest uses its result category. The
        /// unified request uses the HTTP status when it has a response and its error field
        /// otherwise. Unknown objects count as failed.
        /// </summary>
        public static bool GetRequestFailed(object request) {
            WWW www = request as WWW;
            if (www != null) {
                return www.isDone &&
                       (www.error != null || www.bytesDownloaded == 0 || www.bytes == null ||
                        www.bytes.Length == 0);
            }
            UnityWebRequest uwr = request as UnityWebRequest;
            if (uwr != null) {
                return uwr.result is UnityWebRequest.Result.ConnectionError or UnityWebRequest.Result.ProtocolError or UnityWebRequest.Result.DataProcessingError;
            }
            NativeWebRequest nwr = request as NativeWebRequest;
            if (nwr != null) {
                return nwr.isDone && (nwr.error != null || nwr.downloadedBytes == 0 || nwr.bytes == null || nwr.bytes.Length == 0);
            }
            UnifiedHttpRequest uhr = request as UnifiedHttpRequest;
            if (uhr != null) {
                if (uhr.isDone) {
                    if (uhr.responsedMessage != null) {
                        return uhr.responsedMessage.IsSuccessStatusCode == false;
                    }
                    return uhr.error != null;
                }
                return false;
            }
            DebugLogUtils.LogErrorRelease("Invalid call to GetRequestFailed. Returning true");
            return true;
        }

        /// <summary>
        /// Returns null when the request has no error, otherwise the error prefixed with the
        /// request type. For UnityWebRequest the prefix names the result category, and uwr.error is
        /// returned as it is for other results.
        /// </summary>
        public static string GetRequestError(object request) {
            WWW www = request as WWW;
            if (www != null) {
                if (www.error == null) {
                    return www.error;
                }
                return "WWW Error: " + www.error;
            }
            UnityWebRequest uwr = request as UnityWebRequest;
            if (uwr != null) {
                if (uwr.result is UnityWebRequest.Result.ConnectionError) {
                    return "UWR Connection Error: " + uwr.error;
                }
                if (uwr.result is UnityWebRequest.Result.ProtocolError) {
                    return "UWR ProtocolError: " + uwr.error;
                }
                if (uwr.result is UnityWebRequest.Result.DataProcessingError) {
                    return "UWR DataProcessingError: " + uwr.error;
                }
                return uwr.error;
            }
            NativeWebRequest nwr = request as NativeWebRequest;
            if (nwr != null) {
                if (nwr.error == null) {
                    return nwr.error;
                }
                return "NWR Error: " + nwr.error;
            }
            UnifiedHttpRequest uhr = request as UnifiedHttpRequest;
            if (uhr != null) {
                if (uhr.error == null) {
                    return uhr.error;
                }
                return "UHR Error: " + uhr.error;
            }
            DebugLogUtils.LogErrorRelease("Invalid call to GetResponseError. Returning null");
            return null;
        }

        /// <summary>
        /// Returns the raw response body for the request's type, or null for an unknown object.
        /// </summary>
        public static byte[] GetRequestBytes(object request) {
            WWW www = request as WWW;
            if (www != null) {
                return www.bytes;
            }
            UnityWebRequest uwr = request as UnityWebRequest;
            if (uwr != null) {
                return uwr.downloadHandler.data;
            }
            NativeWebRequest nwr = request as NativeWebRequest;
            if (nwr != null) {
                return nwr.bytes;
            }
            UnifiedHttpRequest uhr = request as UnifiedHttpRequest;
            if (uhr != null) {
                return uhr.bytes;
            }
            DebugLogUtils.LogErrorRelease("Invalid call to GetResponseBytes. Returning null");
            return null;
        }

        /// <summary>
        /// Disposes the request through whichever of the four types it matches, and does nothing
        /// for null or other objects.
        /// </summary>
        private static void DisposeRequest(object request) {
            WWW www = request as WWW;
            if (www != null) {
                www.Dispose();
            }
            UnityWebRequest uwr = request as UnityWebRequest;
            if (uwr != null) {
                uwr.Dispose();
            }
            NativeWebRequest nwr = request as NativeWebRequest;
            if (nwr != null) {
                nwr.Dispose();
            }
            UnifiedHttpRequest uhr = request as UnifiedHttpRequest;
            if (uhr != null) {
                uhr.Dispose();
            }
        }

        /// <summary>
        /// Sends through the web pipe, adding a User-Agent unless the caller set one. '=' is
        /// stripped from the device model and OS text. A passed dictionary is modified in place.
        /// </summary>
        public object SendNativeRequest(string url, Dictionary<string, string> postHeaders = null, byte[] postData = null, string method = "GET", int timeout = 20) {
            if (postHeaders == null) {
                postHeaders = new Dictionary<string, string>();
            }
            if (!postHeaders.ContainsKey("User-Agent")) {
                postHeaders.Add("User-Agent", "CyneRaWebPipe/" + appVersion + " (" + deviceModel.ToString().Replace("=", "") + ") Windows (" + operatingSystem.Replace("=", "") + ")");
            }
            return this.webPipe.SendHttpWebRequest(url, postHeaders, postData, timeout, method);
        }

        /// <summary>
        /// Only native requests hold pipe resources, so callers can call this for any request type.
        /// </summary>
        private void CloseNativeRequest(object request) {
            NativeWebRequest nwr = request as NativeWebRequest;
            if (nwr != null) {
                this.webPipe.CloseHttpWebRequest(nwr);
            }
        }

        /// <summary>
        /// Sends a one-line description of the device and platform to the pipe. It does so only
        /// when the native pipe is in use.
        /// </summary>
        private void SetWebpipeDeviceInfo() {
            if (this.webPipe != null && usingNativeRequest) {
                webPipe.SetDeviceInfo("Device type: " + SystemInfo.deviceType.ToString() + " / name: " + SystemInfo.deviceName + " / model: " + deviceModel.ToString() + " / operating system: " + SystemInfo.operatingSystem + " / Application.platform: " + Application.platform.ToString());
            }
        }

        private void StartNetworking() {
            if (usingNativeRequest) {
                StartCoroutine(this.webPipe.StartServer());
            }
        }

        /// <summary>
        /// Resets the pipe only when it asks for a reset and shutdown has not begun, then clears
        /// the request so the reset runs once.
        /// </summary>
        private void RestartNetworking() {
            if (usingNativeRequest && this.webPipe.needReset && !this.waitingForExit) {
                this.webPipe.ResetPipe();
                this.webPipe.needReset = false;
            }
        }

        /// <summary>
        /// Setting waitingForExit stops RestartNetworking from resetting the pipe after it has been
        /// closed.
        /// </summary>
        public void ShutDownNetworking() {
            if (usingNativeRequest && this.webPipe != null) {
                this.webPipe.Close();
            }
            this.waitingForExit = true;
        }

        private void CheckNativeRequest(object request) {
        }

        /// <summary>
        /// Builds the HttpRequestMessage and starts sending it on a task-pool task, returning a
        /// handle at once. Callers poll isDone on the handle instead of awaiting. A body is
        /// attached only for POST and PUT, matched case-insensitively.
        /// </summary>
        public static UnifiedHttpRequest SendUnifiedHttpRequest(string url, Dictionary<string, string> requestHeaders = null, byte[] postData = null, Dictionary<string, string> contentHeaders = null, string method = "GET") {
            var unifiedRequest = new UnifiedHttpRequest();
            unifiedRequest.url = url;
            unifiedRequest.postData = postData;
            HttpRequestMessage requestMessage = new HttpRequestMessage(new HttpMethod(method.ToUpper()), url);
            requestMessage.Headers.Add("Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");
            if (requestHeaders != null) {
                foreach (var item in requestHeaders) {
                    requestMessage.Headers.Add(item.Key, item.Value);
                }
            }
            if (method.ToUpper() == "POST" || method.ToUpper() == "PUT") {
                // For POST and PUT, content headers such as Content-Type go on the body.
                // HttpClient does not accept them among the request headers.
                requestMessage.Content = new ByteArrayContent(postData);
                if (contentHeaders != null) {
                    foreach (var item in contentHeaders) {
                        requestMessage.Content.Headers.Add(item.Key, item.Value);
                    }
                }
            }
            Task.Factory.StartNew(() => SendUnifiedHttpRequestAsync(requestMessage, unifiedRequest));
            return unifiedRequest;
        }

        /// <summary>
        /// Fills the handle from the response: a null response or a non-success status sets error
        /// to a message or the status name, such as "NotFound", and otherwise the body becomes
        /// bytes. isDone is set last, so pollers see the other fields already filled.
        /// </summary>
        public async static void SendUnifiedHttpRequestAsync(HttpRequestMessage requestMessage, UnifiedHttpRequest request) {
            request.responsedMessage = await UnifiedHttpClient.SendHttpRequest(requestMessage);
            if (request.responsedMessage == null) {
                request.error = "UnifiedHttpClient returns null response";
            } else if (request.responsedMessage.IsSuccessStatusCode == false) {
                request.error = request.responsedMessage.StatusCode.ToString();
            } else {
                request.bytes = await request.responsedMessage.Content.ReadAsByteArrayAsync();
            }
            request.isDone = true;
        }

        /// <summary>
        /// Starts writing requestUri to filePath on a task-pool task and returns a handle that
        /// DownloadCoroutine polls like any other request.
        /// </summary>
        public static UnifiedHttpRequest DownloadFileUnifiedHttp(string requestUri, string filePath) {
            var unifiedRequest = new UnifiedHttpRequest();
            Task.Factory.StartNew(() => DownloadFileUnifiedHttpAsync(requestUri, filePath, unifiedRequest));
            return unifiedRequest;
        }
    }
}
