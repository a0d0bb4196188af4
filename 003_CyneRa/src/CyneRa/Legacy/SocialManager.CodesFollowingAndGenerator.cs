/*
 * Builds form requests for the service at m_sServiceUrl and runs each one through the PerformQuery
 * coroutine, with the reply routed to a receiver object. Most user-facing calls sign the form the
 * same way: the username, the session token sent under the "password" key, and a fresh GetToken
 * value, with user_id added either always or only while logged in. The generator-side calls run
 * only when isImageMaker is set; they carry device name, app version and queue identifiers instead
 * of credentials. UploadDesignImages chains GenerateStorageToken, two image uploads tracked in the
 * shared imageUploads dictionary, and a final request that records the image paths. Void methods
 * start their coroutine and return at once, while the IEnumerator ones do nothing unless the
 * caller runs them with StartCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using ICSharpCode.SharpZipLib.Tar;

using Action = System.Action;

using System.Security.Cryptography;
using System.Globalization;
using Obvious.Soap;

namespace CyneRa.Legacy
{
    public partial class SocialManager : MonoBehaviour
    {
        /// <summary>
        /// Submits a code for checking. A classId of -1 (the default) leaves out the classId field;
        /// any other value, including 0, is sent. The reply is delivered through PerformQuery to
        /// pReceiver, not returned here.
        /// </summary>
        public void VerifyCode(string sCode, GameObject pReceiver, int classId = -1)
        {
            // The token and session token are read when the call is made, so a request built
            // before login completes carries whatever values were current then.
            string sToken = GetToken(logEvents: false);
            string sPassword = this.m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            form.AddField("Code", sCode);
            if (classId != -1)
            {
                form.AddField("classId", classId);
            }

            // user_id is attached only while logged in, so an anonymous user can still submit a
            // code and the server receives no user id.
            if (this.m_bIsLoggedIn)
            {
                form.AddField("user_id", m_nUserID);
            }

            // The device fields are URL-escaped before they are handed to the form.
            form.AddField("deviceId", UnityWebRequest.EscapeURL(SystemInfo.deviceUniqueIdentifier));
            form.AddField("deviceModel", UnityWebRequest.EscapeURL(deviceModel));
            form.AddField("deviceOS", UnityWebRequest.EscapeURL(SystemInfo.operatingSystem));
            form.AddField("method", "VerifyCode");

            // The same name is used for the "method" field and for the query name given to
            // PerformQuery. The call returns before any reply arrives.
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "VerifyCode", pReceiver, 20));
        }

        /// <summary>
        /// Works like VerifyCode, with two differences. A null code leaves out the Code field,
        /// while an empty string is still sent. from_member_popup is added as 1 only when the flag
        /// is true and is absent otherwise.
        /// </summary>
        public void VerifyClassCode(string sCode, GameObject pReceiver, bool fromMemberPopup = false)
        {
            string sToken = GetToken(logEvents: false);
            string sPassword = this.m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            if (sCode != null)
            {
                form.AddField("Code", sCode);
            }

            if (this.m_bIsLoggedIn)
            {
                form.AddField("user_id", m_nUserID);
            }

            form.AddField("deviceId", UnityWebRequest.EscapeURL(SystemInfo.deviceUniqueIdentifier));
            form.AddField("deviceModel", UnityWebRequest.EscapeURL(deviceModel));
            form.AddField("deviceOS", UnityWebRequest.EscapeURL(SystemInfo.operatingSystem));

            if (fromMemberPopup)
            {
                form.AddField("from_member_popup", 1);
            }
            form.AddField("method", "VerifyClassCode");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "VerifyClassCode", pReceiver, 20));
        }
        
         /// <summary>
         /// Unlike VerifyCode, this sends no device fields. Only the credentials, the optional
         /// user_id and the email go to the server.
         /// </summary>
         public void AddTeacherEmail(string email, GameObject pReceiver)
        {
            string sToken = GetToken(logEvents: false);
            string sPassword = this.m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            form.AddField("teacherEmail", email);

            if (this.m_bIsLoggedIn)
            {
                form.AddField("user_id", m_nUserID);
            }

            form.AddField("method", "AddTeacherEmail");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "AddTeacherEmail", pReceiver, 20));
        }

        /// <summary>
        /// Sends the category id as an integer field named CategoryUID. The result comes back only
        /// through pReceiver.
        /// </summary>
        public void SetCategory(int nCategoryID, GameObject pReceiver)
        {
            string sToken = GetToken(logEvents: false);
            string sPassword = this.m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            form.AddField("CategoryUID", nCategoryID);

            if (this.m_bIsLoggedIn)
            {
                form.AddField("user_id", m_nUserID);
            }

            form.AddField("method", "SetCategory");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetCategory", pReceiver, 20));
        }

        /// <summary>
        /// The language code is passed through as given, with no check or normalising before it is
        /// sent.
        /// </summary>
        public void SetLanguage(string languageCode, GameObject pReceiver)
        {
            string sToken = GetToken(logEvents: false);
            string sPassword = this.m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            form.AddField("language_code", languageCode);

            if (this.m_bIsLoggedIn)
            {
                form.AddField("user_id", m_nUserID);
            }

            form.AddField("method", "SetLanguage");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetLanguage", pReceiver, 20));
        }

        /// <summary>
        /// Sends no credentials at all, only the escaped device id, so it can be called before
        /// anyone has logged in.
        /// </summary>
        public void CheckTeacherPin(GameObject pReceiver)
        {
            WWWForm form = new WWWForm();
            form.AddField("deviceId", UnityWebRequest.EscapeURL(SystemInfo.deviceUniqueIdentifier));
            form.AddField("method", "CheckTeacherPin");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "CheckTeacherPin", pReceiver, 20));
        }

        /// <summary>
        /// Stores a teacher PIN in PlayerPrefs unless the timestamp already stored is strictly
        /// later than setAt. When nothing is stored, or the stored value is empty, the new PIN is
        /// saved with no comparison. DateTime.Parse uses the current culture, so both strings must
        /// be in a format that culture accepts.
        /// </summary>
        public void UpdateTeacherPinIfNewer(string pin, string setAt)
        {
            string prevOrPendingSetAt = PlayerPrefs.GetString("TeacherPinSetAt");

            // See if there's an existing set at, if so only update if this is newer
            if (!String.IsNullOrEmpty(prevOrPendingSetAt))
            {
                try
                {
                    DateTime newSetAt = DateTime.Parse(setAt);
                    // The comparison is strict, so an equal timestamp overwrites the stored one.
                    // For example, a stored value one minute later than setAt returns early and
                    // keeps the old PIN.
                    if (DateTime.Parse(prevOrPendingSetAt) > newSetAt) return;
                }
                catch(Exception e)
                {
                    // A parse failure on either string only logs the error and falls through to
                    // the save. An unparseable value therefore always replaces the stored PIN.
                    Debug.LogError("Couldn't parse datetimes to compare. Exception " + e.ToString() +". Assuming newer.");
                }
            }

            // Not the case. Just save it
            teacherPIN = pin;
            // The in-memory teacherPIN and both PlayerPrefs keys are updated together, and setAt
            // is stored as the raw string. The next call compares against that string.
            PlayerPrefs.SetString("TeacherPin", pin);
            PlayerPrefs.SetString("TeacherPinSetAt", setAt);   
        }

        /// <summary>
        /// Unlike the login-gated calls above, user_id is sent even when not logged in. The
        /// username to look up travels as toFollowUsername, separate from the caller's own username
        /// field.
        /// </summary>
        public void SearchForUserAndFollow(string username, GameObject pReceiver)
        {
            string sToken = GetToken(logEvents: false);
            string sPassword = this.m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            form.AddField("user_id", m_nUserID);
            form.AddField("toFollowUsername", username);

            form.AddField("method", "SearchForUserAndFollow");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "SearchForUserAndFollow", pReceiver, 20));
        }

        /// <summary>
        /// Sends only the credentials and user_id. The tag list arrives later at pReceiver.
        /// </summary>
        public void GetAdvancedChallengeTags(GameObject pReceiver)
        {
            string sToken = GetToken(logEvents: false);
            string sPassword = this.m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            form.AddField("user_id", m_nUserID);
            
            form.AddField("method", "GetAdvancedChallengeTags");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetAdvancedChallengeTags", pReceiver, 20));
        }

        /// <summary>
        /// The target id is sent as a decimal string under toFollowId. Each of the four follow and
        /// block calls uses its own key for the target, so the keys cannot be swapped between them.
        /// </summary>
        public void FollowUser(int nUserID, GameObject pReceiver)
        {
            string sToken = GetToken(logEvents: false);
            string sPassword = this.m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            form.AddField("user_id", m_nUserID);
            form.AddField("toFollowId", nUserID.ToString());

            form.AddField("method", "FollowUser");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "FollowUser", pReceiver, 20));
        }

        /// <summary>
        /// The target goes under toUnfollowId, which differs from the toFollowId key used by
        /// FollowUser.
        /// </summary>
        public void UnfollowUser(int nUserID, GameObject pReceiver)
        {
            string sToken = GetToken(logEvents: false);
            string sPassword = this.m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            form.AddField("user_id", m_nUserID);
            form.AddField("toUnfollowId", nUserID.ToString());

            form.AddField("method", "UnfollowUser");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "UnfollowUser", pReceiver, 20));
        }

        /// <summary>
        /// The target goes under blockUserId. UnblockUser uses blockedUserId, a different key.
        /// </summary>
        public void BlockUser(int nUserID, GameObject pReceiver)
        {
            string sToken = GetToken(logEvents: false);
            string sPassword = this.m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            form.AddField("user_id", m_nUserID);
            form.AddField("blockUserId", nUserID.ToString());

            form.AddField("method", "BlockUser");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "BlockUser", pReceiver, 20));
        }

        /// <summary>
        /// The target goes under blockedUserId, which is not the blockUserId key used by BlockUser.
        /// </summary>
        public void UnblockUser(int nUserID, GameObject pReceiver)
        {
            string sToken = GetToken(logEvents: false);
            string sPassword = this.m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            form.AddField("user_id", m_nUserID);
            form.AddField("blockedUserId", nUserID.ToString());

            form.AddField("method", "UnblockUser");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "UnblockUser", pReceiver, 20));
        }

        /// <summary>
        /// Resolves a design in three tiers. First it checks the local cache for this uid and
        /// updatedAt. Then it checks the built-in default designs. Only then does it send a server
        /// query. The first two tiers hand the design straight to
        /// HandleSocialEvents.CompletePreviewDesignReply within this frame and never involve
        /// pReceiver. Only the server tier, through PerformQuery, uses pReceiver.
        /// </summary>
        public IEnumerator PreviewDesign(string sDesignUID, DateTime updatedAt, GameObject pReceiver, bool force = false, bool newPurchase = false, string clientData = null)
        {
            DesignInfo cachedDesign = MakerAssets.Instance.GetCachedDesign(sDesignUID, updatedAt);
            if (cachedDesign != null)
            {
                HandleSocialEvents.Instance.CompletePreviewDesignReply(cachedDesign, clientData: clientData);
            }
            else
            {
                DesignInfo defaultDesign = DesignInfo.GetDefaultDesignWIthUid(MakerAssets.Instance.defaultDesigns, sDesignUID);
                // A default design is used when offline, or when its modificationDate is no more
                // than 10 seconds older than updatedAt. For example, a default 5 seconds older
                // gives -5, which is greater than -10, so the default is used. A default 15
                // seconds older gives -15, which goes on to the server.
                if (defaultDesign != null && (!m_bIsConnectedToInternet || (defaultDesign.modificationDate - updatedAt).TotalSeconds > -10.0))
                {
                    HandleSocialEvents.Instance.CompletePreviewDesignReply(defaultDesign, clientData: clientData);
                }
                else
                {
                    // When offline since login and still not connected, the coroutine ends with no
                    // reply to anyone. Callers waiting for a preview must allow for that silence.
                    if (offlineFromLogin && !IsConnectedToInternet)
                    {
                        yield break;
                    }
                    WWWForm form = new WWWForm();
                    // Credentials go out only for a logged-in user outside image-maker mode. In
                    // image-maker mode they are never sent, even when logged in.
                    if (m_bIsLoggedIn && !isImageMaker)
                    {
                        string sToken = GetToken(logEvents: false);
                        string sPassword = this.m_sSessionToken;
                        form.AddField("username", m_sUsername);
                        form.AddField("password", sPassword);
                        form.AddField("token", sToken);
                        form.AddField("user_id", m_nUserID);
                    }

                    form.AddField("DesignUID", sDesignUID);
                    // Image-maker mode always forces the request, whatever the force argument
                    // says.
                    if (isImageMaker || force)
                    {
                        form.AddField("Force", "1");
                    }

                    form.AddField("GetDoodlerData", "1");
                    form.AddField("GetNewCharacterData", 1);

                    // This branch reads ProductCreator.Instance.currentProduct, which must be set
                    // before PreviewDesign runs in image-maker mode.
                    if (isImageMaker)
                    {
                        form.AddField("ViewingPolicy", (int)EnuPolicyScope.ADMINOWNERPUBLIC);
                        form.AddField("device", SystemInfo.deviceName);
                        form.AddField("version", appVersion);
                        form.AddField("GeneratorType", productCreatorType.ToString());
                        form.AddField("MessageID", ProductCreator.Instance.currentProduct.messageID);
                        form.AddField("DequeueCount", ProductCreator.Instance.currentProduct.dequeueCount);
                    }
                    else
                    {
                        form.AddField("ViewingPolicy", (int)m_eViewingPolicy);

                        if (newPurchase)
                        {
                            form.AddField("newPurchase", 1);
                        }

                        // When an OAuth class is active, its id goes under googleClassId for
                        // Google. Any other OAuth type sends it under cleverClassId.
                        OAuthClass activeOAuthClass = GetActiveOAuthClass();
                        if (activeOAuthClass != null)
                        {
                            form.AddField(activeOAuthClass.oAuthType == OAuthClass.OAuthType.Google ? "googleClassId" : "cleverClassId", activeOAuthClass.id);
                        }
                    }

                    form.AddField("tData", 1);

                    form.AddField("method", "PreviewDesign");

                    // With no clientData given, the design uid is used instead, so the reply
                    // always carries an identifier for the request.
                    if (clientData == null)
                    {
                        clientData = sDesignUID;
                    }

                    // This passes 60 where most calls here pass 20, and 3 in the next slot, where
                    // most calls pass nothing. The coroutine waits for the query to finish before
                    // ending.
                    yield return StartCoroutine(PerformQuery(m_sServiceUrl, form, "PreviewDesign", pReceiver, 60, 3, clientData));
                }
            }
        }

        /// <summary>
        /// The audio bytes are Base64-encoded into an ordinary text field, not attached as binary
        /// data. Null audio leaves out the field, but the request with both ids is still sent.
        /// </summary>
        public void UploadNoteAudio(string designUID, string audioID, byte[] audio, GameObject pReceiver = null)
        {
            
            string sToken = GetToken(logEvents: false);
            string sPassword = this.m_sSessionToken;
            
            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            form.AddField("user_id", m_nUserID);
            
            form.AddField("audioID", audioID);
            form.AddField("designUID", designUID);

            if (audio != null)
            {
                form.AddField("audio", Convert.ToBase64String(audio));
            }
            
            form.AddField("method", "UploadNoteAudio");
            
            // pReceiver defaults to null, so by default nothing is given to PerformQuery to
            // deliver a reply to.
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "UploadNoteAudio", pReceiver, 60));
        }

        /// <summary>
        /// Identifies the clip by the same designUID and audioID pair that UploadNoteAudio sends.
        /// </summary>
        public void DeleteNoteAudio(string designUID, string audioID, GameObject pReceiver = null)
        {
            string sToken = GetToken(logEvents: false);
            string sPassword = this.m_sSessionToken;
            
            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            form.AddField("user_id", m_nUserID);
            
            form.AddField("audioID", audioID);
            form.AddField("designUID", designUID);
            
            form.AddField("method", "DeleteNoteAudio");
            
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "DeleteNoteAudio", pReceiver, 60));
        }
        
        /// <summary>
        /// Asks for a new storage token only when there is none, or when it expires within 60
        /// seconds. For example, with storageTokenExpiryTime 100 and Time.time 45, 100 - 60 = 40 is
        /// below 45, so a request is sent. This method never writes storageToken or its expiry
        /// itself.
        /// </summary>
        public void GenerateStorageToken()
        {
            if (storageToken == null || storageTokenExpiryTime - 60f < Time.time)
            {
                string sToken = GetToken(logEvents: false);
                string sPassword = this.m_sSessionToken;

                WWWForm form = new WWWForm();
                form.AddField("username", m_sUsername);
                form.AddField("password", sPassword);
                form.AddField("token", sToken);
                form.AddField("user_id", m_nUserID);
                form.AddField("method", "GenerateStorageToken");

                // The reply is routed to the HandleSocialEvents object rather than to a
                // caller-supplied receiver.
                StartCoroutine(PerformQuery(m_sServiceUrl, form, "GenerateStorageToken", HandleSocialEvents.Instance.gameObject, 20));
            }
        }

        /// <summary>
        /// Uploads a design's full snapshot and thumbnail, then records both paths on the server.
        /// Failures set timeToResumeGeneratingImages rather than throwing.
        /// </summary>
        public IEnumerator UploadDesignImages(DesignInfo designInfo)
        {
            if (designInfo == null)
            {
                Debug.LogError("UploadDesignImages with null design info");
                yield break;
            }

            // The polling below only ends early if storageToken and storageTokenExpiryTime change
            // in some other frame while this coroutine waits.
            GenerateStorageToken();

            float timeout = Time.time + 10f;
            // Waits up to 10 seconds for a token that has not yet expired. This check has no
            // 60-second margin, so a token with a few seconds left passes.
            while (Time.time < timeout && (storageToken == null || storageTokenExpiryTime < Time.time))
            {
                yield return null;
            }

            // Still no valid token after the wait: generation pauses for 600 seconds.
            if (storageToken == null || storageTokenExpiryTime < Time.time)
            {
                Debug.LogError("Storage token retrieval failed... give up for 10 mins");
                timeToResumeGeneratingImages = Time.time + (60.0f * 10.0f);
                yield break;
            }

            // globalUID must have at least three characters, or Substring throws. For uid "abcdef"
            // the picture path is "img/design/abc/abcdef.jpg" and the thumbnail path is
            // "img/design/thumbnail/abc/abcdef.jpg".
            string pictureUrl = "img/design/" + designInfo.globalUID.Substring(0,3) + "/" + designInfo.globalUID + ".jpg";
            // Each path's status is reset to "init" whether or not an entry already exists, so a
            // value left over from an earlier run cannot end the wait loop early.
            if (!imageUploads.ContainsKey(pictureUrl))
                imageUploads.Add(pictureUrl, "init");
            else
                imageUploads[pictureUrl] = "init";

            string thumbnailUrl = "img/design/thumbnail/" + designInfo.globalUID.Substring(0, 3) + "/" + designInfo.globalUID + ".jpg";
            
            if (!imageUploads.ContainsKey(thumbnailUrl))
                imageUploads.Add(thumbnailUrl, "init");
            else
                imageUploads[thumbnailUrl] = "init";

            byte[] pictureData = null;
            // Both the full texture and the thumbnail must exist; with either one missing,
            // pictureData stays null and both paths are marked "error".
            if (designInfo != null && designInfo.snapshotTexture != null && designInfo.snapshotThumbnail != null)
            {
                pictureData = designInfo.snapshotTexture.EncodeToJPG(95);
            }

            // A JPEG of 6000 bytes or less is treated like missing data. A 5000-byte snapshot
            // marks both entries "error" and no upload starts.
            if (pictureData != null && pictureData.Length > 6000)
            {
                byte[] thumbnailData = designInfo.snapshotThumbnail.EncodeToJPG(95);

                // Both uploads run at the same time. This method writes only "init" and "error"
                // itself, so "success" or "fail" must be written into imageUploads elsewhere.
                StartCoroutine(UploadToAzure(pictureUrl, pictureData));
                StartCoroutine(UploadToAzure(thumbnailUrl, thumbnailData));
            }
            else
            {
                imageUploads[pictureUrl] = "error";
                imageUploads[thumbnailUrl] = "error";
            }

            // Waits until each entry holds success, fail or error, or has been removed. There is
            // no time limit in this loop.
            while ((imageUploads.ContainsKey(pictureUrl) && imageUploads[pictureUrl] != "success" && imageUploads[pictureUrl] != "fail" && imageUploads[pictureUrl] != "error") ||
                (imageUploads.ContainsKey(thumbnailUrl) && imageUploads[thumbnailUrl] != "success" && imageUploads[thumbnailUrl] != "fail" && imageUploads[thumbnailUrl] != "error"))
            {
                yield return null;
            }

            // Only when both uploads report success are the paths sent with SetDesignImageUrls.
            // The coroutine waits for that query, then stores the paths on designInfo whatever the
            // reply was.
            if (imageUploads.ContainsKey(pictureUrl) && imageUploads.ContainsKey(thumbnailUrl) && imageUploads[pictureUrl] == "success" && imageUploads[thumbnailUrl] == "success")
            {
                string sToken = GetToken(logEvents: false);
                string sPassword = this.m_sSessionToken;

                WWWForm form = new WWWForm();
                form.AddField("username", m_sUsername);
                if (m_bIsLoggedIn)
                {
                    form.AddField("user_id", m_nUserID);
                }
                form.AddField("password", sPassword);
                form.AddField("token", sToken);
                form.AddField("DesignUID", designInfo.globalUID);
                form.AddField("PictureUrl", pictureUrl);
                form.AddField("ThumbnailUrl", thumbnailUrl);
                form.AddField("method", "SetDesignImageUrls");

                yield return StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetDesignImageUrls", HandleSocialEvents.Instance.gameObject, 20));

                designInfo.thumbnailUrl = thumbnailUrl;
                designInfo.snapshotUrl = pictureUrl;
            }
            else if (imageUploads[pictureUrl] == "error" && imageUploads[thumbnailUrl] == "error")
            {
                Debug.LogError("Error image... give up forever");
                timeToResumeGeneratingImages = 0;
            }
            else
            {
                Debug.LogWarning("Uploads failed... give up for 10 mins");
                timeToResumeGeneratingImages = Time.time + (60.0f * 10.0f);
            }

            // Both entries are removed at the end, so imageUploads holds entries only while an
            // upload is in progress.
            if (imageUploads.ContainsKey(pictureUrl))
            {
                imageUploads.Remove(pictureUrl);
            }
            if (imageUploads.ContainsKey(thumbnailUrl))
            {
                imageUploads.Remove(thumbnailUrl);
            }
        }

        /// <summary>
        /// This and every method below it checks isImageMaker first. Without that flag the void
        /// methods send nothing, and the coroutines finish at once with no query.
        /// </summary>
        public void GetGeneratorData(GameObject pReceiver)
        {
            if (isImageMaker)
            {
                WWWForm form = new WWWForm();
                form.AddField("method", "GetGeneratorData");
                form.AddField("device", SystemInfo.deviceName);

                StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetGeneratorData", pReceiver, 20));
            }
        }

        /// <summary>
        /// A shapePackID of 0 and an empty or null overrideUID are left out of the form. offset and
        /// type are always sent.
        /// </summary>
        public IEnumerator GetTestMeshId(int offset, int type, GameObject pReceiver, int shapePackID = 0, string overrideUID = "")
        {
            if (isImageMaker)
            {
                WWWForm form = new WWWForm();
                form.AddField("offset", offset);
                form.AddField("method", "GetTestMeshId");
                form.AddField("type", type);
                if (shapePackID != 0)
                {
                    form.AddField("shapePackID", shapePackID);
                }
                if (!String.IsNullOrEmpty(overrideUID))
                {
                    form.AddField("overrideUID", overrideUID);
                }
                              
                yield return StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetTestMeshId", pReceiver, 20));
            }
        }

        /// <summary>
        /// typeOf defaults to "stl" and is always sent as type_of.
        /// </summary>
        public IEnumerator GetDesignToGenerateNonAzure(int offset, GameObject pReceiver, string typeOf = "stl")
        {
            if (isImageMaker)
            {
                WWWForm form = new WWWForm();
                form.AddField("offset", offset);
                form.AddField("method", "GetDesignToGenerateNonAzure");
                form.AddField("type_of", typeOf);

                yield return StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetDesignToGenerateNonAzure", pReceiver, 20));
            }
        }

        /// <summary>
        /// MaxAttempts 4 is added only while the static ProductCreator.attemptFailures is set. When
        /// it is clear, no MaxAttempts field is sent.
        /// </summary>
        public void GetDesignsToRender(GameObject pReceiver)
        {
            if (isImageMaker)
            {
                WWWForm form = new WWWForm();
                form.AddField("method", "GetDesignsToRender");
                form.AddField("device", SystemInfo.deviceName);
                form.AddField("version", appVersion);
                if (ProductCreator.attemptFailures)
                {
                    form.AddField("MaxAttempts", 4);
                }

                StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetDesignsToRender", pReceiver, 20));
            }
        }

        /// <summary>
        /// RequestType is always sent, as an empty string by default. MaxAttempts follows the same
        /// attemptFailures rule as GetDesignsToRender.
        /// </summary>
        public void GetDesignsToExport(GameObject pReceiver, string requestType = "")
        {
            if (isImageMaker)
            {
                WWWForm form = new WWWForm();
                if (ProductCreator.attemptFailures)
                {
                    form.AddField("MaxAttempts", 4);
                }
                form.AddField("method", "GetDesignsToExport");
                form.AddField("device", SystemInfo.deviceName);
                form.AddField("version", appVersion);

                form.AddField("RequestType", requestType);

                StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetDesignsToExport", pReceiver, 20));
            }
        }

        /// <summary>
        /// sinceDate is forwarded as the caller's string with no parsing or reformatting.
        /// </summary>
        public void GetDesignsToTest(GameObject pReceiver, int offset, string sinceDate)
        {
            if (isImageMaker)
            {
                WWWForm form = new WWWForm();
                form.AddField("method", "GetDesignsToTest");
                form.AddField("device", SystemInfo.deviceName);
                form.AddField("version", appVersion);
                form.AddField("offset", offset);
                form.AddField("sinceDate", sinceDate);

                StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetDesignsToTest", pReceiver, 20));
            }
        }

        /// <summary>
        /// Sends the same MaxAttempts, device and version fields as GetDesignsToExport, without a
        /// RequestType.
        /// </summary>
        public void GetDesignsToBabylonify(GameObject pReceiver)
        {
            if (isImageMaker)
            {
                WWWForm form = new WWWForm();
                if (ProductCreator.attemptFailures)
                {
                    form.AddField("MaxAttempts", 4);
                }
                form.AddField("method", "GetDesignsToBabylonify");
                form.AddField("device", SystemInfo.deviceName);
                form.AddField("version", appVersion);
                StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetDesignsToBabylonify", pReceiver, 20));
            }
        }

        /// <summary>
        /// limit is fixed at 1, so at most one mesh is requested per call.
        /// </summary>
        public void GetMeshesToImport(GameObject pReceiver)
        {
            if (isImageMaker)
            {
                WWWForm form = new WWWForm();
                form.AddField("limit", 1);
                form.AddField("method", "GetMeshesToImport");
                form.AddField("device", SystemInfo.deviceName);
                form.AddField("version", appVersion);

                StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetMeshesToImport", pReceiver, 20));
            }
        }

        /// <summary>
        /// success.ToString() sends "True" or "False". MessageID, PopReceipt and DequeueCount are
        /// passed back as the caller received them.
        /// </summary>
        public void SetMeshProcessed(string sMessageID, string sPopReceipt, int dequeueCount, bool success, GameObject pReceiver)
        {
            if (isImageMaker)
            {
                WWWForm form = new WWWForm();
                form.AddField("device", SystemInfo.deviceName);
                form.AddField("version", appVersion);
                form.AddField("MessageID", sMessageID);
                form.AddField("PopReceipt", sPopReceipt);
                form.AddField("DequeueCount", dequeueCount);
                form.AddField("success", success.ToString());
                form.AddField("method", "SetMeshProcessed");

                StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetMeshProcessed", pReceiver, 20));
            }
        }

        /// <summary>
        /// DesignUpdatedAt is converted to UTC before it is formatted with TimestampFormat. A
        /// DateTime of Unspecified kind is treated as local time by ToUniversalTime. The binary
        /// attachment uses the design uid as its file name, and the query uses largeUploadTimeout
        /// instead of 20.
        /// </summary>
        public void SetDesignGlb(string sDesignUID, byte[] aData, string sMessageID, string sPopReceipt, int dequeueCount, DateTime modificationDate, GameObject pReceiver)
        {
            if (isImageMaker)
            {
                WWWForm form = new WWWForm();
                form.AddField("device", SystemInfo.deviceName);
                form.AddField("version", appVersion);
                form.AddField("MessageID", sMessageID);
                form.AddField("DequeueCount", dequeueCount);
                form.AddField("PopReceipt", sPopReceipt);
                form.AddField("DesignUpdatedAt", modificationDate.ToUniversalTime().ToString(TimestampFormat));
                form.AddField("device", SystemInfo.deviceName);
                form.AddBinaryData("data", aData, sDesignUID);
                form.AddField("method", "SetDesignGlb");

                StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetDesignGlb", pReceiver, largeUploadTimeout));
            }
        }

        /// <summary>
        /// Builds the same form as SetDesignGlb apart from the method name. Because it is a
        /// coroutine, the caller can wait for the upload to finish.
        /// </summary>
        public IEnumerator SetDesignObj(string sDesignUID, byte[] aData, string sMessageID, string sPopReceipt, int dequeueCount, DateTime modificationDate, GameObject pReceiver)
        {
            if (isImageMaker)
            {
                WWWForm form = new WWWForm();
                form.AddField("device", SystemInfo.deviceName);
                form.AddField("version", appVersion);
                form.AddField("MessageID", sMessageID);
                form.AddField("DequeueCount", dequeueCount);
                form.AddField("PopReceipt", sPopReceipt);
                form.AddField("DesignUpdatedAt", modificationDate.ToUniversalTime().ToString(TimestampFormat));
                form.AddField("device", SystemInfo.deviceName);
                form.AddBinaryData("data", aData, sDesignUID);
                form.AddField("method", "SetDesignObj");

                yield return StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetDesignObj", pReceiver, largeUploadTimeout));
            }
        }

        /// <summary>
        /// Passes a null receiver to PerformQuery, so no object is named to receive the reply. No
        /// credentials are sent.
        /// </summary>
        public void LogHighGenerateCount(string sQueueName, string sMessageID, string sDesignID, int dequeueCount)
        {
            if (isImageMaker)
            {
                WWWForm form = new WWWForm();

                form.AddField("QueueName", sQueueName);
                form.AddField("MessageID", sMessageID);
                form.AddField("DesignUID", sDesignID);
                form.AddField("DequeueCount", dequeueCount);
                form.AddField("method", "LogHighGenerateCount");

                StartCoroutine(PerformQuery(m_sServiceUrl, form, "LogHighGenerateCount", null, 20));
            }
        }

        /// <summary>
        /// Also passes a null receiver. The error text is sent as given.
        /// </summary>
        public void LogGenerateFail(string sErrorMessage, string sQueueName, string sMessageID, string sDesignID)
        {
            if (isImageMaker)
            {
                WWWForm form = new WWWForm();

                form.AddField("QueueName", sQueueName);
                form.AddField("ErrorMessage", sErrorMessage);
                form.AddField("MessageID", sMessageID);
                form.AddField("DesignUID", sDesignID);
                form.AddField("method", "LogGenerateFail");

                StartCoroutine(PerformQuery(m_sServiceUrl, form, "LogGenerateFail", null, 20));
            }
        }

        /// <summary>
        /// The form holds only the method name, with no device, version or credentials.
        /// </summary>
        public IEnumerator GetFailedGenerateRequest(GameObject pReceiver)
        {
            if (isImageMaker)
            {
                WWWForm form = new WWWForm();
                form.AddField("method", "GetFailedGenerateRequest");

                yield return StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetFailedGenerateRequest", pReceiver, 20));
            }
        }

        /// <summary>
        /// IsZip is sent as "True" or "False". The request id is both a text field and the file
        /// name of the STLData attachment.
        /// </summary>
        public IEnumerator SendExportedDesign(string sRequestID, byte[] aData, bool bZipped, GameObject pReceiver)
        {
            if (isImageMaker)
            {
                WWWForm form = new WWWForm();
                form.AddField("RequestUID", sRequestID);
                form.AddField("IsZip", bZipped.ToString());
                form.AddBinaryData("STLData", aData, sRequestID);
                form.AddField("method", "SendExportedDesign");

                yield return StartCoroutine(PerformQuery(m_sServiceUrl, form, "SendExportedDesign", pReceiver, largeUploadTimeout));
            }
        }

        /// <summary>
        /// IsVoxelExport is always sent as 1 or 0. The attachment's file name is the queue message
        /// id rather than a design uid.
        /// </summary>
        public IEnumerator SetDesignSTL(string sMessageID, string sPopReceipt, int dequeueCount, DateTime modificationDate, byte[] aData, bool bZipped, bool voxelGen, float totalVolume, float x, float y, float z, string notes, GameObject pReceiver)
        {
            if (isImageMaker)
            {
                WWWForm form = new WWWForm();
                form.AddField("device", SystemInfo.deviceName);
                form.AddField("version", appVersion);
                form.AddField("MessageID", sMessageID);
                form.AddField("PopReceipt", sPopReceipt);
                form.AddField("DequeueCount", dequeueCount);
                form.AddField("DesignUpdatedAt", modificationDate.ToUniversalTime().ToString(TimestampFormat));
                form.AddField("IsZip", bZipped.ToString());
                form.AddBinaryData("STLData", aData, sMessageID);
                form.AddField("method", "SetDesignSTL");
                if (voxelGen)
                    form.AddField("IsVoxelExport", 1);
                else
                    form.AddField("IsVoxelExport", 0);
                // A total volume of zero or less leaves out the field. Otherwise it is formatted
                // with the invariant culture, so 12.5 is sent as "12.5".
                if (totalVolume > 0)
                    form.AddField("TotalVolume", totalVolume.ToString(CultureInfo.InvariantCulture));

                // Sizes are formatted with the invariant culture, so the decimal separator is
                // always a point.
                form.AddField("SizeX", x.ToString(CultureInfo.InvariantCulture));
                form.AddField("SizeY", y.ToString(CultureInfo.InvariantCulture));
                form.AddField("SizeZ", z.ToString(CultureInfo.InvariantCulture));

                // Null or empty notes are left out of the form.
                if (!String.IsNullOrEmpty(notes))
                {
                    form.AddField("Notes", notes);
                }

                yield return StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetDesignSTL", pReceiver, largeUploadTimeout));
            }
        }

        /// <summary>
        /// The snapshot is always attached as a PNG. The thumbnail and both PVR payloads are
        /// attached only when they are non-null.
        /// </summary>
        public void SetDesignImage(string sMessageID, string sPopReceipt, int dequeueCount, string sDesignUID, DateTime modificationDate, byte[] aData, byte[] aThumbnailData, byte[] aPVRData, byte[] aPVRThumbnailData, GameObject pReceiver)
        {
            if (isImageMaker)
            {
                WWWForm form = new WWWForm();
                form.AddField("device", SystemInfo.deviceName);
                form.AddField("version", appVersion);
                form.AddField("MessageID", sMessageID);
                form.AddField("PopReceipt", sPopReceipt);
                form.AddField("DequeueCount", dequeueCount);
                form.AddField("DesignUpdatedAt", modificationDate.ToUniversalTime().ToString(TimestampFormat));
                form.AddBinaryData("SnapshotData", aData, sDesignUID, "image/png");
                // An empty design uid is only logged; the form is still built and sent, with the
                // empty uid as the attachments' file name.
                if(string.IsNullOrEmpty(sDesignUID))
                {
                    Debug.LogError("SETDESIGNIMAGE: sDesignUID is null or zero len");
                }
                if (aThumbnailData != null)
                {
                    form.AddBinaryData("ThumbnailData", aThumbnailData, sDesignUID, "image/png");
                }
                if (aPVRData != null)
                {
                    form.AddBinaryData("PVRTexture", aPVRData, sDesignUID, "application/octet-stream");
                }
                if (aPVRThumbnailData != null)
                {
                    form.AddBinaryData("PVRThumbnail", aPVRThumbnailData, sDesignUID, "application/octet-stream");
                }
                form.AddField("method", "SetDesignImage");

                // The retry slot holds 3 and the clientData slot holds null. The last argument
                // joins the message id and device name with a dash, so message "m1" on device
                // "rig" gives "m1-rig". 300 is passed where most calls here pass 20.
                StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetDesignImage", pReceiver, 300, 3, null, sMessageID + "-" + SystemInfo.deviceName));
            }
        }
    }
}
