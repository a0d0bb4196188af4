/*
 * Sends the design, comment and print-queue calls of this partial SocialManager to the service and
 * loads the pictures that go with designs, meshes and users. Each request method fills a WWWForm
 * with the username, a password field, a token and its own fields, names the call in a "method"
 * field, and starts the PerformQuery coroutine with the same name as its purpose. The texture
 * coroutines start LoadTexturePerformQuery, then read the result from the shared
 * m_dRequestedTextures map under the requested location and remove it again. They then hand the
 * texture to whichever design, mesh, hero, gallery item or UI widget still wants it.
 * GetUserPicture keeps a disk cache in MakerAssets.PATH_DESIGNS, and it uses _fetchingPictureUrls
 * and _fetchingTimeouts to avoid fetching the same comment picture twice at once.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Resources;
using CyneRa.Legacy.OldPlanet;
using CyneRa.Utilities;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

namespace CyneRa.Legacy
{
    public partial class SocialManager : MonoBehaviour
    {
        /// <summary>
        /// Asks the service to export a design as STL and deliver it to sEmail; the reply is routed
        /// to pReceiver under the purpose "ExportDesignToSTL".
        /// </summary>
        public void ExportDesignToSTL(string sDesignID, string sEmail, bool viaNotification, GameObject pReceiver)
        {
            string sToken = GetToken(false);
            // Here the password field carries the session token as it is, whereas DeleteLevel,
            // LikeDesign and similar calls send a hash built from the token and the session token.
            string sHashedToken = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sHashedToken);
            form.AddField("token", sToken);

            // user_id is added only for a logged-in user, so an anonymous call still goes out with
            // just username, password and token.
            if (m_bIsLoggedIn)
            {
                form.AddField("user_id", m_nUserID);
            }
            form.AddField("DesignUID", sDesignID);
            form.AddField("ReceiverEmail", sEmail);
            // The flag is sent as 1 only when true; when false the field is left out entirely
            // rather than sent as 0.
            if (viaNotification)
            {
                form.AddField("viaNotification", 1);
            }

            form.AddField("method", "ExportDesignToSTL");
            // This call passes 60f where the other calls use the default, and three retries,
            // presumably because an export may take longer than the other queries to answer.
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "ExportDesignToSTL", pReceiver, 60f, retries: 3));
        }

        /// <summary>
        /// Requests the delivery price for a country; unlike most calls here it never sends
        /// user_id, even when logged in.
        /// </summary>
        public void GetDeliveryPrice(string sCountry, GameObject pReceiver)
        {
            string sToken = GetToken(false);
            string sHashedToken = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sHashedToken);
            form.AddField("token", sToken);

            form.AddField("country", sCountry);

            form.AddField("method", "GetDeliveryPrice");
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetDeliveryPrice", pReceiver, retries: 3));
        }

        /// <summary>
        /// Queues a design for printing together with the print checks done on the client: a score,
        /// a count of floating shapes, whether the model is cut off, its bounding size and its
        /// volume.
        /// </summary>
        public void AddDesignToPrintQueue(string designUID, int printScore, int floatingShapes, bool isCutOff, Vector3 bounds, float volume, GameObject pReceiver)
        {
            string sToken = GetToken(false);
            string sHashedToken = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sHashedToken);
            form.AddField("token", sToken);

            form.AddField("DesignUID", designUID);

            form.AddField("printScore", printScore);
            form.AddField("floatingShapes", floatingShapes);
            // Bounds and volume are sent as text in the invariant culture, so the decimal
            // separator is always a point.
            form.AddField("isCutOff", isCutOff.ToString());
            form.AddField("x", bounds.x.ToString(CultureInfo.InvariantCulture));
            form.AddField("y", bounds.y.ToString(CultureInfo.InvariantCulture));
            form.AddField("z", bounds.z.ToString(CultureInfo.InvariantCulture));
            form.AddField("volume", volume.ToString(CultureInfo.InvariantCulture));

            form.AddField("method", "AddDesignToPrintQueue");
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "AddDesignToPrintQueue", pReceiver, retries: 3));
        }

        /// <summary>
        /// Counterpart of AddDesignToPrintQueue; only the design UID identifies the entry to
        /// remove, with three retries like the queue-add call.
        /// </summary>
        public void RemoveDesignFromPrintQueue(string designUID, GameObject pReceiver)
        {
            string sToken = GetToken(false);
            string sHashedToken = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sHashedToken);
            form.AddField("token", sToken);

            form.AddField("DesignUID", designUID);

            form.AddField("method", "RemoveDesignFromPrintQueue");
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "RemoveDesignFromPrintQueue", pReceiver, retries: 3));
        }

        /// <summary>
        /// Non-coroutine entry point so callers that cannot yield can start LoadTextureWWW with the
        /// same arguments; pReceiver and filePath are passed on but no completion is reported back.
        /// </summary>
        public void ResumeLoadTextureWWW(string sLocation, string sTextureId, string sDesignId, bool bIsLoadPanelTexture, bool bIsThumbnailTexture, bool bIsPhoto,
            GameObject pReceiver, string filePath)
        {
            StartCoroutine(LoadTextureWWW(sLocation, sTextureId, sDesignId, bIsLoadPanelTexture, bIsThumbnailTexture, bIsPhoto, pReceiver, filePath));
        }

        /// <summary>
        /// Loads a design texture or gallery photo and, for photos of the currently selected
        /// design, pushes it into that design's gallery; other textures are only named and their
        /// temp file removed.
        /// </summary>
        public IEnumerator LoadTextureWWW(string sLocation, string sTextureId, string sDesignId, bool bIsLoadPanelTexture, bool bIsThumbnailTexture, bool bIsPhoto,
            GameObject pReceiver = null, string filePath = "")
        {
            // Blocks this coroutine until the loader has finished and stored its result for
            // sLocation in m_dRequestedTextures.
            yield return StartCoroutine(LoadTexturePerformQuery(sLocation, filePath, 2, false, ""));

            // The entry is removed right after it is read so the shared map does not keep the
            // texture, and so a later request for the same location starts from an empty slot.
            Texture2D tex = m_dRequestedTextures[sLocation];
            m_dRequestedTextures.Remove(sLocation);

            if (tex != null)
            {
                tex.name = "LoadTextureWWW designid: " + sDesignId + (bIsPhoto ? " photoId: " : " textureId: ") + sTextureId + " - " + sLocation + " size: " + tex.width + "x" + tex.height;

                // A photo is only applied when the selected design is still the one it was
                // requested for; if the user has moved on, the texture is named but not stored
                // anywhere here.
                if (bIsPhoto)
                {
                    DesignInfo design = DesignManager.Instance.selectedDesign;
                    if (design != null && design.globalUID == sDesignId)
                    {
                        // For photos sTextureId must be a decimal integer, since int.Parse throws
                        // on anything else; for "3" the gallery entry 3 is refreshed.
                        design.RefreshGalleryItem(int.Parse(sTextureId), tex, bIsThumbnailTexture);
                    }
                }

                // With the non-WWW path the image arrives through a temp file at filePath, which
                // is deleted once the texture is built; an empty filePath skips the delete.
                if (!_useWWW && filePath != "")
                {
                    File.Delete(filePath);
                }
            }

            yield return null;
        }

        /// <summary>
        /// Loads the picture of a mesh and delivers it to a UI texture, a wrap object, the mesh
        /// data and, for hero parts, the hero's renderer.
        /// </summary>
        public IEnumerator LoadMeshTextureWWW(string sLocation, string sMeshUID, UITexture uiTexture, bool shapeExplorer = false, Hero hero = null, WrapObject wrapObject = null)
        {
            yield return StartCoroutine(LoadTexturePerformQuery(sLocation, "", 2, false, ""));
            Texture2D tex = m_dRequestedTextures[sLocation];
            m_dRequestedTextures.Remove(sLocation);

            if (tex != null)
            {
                tex.name = sMeshUID;
                var data = MeshManager.Instance.GetMeshData(sMeshUID);

                if (uiTexture)
                {
                    // In the shape explorer a texture is skipped only when the mesh is known and
                    // is no longer the selected one, so a late reply cannot overwrite the selected
                    // mesh's picture; outside the explorer it is always assigned.
                    if (!(data != null
                        && shapeExplorer && sMeshUID != ShapeExplorer.Instance.SelectedMeshId))
                    {
                        uiTexture.mainTexture = tex;
                    }
                }
                else if (wrapObject != null)
                {
                    // wrapObject is used only when no uiTexture was given; with both, only the UI
                    // texture gets the image.
                    wrapObject.ImageReceived(sMeshUID, tex);
                }

                if (data != null)
                {
                     // The two flags tell the mesh data whether this URL was its main picture or
                     // its extra texture; a URL matching neither passes false, false.
                     data.SetTexture(tex, sLocation == data.pictureUrl, sLocation == data.extraTextureUrl);
                }

                // Only the main picture clears the running flag, so a finished extra-texture load
                // does not mark the main request as done.
                if (data != null && sLocation == data.pictureUrl)
                {
                    data.isTextureRequestRunning = false;
                }

                if (hero != null && data != null)
                {
                    // The hero's part is looked up in the HeroCostume slot, and the texture is
                    // applied only if that part still shows the mesh this picture belongs to.
                    HeroPart heroPart = HeroEditor.Instance.GetPartParentTransform(DataModel.MeshType.HeroCostume, hero).GetComponent<HeroPart>();
                    if (heroPart != null && heroPart.meshUid == data.uniqueID)
                    {
                        hero.RemoveLoadingIndicator(DataModel.MeshType.HeroCostume);
                        // The loading key is built from the mesh type name: HeroRightHand gives
                        // "hand", otherwise the first four characters are dropped and the rest
                        // lowercased, so HeroCostume gives "costume" and the removed key is
                        // "costume" plus the UID.
                        string partFileName = data.meshType == DataModel.MeshType.HeroRightHand ? "hand" : data.meshType.ToString().Substring(4).ToLower();
                        HeroEditor.Instance.loadingParts.Remove(partFileName + data.uniqueID);

                        // The true argument lets GetComponentInChildren find the renderer even on
                        // an inactive child.
                        hero.GetComponentInChildren<Renderer>(true).material.mainTexture = tex;

                        hero.PartLoaded(data.uniqueID);

                        // Only a costume on the editor hero reports back to the hero editor; other
                        // heroes just get PartLoaded.
                        if (data.meshType == DataModel.MeshType.HeroCostume && hero == ReferenceManagerSplash.Instance.editorHero)
                        {
                            HeroEditor.Instance.OnCostumeLoaded(true);
                        }
                    }
                }
            }
            else if (hero != null)
            {
                // When no texture came back the hero is still told the part is loaded, so it does
                // not wait on it indefinitely.
                hero.PartLoaded(sMeshUID);
            }
        }

        /// <summary>
        /// Callback for an HttpWebRequest started with a RequestWithImage as its state; it stores
        /// JPEG replies for later pick-up through tempImages and runs on whatever thread completes
        /// the request.
        /// </summary>
        public void GetTextureHttpWebRequestResponse(System.IAsyncResult result)
        {
            RequestWithImage rwi = (RequestWithImage)result.AsyncState;
            HttpWebResponse resp = rwi.request.EndGetResponse(result) as HttpWebResponse;
            // Only a content type of exactly "image/jpeg" is handled; any other reply is dropped
            // and nothing is added to tempImages.
            if (resp.ContentType == "image/jpeg")
            {
                byte[] data;
                using (Stream stream = resp.GetResponseStream())
                {
                    using (BinaryReader br = new BinaryReader(stream))
                    {
                        // At most 500000 bytes are read, so a longer image ends up truncated in
                        // data.
                        data = br.ReadBytes(500000);
                        br.Close();
                    }
                    stream.Close();
                    resp.Close();
                }

                // Picture purposes go to a temp JPEG file whose path is stored on the request;
                // grid icons keep their bytes in memory instead.
                if (rwi.purpose == "GetCoverPicture" || rwi.purpose == "LoadTextureWWW" || rwi.purpose == "GetUserPicture")
                {
                    // The suffix encodes the purpose: for globalUID "abc", GetCoverPicture writes
                    // "abc_cp.jpg", GetUserPicture "abc_up.jpg" and LoadTextureWWW "abc_lt.jpg"
                    // under PATH_TEMP_IMAGES.
                    string savePath = MakerAssets.PATH_TEMP_IMAGES + rwi.canvasInfo.globalUID + (rwi.purpose == "GetCoverPicture" ? "_cp" : rwi.purpose == "GetUserPicture" ? "_up" : "_lt") + ".jpg";
                    rwi.completePath = savePath;
                    // FileMode.Create replaces an earlier file of the same name, so a repeated
                    // request for the same design and purpose overwrites it.
                    FileStream fs = new FileStream(savePath, FileMode.Create);
                    BinaryWriter bw = new BinaryWriter(fs);
                    try
                    {
                        bw.Write(data);
                    }
                    finally
                    {
                        fs.Close();
                        bw.Close();
                    }
                    // The request is queued only after the file is written, so whoever drains
                    // tempImages can read completePath at once.
                    tempImages.Add(rwi);
                }
                else if (rwi.purpose == "GetGridIcon")
                {
                    // Any other purpose that is not listed is discarded after the bytes are read.
                    rwi.data = data;
                    tempImages.Add(rwi);
                }
            }
        }

        /// <summary>
        /// Loads a design's thumbnail or full snapshot, stores it on the DesignInfo and refreshes
        /// whichever gallery or browser item is waiting for it, freeing textures again when nothing
        /// shows them.
        /// </summary>
        public IEnumerator GetCoverPicture(DesignInfo canvasInfo, bool bIsThumbnail, bool bSaveDesign, GameObject pReceiver, string filePath = "", int indexInGallery = -1)
        {
            // bIsThumbnail picks which URL is fetched and, later, which texture field on
            // canvasInfo receives the result.
            string sLocation = bIsThumbnail ? canvasInfo.thumbnailUrl : canvasInfo.snapshotUrl;

            string uid = "";
            bool usingPVR = false;

            // A design without an image URL ends here: the open detail view shows its "tap me"
            // state, or a browser item is told to stop waiting.
            if (sLocation == string.Empty)
            {
                if (pReceiver && pReceiver == SelectedGalleryItem.Instance.gameObject)
                {
                    if (DesignManager.Instance.selectedDesign != null && DesignManager.Instance.selectedDesign.globalUID == canvasInfo.globalUID)
                    {
                        SelectedGalleryItem.Instance.designImage.mainTexture = null;
                        SelectedGalleryItem.Instance.tapMe.SetActive(true);
                    }
                }
                else
                {
                    BrowserItemClick browserItemClick = pReceiver.GetComponent<BrowserItemClick>();
                    if (browserItemClick != null)
                    {
                        // A browser item is only notified when its realIndex still equals
                        // indexInGallery, so a result meant for another index is not delivered to
                        // it.
                        if (browserItemClick.realIndex == indexInGallery)
                        {
                            browserItemClick.OnImageReceived();
                        }
                    }
                }
                yield break;
            }

            if (!usingPVR)
            {
                // Waits until the loader has placed a texture (or null) for sLocation in
                // m_dRequestedTextures.
                yield return StartCoroutine(LoadTexturePerformQuery(sLocation, filePath, 2, false, uid));
            }

            // Read and removed at once, as in LoadTextureWWW, so the shared map never keeps the
            // texture.
            Texture2D tex = m_dRequestedTextures[sLocation];
            m_dRequestedTextures.Remove(sLocation);

            if (tex != null)
            {
                if (bIsThumbnail)
                {
                    // The previous texture is destroyed before being replaced, since dropping the
                    // reference alone would leave the old Texture2D in memory.
                    if (canvasInfo.snapshotThumbnail != null)
                    {
                        Destroy(canvasInfo.snapshotThumbnail);
                    }
                    canvasInfo.snapshotThumbnail = tex;
                    canvasInfo.snapshotThumbnail.name = (usingPVR ? "pvr" : "jpg") + " thumb - www " + canvasInfo.thumbnailUrl + " size: " + tex.width + "x" + tex.height;
                }
                else
                {
                    if (canvasInfo.snapshotTexture != null)
                    {
                        Destroy(canvasInfo.snapshotTexture);
                    }
                    canvasInfo.snapshotTexture = tex;
                    canvasInfo.snapshotTexture.name = (usingPVR ? "pvr" : "jpg") + " full - www " + canvasInfo.snapshotUrl + " size: " + tex.width + "x" + tex.height;
                }

                // The images are saved only after the new texture is stored, so SaveImages sees
                // this result.
                if (bSaveDesign)
                {
                    canvasInfo.SaveImages();
                }

                // If the detail view is open on this design it is refreshed; otherwise, when no
                // game panel shows it and the receiver is not a Uniflow object, the full texture
                // is released again.
                if (SelectedGalleryItem.Instance.gameObject.activeSelf && DesignManager.Instance.selectedDesign != null &&
                    DesignManager.Instance.selectedDesign.globalUID == canvasInfo.globalUID)
                {
                    SelectedGalleryItem.Instance.RefreshDesignImage(true);
                }
                else if ((GameBrowser.Instance.selectedGamePanel.activeSelf == false || GameBrowser.Instance.GetSelectedGameDesignUID() != canvasInfo.globalUID)
                    && (pReceiver && !pReceiver.name.Contains("Uniflow")))
                {
                    SelectedGalleryItem.Instance.HideLoadingIndicator();

                    if (!bIsThumbnail && canvasInfo.snapshotTexture != null) //in the background, we only request the thumbnail, so in that case we don't save in memory the full texture (unless the user navigates to the image via the back button, etc.)
                    {
                        Destroy(canvasInfo.snapshotTexture);
                        canvasInfo.snapshotTexture = null;
                    }
                }
            }
            else if (pReceiver == SelectedGalleryItem.Instance.gameObject && DesignManager.Instance.selectedDesign != null &&
                    DesignManager.Instance.selectedDesign.globalUID == canvasInfo.globalUID)
            {
                SelectedGalleryItem.Instance.tapMe.SetActive(true);
            }

            // receiverFound records whether anything visible took the image; if not, the textures
            // may be freed below.
            bool receiverFound = false;

            if (pReceiver && pReceiver.activeInHierarchy)
            {
                if (pReceiver == SelectedGalleryItem.Instance.gameObject && DesignManager.Instance.selectedGalleryItemRoot.activeSelf)
                {
                    if (DesignManager.Instance.selectedDesign != null && DesignManager.Instance.selectedDesign.globalUID == canvasInfo.globalUID)
                    {
                        // The thumbnail counts as an image too, so the view refreshes in image
                        // mode when either texture exists.
                        Texture2D thumbToUse = canvasInfo.GetThumbnailSnapshot();

                        SelectedGalleryItem.Instance.RefreshDesignImage(canvasInfo.snapshotTexture != null || thumbToUse != null);
                        receiverFound = true;
                    }
                }
                else if (pReceiver && pReceiver.GetComponent<ButtonContainer>() != null)
                {
                    // A ButtonContainer receiver shows the image directly: its spinner is hidden
                    // and the icon gets the texture, even when tex is null.
                    pReceiver.GetComponent<ButtonContainer>().loading.SetActive(false);
                    pReceiver.GetComponent<ButtonContainer>().iconImage.texture = tex;
                    pReceiver.GetComponent<ButtonContainer>().iconImage.enabled = true;
                    receiverFound = true;
                }
                else
                {
                    // indexInGallery of -1 means the caller does not track a list index, so any
                    // active receiver counts as found.
                    if (indexInGallery == -1)
                    {
                        receiverFound = true;
                    }
                    else
                    {
                        BrowserItemClick browserItemClick = pReceiver.GetComponent<BrowserItemClick>();
                        if (browserItemClick != null)
                        {
                            if (browserItemClick.realIndex == indexInGallery)
                            {
                                receiverFound = true;
                            }
                        }
                    }
                    if (receiverFound)
                    {
                        // SendMessage with DontRequireReceiver lets receivers without an
                        // OnImageReceived method be passed without error.
                        pReceiver.SendMessage("OnImageReceived", SendMessageOptions.DontRequireReceiver);
                    }
                }
            }

            // With no receiver found and the device low on memory, the design's textures are
            // destroyed and the image will need to be fetched again when shown.
            if (!receiverFound)
            {
                //No receiver found == designlist most likely => if we're low on memory we don't want to store this texture on memory since we don't display this texture at the moment
                if (PerfManager.Instance != null && PerfManager.Instance.IsInLowMemoryState())
                {
                    canvasInfo.DestroyTextures(false);
                }
            }
        }

        /// <summary>
        /// Loads a user's picture from the disk cache or the network, writes network results to the
        /// cache, and delivers it through onComplete or to the widget that targetTex identifies.
        /// </summary>
        public IEnumerator GetUserPicture(string sPictureUrl, UITexture targetTex, bool isComment = false, GameObject loadingIndicator = null, string minCacheDate = null, UnityAction<Texture> onComplete = null)
        {
            // A comment picture already being fetched is skipped until its five-second timeout
            // passes; after that a new call proceeds and refreshes the timeout. URLs shorter than
            // 40 characters return before anything is registered.
            if ((isComment && _fetchingPictureUrls.Contains(sPictureUrl) && _fetchingTimeouts[sPictureUrl] > Time.time) || sPictureUrl.Length < 40)
            {
                yield break;
            }

            // Comment fetches are registered so parallel comment rows with the same author do not
            // each start a download.
            if (isComment)
            {
                if (!_fetchingPictureUrls.Contains(sPictureUrl))
                {
                    _fetchingPictureUrls.Add(sPictureUrl);
                    _fetchingTimeouts.Add(sPictureUrl, Time.time + 5f);
                }
                else
                {
                    _fetchingTimeouts[sPictureUrl] = Time.time + 5f;
                }
            }

            // A 4x4 placeholder; LoadImage resizes it to the decoded image, and the size stays 4x4
            // if nothing loads.
            Texture2D tex = new Texture2D(4, 4);
            bool connected = false;
            bool cached = false;

            // The cache path may not be set yet at startup, so the coroutine waits frame by frame
            // until it is.
            while (string.IsNullOrEmpty(MakerAssets.PATH_DESIGNS))
            {
                yield return null;
            }
            // The cache file is named after the UID taken from the URL; when that is null there is
            // no cache lookup.
            var heroUid = Instance.GetUIDFromURL(sPictureUrl);
            FileInfo cachedFileInfo = null;
            var filePath = MakerAssets.PATH_DESIGNS + heroUid + ".png";
            if (heroUid != null)
            {
                cachedFileInfo = new FileInfo(filePath);
            }
            // A .png is tried first and a .jpg with the same name second; only the .png name is
            // ever written below.
            if (cachedFileInfo != null && !cachedFileInfo.Exists)
            {
                cachedFileInfo = new FileInfo(filePath.Replace(".png", ".jpg"));
            }
            if (cachedFileInfo != null && cachedFileInfo.Exists)
            {
                cached = true;
                // Damn date formats
                if (minCacheDate != null && minCacheDate != string.Empty)
                {
                    DateTime cacheDate;
                    // minCacheDate is read as UTC and turned into local time to match
                    // LastWriteTime; if it cannot be parsed, the current time is used, so only a
                    // file written in the last 20 seconds stays valid.
                    if (DateTime.TryParse(minCacheDate, out cacheDate))
                        cacheDate = DateTime.SpecifyKind(cacheDate, System.DateTimeKind.Utc).ToLocalTime();
                    else
                        cacheDate = DateTime.Now;


                    // The cache is stale when the file is more than 20 seconds older than
                    // minCacheDate: for minCacheDate 12:00:30 and a file written 12:00:00, diff is
                    // 30 s and the picture is fetched again.
                    TimeSpan diff = (cacheDate - cachedFileInfo.LastWriteTime);
                    if (diff.TotalSeconds > 20)
                        cached = false;
                }
                if (cached)
                {
                    // The whole file is read into memory in one call and decoded into the
                    // placeholder texture.
                    FileStream cachedData = cachedFileInfo.OpenRead();
                    byte[] data = new byte[cachedFileInfo.Length];
                    cachedData.Read(data, 0, (int)cachedFileInfo.Length);
                    cachedData.Close();
                    tex.LoadImage(data);
                }
            }
            if (!cached)
            {
                // Relative paths are resolved against the asset root; URLs starting with "http" or
                // "file" are used as they are.
                if (!sPictureUrl.StartsWith("http") && !sPictureUrl.StartsWith("file"))
                {
                    sPictureUrl = m_sAssetRootUrl + sPictureUrl;
                }

                // When _useWWW is false no request is made; only an error is logged and the
                // picture stays unloaded.
                if (_useWWW)
                {
                    object request;
                    // A native request is polled in the loop below; a WWW is awaited by the yield,
                    // so it is usually done before the loop starts.
                    if (usingNativeRequest)
                    {
                        request = SendNativeRequest(sPictureUrl);
                    }
                    else
                    {
                        WWW www = new WWW(sPictureUrl);
                        request = www;
                        yield return www;
                    }

                    float timer = 0;
                    bool timedOut = false;

                    // Polls once per frame until the request completes, the connection test is
                    // aborted, or about 10 seconds of frame time have passed.
                    while (!IsRequestDone(request) && !m_bAbortConnectionTest)
                    {
                        if (timer > 10)
                        {
                            timedOut = true;
                            break;
                        }

                        timer += Time.deltaTime;
                        yield return null;
                        CheckNativeRequest(request);
                    }

                    // A timeout or failure only logs; connected stays false, so nothing is cached
                    // or delivered.
                    if (timedOut || GetRequestFailed(request))
                    {
                        DebugLogUtils.LogErrorRelease("GetUserPictureReply ERROR: " + GetRequestError(request));
                    }
                    else
                    {
                        tex.LoadImage(GetRequestBytes(request));
                        connected = true;
                    }
                    // The request is closed on both paths so native resources are released after
                    // success or error.
                    CloseNativeRequest(request);
                }
                else
                {
                    DebugLogUtils.LogErrorRelease("BestHTTP removed");
                }
            }

            // Delivery happens for both cached and downloaded pictures; with neither, only the
            // comment registration is cleared.
            if (connected || cached)
            {
                tex.name = "GetUserPicture (www) " + sPictureUrl + " size: " + tex.width + "x" + tex.height;
                if (loadingIndicator)
                {
                    loadingIndicator.SetActive(false);
                }

                // Only downloaded pictures are written back, always as PNG, so the next call finds
                // them in the cache.
                if (tex && !cached) // Remote pic
                {
                    FileStream fs = new FileInfo(MakerAssets.PATH_DESIGNS + heroUid + ".png").OpenWrite();
                    var png = tex.EncodeToPNG();
                    // OpenWrite does not truncate an existing file, so the length is reset first
                    // to avoid leftover bytes after a shorter PNG.
                    fs.SetLength(0);
                    fs.Flush();
                    fs.Write(png, 0, png.Length);
                    fs.Close();
                }
                
                // A callback takes priority: when onComplete is given, targetTex is not updated
                // here.
                if (onComplete != null)
                {
                    onComplete(tex);
                }
                else if (targetTex != null && tex)
                {
                    if (targetTex == UserSettings.Instance.heroTexture)
                    {
                        UserSettings.Instance.heroTexture.mainTexture = tex;
                    }
                    // The author picture is applied only if the detail view is still open on a
                    // design whose author URL is part of this URL.
                    if (targetTex == SelectedGalleryItem.Instance.authorPicture)
                    {
                        if (DesignManager.Instance.selectedGalleryItemRoot != null && DesignManager.Instance.selectedGalleryItemRoot.activeSelf &&
                            sPictureUrl != null && DesignManager.Instance.selectedDesign != null && DesignManager.Instance.selectedDesign.authorPictureUrl != null &&
                            sPictureUrl.Contains(DesignManager.Instance.selectedDesign.authorPictureUrl))
                        {
                            SelectedGalleryItem.Instance.authorPictureLoadingIndicator.SetActive(false);
                            targetTex.mainTexture = tex;
                        }
                    }
                    else if (isComment)
                    {
                        if (SelectedGalleryItem.Instance != null && SelectedGalleryItem.Instance.commentList != null)
                        {
                            // Every visible comment whose author URL is contained in the fetched
                            // URL gets the picture, so one download serves all comments by that
                            // user.
                            List<Comment> temp = SelectedGalleryItem.Instance.commentList.commentList.Where(s => sPictureUrl != null && s.commentData != null && s.commentData.userPictureUrl != null && sPictureUrl.Contains(s.commentData.userPictureUrl)).ToList<Comment>();
                            if (temp != null)
                            {
                                foreach (var comment in temp)
                                {
                                    comment.heroPicLoadingIndicator.SetActive(false);
                                    comment.userPicture.mainTexture = tex;
                                    comment.userPicture.GetComponentInParent<UIPanel>().Refresh();
                                }
                            }
                        }
                    }
                    else if (targetTex == ChallengeBrowser.Instance.selectedAuthorTex)
                    {
                        // The challenge browser is given the URL as well as the texture so it can
                        // check the picture still matches its selection.
                        ChallengeBrowser.Instance.AuthorPicReceived(tex, sPictureUrl);
                    }
                    else
                    {
                        targetTex.mainTexture = tex;
                        if (loadingIndicator)
                        {
                            loadingIndicator.SetActive(false);
                        }
                    }
                }
                else if (targetTex == UserSettings.Instance.heroTexture)
                {
                    // Reached only without onComplete and when targetTex is null or tex is not
                    // usable; if targetTex is then the hero texture, it shows the default
                    // thumbnail from Resources.
                    UserSettings.Instance.heroTexture.mainTexture = Resources.Load("default_hero_pics/thumb") as Texture2D;
                }
            }
            // The registration is cleared whether the fetch succeeded or not, so a later call may
            // try again at once.
            if (isComment)
            {
                _fetchingPictureUrls.Remove(sPictureUrl);
                _fetchingTimeouts.Remove(sPictureUrl);
            }
        }

        public void DeleteLevel(string sLevelID, GameObject pReceiver)
        {
            string sToken = GetToken(false);
            // This call sends as password the hash GetMd5Hash builds from the token followed by
            // the session token, not the session token itself.
            string sHashedToken = GetMd5Hash(sToken + m_sSessionToken);

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
            {
                form.AddField("user_id", m_nUserID);
            }
            form.AddField("password", sHashedToken);
            form.AddField("token", sToken);

            form.AddField("LevelUID", sLevelID);
            form.AddField("method", "DeleteLevel");
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "DeleteLevel", pReceiver));
        }

        /// <summary>
        /// Likes a design; pReceiver may be null, in which case PerformQuery is given no receiver
        /// for the reply.
        /// </summary>
        public void LikeDesign(string sDesignID, GameObject pReceiver = null)
        {
            string sToken = GetToken(false);
            string sHashedToken = GetMd5Hash(sToken + m_sSessionToken);

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
            {
                form.AddField("user_id", m_nUserID);
            }
            form.AddField("password", sHashedToken);
            form.AddField("token", sToken);

            form.AddField("DesignUID", sDesignID);
            form.AddField("method", "LikeDesign");
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "LikeDesign", pReceiver));
        }

        /// <summary>
        /// Mirror of LikeDesign with the "UnlikeDesign" method; the fields and hashed password are
        /// the same.
        /// </summary>
        public void UnlikeDesign(string sDesignID, GameObject pReceiver = null)
        {
            string sToken = GetToken(false);
            string sHashedToken = GetMd5Hash(sToken + m_sSessionToken);

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
            {
                form.AddField("user_id", m_nUserID);
            }
            form.AddField("password", sHashedToken);
            form.AddField("token", sToken);

            form.AddField("DesignUID", sDesignID);
            form.AddField("method", "UnlikeDesign");
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "UnlikeDesign", pReceiver));
        }

        /// <summary>
        /// Adds the design to the user's favorites; it sends the plain session token and never adds
        /// user_id.
        /// </summary>
        public void FavoriteDesign(string sDesignID, GameObject pReceiver)
        {
            string sToken = GetToken(false);
            string sHashedToken = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sHashedToken);
            form.AddField("token", sToken);

            form.AddField("DesignUID", sDesignID);
            form.AddField("method", "FavoriteDesign");
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "FavoriteDesign", pReceiver));
        }

        /// <summary>
        /// Mirror of FavoriteDesign, removing the design from the favorites.
        /// </summary>
        public void UnfavoriteDesign(string sDesignID, GameObject pReceiver)
        {
            string sToken = GetToken(false);
            string sHashedToken = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sHashedToken);
            form.AddField("token", sToken);

            form.AddField("DesignUID", sDesignID);
            form.AddField("method", "UnfavoriteDesign");
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "UnfavoriteDesign", pReceiver));

        }

        /// <summary>
        /// Sets whether a level is shared; the level ID goes in LevelUID rather than DesignUID.
        /// </summary>
        public void ShareDesign(string sLevelID, bool bIsShared, GameObject pReceiver)
        {
            string sToken = GetToken(false);
            string sHashedToken = GetMd5Hash(sToken + m_sSessionToken);

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
            {
                form.AddField("user_id", m_nUserID);
            }
            form.AddField("password", sHashedToken);
            form.AddField("token", sToken);


            form.AddField("LevelUID", sLevelID);
            // bool.ToString gives "True" or "False", which is the text the service receives.
            form.AddField("IsShared", bIsShared.ToString());
            form.AddField("method", "ShareDesign");
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "ShareDesign", pReceiver));
        }

        /// <summary>
        /// Counts one view of a design; no receiver is passed, so the reply is not routed to any
        /// object.
        /// </summary>
        public void IncrementViewCount(string sLevelID)
        {
            string sToken = GetToken(false);
            string sHashedToken = GetMd5Hash(sToken + m_sSessionToken);

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
            {
                form.AddField("user_id", m_nUserID);
            }
            form.AddField("password", sHashedToken);
            form.AddField("token", sToken);


            form.AddField("DesignUID", sLevelID);
            form.AddField("method", "IncrementViewCount");
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "IncrementViewCount"));
        }

        /// <summary>
        /// Reports that the video for a challenge was watched; like IncrementViewCount it passes no
        /// receiver.
        /// </summary>
        public void WatchedVideo(int challengeId)
        {
            string sToken = GetToken(false);
            string sHashedToken = GetMd5Hash(sToken + m_sSessionToken);

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
            {
                form.AddField("user_id", m_nUserID);
            }
            form.AddField("password", sHashedToken);
            form.AddField("token", sToken);

            form.AddField("challengeId", challengeId);
            form.AddField("method", "WatchedVideo");
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "WatchedVideo"));
        }

        /// <summary>
        /// Sends the user's setting for who may comment; the value is passed as given and the reply
        /// is not routed to pReceiver.
        /// </summary>
        public void UpdateWhoCanComment(string value, GameObject pReceiver)
        {
            string sToken = GetToken(false);
            string sHashedToken = GetMd5Hash(sToken + m_sSessionToken);

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
            {
                form.AddField("user_id", m_nUserID);
            }
            form.AddField("password", sHashedToken);
            form.AddField("token", sToken);

            form.AddField("who_can_comment", value);
            form.AddField("method", "UpdateWhoCanComment");
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "UpdateWhoCanComment"));
        }

        /// <summary>
        /// Posts a comment or reply on a design; nLatestCommentID is sent with it, and optional
        /// fields are added only when they differ from their defaults.
        /// </summary>
        public void AddComment(string sDesignID, string sDate, string sCommentText, int nLatestCommentID, GameObject pReceiver, int parentId = -1, string mentions = "", int replyToId = -1, int fakeId = 0)
        {
            string sToken = GetToken(false);
            string sHashedToken = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
            {
                form.AddField("user_id", m_nUserID);
            }
            form.AddField("password", sHashedToken);
            form.AddField("token", sToken);

            form.AddField("DesignUID", sDesignID);
            form.AddField("Date", sDate);
            form.AddField("Text", sCommentText);
            form.AddField("LatestID", nLatestCommentID);
            // parent_id and replyToId use -1 and mentions uses "" to mean absent, so those fields
            // are then left out of the form.
            if (parentId != -1)
            {
                form.AddField("parent_id", parentId);
            }
            if (mentions != "")
            {
                form.AddField("mentions", mentions);
            }
            if (replyToId != -1)
            {
                form.AddField("replyToId", replyToId);
            }
            form.AddField("method", "AddComment");

            // Replies get a failure label for PerformQuery: replyToId 12 with fakeId 7 gives
            // "reply:7", fakeId 0 gives "reply", and a top-level comment gives null.
            string failLabel = null;
            if (replyToId != -1)
            {
                failLabel = "reply";
                if (fakeId != 0)
                {
                    failLabel += ":" + fakeId.ToString();
                }
            }
            // Uses 20f in the float slot that ExportDesignToSTL fills with 60f, three retries, and
            // the label above.
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "AddComment", pReceiver, 20f, 3, failLabel));
        }

        /// <summary>
        /// Replaces the text of an existing comment, identified by its numeric ID, optionally with
        /// a new mentions list.
        /// </summary>
        public void UpdateComment(int commentId, string updatedComment, GameObject pReceiver, string mentions = "")
        {
            string sToken = GetToken(false);
            string sHashedToken = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
            {
                form.AddField("user_id", m_nUserID);
            }
            form.AddField("password", sHashedToken);
            form.AddField("token", sToken);

            // The comment ID is sent as its decimal text, e.g. 42 becomes "42".
            form.AddField("comment_id", commentId.ToString());
            form.AddField("updated_text", updatedComment);
            if (mentions != "")
            {
                form.AddField("mentions", mentions);
            }
            form.AddField("method", "UpdateComment");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "UpdateComment", pReceiver));
        }
    }
}
