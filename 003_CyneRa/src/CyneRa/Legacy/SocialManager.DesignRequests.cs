#if !(UNITY_WEBGL || UNITY_STANDALONE) || !UNITY_EDITOR
using UnityEngine;
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Globalization;
using SmartLocalization;
using System.Collections.Generic;
using DataModel;
using ICSharpCode.SharpZipLib.Zip;
using CyneRa.PrintCheck;
using Newtonsoft.Json;



namespace CyneRa.Legacy
{
    public partial class SocialManager : MonoBehaviour
    {
    public void SetDesignMovie(string sRequestID, string sDesignID, byte[] aData, GameObject pReceiver)
    {
        if (isImageMaker)
        {
            WWWForm pForm = new WWWForm();

            pForm.AddField("RequestUID", sRequestID);
            pForm.AddField("DesignUID", sDesignID);
            pForm.AddBinaryData("Data", aData, sDesignID, "video/mp4");
            pForm.AddField("method", "SetDesignMovie");
           
            StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "SetDesignMovie", pReceiver, 20, 3));
        }
    }

    #region AddDesignPhoto Method

    /// <summary>
    /// Add a photo to a design
    /// </summary>
    /// <param name="sDesignID">Unique ID of the design to upload photo to</param>
    /// <param name="aData">Data of image</param>
    /// <param name="pReceiver">Callback receiver (if applicable</param>
    public void AddDesignPhoto(string sDesignID, byte[] aData, byte[] aThumbnailData, GameObject pReceiver)
    {
        string sToken = GetToken();
        string sPasswordHash = m_sSessionToken;


        WWWForm pForm = new WWWForm();
        
        pForm.AddField("username", m_sUsername);
        if (m_bIsLoggedIn)
        {
            pForm.AddField("user_id", m_nUserID);
        }
        pForm.AddField("password", sPasswordHash);
        pForm.AddField("token", sToken);
        pForm.AddField("DesignUID", sDesignID);

        pForm.AddField("method", "AddDesignPhoto");

        pForm.AddBinaryData("PhotoData", aData, sDesignID, "image/png");
        if (aThumbnailData != null)
        {
            pForm.AddBinaryData("ThumbnailData", aThumbnailData, sDesignID, "image/png");
        }

        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "AddDesignPhoto", pReceiver));
    }

    #endregion


    #region RemoveDesignPhoto Method

    /// <summary>
    /// Remove a photo from a design
    /// </summary>
    /// <param name="sDesignID">Unique ID of the design to remove the photo from</param>
    /// <param name="nDesignPhotoID">ID of the photo to remove</param>
    /// <param name="pReceiver">Callback receiver (if applicable</param>
    public void RemoveDesignPhoto(string sDesignID, int nDesignPhotoID, GameObject pReceiver)
    {
        string sToken = GetToken();
        string sPasswordHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();

        pForm.AddField("username", m_sUsername);
        if (m_bIsLoggedIn)
        {
            pForm.AddField("user_id", m_nUserID);
        }
        pForm.AddField("password", sPasswordHash);
        pForm.AddField("token", sToken);

        pForm.AddField("DesignUID", sDesignID);
        pForm.AddField("DesignPhotoUID", nDesignPhotoID);
        pForm.AddField("method", "RemoveDesignPhoto");

        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "RemoveDesignPhoto", pReceiver));
    }
    #endregion


    #region GetMoreDesignPhotos Method

    /// <summary>
    /// Gets list of photos attached to a design
    /// </summary>
    /// <param name="sDesignID">Unique ID of the design to get photos for</param>
    /// <param name="pReceiver">Callback receiver (if applicable</param>
    public void GetMoreDesignPhotos(string sDesignID, int nLimit, string sPhotosToSkip, GameObject pReceiver)
    {
        WWWForm pForm = new WWWForm();
        if (m_bIsLoggedIn)
        {
            string sToken = GetToken();
            string sPasswordHash = m_sSessionToken;
            pForm.AddField("username", m_sUsername);
            pForm.AddField("password", sPasswordHash);
            pForm.AddField("token", sToken);
            pForm.AddField("user_id", m_nUserID);
        }
        pForm.AddField("DesignUID", sDesignID);
        pForm.AddField("Limit", nLimit);
        pForm.AddField("PhotosToSkip", sPhotosToSkip);
        pForm.AddField("method", "GetMoreDesignPhotos");

        // Create query.
        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "GetMoreDesignPhotos", pReceiver));
    }
    #endregion


    #region AcceptDesignPhoto Method

    /// <summary>
    /// Accept a photo of a design
    /// </summary>
    /// <param name="sDesignID">Unique ID of the design the photo belongs to</param>
    /// <param name="nDesignPhotoID">ID of the photo to accept</param>
    /// <param name="pReceiver">Callback receiver (if applicable</param>
    public void AcceptDesignPhoto(string sDesignID, int nDesignPhotoID, GameObject pReceiver)
    {
        string sToken = GetToken();
        string sPasswordHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();

        pForm.AddField("username", m_sUsername);
        pForm.AddField("password", sPasswordHash);
        pForm.AddField("token", sToken);

        pForm.AddField("DesignUID", sDesignID);
        pForm.AddField("DesignPhotoUID", nDesignPhotoID);
        pForm.AddField("method", "AcceptDesignPhoto");

        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "AcceptDesignPhoto", pReceiver));
    }

    #endregion

    public void SubmitRealNameAndGrade(string realName, string grade, GameObject pReceiver)
    {
        string sToken = GetToken();
        string sPasswordHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();
        
        pForm.AddField("username", m_sUsername);

        pForm.AddField("password", sPasswordHash);
        pForm.AddField("token", sToken);
        pForm.AddField("realName", realName); 
        pForm.AddField("grade", grade); 
        pForm.AddField("method", "SubmitRealNameAndGrade");

        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "SubmitRealNameAndGrade", pReceiver));
    }

    #region GetOwnedDesigns Method

    /// <summary>
    /// Gets a list of all levels the currently logged in user owns.
    /// </summary>
    /// <param name="pReceiver">Callback receiver</param>
    public IEnumerator GetOwnedDesigns(GameObject pReceiver)
    {
        if (isCurrentlyGettingOwnedDesigns)
        {
            yield break;
        }

        isCurrentlyGettingOwnedDesigns = true;

        string sToken = GetToken();
        string sHash = GetMd5Hash(sToken + m_sSessionToken);

        WWWForm pForm = new WWWForm();
        pForm.AddField("username", m_sUsername);
        pForm.AddField("password", sHash);
        pForm.AddField("token", sToken);
        pForm.AddField("tData", 1);
        pForm.AddField("version",appVersion);
        if (m_bIsLoggedIn)
        {
            pForm.AddField("user_id", m_nUserID);
        }
        
        pForm.AddField("method", "GetOwnedDesigns");
        yield return StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "GetOwnedDesigns", pReceiver));

        isCurrentlyGettingOwnedDesigns = false;
    }

    #endregion

    public void TestOfflineCredentials(string username, string password, string clearPassword, bool startSync, GameObject pReceiver)
    {
        WWWForm pForm = new WWWForm();
        
        pForm.AddField("username", username);
        pForm.AddField("password", password);
        pForm.AddField("startSync", startSync ? 1 : 0);
        pForm.AddField("clearPassword", clearPassword);
        pForm.AddField("method", "TestOfflineCredentials");

        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "TestOfflineCredentials", pReceiver));
    }

    #region SyncUserChallenge Method

    public void SyncUserChallenge(UserChallenge userChallenge, GameObject pReceiver)
    {
        if (userChallenge.challengeId == 0)
        {
            return;
        }

        string sToken = GetToken();
        string sHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();
        
        pForm.AddField("username", m_sUsername);
        pForm.AddField("password", sHash);
        pForm.AddField("token", sToken);
        pForm.AddField("user_id", m_nUserID);
        pForm.AddField("challengeId", userChallenge.challengeId);
        pForm.AddField("designUid", userChallenge.designUID);
        pForm.AddField("status", userChallenge.status);
        pForm.AddField("score", userChallenge.score);
        pForm.AddField("score2", userChallenge.score2);
        pForm.AddField("score3", userChallenge.score3);

        if (string.IsNullOrEmpty(userChallenge.sessionUID) == false)
        {
            pForm.AddField("sessionUID", userChallenge.sessionUID);
        }

        string sUpdatedAt = userChallenge.updatedAt.ToUniversalTime().ToString(TimestampFormat);
        
        pForm.AddField("updatedAt", sUpdatedAt);
        
        if (userChallenge.assessment != null)
        {
            string sResult = userChallenge.assessment.ResultIndex == 0 ? "SATISFACTORY" : userChallenge.assessment.ResultIndex == 1 ? "ABOVE SATISFACTORY" : "BELOW SATISFACTORY";
            pForm.AddField("assessmentResult", sResult);
            pForm.AddField("assessmentComment", userChallenge.assessment.Feedback);
            
            Challenge challenge = MakerAssets.Instance.GetCurriculumChallenge(userChallenge.challengeId);
            if (challenge != null)
            {
                List<ChallengeCurriculumInfo> curriculumInfos = challenge.curriculumInfo;
                if (curriculumInfos != null)
                {
                    foreach (ChallengeCurriculumInfo curriculumInfo in curriculumInfos)
                    {
                        if (curriculumInfo.shortName == userChallenge.assessment.CurriculumName)
                        {
                            pForm.AddField("parentCurriculumId", curriculumInfo.parentCurriculumId);
                            break;
                        }
                    }
                }
            }
        }

        pForm.AddField("method", "SyncUserChallenge");

        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "SyncUserChallenge", pReceiver));
    }

    #endregion

    #region SyncUserTODOTask Method

    public void SyncUserTODOTask(DataModelUserTODOTask userTask, GameObject pReceiver)
    {
        string sToken = GetToken();
        string sHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();
        
        pForm.AddField("username", m_sUsername);
        pForm.AddField("password", sHash);
        pForm.AddField("token", sToken);
        pForm.AddField("user_id", m_nUserID);
        pForm.AddField("taskId", userTask.taskId);
        pForm.AddField("progress", userTask.progress);
        pForm.AddField("done", userTask.done.ToString());

        string sUpdatedAt = userTask.updatedAt.ToUniversalTime().ToString(TimestampFormat);
        
        pForm.AddField("updatedAt", sUpdatedAt);
        
        
        pForm.AddField("method", "SyncUserTODOTask");

        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "SyncUserTODOTask", pReceiver));
    }

    #endregion

    #region UserHasSeenLevelUp Method

    public void UserHasSeenLevelUp(GameObject pReceiver)
    {
        string sToken = GetToken();
        string sHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();
        
        pForm.AddField("username", m_sUsername);
        pForm.AddField("password", sHash);
        pForm.AddField("token", sToken);
        if (m_bIsLoggedIn)
        {
            pForm.AddField("user_id", m_nUserID);
        }
        
        pForm.AddField("method", "UserHasSeenLevelUp");

        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "UserHasSeenLevelUp", pReceiver));
    }

    #endregion

    #region AddToUserMetricTally Method

    public void AddToUserMetricTally(int eventType, int eventValue, GameObject pReceiver)
    {
        string sToken = GetToken();
        string sHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();
        
        pForm.AddField("username", m_sUsername);
        pForm.AddField("password", sHash);
        pForm.AddField("token", sToken);
        pForm.AddField("user_id", m_nUserID);
        pForm.AddField("eventType", eventType);
        pForm.AddField("eventValue", eventValue);

        pForm.AddField("method", "AddToUserMetricTally");

        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "AddToUserMetricTally", pReceiver));
    }

    #endregion

    public void HitFunnelEvent(string eventName, string eventData = null, bool aggregate = false)
    {
        if (isImageMaker == true)
        {
            Debug.Log("Skipping funnel event as this is a generator");
            return;
        }
        
        string sToken = GetToken();
        string sHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();
        
        pForm.AddField("username", m_sUsername);
        pForm.AddField("password", sHash);
        pForm.AddField("token", sToken);
        pForm.AddField("user_id", m_nUserID);
        pForm.AddField("eventName", eventName);

        if (eventData != null)
        {
            pForm.AddField("eventData", eventData);
        }

        if (aggregate)
        {
            pForm.AddField("aggregate", 1);
        }
		
        pForm.AddField("method", "HitFunnelEvent");

        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "HitFunnelEvent"));
    }

    #region GetMatchingLevels Method

    /// <summary>
    /// Gets list of levels matching critera
    /// </summary>
    /// <param name="sSearchKeywords">Keywords to search for</param>
    /// <param name="nMaxResults">Maximum amount of levels to return</param>
    /// <param name="nOffset">Designs to skip</param>
    /// <param name="requestInfo">Along with this request pass back info on what initiated this call</param>
    /// <param name="pReceiver">Callback receiver (if applicable</param>
    public void GetMatchingLevels(string sSearchKeywords, int nDesignsType, 
        int nChallengeType, bool heroGallery, int nAuthorUID, bool fromMyDesigns, 
        int nMaxResults, int nOffset, string sOrderBy, string sShowBy, string sScope, bool bLiked, 
        bool bFeatured, GameObject pReceiver, string requestInfo = null, bool hallOfFame = false, int competitionId = -1,
        bool notes = false)
    {
        WWWForm pForm = new WWWForm();
        if (m_bIsLoggedIn)
        {
            string sToken = GetToken();
            string sPasswordHash = m_sSessionToken;
            pForm.AddField("username", m_sUsername);
            pForm.AddField("password", sPasswordHash);
            pForm.AddField("token", sToken);
            pForm.AddField("user_id", m_nUserID);
        }
        pForm.AddField("Keywords", sSearchKeywords);
        pForm.AddField("Limit", nMaxResults);
        pForm.AddField("Offset", nOffset);
        pForm.AddField("OrderBy", sOrderBy);
        pForm.AddField("ShowBy", sShowBy);
        pForm.AddField("Scope", sScope);
        if (sScope == "Class")
        {
            OAuthClass oAuthClass = GetActiveOAuthClass();
            if (oAuthClass != null)
            {
                pForm.AddField(oAuthClass.oAuthType == OAuthClass.OAuthType.Google ? "googleClassId" : "cleverClassId", oAuthClass.id);
            }
        }
        pForm.AddField("IsFavorited", bLiked.ToString());

        if (bFeatured)
        {
            pForm.AddField("IsFeatured", bFeatured.ToString());
        }
        
        if (nDesignsType != -1 || heroGallery)
        {
            pForm.AddField("Type", nDesignsType);
        }
        if (nChallengeType != -1)
        {
            pForm.AddField("ChallengeType", nChallengeType);
        }
        if (nAuthorUID != -1)
        {
            pForm.AddField("OwnerUID", nAuthorUID);
        }

        if (hallOfFame)
        {
            pForm.AddField("HallOfFame", hallOfFame.ToString());
        }

        if (competitionId != -1)
        {
            pForm.AddField("competitionId", competitionId);
        }

        pForm.AddField("MyDesigns", fromMyDesigns.ToString());
        pForm.AddField("GetData", "False");
        pForm.AddField("ViewingPolicy", (int)m_eViewingPolicy);
        pForm.AddField("tData", 1);
        pForm.AddField("version", appVersion);
        if (heroGallery)
        {
            pForm.AddField("HeroGallery", 1);
        }
        pForm.AddField("method", "GetMatchingLevels");
        
        // Create a query.
        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "GetMatchingLevels", pReceiver, 20F, 0, requestInfo));
    }

    #endregion


    #region GetClosestDesigns Method

    /// <summary>
    /// Gets list of designs closest to a specific location
    /// </summary>
    /// <param name="sSearchKeywords">Keywords to search for</param>
    /// <param name="nMaxResults">Maximum amount of levels to return</param>
    /// <param name="nOffset">Designs to skip</param>
    /// <param name="vLocation">Latitude / Longitude to search</param>
    /// <param name="pReceiver">Callback receiver (if applicable</param>
    public void GetClosestDesigns(string sSearchKeywords, int nMaxResults,
        int nOffset, bool bFollowed, Vector2 vLocation, GameObject pReceiver)
    {
        WWWForm pForm = new WWWForm();
        if (m_bIsLoggedIn)
        {
            string sToken = GetToken();
            string sPasswordHash = m_sSessionToken;
            pForm.AddField("username", m_sUsername);
            pForm.AddField("password", sPasswordHash);
            pForm.AddField("token", sToken);
        }
        pForm.AddField("Keywords", sSearchKeywords);
        pForm.AddField("Limit", nMaxResults);
        pForm.AddField("Offset", nOffset);
        pForm.AddField("FollowedUsers", bFollowed.ToString());
        pForm.AddField("Latitude", (int)(System.Math.Round((double)(vLocation.x * FloatBetterPrecision))));
        pForm.AddField("Longitude", (int)(System.Math.Round((double)(vLocation.y * FloatBetterPrecision))));
        pForm.AddField("method", "GetClosestDesigns");
        
        // Create a query.
        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "GetClosestDesigns", pReceiver));
    }

    #endregion

    public void SuperPauseWaitForChange(bool isPaused, GameObject pReceiver, int retries, int timeout)
    {
        string sToken = GetToken();
        string sPasswordHash = m_sSessionToken;
        WWWForm pForm = new WWWForm();
        pForm.AddField("username", m_sUsername);
        pForm.AddField("password", sPasswordHash);
        pForm.AddField("token", sToken);
        pForm.AddField("user_id", m_nUserID);
        pForm.AddField("is_paused", isPaused ? 1 : 0);
        pForm.AddField("method", "SuperPauseWaitForChange");
        
        string killserver = LocalServer.Redirect("https://dash.portal.example/"); // the server is reached on this machine
        
        // Create a query.
        PauseManager.Instance.listenerCoroutine = PerformQuery(killserver+"super_pause", pForm, "SuperPauseWaitForChange", pReceiver, timeout, retries);
        StartCoroutine(PauseManager.Instance.listenerCoroutine);
    }
    
    #region GetDesignData Method

    /// <summary>
    /// Gets design data for a design
    /// </summary>
    /// <param name="sDesignID">Unique ID of the design to get</param>
    /// <param name="pReceiver">Callback receiver (if applicable</param>
    public void GetDesignData(string sDesignID, GameObject pReceiver = null)
    {
        WWWForm pForm = new WWWForm();
        if (m_bIsLoggedIn && isImageMaker == false)
        {
            string sToken = GetToken();
            string sPasswordHash = m_sSessionToken;
            pForm.AddField("username", m_sUsername);
            pForm.AddField("password", sPasswordHash);
            pForm.AddField("token", sToken);
            pForm.AddField("user_id", m_nUserID);
        }
        pForm.AddField("DesignUID", sDesignID);
        pForm.AddField("GetDoodlerData", 1);
        pForm.AddField("GetNewCharacterData", 1);
        pForm.AddField("method", "GetDesignData");
        
        // Create query with long timeout (needs to transfer lots of data).
        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "GetDesignData", pReceiver, 60F));
    }

    #endregion


    #region SubmitDesignDescription Method

    /// <summary>
    /// Updates the description of a design
    /// </summary>
    /// <param name="designId">Unique ID of the design to update</param>
    /// <param name="description">New description</param>
    /// <param name="pReceiver">Callback receiver (if applicable</param>
    public void SubmitDesignDescription(string designId, string description, GameObject pReceiver)
    {
        WWWForm pForm = new WWWForm();
        if (m_bIsLoggedIn)
        {
            string sToken = GetToken();
            string sPasswordHash = m_sSessionToken;
            pForm.AddField("username", m_sUsername);
            pForm.AddField("password", sPasswordHash);
            pForm.AddField("token", sToken);
            pForm.AddField("user_id", m_nUserID);
        }
        pForm.AddField("design_id", designId);
        pForm.AddField("description", description);
        pForm.AddField("method", "UpdateDesignDescription");
        
        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "UpdateDesignDescription", pReceiver));
    }

    #endregion

    #region PurchaseDesign Method

    /// <summary>
    /// Purchase a design, this gives the user ownership of a design and will change many things on the server whether or not the copy is succesfull.
    /// </summary>
    /// <param name="designUID">The uid of the original design</param>
    /// <param name="newUid">The newly generated unique id that will be given to the copied design</param>
    /// <param name="ignoreCopy">Should we ignore copying and just add to the users designs</param>
    /// <param name="pReceiver">Callback receiver (if applicable</param>
    public void PurchaseDesign(string designUID, string newUid, bool ignoreCopy, GameObject pReceiver, string newMeshUid = "")
    {
        if (string.IsNullOrEmpty(designUID))
        {
            Debug.LogError("empty designUID");
            return;
        }

        // PurchaseDesign
        string sToken = GetToken();
        string sPasswordHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();

        
        pForm.AddField("username", m_sUsername);

        if (m_bIsLoggedIn)
        {
            pForm.AddField("user_id", m_nUserID);
        }

        pForm.AddField("password", sPasswordHash);
        pForm.AddField("token", sToken);
        
        pForm.AddField("originalUID", designUID);
        if (ignoreCopy)
        {
            pForm.AddField("ignoreCopy", 1);
        }
        else
        {
            pForm.AddField("SharingPolicy", (int) m_eSharingPolicy);
        }
        if (newMeshUid != "")
        {
            pForm.AddField("newMeshUid", newMeshUid);
        }
        pForm.AddField("newUid", newUid);

        pForm.AddField("method", "PurchaseDesign");

        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "PurchaseDesign", pReceiver, 160F, clientData: newUid));
    }

    #endregion

    #region SaveDesign Method

	public void SaveDesign(string sDesignID, string sParentID, string baseParentUID, string sDisplayName, string sDescription,
		string bgColor, int nCost, int originalCost, int nDesignType, string sOtherData, byte[] aData, byte[] aCameraData, int secondsSinceModification, int editCount, int editTime, bool hasImportedData, string designImportDataJson, string editTimeMetricsJson,
		string sTags, bool bIsShared, bool bIsCustomisable, bool isAutoSave, bool bHasReplayData, string sMeshesUsed,
		string meshUid, bool readOnly, int challengeID, int challengeType, int competitionID, PrintSlotSubmission printSlotSubmission, GameObject pReceiver)
	{
        string sToken = GetToken();
        string sPasswordHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();
        
        
        pForm.AddField("username", m_sUsername);
		
		if (m_bIsLoggedIn)
        {
            pForm.AddField("user_id", m_nUserID);
        }


        pForm.AddField("password", sPasswordHash);
		pForm.AddField("token", sToken);
		pForm.AddField("DesignUID", sDesignID);
        
        if (sParentID != "")
        {
            pForm.AddField("ParentUID", sParentID);
        }

        if (baseParentUID != "")
        {
	        pForm.AddField("BaseParentUID", baseParentUID);
        }

        pForm.AddField("DisplayName", sDisplayName);
        pForm.AddField("Description", sDescription);

		if (bgColor != null)
		{
			pForm.AddField("bgColor", bgColor);
		}

        pForm.AddField("Cost", nCost);
		pForm.AddField("OriginalCost", originalCost);

		pForm.AddField("SecondsSinceModification", secondsSinceModification);
        
		pForm.AddField("Tags", sTags);
		pForm.AddField("IsShared", bIsShared.ToString());
        
		pForm.AddField("IsCustomisable", bIsCustomisable.ToString());
		pForm.AddField("Type", nDesignType);
		pForm.AddField("OtherData", sOtherData);
		pForm.AddField("MeshesUsed", sMeshesUsed);
		pForm.AddField("HasReplayData", bHasReplayData.ToString());
        
		if (isAutoSave)
		{
			pForm.AddField("AutoSave", 1);
		}
        
		if (aData != null)
		{
			pForm.AddField("Data", Convert.ToBase64String(aData));
		}
		pForm.AddField("CameraData",  Convert.ToBase64String(aCameraData));
		pForm.AddField("SharingPolicy", (int) m_eSharingPolicy);
		
		pForm.AddField("EditCount", editCount);
		
		pForm.AddField("EditingTime", editTime);

        pForm.AddField("HasImportedData", hasImportedData.ToString());
        
        if (!string.IsNullOrEmpty(meshUid))
        {
            pForm.AddField("MeshUid", meshUid);
        }

        pForm.AddField("readOnly", readOnly.ToString());
        
        if (!string.IsNullOrEmpty(designImportDataJson))
        {
	        pForm.AddField("designImportDataJson", designImportDataJson);
        }

        if (!string.IsNullOrEmpty(editTimeMetricsJson))
        {
	        pForm.AddField("editTimeMetricsJson", editTimeMetricsJson);
        }
	    
		pForm.AddField("ChallengeID", challengeID);
		pForm.AddField("ChallengeType", challengeType);
		
		pForm.AddField("CompetitionID", competitionID);
		if (printSlotSubmission != null)
		{
			pForm.AddField("printScore", printSlotSubmission.printScore);
			pForm.AddField("floatingShapes", printSlotSubmission.floatingShapes);
			pForm.AddField("isCutOff", printSlotSubmission.isCutOff.ToString());
			pForm.AddField("x", printSlotSubmission.bounds.x.ToString(CultureInfo.InvariantCulture));
			pForm.AddField("y", printSlotSubmission.bounds.y.ToString(CultureInfo.InvariantCulture));
			pForm.AddField("z", printSlotSubmission.bounds.z.ToString(CultureInfo.InvariantCulture));
			pForm.AddField("volume", printSlotSubmission.volume.ToString(CultureInfo.InvariantCulture));
		}
        
		pForm.AddField("method", "SaveDesign");

		// Create a query, must transfer lots of data, use long timeout.
        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "SaveDesign", pReceiver, 180F));
    }

    #endregion

    #region UpdateUserChallenge Method

    public void UpdateUserChallenge(string designId, string status, int challengeId, GameObject pReceiver = null, int timeMs = -1, bool bestTime = false, bool finished = true, int score = 0, int score2 = 0, int score3 = 0, string sessionUID = "")
    {
        if (challengeId == 0)
        {
            return;
        }

        string sToken = GetToken();
        string sPasswordHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();
        
        pForm.AddField("username", m_sUsername);
        pForm.AddField("user_id", m_nUserID);
        pForm.AddField("password", sPasswordHash);
        pForm.AddField("token", sToken);

        pForm.AddField("designId", designId);
        pForm.AddField("status", status);
        pForm.AddField("challengeId", challengeId);
        pForm.AddField("score", score);
        pForm.AddField("score2", score2);
        pForm.AddField("score3", score3);

        if (string.IsNullOrEmpty(sessionUID) == false)
        {
            pForm.AddField("sessionUID", sessionUID);
        }

        if (timeMs != -1)
        {
            if (bestTime)
            {
                pForm.AddField("bestTimeMs", timeMs);
            }
            else
            {
                pForm.AddField("timeMs", timeMs);
            }
        }

        pForm.AddField("finished", finished ? 1 : 0);

        pForm.AddField("method", "UpdateUserChallenge");

        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "UpdateUserChallenge", pReceiver));
    }


    public void UpdateUserMazeTime(bool isComplete, int challengeId,  string encodedTime, bool bestTime)
    {
        Debug.Log(string.Format("UpdateUserChallenge for challengeID: {0}, complete?: {1}, encoded time: {2}, bestTime?: {3}", challengeId, isComplete, encodedTime, bestTime));

        if (challengeId == 0)
        {
            return;
        }

        string sToken = GetToken();
        string sPasswordHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();

        pForm.AddField("username", m_sUsername);
        pForm.AddField("user_id", m_nUserID);
        pForm.AddField("password", sPasswordHash);
        pForm.AddField("token", sToken);

        
        
        pForm.AddField("designId", "");

        string status = isComplete ? "complete" : string.Empty;
        pForm.AddField("status", status);
        
        pForm.AddField("challengeId",  challengeId);
        pForm.AddField("score", 0);
        pForm.AddField("score2", 0);
        pForm.AddField("score3", 0);

        string timeType = bestTime ? "bestTimeMs" : "timeMs";
        pForm.AddField(timeType, encodedTime);

        pForm.AddField("finished", isComplete ? 1 : 0);

        pForm.AddField("method", "UpdateUserChallenge");
        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "UpdateUserChallenge", null));
    }

    #endregion

    #region IncrementTODOTask Method

    public void IncrementTODOTask(int TODOTaskId, int incrementBy, GameObject pReceiver = null)
    {
        string sToken = GetToken();
        string sPasswordHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();
        
        pForm.AddField("username", m_sUsername);
        if (m_bIsLoggedIn)
        {
            pForm.AddField("user_id", m_nUserID);
        }
        pForm.AddField("password", sPasswordHash);
        pForm.AddField("token", sToken);

        pForm.AddField("TODOTaskId", TODOTaskId);
        pForm.AddField("incrementBy", incrementBy);

        pForm.AddField("method", "IncrementTODOTask");

        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "IncrementTODOTask", pReceiver));
    }

    #endregion

    #region CompleteTODOTask Method

    public void CompleteTODOTask(int TODOTaskId, GameObject pReceiver)
    {
        string sToken = GetToken();
        string sPasswordHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();
        
        pForm.AddField("username", m_sUsername);
        if (m_bIsLoggedIn)
        {
            pForm.AddField("user_id", m_nUserID);
        }
        pForm.AddField("password", sPasswordHash);
        pForm.AddField("token", sToken);

        pForm.AddField("TODOTaskId", TODOTaskId);

        pForm.AddField("method", "CompleteTODOTask");

        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "CompleteTODOTask", pReceiver));
    }

    #endregion

    #region RefreshTODOTasks Method

    public void RefreshTODOTasks(GameObject pReceiver)
    {
        string sToken = GetToken();
        string sPasswordHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();
        
        pForm.AddField("username", m_sUsername);
        if (m_bIsLoggedIn)
        {
            pForm.AddField("user_id", m_nUserID);
        }
        pForm.AddField("password", sPasswordHash);
        pForm.AddField("token", sToken);


        pForm.AddField("method", "RefreshTODOTasks");

        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "RefreshTODOTasks", pReceiver));
    }

    #endregion

    #region GetOnboardingTasks Method

    public void GetOnboardingTasks(GameObject pReceiver)
    {
        string sToken = GetToken();
        string sPasswordHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();
        
        pForm.AddField("username", m_sUsername);
        if (m_bIsLoggedIn)
        {
            pForm.AddField("user_id", m_nUserID);
        }
        pForm.AddField("language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
        pForm.AddField("password", sPasswordHash);
        pForm.AddField("token", sToken);

        pForm.AddField("method", "GetOnboardingTasks");

        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "GetOnboardingTasks", pReceiver));
    }

    #endregion

    #region CompleteOnboardingTasks Method

    public void CompleteOnboardingTasks(GameObject pReceiver)
    {
        string sToken = GetToken();
        string sPasswordHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();
        
        pForm.AddField("username", m_sUsername);
        if (m_bIsLoggedIn)
        {
            pForm.AddField("user_id", m_nUserID);
        }
        pForm.AddField("password", sPasswordHash);
        pForm.AddField("token", sToken);

        pForm.AddField("method", "CompleteOnboardingTasks");

        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "CompleteOnboardingTasks", pReceiver));
    }

    #endregion

    #region AddOrRemoveTags Method

    public void AddOrRemoveTags(bool adding, string sDesignID, string sTags, bool bIsShared, GameObject pReceiver)
    {
        string sToken = GetToken();
        string sPasswordHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();
        
        pForm.AddField("username", m_sUsername);
        if (m_bIsLoggedIn)
        {
            pForm.AddField("user_id", m_nUserID);
        }
        pForm.AddField("password", sPasswordHash);
        pForm.AddField("token", sToken);
        pForm.AddField("DesignUID", sDesignID);
        pForm.AddField("IsShared", bIsShared.ToString());
        pForm.AddField("Tags", sTags);
        pForm.AddField("Adding", adding.ToString());
       

        pForm.AddField("method", "AddOrRemoveTags");

        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "AddOrRemoveTags", pReceiver));
    }
    public void ValidateThenAddOrRemoveTags(bool adding, DesignInfo designInfo, string[] tagsToAlter)
    {
	    // Not logged in, bail.
	    if (!IsLoggedIn)
	    {
		    return;
	    }

	    if (!IsConnectedToInternet)
	    {
		    return;
	    }

	    AddOrRemoveTags(adding, designInfo.globalUID, string.Join(",", tagsToAlter), designInfo.isShared, HandleSocialEvents.Instance.gameObject);
    }

    public void ValidateAndAddMeshTags(DataModelMesh meshData, string[] newTags)
    {
	    // Not logged in, bail.
	    if (!IsLoggedIn)
	    {
		    return;
	    }

	    if (!IsConnectedToInternet)
	    {
		    return;
	    }

	    AddOrRemoveMeshTags(true, meshData.uniqueID, string.Join(",", newTags), HandleSocialEvents.Instance.gameObject);
    }

    #endregion

    #region UpdateModelColors Method

    /// <summary>
    /// Updates the model colors
    /// </summary>
    /// <param name="sDesignID">Unique ID of the design to update</param>
    /// <param name="sModificationDate">Checks against server version to make sure levels match</param>
    /// <param name="pReceiver">Callback receiver (if applicable)</param>
    public void UpdateModelColors(string sDesignID, string sModificationDate, int nColorWheels, int nColorBearings, 
        int nColorTrucks, int nColorBushings, int nColorBase,
        GameObject pReceiver)
    {
        string sToken = GetToken();
        string sPasswordHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();
        
        pForm.AddField("username", m_sUsername);
        pForm.AddField("password", sPasswordHash);
        pForm.AddField("token", sToken);
        pForm.AddField("DesignUID", sDesignID);

		if (sModificationDate != "")
		{
		    pForm.AddField("ModificationDate", sModificationDate);
		}

		pForm.AddField("ColorWheels", nColorWheels);
		pForm.AddField("ColorBearings", nColorBearings);
		pForm.AddField("ColorTrucks", nColorTrucks);
		pForm.AddField("ColorBushings", nColorBushings);
        pForm.AddField("ColorBase", nColorBase);

        pForm.AddField("method", "UpdateModelColors");

        // Create a query.
        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "UpdateModelColors", pReceiver));
    }

    #endregion
#region UpdateTriggerLocation Method
    /// <summary>
    /// Updates the location of a design
    /// </summary>
    /// <param name="sDesignID">Unique ID of the design to update</param>
    /// <param name="nLatitude">Latitude</param>
    /// <param name="nLongitude">Longitude</param>
    /// <param name="sModificationDate">Checks against server version to make sure levels match</param>
    /// <param name="pReceiver">Callback receiver (if applicable)</param>
    public void UpdateTriggerLocation(string sDesignID, int nLatitude, int nLongitude, string sModificationDate, GameObject pReceiver)
    {
        string sToken = GetToken();
        string sPasswordHash = m_sSessionToken;

        WWWForm pForm = new WWWForm();
        
        pForm.AddField("username", m_sUsername);
        pForm.AddField("password", sPasswordHash);
        pForm.AddField("token", sToken);
        pForm.AddField("DesignUID", sDesignID);
        pForm.AddField("Latitude", nLatitude);
        pForm.AddField("Longitude", nLongitude);

		if (sModificationDate != "")
		{
		    pForm.AddField("ModificationDate", sModificationDate);
		}

        pForm.AddField("method", "UpdateTriggerLocation");

        // Create a query.
        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "UpdateTriggerLocation", pReceiver));
    }

    #endregion
    }
}
#endif
