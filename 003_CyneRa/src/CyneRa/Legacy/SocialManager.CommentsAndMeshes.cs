/*
 * Builds form-encoded requests to one web service at m_sServiceUrl for comments, design following,
 * mesh upload, editing, deletion, tags, drawers and mesh lookups, and also loads local audio clips
 * for note shapes. Most request methods follow the same pattern. They read GetToken() and the
 * session token, fill a WWWForm with credentials, request fields and a "method" field, then start
 * PerformQuery with the same method name and a receiver GameObject. The void methods return before
 * the request finishes. They share the login state m_sUsername, m_nUserID, m_bIsLoggedIn and
 * m_sSessionToken.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DataModel;
using CyneRa;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Networking;
using GardaZo;
using UnityEngine.UI;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine.XR.ARSubsystems;
using FishNet.Object;
using FishNet.Connection;

namespace CyneRa.Legacy
{
    public partial class SocialManager : MonoBehaviour
    {
        /// <summary>
        /// Deletes one comment on a design. The session token goes in the "password" field next to
        /// the GetToken() value. user_id is added only while logged in, so a logged-out call still
        /// sends username, password and token.
        /// </summary>
        public void DeleteComment(int commentId, string design_uid, GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            form.AddField("comment_id", commentId.ToString());
            form.AddField("design_uid", design_uid);
            form.AddField("method", "DeleteComment");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "DeleteComment", pReceiver));
        }

        /// <summary>
        /// Requests comments for a design. Credentials are attached only when logged in, so a
        /// logged-out call sends just the design UID, the limit and any optional fields.
        /// existingCommentIds and lookingForId use sentinels: an empty string or -1 leaves that
        /// field out of the form.
        /// </summary>
        public void GetComments(string sDesignID, int limit, string existingCommentIds, GameObject pReceiver, int lookingForId = -1)
        {
            WWWForm form = new WWWForm();

            if (m_bIsLoggedIn)
            {
                string sToken = GetToken();
                string sPassword = m_sSessionToken;

                form.AddField("username", m_sUsername);
                form.AddField("password", sPassword);
                form.AddField("token", sToken);
                form.AddField("user_id", m_nUserID);
            }

            form.AddField("DesignUID", sDesignID);
            form.AddField("Limit", limit);

            if (existingCommentIds != "")
            {
                form.AddField("existing_ids", existingCommentIds);
            }

            if (lookingForId != -1)
            {
                form.AddField("lookingForId", lookingForId);
            }

            form.AddField("method", "GetComments");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetComments", pReceiver));
        }

        /// <summary>
        /// Sends the caller's rating for one comment. nRate goes out unchanged as MyRate, with no
        /// range check here.
        /// </summary>
        public void RateComment(string sDesignID, int nCommentID, int nRate, GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            form.AddField("DesignUID", sDesignID);
            form.AddField("CommentUID", nCommentID);
            form.AddField("MyRate", nRate);
            form.AddField("method", "RateComment");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "RateComment", pReceiver));
        }

        /// <summary>
        /// following is sent through bool.ToString(), so the form carries "True" or "False" rather
        /// than 1 or 0. user_id is added here without checking m_bIsLoggedIn.
        /// </summary>
        public void FollowOrUnfollowDesign(bool following, string designId, GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            form.AddField("design_id", designId);
            form.AddField("user_id", m_nUserID);
            form.AddField("follow", following.ToString());
            form.AddField("method", "FollowOrUnfollowDesign");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "FollowOrUnfollowDesign", pReceiver));
        }

        /// <summary>
        /// Unlike its neighbours, this is an iterator. It does nothing until it is started with
        /// StartCoroutine or iterated, and it yields the nested PerformQuery coroutine, so a caller
        /// yielding on it resumes only after that request completes. Each null array is left out of
        /// the form, and an all-null call sends only credentials, the mesh id and the method name.
        /// It passes 300 to PerformQuery, the same value used for the other upload paths here.
        /// </summary>
        public IEnumerator EditMeshIcons(string sMeshID, byte[] aImageData, byte[] aLargeImageData, byte[] aExtraTextureData, byte[] aMeshData, GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            form.AddField("mesh_id", sMeshID);

            // The image parts use the mesh id as their file name and are all labelled image/jpg.
            if (aImageData != null)
                form.AddBinaryData("image_data", aImageData, sMeshID, "image/jpg");
            if (aLargeImageData != null)
                form.AddBinaryData("large_image_data", aLargeImageData, sMeshID, "image/jpg");
            if (aExtraTextureData != null)
                form.AddBinaryData("extra_texture_data", aExtraTextureData, sMeshID, "image/jpg");
            // Mesh bytes travel as a Base64 text field rather than a binary part, which grows them
            // by a third: every 3 bytes become 4 characters, so 300 KB becomes 400 KB of text.
            if (aMeshData != null)
                form.AddField("mesh_data", Convert.ToBase64String(aMeshData));

            form.AddField("method", "EditMeshIcons");

            // Launch request
            yield return StartCoroutine(PerformQuery(m_sServiceUrl, form, "EditMeshIcons", pReceiver, 300));
        }

        /// <summary>
        /// Changes only the title and description of a mesh. Both are always sent, even when empty.
        /// </summary>
        public void UpdateMeshInfo(string meshId, string title, string description, GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            form.AddField("meshId", meshId);
            form.AddField("title", title);
            form.AddField("description", description);
            form.AddField("method", "UpdateMeshInfo");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "UpdateMeshInfo", pReceiver));
        }
        /// <summary>
        /// aData is required: Convert.ToBase64String throws ArgumentNullException on null before
        /// the coroutine is started.
        /// </summary>
        public void AddCCMesh(string meshUID, byte[] aData, GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            form.AddField("meshUID", meshUID);
            form.AddField("Data", Convert.ToBase64String(aData));

            form.AddField("method", "AddCCMesh");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "AddCCMesh", pReceiver));
        }


        /// <summary>
        /// Uploads a new mesh with its metadata and up to three preview images, passing 300 to
        /// PerformQuery as EditMeshIcons does. The flags use mixed encodings: readOnly and IsPublic
        /// become "True"/"False", the drawer flags become 1 or 0, and several optional flags appear
        /// only when true.
        /// </summary>
        public void AddMesh(string sMeshID, string sMeshName, string sDescription, int cost, string designUid, string parentUid,
            bool readOnly, bool bIsPublic, bool bIsInDrawer, bool bIsInToyDesignerDrawer, bool bIsInVoxelDrawer, bool bIsInHeroDrawer, MeshType meshType, string sTags, 
            byte[] aData, byte[] aImageData, byte[] aLargeImageData, byte[] aExtraImageData, bool bEnsureUniqueName, int userId, bool beenScaled, 
            bool isImportedMesh, GameObject pReceiver, bool countsAsSvgImport = false)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            // A userId of -1 means no requester. Any other value is sent as requester_id next to
            // the logged-in user_id.
            if (userId != -1)
                form.AddField("requester_id", userId);

            form.AddField("MeshUID", sMeshID);
            form.AddField("DisplayName", sMeshName);
            // A null description is sent as an empty string so the field is always present.
            form.AddField("Description", (sDescription == null) ? "" : sDescription);
            form.AddField("cost", cost);
            // designUid and parentUid are omitted when null or empty.
            if (!string.IsNullOrEmpty(designUid))
            {
                form.AddField("designUid", designUid);
            }
            if (!string.IsNullOrEmpty(parentUid))
            {
                form.AddField("parentUid", parentUid);
            }
            form.AddField("readOnly", readOnly.ToString());
            form.AddField("IsPublic", bIsPublic.ToString());

            // Each drawer flag maps true to 1 and false to 0. For example, a mesh placed only in
            // the voxel drawer sends IsInDrawer=0, IsInToyDesignerDrawer=0, IsInVoxelDrawer=1 and
            // IsInHeroDrawer=0.
            form.AddField("IsInDrawer", (bIsInDrawer) ? 1 : 0);
            form.AddField("IsInToyDesignerDrawer", (bIsInToyDesignerDrawer) ? 1 : 0);
            form.AddField("IsInVoxelDrawer", (bIsInVoxelDrawer) ? 1 : 0);
            form.AddField("IsInHeroDrawer", (bIsInHeroDrawer) ? 1 : 0);

            // The enum goes out as its underlying integer. Reordering MeshType members that have
            // no explicit values therefore changes the number sent.
            form.AddField("MeshType", (int)meshType);

            form.AddField("isSVG", (countsAsSvgImport) ? 1 : 0);

            form.AddField("Tags", sTags);

            // aData is not null-checked: Convert.ToBase64String throws ArgumentNullException on
            // null, so no request is started.
            form.AddField("Data", Convert.ToBase64String(aData));

            form.AddField("method", "AddMesh");

            // EnsureUniqueName, has_been_scaled and IsImportedMesh are sent only when true, and
            // then always as 1. A false value leaves the field absent instead of sending 0.
            if (bEnsureUniqueName)
                form.AddField("EnsureUniqueName", (bEnsureUniqueName) ? 1 : 0);

            if (aImageData != null)
                form.AddBinaryData("ImageData", aImageData, sMeshID, "image/jpg");

            if (aLargeImageData != null)
                form.AddBinaryData("LargeImageData", aLargeImageData, sMeshID, "image/jpg");

            // The extra image is labelled image/png, while the other two images are labelled
            // image/jpg.
            if (aExtraImageData != null)
                form.AddBinaryData("ExtraImageData", aExtraImageData, sMeshID, "image/png");

            if (beenScaled)
                form.AddField("has_been_scaled", 1);

            if (isImportedMesh)
                form.AddField("IsImportedMesh", isImportedMesh ? 1 : 0);

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "AddMesh", pReceiver, 300));
        }

        /// <summary>
        /// Edits an existing mesh. Optional inputs use sentinels: null aData, a cost of -1 and an
        /// empty description each leave their field out. The name, source link, tags and design UID
        /// are always sent. PerformQuery gets 300 when mesh data is attached and 20 otherwise.
        /// </summary>
        public void EditMesh(string sMeshID, string sMeshName, string description, int cost, string sTags, string source_link, byte[] aData, bool updateLanguageCode, string sDesignUID, 
            GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);

            form.AddField("MeshUID", sMeshID);
            form.AddField("DisplayName", sMeshName);
            form.AddField("source_link", source_link);
            form.AddField("Tags", sTags);
            form.AddField("DesignUID", sDesignUID);
            if (aData != null)
                form.AddField("Data", Convert.ToBase64String(aData));

            // update_language is sent as 1 only when requested and is otherwise absent.
            if (updateLanguageCode)
                form.AddField("update_language", 1);

            if (cost != -1)
                form.AddField("cost", cost);

            if (description != "")
                form.AddField("description", description);

            form.AddField("method", "EditMesh");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "EditMesh", pReceiver, aData != null ? 300 : 20));
        }

        /// <summary>
        /// Deletes by display name rather than by UID, under the same DisplayName key that AddMesh
        /// uses for the name.
        /// </summary>
        public void DeleteMeshByName(string sMeshName, GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);

            form.AddField("DisplayName", sMeshName);
            form.AddField("method", "DeleteMeshByName");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "DeleteMeshByName", pReceiver));
        }

        /// <summary>
        /// Deletes the mesh identified by UID together with its associated design, sent under the
        /// meshUid key.
        /// </summary>
        public void DeleteMeshAndAssociatedDesign(string meshUid, GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            form.AddField("meshUid", meshUid);
            form.AddField("method", "DeleteMeshAndAssociatedDesign");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "DeleteMeshAndAssociatedDesign", pReceiver));
        }

        /// <summary>
        /// Sends no username, token or user_id at all, only the mesh UID and the method name.
        /// </summary>
        public void DeleteMeshIfNotUsed(string sMeshUID, GameObject pReceiver)
        {
            WWWForm form = new WWWForm();
            form.AddField("MeshUID", sMeshUID);
            form.AddField("method", "DeleteMeshIfNotUsed");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "DeleteMeshIfNotUsed", pReceiver));
        }

        /// <summary>
        /// One call serves both directions. adding is sent as "True" or "False", and the same Tags
        /// string is used either way.
        /// </summary>
        public void AddOrRemoveMeshTags(bool adding, string sMeshID, string sTags, GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);

            form.AddField("adding", adding.ToString());
            form.AddField("MeshUID", sMeshID);
            form.AddField("Tags", sTags);
            form.AddField("method", "AddOrRemoveMeshTags");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "AddOrRemoveMeshTags", pReceiver));
        }

        /// <summary>
        /// Removes a tag text for the current user. user_id is added whether or not m_bIsLoggedIn
        /// is set.
        /// </summary>
        public void RemoveMeshTagByUser(string tagText, GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);

            form.AddField("tagText", tagText);
            form.AddField("method", "RemoveMeshTagByUser");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "RemoveMeshTagByUser", pReceiver));
        }

        /// <summary>
        /// Replaces a mesh's picture. This form never carries user_id, and the image part is named
        /// after the mesh id.
        /// </summary>
        public void SetMeshPicture(string sMeshID, byte[] aData, GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);

            form.AddField("MeshUID", sMeshID);
            form.AddBinaryData("ImageData", aData, sMeshID, "image/jpg");

            form.AddField("method", "SetMeshPicture");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetMeshPicture", pReceiver));
        }

        /// <summary>
        /// Only the Voxel design type adds IsVoxel=1. Every other type sends no type field, so the
        /// form cannot tell those types apart.
        /// </summary>
        public void AddMeshToDrawer(string sMeshID, EnuDesignType eDesignType, GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);

            form.AddField("MeshUID", sMeshID);
            if (eDesignType == EnuDesignType.Voxel)
                form.AddField("IsVoxel", 1);

            form.AddField("method", "AddMeshToDrawer");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "AddMeshToDrawer", pReceiver));
        }

        /// <summary>
        /// The drawer is identified by MeshType's integer value here, while AddMeshToDrawer takes a
        /// design type, so the two calls do not accept the same kind of argument.
        /// </summary>
        public void RemoveMeshFromDrawer(string sMeshID, MeshType meshType, GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);

            form.AddField("MeshUID", sMeshID);
            form.AddField("meshType", (int)meshType);
            
            form.AddField("method", "RemoveMeshFromDrawer");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "RemoveMeshFromDrawer", pReceiver));
        }

        /// <summary>
        /// Sends only credentials. PerformQuery gets two extra arguments, 20 and 1, unlike most
        /// calls here.
        /// </summary>
        public void CheckSvgImportAllowed(GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);

            form.AddField("method", "CheckSvgImportAllowed");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "CheckSvgImportAllowed", pReceiver, 20, 1));
        }

        /// <summary>
        /// pack_type maps design types to numbers: Hero sends 2, Voxel sends 1 and any other type
        /// sends 0.
        /// </summary>
        public void GetShapePacks(EnuDesignType designType, GameObject pReceiver)
        {
            Debug.Log("Getting Shape Packs");
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);

            // Now the fields we wanna send
            form.AddField("pack_type", ((designType == EnuDesignType.Hero) ? 2 : ((designType == EnuDesignType.Voxel) ? 1 : 0)));
            form.AddField("method", "GetShapePacks");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetShapePacks", pReceiver));
        }

        /// <summary>
        /// GetMeshInfoForCategory, GetMeshInfoForHeroCategory and GetMeshInfoForVoxelCategory build
        /// identical forms that differ only in the method name. shapeExplorer adds shapeExplorer=1
        /// when true and nothing when false.
        /// </summary>
        public void GetMeshInfoForCategory(string category, bool shapeExplorer, GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);

            if (shapeExplorer)
                form.AddField("shapeExplorer", 1);
            form.AddField("category", category);
            form.AddField("method", "GetMeshInfoForCategory");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetMeshInfoForCategory", pReceiver));
        }

        /// <summary>
        /// meshType is sent as its integer value under the meshType key.
        /// </summary>
        public void GetHeroSlotMeshes(MeshType meshType, GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);
            
            form.AddField("meshType", (int)meshType);
            form.AddField("method", "GetHeroSlotMeshes");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetHeroSlotMeshes", pReceiver));
        }

        /// <summary>
        /// Builds the same form as GetMeshInfoForCategory, but with the hero method name.
        /// </summary>
        public void GetMeshInfoForHeroCategory(string category, bool shapeExplorer, GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);

            if (shapeExplorer)
                form.AddField("shapeExplorer", 1);
            form.AddField("category", category);
            form.AddField("method", "GetMeshInfoForHeroCategory");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetMeshInfoForHeroCategory", pReceiver));
        }

        /// <summary>
        /// Builds the same form as GetMeshInfoForCategory, but with the voxel method name.
        /// </summary>
        public void GetMeshInfoForVoxelCategory(string category, bool shapeExplorer, GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);

            if (shapeExplorer)
                form.AddField("shapeExplorer", 1);
            form.AddField("category", category);
            form.AddField("method", "GetMeshInfoForVoxelCategory");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetMeshInfoForVoxelCategory", pReceiver));
        }

        /// <summary>
        /// Voxel adds isVoxelMesh=1, Hero adds isHeroMesh=1, and any other design type adds
        /// neither. forcedMeshId defaults to "" and is sent only when set. PerformQuery gets 60.
        /// </summary>
        public void GetMeshForLuckyDip(EnuDesignType designType, GameObject pReceiver, string forcedMeshId = "")
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);

            if (designType == EnuDesignType.Voxel)
                form.AddField("isVoxelMesh", 1);
            else if (designType == EnuDesignType.Hero)
                form.AddField("isHeroMesh", 1);

            if (forcedMeshId != "")
                form.AddField("forcedMeshId", forcedMeshId);

            form.AddField("method", "GetMeshForLuckyDip");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetMeshForLuckyDip", pReceiver, 60));
        }

        /// <summary>
        /// All three selectors are optional, with "" as the sentinel for meshId and
        /// internalCategory and -1 for packId. A call with every sentinel sends only credentials
        /// and the method name.
        /// </summary>
        public void GetMeshTopDesignsAndRelated(string meshId, int packId, string internalCategory, GameObject pReceiver)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);

            if (meshId != "")
                form.AddField("meshId", meshId);
            if (packId != -1)
                form.AddField("packId", packId);
            if (internalCategory != "")
                form.AddField("internalCategory", internalCategory);

            form.AddField("method", "GetMeshTopDesignsAndRelated");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetMeshTopDesignsAndRelated", pReceiver));
        }

        /// <summary>
        /// Asks for mesh info using the text stored in PlayerPrefs under
        /// LastMeshInfoUpdateForCurrentUser. GetString returns "" when the key is missing, and in
        /// that case sinceDate is omitted.
        /// </summary>
        public void GetMeshInfoOnLogin(GameObject pReceiver)
        {
            string lastUpdate = PlayerPrefs.GetString("LastMeshInfoUpdateForCurrentUser");

            DateTime lastUpdateDateTime = DateTime.MinValue;
            string token = GetToken();
            string password = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", password);
            form.AddField("token", token);

            if (lastUpdate != "")
            {
                // The TryParse result is not checked. On unparsable text, lastUpdateDateTime
                // becomes DateTime.MinValue and that date is still sent. Both parsing and ToString
                // use the current culture, so the sent text follows the device's date format
                // rather than the stored one.
                DateTime.TryParse(lastUpdate, out lastUpdateDateTime);
                form.AddField("sinceDate", lastUpdateDateTime.ToString());
            }
            form.AddField("method", "GetMeshInfoOnLogin");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetMeshInfoOnLogin", pReceiver, 60));
        }

        /// <summary>
        /// meshIds are joined with commas, so ["a1","b2"] becomes "a1,b2". An empty list sends an
        /// empty string, and a null list throws in ToArray before any request. isGenerator is 1
        /// when Instance.isImageMaker is set and 0 otherwise.
        /// </summary>
        public void GetBasicMeshInfo(List<string> meshIds, GameObject pReceiver)
        {
            string token = GetToken();
            string password = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("isGenerator", (Instance.isImageMaker) ? 1 : 0);
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", password);
            form.AddField("token", token);

            form.AddField("meshIds", string.Join(",", meshIds.ToArray()));
            form.AddField("method", "GetBasicMeshInfo");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetBasicMeshInfo", pReceiver, 60));
        }

        /// <summary>
        /// Unlocks several shapes for one cost. The ids are comma-joined as in GetBasicMeshInfo,
        /// and cost is sent as given.
        /// </summary>
        public void UnlockShapes(List<string> meshIds, int cost, GameObject pReceiver)
        {
            string token = GetToken();
            string password = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField("password", password);
            form.AddField("token", token);

            form.AddField("meshIds", string.Join(",", meshIds.ToArray()));
            form.AddField("cost", cost);

            form.AddField("method", "UnlockShapes");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "UnlockShapes", pReceiver));
        }

        /// <summary>
        /// Has no receiver parameter: the reply goes to HandleSocialEvents.Instance's GameObject.
        /// sOwnedMeshIDs is passed through unchanged, so the caller chooses the id separator.
        /// user_id is sent without a login check.
        /// </summary>
        public void GetMeshesToSync(string sOwnedMeshIDs)
        {
            string sToken = GetToken();
            string sPassword = m_sSessionToken;

            WWWForm form = new WWWForm();
            form.AddField("username", m_sUsername);
            form.AddField("user_id", m_nUserID);
            form.AddField("password", sPassword);
            form.AddField("token", sToken);

            form.AddField("MeshIDs", sOwnedMeshIDs);
            form.AddField("method", "GetMeshesToSync");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetMeshesToSync", HandleSocialEvents.Instance.gameObject));
        }

        /// <summary>
        /// Returns at once when bInGroups is true, sending nothing and leaving pReceiver uncalled
        /// by this method. Otherwise it sends no credentials, but adds the loaded culture's
        /// language code and appVersion. It gives PerformQuery 100000 instead of 180 when
        /// ProductCreator.saveDefaultMeshData is set, followed by 3 and the design UID.
        /// </summary>
        public void GetMissingMeshes(bool bInGroups, string sDesignUID, string sMissingIDs, GameObject pReceiver, bool data = true)
        {
            if (bInGroups)
                return;

            WWWForm form = new WWWForm();
            form.AddField("DesignUID", sDesignUID);
            form.AddField("MeshIDs", sMissingIDs);
            form.AddField("language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            form.AddField("version", appVersion);
            form.AddField("method", "GetMissingMeshes");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetMissingMeshes", pReceiver, ProductCreator.saveDefaultMeshData ? 100000 : 180, 3, sDesignUID));
        }

        /// <summary>
        /// Searches meshes by keywords with paging, sending nMaxResults as Limit and nOffset as
        /// Offset. Credentials are added only when logged in. SkipInDrawer=0 and popularAndMyTags=1
        /// are fixed on every call.
        /// </summary>
        public void GetMatchingMeshes(string sSearchKeywords, int type, int nMaxResults, int nOffset, bool bGetOwnedMeshes, GameObject pReceiver)
        {
            WWWForm form = new WWWForm();

            if (m_bIsLoggedIn)
            {
                string sToken = GetToken();
                string sPassword = m_sSessionToken;

                form.AddField("username", m_sUsername);
                form.AddField("password", sPassword);
                form.AddField("token", sToken);
                form.AddField("user_id", m_nUserID);
            }

            form.AddField("Keywords", sSearchKeywords);
            form.AddField("Limit", nMaxResults);
            form.AddField("Offset", nOffset);
            form.AddField("Type", type);
            form.AddField("SkipInDrawer", 0);
            form.AddField("popularAndMyTags", 1);
            form.AddField("method", "GetMatchingMeshes");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetMatchingMeshes", pReceiver));
        }

        /// <summary>
        /// Fetches the data of one mesh by UID, with credentials only when logged in. PerformQuery
        /// gets 240, more than most lookups here.
        /// </summary>
        public void GetMeshData(string sMeshID, GameObject pReceiver)
        {
            WWWForm form = new WWWForm();

            if (m_bIsLoggedIn)
            {
                string sToken = GetToken();
                string sPassword = m_sSessionToken;

                form.AddField("username", m_sUsername);
                form.AddField("password", sPassword);
                form.AddField("token", sToken);
                form.AddField("user_id", m_nUserID);
            }

            form.AddField("MeshUID", sMeshID);
            form.AddField("method", "GetMeshData");

            // Launch request
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetMeshData", pReceiver, 240));
        }

        /// <summary>
        /// Starts GetFileCoroutine with every argument forwarded and returns immediately, so
        /// callers cannot wait on the download through this method.
        /// </summary>
        public void GetFile(string uid, string url, string filenameSuffix = "", bool importingMesh = false, bool loadingDesign = false, bool designDownload = false, bool isZip = false, ShapeCanvas canvas = null, GroupNotification groupNotification = null, bool audioFile = false)
        {
            StartCoroutine(GetFileCoroutine(uid, url, filenameSuffix, importingMesh, loadingDesign, designDownload, isZip, canvas, groupNotification, audioFile));
        }

        /// <summary>
        /// Loads a local OGG file as an AudioClip and attaches it to the note shape whose integer
        /// UID is the file name, so ".../1234.ogg" targets shape 1234. A missing file only logs an
        /// error. The clip is used only when its length is positive and the open design's globalUID
        /// equals designUID, so a clip that finishes loading after a design switch is dropped.
        /// </summary>
        public IEnumerator GetOggAudioClip(string designUID, string filePath)
        {
            if (!File.Exists(filePath))
            {
                Debug.LogError("Error loading audio file. Path doesn't exist!");
                yield break;
            }

            using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(filePath, AudioType.OGGVORBIS))
            {
                ((DownloadHandlerAudioClip)www.downloadHandler).streamAudio = false;
                // streamAudio was turned off above, so the clip comes from the complete download
                // rather than being streamed while it arrives.
                yield return www.SendWebRequest();

                // Connection and protocol errors are only logged, and no note receives a clip.
                if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError(www.error);
                }
                else
                {
                    string filename = Path.GetFileNameWithoutExtension(filePath);
                    DownloadHandlerAudioClip dlHandler = (DownloadHandlerAudioClip)www.downloadHandler;

                    if (dlHandler.isDone)
                    {
                        AudioClip audioClip = dlHandler.audioClip;
                        if (audioClip != null)
                        {
                            // The clip is read again with GetContent, replacing the
                            // dlHandler.audioClip value used for the null check.
                            audioClip = DownloadHandlerAudioClip.GetContent(www);
                            DesignInfo design = ShapeManager.Instance.GetDesign();
                            if (audioClip.length > 0 && design.globalUID == designUID)
                            {
                                int shapeUID;
                                string filenameWithExtension = new Uri(filePath).LocalPath;
                                string filenameWithoutExtesion = Path.GetFileNameWithoutExtension(filenameWithExtension);
                                // A file name that is not a whole number, such as "intro", fails
                                // TryParse, and the clip is attached nowhere.
                                if (int.TryParse(filenameWithoutExtesion, out shapeUID))
                                {
                                    GameObject shapeObj = ShapeManager.Instance.shapeCanvas.ShapesDict[shapeUID];
                                    if (shapeObj != null)
                                    {
                                        ViewShape viewShape = shapeObj.GetComponent<ViewShape>();
                                        // Each link is checked because a shape may lack a
                                        // ViewShape, a note shape, or a world note UI.
                                        if (viewShape != null && viewShape.noteShape != null && viewShape.noteShape.uIWorldNote != null)
                                        {
                                            viewShape.noteShape.uIWorldNote.SetAudioClip(audioClip);
                                        }
                                    }

                                    // The presentation panel receives the clip even when the world
                                    // note could not be updated.
                                    ReferenceManagerStart.Instance.presentationPanel.AddAudioClipToNote(shapeUID, audioClip);
                                    // A .wav with the same base name is removed once the OGG is
                                    // attached, so 1234.ogg removes 1234.wav.
                                    string wavAudioFilePath = Path.ChangeExtension(filePath, ".wav");
                                    if (File.Exists(wavAudioFilePath))
                                        File.Delete(wavAudioFilePath);

                                }
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Couldn't find a valid AudioClip.");
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Fills the buffer with a 440 Hz sine wave. position counts samples across calls, so the
        /// wave continues smoothly from one buffer to the next. Each sample advances the phase by
        /// 2π·440/samplingRate, about 0.0627 radians at 44100 Hz. The signature matches Unity's
        /// AudioClip PCM reader callback.
        /// </summary>
        private void OnAudioRead(float[] data)
        {
            int count = 0;
            while (count < data.Length)
            {
                data[count] = Mathf.Sin(2 * Mathf.PI * (440.0f / samplingRate) * position);
                position++;
                ++count;
            }
        }

        /// <summary>
        /// Sets the sample counter, so the next OnAudioRead continues the sine phase from
        /// newPosition, and 0 restarts it.
        /// </summary>
        private void OnAudioSetPosition(int newPosition)
        {
            position = newPosition;
        }


        /// <summary>
        /// Raises _abortMesh and clears ShapeManager's pending shapeToAdd string.
        /// </summary>
        public void CancelAddShape()
        {
            _abortMesh = true;
            ShapeManager.Instance.shapeToAdd = string.Empty;
        }
    }
}
