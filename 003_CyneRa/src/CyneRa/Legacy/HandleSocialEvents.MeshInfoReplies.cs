/*
 * Applies server replies about meshes, and a few account replies, to the app's shared singletons:
 * each reply method takes a dictionary decoded from a server message, usually checks its "result"
 * code (non-zero means success), and then updates MeshManager, HeroEditor, ShapeExplorer,
 * PopulateAssets or PopupManager. ParseMesh is the common step that turns one server mesh record
 * into a DataModelMesh registered in MeshManager. GetBasicMeshInfoReply calls it for every record
 * and then sorts the results into drawer and category id lists according to "request_type". Those
 * lists (meshInDrawerIDs, meshInVoxelDrawerIDs and the per-category dictionaries) are fields
 * shared between replies, so a category reply clears its drawer list before parsing and copies it
 * into the category dictionary afterwards. The hero unlock coroutine waits until MakerAssets has
 * finished loading local meshes before it applies unlock flags.
 */
using CyneRa.SvgImporter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyneRa.Legacy
{
    public partial class HandleSocialEvents : MonoBehaviour, IMessageReplyHandler
    {
        /// <summary>
        /// Coroutine that applies the server's list of unlocked hero meshes to every mesh in
        /// MeshManager whose type value is 100 or higher. It yields one frame at a time while
        /// MakerAssets is still loading local meshes, so that locally loaded meshes exist before
        /// their flags are set.
        /// </summary>
        IEnumerator SetLockedStatusOfHeroMeshesCoroutine(Dictionary<string, object> aData)
        {
            while (MakerAssets.Instance.isLoadingLocalMeshes)
            {
                yield return null;
            }

            // The wait flag is cleared before the login check, so a logged-out user also stops
            // waiting, even though no unlock state changes.
            isWaitingForHeroMeshes = false;
            if (!isLoggedIn)
            {
                yield break;
            }

            // Each entry is read for "mesh_uid" and, when not null, "created_at"; the cast throws
            // if "unlockedHeroMeshes" is absent or holds another type.
            Dictionary<string, object>[] unlockedHeroMeshes =
                (Dictionary<string, object>[]) aData["unlockedHeroMeshes"];

            // The list is treated as complete: a hero mesh found in it becomes unlocked, and any
            // hero mesh not found becomes locked.
            foreach (var t in MeshManager.Instance.Meshes.Values)
            {
                if ((int)t.meshType >= 100)
                {
                    var newUnlocked = false;
                    // Linear search per mesh, so the work grows with the number of hero meshes
                    // times the number of unlocked entries; the break stops at the first uid
                    // match.
                    foreach (var t1 in unlockedHeroMeshes)
                    {
                        if ((string)t1["mesh_uid"] == t.uniqueID)
                        {
                            newUnlocked = true;

                            // The server time is taken as UTC and converted to local time, so
                            // 10:00 becomes 12:00 on a machine at UTC+2; a null or unparsable
                            // value falls back to the current local time.
                            if (t1["created_at"] != null && DateTime.TryParse((string) t1["created_at"], out t.unlockedOn))
                            {
                                t.unlockedOn = DateTime.SpecifyKind(t.unlockedOn, DateTimeKind.Utc).ToLocalTime();
                            }
                            else
                            {
                                t.unlockedOn = DateTime.Now;
                            }
                            break;
                        }
                    }

                    // Metadata is saved only when the unlocked flag actually changes, so unchanged
                    // meshes are not rewritten, although unlockedOn on a matched mesh is updated
                    // in memory either way.
                    if (t.unlocked != newUnlocked)
                    {
                        t.unlocked = newUnlocked;
                        t.SaveMetadata(false);
                    }
                }
            }
            // The hero editor only reselects its selected slot when an instance exists, which lets
            // this coroutine run without the editor open.
            if (HeroEditor.Instance)
                HeroEditor.Instance.ReselectSelectedSlot();
        }

        /// <summary>
        /// Builds or updates the DataModelMesh for one server record keyed by "MeshUID", copies the
        /// record into it, saves its metadata and returns it. It returns null for a mesh already
        /// marked deleted locally, and callers skip those. The keys MeshUID, ModificationDate,
        /// DisplayName, OwnerUID, IsPublic, UseCount, source_link, design_uid and cost are read
        /// without a presence check, so a missing one or a non-numeric value for a parsed field
        /// throws.
        /// </summary>
        public DataModelMesh ParseMesh(Dictionary<string, object> meshData)
        {
            // Mesh datamodel to be created from parsed server info
            string meshUID = (string) meshData["MeshUID"];
            DateTime date;

            // The modification date is read as UTC and stored in local time; an unparsable value
            // becomes the current local time.
            if (DateTime.TryParse((string) meshData["ModificationDate"], out date))
            {
                date = DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();
            }
            else
            {
                date = DateTime.Now;
            }

            // An existing instance is reused, so there is one object per uid and references held
            // elsewhere see the new values.
            DataModelMesh dataModelMesh = MeshManager.Instance.GetMeshData(meshUID);
            if (dataModelMesh == null)
            {
                dataModelMesh = new DataModelMesh();
                dataModelMesh.uniqueID = meshUID;
                MeshManager.Instance.AddMeshData(dataModelMesh);
            }
            else if (dataModelMesh.wasDeleted)
            {
                // Deleted meshes are ignored: nothing on them is changed or saved.
                return null;
            }

            if (dataModelMesh.waitingForResponse)
            {
                // The icon texture has to be recreated because we updated with the data we parsed from the server either in the form of
                // an actual texture if we already have it in cache or the URL for down loading it if we don't 
                dataModelMesh.texture = null;
            }
            // Clearing the flag marks the mesh as answered, so a later parse of the same mesh does
            // not clear its texture again.
            dataModelMesh.waitingForResponse = false;
            dataModelMesh.meshName = (string) meshData["DisplayName"];

            if (meshData.ContainsKey("localised_name"))
            {
                dataModelMesh.SetLocalisedName((string) meshData["localised_name"]);
            }
            else
            {
                // Without a localised name, the display name is used with underscores replaced by
                // spaces, so "red_cube" becomes "red cube".
                dataModelMesh.SetLocalisedName(dataModelMesh.meshName.Replace("_", " "));
            }
            
            if (meshData.ContainsKey("localised_description"))
            {
                dataModelMesh.SetLocalisedDescription((string) meshData["localised_description"] );
            }
            else
            {
                // Without a localised description, "description" is required and used instead.
                dataModelMesh.SetLocalisedDescription((string) meshData["description"]);
            }
            
            // The type arrives as a numeric string and defaults to 0 when absent; the cast to the
            // enum does not check that the number names a member.
            dataModelMesh.meshType =
                (DataModel.MeshType) (meshData.ContainsKey("type") ? int.Parse((string) meshData["type"]) : 0);

            // Optional picture URLs and the language code default to an empty string rather than
            // null, so later checks such as string.IsNullOrEmpty treat absent and empty alike.
            dataModelMesh.pictureUrl = meshData.ContainsKey("picture_url") ? (string) meshData["picture_url"] : "";
            dataModelMesh.largePictureUrl = meshData.ContainsKey("large_picture_url") ? (string) meshData["large_picture_url"] : "";
            dataModelMesh.extraTextureUrl = meshData.ContainsKey("extra_picture_url") ? (string) meshData["extra_picture_url"] : "";
            dataModelMesh.languageCode = meshData.ContainsKey("language_code") ? (string) meshData["language_code"] : "";
            
            dataModelMesh.ownerID = int.Parse((string) meshData["OwnerUID"]);
            // Only the exact string "t" counts as public; any other value, "true" included, gives
            // false.
            dataModelMesh.isPublic = (string) meshData["IsPublic"] == "t";
            dataModelMesh.useCount = int.Parse((string) meshData["UseCount"]);
            dataModelMesh.modificationDate = date;
            dataModelMesh.source_link = (string)meshData["source_link"];
            // parent_uid stays null both when the key is missing and when its value is null.
            dataModelMesh.parentUID = meshData.ContainsKey("parent_uid") && meshData["parent_uid"] != null ? (string)meshData["parent_uid"] : null;
            // Meshes listed in _basicShapeIds (for Basic or ThreeD types) or _classicShapeIds (for
            // Voxel) are always unlocked whatever the record says; every other mesh is unlocked
            // only when "unlocked" is exactly "t".
            if (((dataModelMesh.meshType == DataModel.MeshType.Basic || dataModelMesh.meshType == DataModel.MeshType.ThreeD) && _basicShapeIds.Contains(meshUID)) ||
                (dataModelMesh.meshType == DataModel.MeshType.Voxel && _classicShapeIds.Contains(meshUID)))
            {
                dataModelMesh.unlocked = true;
            }
            else
            {
                dataModelMesh.unlocked = meshData.ContainsKey("unlocked") && (string) meshData["unlocked"] == "t";
            }

            dataModelMesh.designUid = (string) meshData["design_uid"];
            dataModelMesh.isOnServer = true;

            // unlockedOn is only written when the record has a non-null "unlocked_on"; otherwise
            // the value already on the mesh is kept.
            if (meshData.ContainsKey("unlocked_on") && meshData["unlocked_on"] != null)
            {
                if (DateTime.TryParse((string) meshData["unlocked_on"], out dataModelMesh.unlockedOn))
                {
                    dataModelMesh.unlockedOn = DateTime.SpecifyKind(dataModelMesh.unlockedOn, DateTimeKind.Utc).ToLocalTime();
                }
                else
                {
                    dataModelMesh.unlockedOn = DateTime.Now;
                }
            }

            // cost is required and parsed; original_cost is optional and becomes 0 when missing or
            // null.
            dataModelMesh.cost = int.Parse((string) meshData["cost"]);
            dataModelMesh.originalCost = meshData.ContainsKey("original_cost") && meshData["original_cost"] != null
                ? int.Parse((string) meshData["original_cost"])
                : 0;

            // category and rarity are overwritten only when present, so a record without them
            // keeps whatever the mesh held before.
            if (meshData.ContainsKey("category"))
            {
                dataModelMesh.category = (string) meshData["category"];
            }

            if (meshData.ContainsKey("rarity"))
            {
                dataModelMesh.rarity = (string) meshData["rarity"];
            }
            // Tags are cleared first so that parsing the same mesh again starts from an empty
            // list; popular tags and then the user's own tags are both passed to ExtractMeshTags.
            dataModelMesh.tagDatas.Clear(); 
            if (meshData.ContainsKey("PopularTags"))
            {
                var tagData = (Dictionary<string, object>[]) meshData["PopularTags"];
                ExtractMeshTags(dataModelMesh, tagData);
            }

            if (meshData.ContainsKey("MyTags"))
            {
                var tagData = (Dictionary<string, object>[]) meshData["MyTags"];
                ExtractMeshTags(dataModelMesh, tagData);
            }

            // An owner id of -1 or a missing "OwnerName" gives an empty name; the next line also
            // turns a null server value into an empty string.
            dataModelMesh.ownerName = dataModelMesh.ownerID != -1 && meshData.ContainsKey("OwnerName")
                ? (string) meshData["OwnerName"]
                : "";

            dataModelMesh.ownerName = dataModelMesh.ownerName ?? "";

            // Metadata is saved on every successful parse, including updates to an existing mesh.
            dataModelMesh.SaveMetadata(false);
            return dataModelMesh;
        }

        /// <summary>
        /// The whole reply is handed to SvgImportPolicy, which applies it itself.
        /// </summary>
        private void CheckSvgImportAllowedReply(Dictionary<string, object> aData)
        {
            SvgImportPolicy.ApplyServerReply(aData);
        }

        /// <summary>
        /// On a non-zero result, removes a hero mesh (type value 100 or higher) from the share
        /// list, from its hero editor slot, from MeshManager and from MakerAssets; meshes of lower
        /// types and unknown uids are left alone.
        /// </summary>
        private void RemoveMeshFromDrawerReply(Dictionary<string, object> aData)
        {
            if ((int) aData["result"] != 0)
            {
                string meshUID = (string) aData["MeshUID"];
                DataModelMesh mesh = MeshManager.Instance.GetMeshData(meshUID);
                if (mesh != null && (int)mesh.meshType >= 100)
                {
                    var meshType = mesh.meshType;
                    // Face meshes are kept in the head slot's list, the same mapping
                    // GetBasicMeshInfoReply uses when it fills the slots.
                    if (meshType == DataModel.MeshType.BasicHeroFace)
                        meshType = DataModel.MeshType.BasicHeroHead;
                    meshesToShare.Remove(meshUID);
                    // Each link is checked because the editor, its slot dictionary or the slot's
                    // list may not exist yet.
                    if (HeroEditor.Instance != null && HeroEditor.Instance.meshesBySlot != null &&
                        HeroEditor.Instance.meshesBySlot.ContainsKey(meshType) &&
                        HeroEditor.Instance.meshesBySlot[meshType] != null &&
                        HeroEditor.Instance.meshesBySlot[meshType].Contains(mesh))
                    {
                        HeroEditor.Instance.meshesBySlot[meshType].Remove(mesh);
                    }
                    MeshManager.Instance.RemoveMesh(meshUID);
                    MakerAssets.Instance.DeleteMesh(meshUID);
                }
            }
        }

        /// <summary>
        /// Handles the reply to a log email: the loading indicator is always hidden, and replies
        /// flagged "automated" equal to 1 stop there. For other replies, success shows a
        /// confirmation popup and activates logButtonShield only while logged in; failure opens the
        /// log file input again when there is log data to send.
        /// </summary>
        void EmailUserQuestionReply(Dictionary<string, object> aData)
        {
            LoginManager.Instance.HideLoadingIndicator();

            // A missing "automated" key counts as a manual send.
            if (!aData.ContainsKey("automated") || (int)aData["automated"] != 1)
            {
                if ((int)aData["result"] != 0)
                {
                    if (SocialManager.Instance.m_bIsLoggedIn)
                    {
                        // Popup texts come from SmartLocalization keys, so the message follows the
                        // loaded language.
                        var languageManager = global::SmartLocalization.LanguageManager.Instance;
                        PopupManager.Instance.ShowInfoPopup(
                            languageManager.GetTextValue("PopupTutorialHair5Header"),
                            languageManager.GetTextValue("PopupSendLogFileSuccess"),
                            languageManager.GetTextValue("ButtonOk"));
                            
                        UserSettings.Instance.logButtonShield.SetActive(true);
                    }
                }
                else
                {
                    // On failure the file input is only reopened when SocialManager still has
                    // non-empty output log data.
                    if (!String.IsNullOrEmpty(SocialManager.Instance.GetOutputLogData()))
                    {
                        StartCoroutine(MakerAssets.Instance.ShowFileInput(FileInputType.Log, 0));
                    }
                }
            }
        }

        /// <summary>
        /// Handles every basic mesh info reply, dispatching on "request_type" in three passes:
        /// first it picks the array of mesh records and clears the drawer lists that reply
        /// rebuilds, then it parses each record and files it into drawer, category or hero lists,
        /// and finally it finishes per request type. A zero result only has handling for shaper and
        /// voxel category requests. OnGetBasicMeshInfoDataReceived is raised at the end unless the
        /// login branch returns early.
        /// </summary>
        void GetBasicMeshInfoReply(Dictionary<string, object> aData)
        {
            string requestType = (string) aData["request_type"];

            // packsLoading is cleared before the result check, so a failed pack request also stops
            // the loading state.
            if (requestType == "GetShapePacks")
            {
                ShapeExplorer.Instance.packsLoading = false;
            }

            if ((int) aData["result"] != 0)
            {
                // We got mesh info. Parse it
                Dictionary<string, object>[] meshArray = null;

                // Local list of hero mesh uids seen in this reply only; it becomes the category
                // list for GetMeshInfoForHeroCategory.
                var meshInCategoryIDs = new List<string>();

                if (requestType == "GetMeshInfoForCategory")
                {
                    meshArray = (Dictionary<string, object>[]) ((Dictionary<string, object>) aData["meshesFound"])["meshes"];
                    // The drawer list is cleared before parsing so it ends up holding exactly this
                    // reply's Basic and ThreeD meshes, which are then copied into
                    // meshInCategoriesIds.
                    meshInDrawerIDs.Clear();
                }
                else if (requestType == "GetMeshInfoForVoxelCategory")
                {
                    meshArray = (Dictionary<string, object>[]) ((Dictionary<string, object>) aData["meshesFound"])["meshes"];
                    meshInVoxelDrawerIDs.Clear();
                }
                else if (requestType == "GetMeshInfoForHeroCategory" || requestType == "GetHeroSlotMeshes")
                {
                    // No "meshesFound" means the slot has no meshes: the slot list is made empty
                    // if needed and the editor is told at once, leaving meshArray null so the
                    // parse loop does nothing.
                    if (aData.ContainsKey("meshesFound") == false || aData["meshesFound"] == null)
                    {
                        DataModel.MeshType meshType = DataModel.MeshType.BasicHeroHead;
                        // The slot defaults to the head when the reply gives no "meshType", and a
                        // face type is mapped to the head slot.
                        if (aData.ContainsKey("meshType"))
                            meshType = (DataModel.MeshType) int.Parse((string) aData["meshType"]);
                        if (meshType == DataModel.MeshType.BasicHeroFace)
                            meshType = DataModel.MeshType.BasicHeroHead;

                        if (HeroEditor.Instance.meshesBySlot[meshType] == null)
                        { 
                            HeroEditor.Instance.meshesBySlot[meshType] = new List<DataModelMesh>();
                        }
                        HeroEditor.Instance.SlotMeshesReceived(meshType);
                    }
                    else
                    {
                        meshArray = (Dictionary<string, object>[])((
                            Dictionary<string, object>)aData["meshesFound"])["meshes"];
                    }
                }
                else if (requestType == "GetShapePacks")
                {
                    // Each pack's nested "meshes" array is flattened into one array in pack order,
                    // so a mesh in two packs is parsed twice.
                    var shapePacks = (Dictionary<string, object>[])aData["shapePacks"];
                    var meshes = new List<Dictionary<string, object>>();
                    foreach (var shapePack in shapePacks)
                    {
                        var meshesFound = (Dictionary<string, object>[])((
                            Dictionary<string, object>)shapePack["meshes"])["meshes"];
                        foreach (var mesh in meshesFound)
                        {
                            meshes.Add(mesh);
                        }
                    }

                    meshArray = meshes.ToArray();
                }
                else if (requestType == "GetMeshTopDesignsAndRelated")
                {
                    var relatedMeshes = (Dictionary<string, object>)aData["relatedMeshes"];
                    if (relatedMeshes.ContainsKey("meshes"))
                    {
                        meshArray = (Dictionary<string, object>[])relatedMeshes["meshes"];
                    }
                    else
                    {
                        // A reply without related meshes gets an empty array, so the slot loop
                        // later shows the no-result object in every slot.
                        meshArray = new Dictionary<string, object>[0];
                    }

                }
                else if (requestType == "GetMeshInfoOnLogin")
                {
                    // The update time is stored as DateTime.Now.ToString(), whose format follows
                    // the current culture.
                    PlayerPrefs.SetString("LastMeshInfoUpdateForCurrentUser", DateTime.Now.ToString());
                    // Both drawer lists are cleared because the login reply refills shaper and
                    // voxel drawers together.
                    meshInDrawerIDs.Clear();
                    meshInVoxelDrawerIDs.Clear();

                    if (aData.ContainsKey("meshes"))
                    {
                        meshArray = (Dictionary<string, object>[]) aData["meshes"];
                    }
                }
                else if (aData.ContainsKey("meshes"))
                {
                    // Any other request type reads an optional top-level "meshes" array.
                    meshArray = (Dictionary<string, object>[]) aData["meshes"];
                }

                if (meshArray != null)
                {
                    foreach (var meshData in meshArray)
                    {
                        // Records for meshes deleted locally come back null and are skipped
                        // entirely.
                        var dataModelMesh = ParseMesh(meshData);
                        if (dataModelMesh != null)
                        {
                            MeshManager.Instance.AddMeshData(dataModelMesh);

                            string uniqueID = dataModelMesh.uniqueID;

                            // For a lucky dip, the rarity in the reply replaces the one from the
                            // mesh record.
                            if (requestType == "GetMeshForLuckyDip" && aData.ContainsKey("rarity"))
                            {
                                dataModelMesh.rarity = (string)aData["rarity"];
                            }

                            // During login only voxel meshes in the current voxel category go into
                            // the voxel drawer; other request types add every voxel mesh in the
                            // reply.
                            if (requestType != "GetMeshInfoOnLogin" ||
                                dataModelMesh.category == UserSettings.Instance.currentCategoryVoxel)
                            {
                                if (dataModelMesh.meshType == DataModel.MeshType.Voxel)
                                {
                                    if (!meshInVoxelDrawerIDs.Contains(uniqueID))
                                    {
                                        meshInVoxelDrawerIDs.Add(uniqueID);
                                    }

                                    dataModelMesh.isInVoxelDrawer = true;

                                    // A missing key gives "" and a null value gives null, and both
                                    // leave drawerID at 0; "12" gives drawerID 12, while a
                                    // non-numeric string throws in int.Parse.
                                    string value = meshData.ContainsKey("vmd_id") ? (string) meshData["vmd_id"] : "";
                                    if ((value != null) && (value != ""))
                                    {
                                        dataModelMesh.drawerID = int.Parse((string) meshData["vmd_id"]);
                                    }
                                    else
                                    {
                                        dataModelMesh.drawerID = 0;
                                    }
                                }

                            }

                            // Same rule for Basic and ThreeD meshes against the current shaper
                            // category, with the drawer id read from "md_id".
                            if (requestType != "GetMeshInfoOnLogin" ||
                                dataModelMesh.category == UserSettings.Instance.currentCategory)
                            {
                                if ((dataModelMesh.meshType == DataModel.MeshType.ThreeD) ||
                                    (dataModelMesh.meshType == DataModel.MeshType.Basic))
                                {
                                    dataModelMesh.isInDrawer = true;

                                    string value = meshData.ContainsKey("md_id") ? (string) meshData["md_id"] : "";
                                    if ((value != null) && (value != ""))
                                    {
                                        dataModelMesh.drawerID = int.Parse((string) meshData["md_id"]);
                                    }
                                    else
                                    {
                                        dataModelMesh.drawerID = 0;
                                    }

                                    if (!meshInDrawerIDs.Contains(uniqueID))
                                    {
                                        meshInDrawerIDs.Add(uniqueID);
                                    }
                                }

                            }

                            // Hero meshes are recognised here by the enum name containing "Hero",
                            // and take their drawer id from "hmd_id" under the same empty-or-null
                            // rule.
                            if (dataModelMesh.meshType.ToString().Contains("Hero"))
                            {
                                string value = meshData.ContainsKey("hmd_id") ? (string) meshData["hmd_id"] : "";
                                if ((value != null) && (value != ""))
                                {
                                    dataModelMesh.drawerID = int.Parse((string) meshData["hmd_id"]);
                                }
                                else
                                {
                                    dataModelMesh.drawerID = 0;
                                }

                                if (!meshInCategoryIDs.Contains(uniqueID))
                                {
                                    meshInCategoryIDs.Add(uniqueID);
                                }
                            }

                            // Slot replies add each parsed mesh to the slot list, creating the
                            // list on first use; a face type goes into the head slot.
                            if (requestType == "GetHeroSlotMeshes")
                            {
                                var meshType =
                                    (DataModel.MeshType) int.Parse((string) aData["meshType"]);
                                if (meshType == DataModel.MeshType.BasicHeroFace)
                                    meshType = DataModel.MeshType.BasicHeroHead;

                                if (HeroEditor.Instance.meshesBySlot[meshType] == null)
                                {
                                    HeroEditor.Instance.meshesBySlot[meshType] = new List<DataModelMesh>();
                                }
                                HeroEditor.Instance.meshesBySlot[meshType].Add(dataModelMesh);

                            }
                            else if (requestType == "GetMeshForLuckyDip")
                            {
                                // A lucky dip mesh that is still locked is unlocked locally,
                                // stamped with the current time and saved.
                                if (!dataModelMesh.unlocked)
                                {
                                    dataModelMesh.unlocked = true;
                                    dataModelMesh.unlockedOn = DateTime.UtcNow.ToLocalTime();
                                    dataModelMesh.SaveMetadata(false);
                                }

                                // While a challenge waits for a mesh reward, the mesh is only
                                // shown as that reward if the standard reward panel is active;
                                // otherwise the draw goes to the Shape Explorer lucky dip.
                                if (ChallengeManager.Instance.awaitingMeshReward)
                                {
                                    if (CompleteStepsHandler.Instance.standardRewardPanel.activeSelf)
                                    {
                                        ChallengeManager.Instance.RewardResponseReceived();
                                        ChallengeManager.Instance.ShowMeshReward(dataModelMesh);
                                    }
                                }
                                else
                                {
                                    ShapeExplorer.Instance.AwardLuckyDip(dataModelMesh);
                                    // "noUnlocksLeft" is a presence flag: it shows the
                                    // out-of-order sign, swings it only when the lucky dip panel
                                    // is visible, and sets the flag for the mesh's kind: Voxel, a
                                    // name containing "Hero", or anything else as shaper.
                                    if (aData.ContainsKey("noUnlocksLeft"))
                                    {
                                        ShapeExplorer.Instance.outOfOrderSign.SetActive(true);
                                        if (ShapeExplorer.Instance.VisibleRightPanel == "luckyDip")
                                        {
                                            ShapeExplorer.Instance.SwingSign();
                                        }

                                        if (dataModelMesh.meshType == DataModel.MeshType.Voxel)
                                        {
                                            ShapeExplorer.Instance.userHasNoBlockerUnlocksLeft = true;
                                        }
                                        else if (dataModelMesh.meshType.ToString().Contains("Hero"))
                                        {
                                            ShapeExplorer.Instance.userHasNoHeroUnlocksLeft = true;
                                        }
                                        else
                                        {
                                            ShapeExplorer.Instance.userHasNoShaperUnlocksLeft = true;
                                        }
                                    }
                                }
                            }
                            else if (MeshImporter.Instance.IsWaitingOnMesh(uniqueID))
                            {
                                MeshImporter.Instance.CurrentMesh = dataModelMesh;
                                MeshImporter.Instance.ShowMeshMetaData();
                            }
                            else if ((int)dataModelMesh.meshType >= 100)
                            {
                                HeroEditor.Instance.HeroPartReceived(dataModelMesh.uniqueID);
                            }
                        }
                    }
                }

                if (requestType == "GetMeshInfoOnLogin")
                {
                    // A logged-out user stops here, which also skips sorting, category refresh and
                    // the OnGetBasicMeshInfoDataReceived event.
                    if (!isLoggedIn)
                    {
                        return;
                    }

                    meshInDrawerIDs.Sort(new ComparerMeshOrder());
                    meshInVoxelDrawerIDs.Sort(new ComparerMeshOrder());

                    // The lists for the current shaper and voxel categories are rebuilt empty and
                    // then filled from every mesh in MeshManager in those categories, not only
                    // from this reply's records.
                    var id = UserSettings.Instance.currentCategory;

                    if(meshInCategoriesIds.ContainsKey(id))
                    {
                        meshInCategoriesIds.Remove(id);
                    }

                    meshInCategoriesIds.Add(id, new List<string>());

                    var voxelCategory = UserSettings.Instance.currentCategoryVoxel;
                    if (meshInVoxelCategoriesIds.ContainsKey(voxelCategory))
                    {
                        meshInVoxelCategoriesIds.Remove(voxelCategory);
                    }

                    meshInVoxelCategoriesIds.Add(voxelCategory, new List<string>());


                    var shaperMeshList = new List<DataModelMesh>();
                    var voxelMeshList = new List<DataModelMesh>();
                    foreach (KeyValuePair<string, DataModelMesh> kp in MeshManager.Instance.Meshes)
                    {
                        DataModelMesh mesh = kp.Value;
                        if (mesh.category == id &&
                            (mesh.meshType == DataModel.MeshType.ThreeD ||
                             mesh.meshType == DataModel.MeshType.Basic))
                        {
                            // Contains guards against adding the same instance twice; the list
                            // search is linear per mesh.
                            if (shaperMeshList.Contains(mesh))
                                continue;
                            shaperMeshList.Add(mesh);
                        }
                        else if (mesh.category == voxelCategory && mesh.meshType == DataModel.MeshType.Voxel)
                        {
                            if (voxelMeshList.Contains(mesh))
                                continue;
                            voxelMeshList.Add(mesh);
                        }
                    }

                    // Each category list holds the uids returned by
                    // MakerAssets.GetLocalMeshListForCategory for the gathered meshes, and Shape
                    // Explorer packs are filled from them.
                    meshInCategoriesIds[id].AddRange(MakerAssets.Instance.GetLocalMeshListForCategory(shaperMeshList, true));
                    meshInVoxelCategoriesIds[voxelCategory].AddRange(MakerAssets.Instance.GetLocalMeshListForCategory(voxelMeshList, true));
                    
                    ShapeExplorer.Instance.FillPackMeshes(EnuDesignType.Shaper, id);
                    ShapeExplorer.Instance.FillPackMeshes(EnuDesignType.Voxel, voxelCategory);

                    if (isWaitingForMeshes)
                    {
                        isWaitingForMeshes = false;
                    }

                    // The drawers are populated after login only when the shape editor is enabled
                    // and PopulateAssets has not populated them yet.
                    if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled &&
                        !PopulateAssets.Instance.hasPopulatedDrawers)
                    {
                        StartCoroutine(PopulateAssets.Instance.PopulateShapes(false, EnuDesignType.NoModule, true,
                            false));
                    }

                    // When the reply carries "OwnedMeshesHash", MeshManager compares it to decide
                    // whether a sync is needed.
                    if (aData.ContainsKey("OwnedMeshesHash"))
                    {
                        string meshHash = (string) aData["OwnedMeshesHash"];
                        MeshManager.Instance.CheckMeshSyncRequired(meshHash, true);
                    }
                }
                else if (requestType == "GetMeshInfoForCategory")
                {
                    string requestedCategory = (string) aData["category"];
                    if (meshInCategoriesIds.ContainsKey(requestedCategory))
                    {
                        meshInCategoriesIds.Remove(requestedCategory);
                    }

                    // A copy of meshInDrawerIDs is stored, so clearing the drawer list on a later
                    // reply does not empty this category's entry.
                    meshInCategoriesIds.Add(requestedCategory, new List<string>(meshInDrawerIDs));
                    ShapeExplorer.Instance.FillPackMeshes(EnuDesignType.Shaper, requestedCategory);

                    // "shapeExplorer" is a presence flag; its value is never read.
                    bool shapeExplorer = aData.ContainsKey("shapeExplorer");

                    // Shapes are repopulated only when the reply is for the category currently
                    // shown; replies for other categories only refresh the pack meshes.
                    if (UserSettings.Instance.currentCategory == requestedCategory)
                    {
                        StartCoroutine(PopulateAssets.Instance.PopulateShapes(shapeExplorer, EnuDesignType.Shaper, true,
                            false));
                    }
                }
                else if (requestType == "GetMeshInfoForVoxelCategory")
                {
                    string requestedCategory = (string) aData["category"];
                    if (meshInVoxelCategoriesIds.ContainsKey(requestedCategory))
                    {
                        meshInVoxelCategoriesIds.Remove(requestedCategory);
                    }

                    // Voxel counterpart: a copy of meshInVoxelDrawerIDs replaces this category's
                    // entry before packs and shapes are refreshed.
                    meshInVoxelCategoriesIds.Add(requestedCategory, new List<string>(meshInVoxelDrawerIDs));
                    ShapeExplorer.Instance.FillPackMeshes(EnuDesignType.Voxel, requestedCategory);

                    bool shapeExplorer = aData.ContainsKey("shapeExplorer");

                    if (UserSettings.Instance.currentCategoryVoxel == requestedCategory)
                    {
                        StartCoroutine(PopulateAssets.Instance.PopulateShapes(shapeExplorer, EnuDesignType.Voxel, true,
                            false));
                    }
                }
                else if(requestType == "GetMeshInfoForHeroCategory")
                {
                    string requestedCategory = (string)aData["category"];
                    if (meshInHeroCategoriesIds.ContainsKey(requestedCategory))
                    {
                        meshInHeroCategoriesIds.Remove(requestedCategory);
                    }

                    // Hero categories take the local list built during parsing, so only this
                    // reply's hero meshes end up in the category.
                    meshInHeroCategoriesIds.Add(requestedCategory, new List<string>(meshInCategoryIDs));
                    ShapeExplorer.Instance.FillPackMeshes(EnuDesignType.Hero, requestedCategory);
                }
                else if (requestType == "GetShapePacks")
                {
                    // Packs are regenerated with the sort button currently selected in the Shape
                    // Explorer.
                    ShapeExplorer.Instance.GenerateShapePacks(ShapeExplorer.Instance._selectedSortButton);
                }
                else if (requestType == "GetMeshTopDesignsAndRelated")
                {
                    // Slot i shows record i; with 3 records and 5 slots, slots 0 to 2 show meshes
                    // and slots 3 and 4 show their no-result object.
                    for (var index = 0; index < ShapeExplorer.Instance.onDragShapeRelatedMeshes.Length; index++)
                    {
                        OnDragShape onDragShape = ShapeExplorer.Instance.onDragShapeRelatedMeshes[index];
                        if (onDragShape.GetMesh != null)
                            onDragShape.GetMesh.onTextureChangedE -= onDragShape.OnTextureChanged;
                        if (index < meshArray.Length)
                        {
                            string meshUid = (string) meshArray[index]["MeshUID"];
                            DataModelMesh mesh = MeshManager.Instance.GetMeshData(meshUid);

                            UITexture tex = onDragShape.iconTexture;
                            // The handler from the slot's previous mesh is removed above, so each
                            // slot listens to one mesh only.
                            mesh.onTextureChangedE += onDragShape.OnTextureChanged;
                            // The cached texture is used first; a download starts only when there
                            // is none, the mesh has a picture URL and no request for it is already
                            // running.
                            tex.mainTexture = mesh.GetTexture();

                            if (tex.mainTexture == null)
                            {
                                if (!string.IsNullOrEmpty(mesh.pictureUrl) &&
                                    !mesh.isTextureRequestRunning)
                                {
                                    // The running flag is set before the download starts, so a
                                    // second slot showing the same mesh does not start another
                                    // request.
                                    mesh.isTextureRequestRunning = true;
                                    // A URL without a .jpg or .png ending gets ".jpg" appended,
                                    // and the change is kept on the mesh, so "…/abc" becomes
                                    // "…/abc.jpg".
                                    if (!mesh.pictureUrl.EndsWith(".jpg") && !mesh.pictureUrl.EndsWith(".png"))
                                    {
                                        mesh.pictureUrl = mesh.pictureUrl + ".jpg";
                                    }

                                    StartCoroutine(SocialManager.Instance.LoadMeshTextureWWW(mesh.pictureUrl,
                                        mesh.uniqueID, tex,
                                        false));
                                }
                            }

                            onDragShape.inShapeExplorer = true;
                            onDragShape.SetMeshInfo(
                                MeshManager.Instance.GetMeshData(meshUid));
                            onDragShape.noResultObject.SetActive(false);
                        }
                        else
                        {
                            onDragShape.noResultObject.SetActive(true);
                        }
                    }
                }
                else if (requestType == "GetHeroSlotMeshes")
                {
                    var meshType =
                        (DataModel.MeshType)int.Parse((string)aData["meshType"]);
                    if (meshType == DataModel.MeshType.BasicHeroFace)
                        meshType = DataModel.MeshType.BasicHeroHead;

                    // Weirdly make sure its been initialised after fetching all the parts
                    if (HeroEditor.Instance.meshesBySlot[meshType] == null)
                    {
                        HeroEditor.Instance.meshesBySlot[meshType] = new List<DataModelMesh>();
                    }
                    else
                    {
                        // The slot's meshes are ordered by meshName using string.Compare, which
                        // follows the current culture.
                        HeroEditor.Instance.meshesBySlot[meshType].Sort(delegate (DataModelMesh meshA, DataModelMesh meshB)
                        {
                            return string.Compare(meshA.meshName, meshB.meshName);
                        });
                    }

                    // The editor is told the slot is ready only after the list exists and is
                    // sorted.
                    HeroEditor.Instance.SlotMeshesReceived(meshType);
                }

            }
            else
            {
                if (requestType == "GetMeshInfoForCategory")
                {
                    // On a zero result the category defaults to the current one, and nothing
                    // happens unless the reply is for the category shown.
                    string requestedCategory = UserSettings.Instance.currentCategory;
                    if (aData.ContainsKey("category"))
                    {
                        requestedCategory = (string) aData["category"];
                    }

                    if (requestedCategory == UserSettings.Instance.currentCategory)
                    {
                        // No meshes found
                        if (SocialManager.Instance.m_bIsConnectedToInternet)
                        {
                            // Online, the same category is requested again while the drawer is
                            // cleared and the loading indicator shown; offline, the drawer is
                            // cleared and repopulated from local data without the indicator.
                            SocialManager.Instance.GetMeshInfoForCategory(requestedCategory, false, Instance.gameObject);
                            PopulateAssets.Instance.ClearShapes();
                            ShapePanelManager.Instance.shapesLoadingIndicator.SetActive(true);
                        }
                        else
                        {
                            PopulateAssets.Instance.ClearShapes(false, false);
                            ShapePanelManager.Instance.shapesLoadingIndicator.SetActive(false);
                            StartCoroutine(PopulateAssets.Instance.PopulateShapes(false , EnuDesignType.NoModule));
                        }
                    }
                }
                else if (requestType == "GetMeshInfoForVoxelCategory")
                {
                    string requestedCategory = UserSettings.Instance.currentCategoryVoxel;
                    if (aData.ContainsKey("category"))
                    {
                        requestedCategory = (string) aData["category"];
                    }

                    // An empty reply for "_mine" means the user has no voxel meshes: the category
                    // gets an empty list, then either the Shape Explorer fills its packs or the
                    // voxel panel shows its no-results object.
                    if (requestedCategory == "_mine")
                    {
                        if (!meshInVoxelCategoriesIds.ContainsKey(requestedCategory))
                        {
                            meshInVoxelCategoriesIds.Add(requestedCategory,
                                new List<string>());
                        }

                        if (aData.ContainsKey("shapeExplorer"))
                        {
                            ShapeExplorer.Instance.FillPackMeshes(EnuDesignType.Voxel, requestedCategory);
                        }
                        else if (UserSettings.Instance.currentCategoryVoxel == requestedCategory &&
                                 VoxelPanelManager.Instance != null)
                        {
                            VoxelPanelManager.Instance.shapesLoadingIndicator.SetActive(false);
                            VoxelPanelManager.Instance.noResultsObject.SetActive(true);
                        }
                    }
                    else
                    {
                        // Other voxel categories follow the shaper rule: online, request again and
                        // show the voxel loading indicator; offline, repopulate from local data.
                        if (UserSettings.Instance.currentCategoryVoxel == requestedCategory)
                        {
                            if (SocialManager.Instance.m_bIsConnectedToInternet)
                            {
                                SocialManager.Instance.GetMeshInfoForCategory(requestedCategory, false, Instance.gameObject);
                                PopulateAssets.Instance.ClearShapes(false, true);

                                VoxelPanelManager.Instance.shapesLoadingIndicator.SetActive(true);
                            }
                            else
                            {
                                PopulateAssets.Instance.ClearShapes(false,false);
                                VoxelPanelManager.Instance.shapesLoadingIndicator.SetActive(false);
                                StartCoroutine(PopulateAssets.Instance.PopulateShapes(false, EnuDesignType.NoModule));
                            }
                        }
                    }
                }
            }

            // Listeners receive the raw reply for both results.
            OnGetBasicMeshInfoDataReceived?.Invoke(aData);
        }

        /// <summary>
        /// The level title is applied only when its language code matches the loaded culture, so a
        /// reply for a previously loaded language is ignored; Arabic titles are passed through
        /// ArabicFixer.Fix first.
        /// </summary>
        void GetUserLevelTitleReply(Dictionary<string, object> aData)
        {
            if ((int) aData["result"] != 0)
            {
                if ((string) aData["languageCode"] ==
                    global::SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode)
                {
                    var languageTitle = (string) aData["title"];
                    if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
                        languageTitle = ArabicSupport.ArabicFixer.Fix(languageTitle, true);
                    UserSettings.Instance.profileSettingsLevelNameLabel.text = languageTitle;
                }
            }
        }

        void GetInitialHeroMeshUidsReply(Dictionary<string, object> aData)
        {
            if ((int) aData["result"] != 0)
            {
                // On success the stored initial hero uids are replaced, not merged.
                MeshManager.Instance.initialHeroMeshUids.Clear();
                var uids = (Dictionary<string, object>[]) aData["uids"];
                foreach (var t in uids)
                {
                    MeshManager.Instance.initialHeroMeshUids.Add((string) t["uid"]);
                }
            }

            // Resetting a temporary hero and clearing the fetching flag happen whatever the
            // result, so a failed reply still ends the fetch.
            if (LoginManager.Instance.EditingTempHero)
            {
                HeroEditor.Instance.ResetUnlockedShapesToInitial();
            }

            isFetchingInitialHeroMeshUids = false;
        }

        /// <summary>
        /// Passes the credential test result to the open sync popup; "startSync" counts as set only
        /// when its string value parses to 1.
        /// </summary>
        void TestOfflineCredentialsReply(Dictionary<string, object> aData)
        {
            bool startSync = aData.ContainsKey("startSync") && int.Parse((string) aData["startSync"]) == 1;

            if ((int) aData["result"] != 0)
            {
                // On success the popup is used only if it is still open, like the failure path
                // below.
                if (PopupManager.Instance.currentSyncUserPopup != null)
                    PopupManager.Instance.currentSyncUserPopup.TestOfflineCredentialsReply(true, startSync, "");
            }
            else
            {
                // With no popup open there is nothing to report to, so a failure is dropped.
                if (PopupManager.Instance.currentSyncUserPopup == null)
                {
                    return;
                }
                
                if (aData.ContainsKey("enterPassword"))
                {
                    PopupManager.Instance.currentSyncUserPopup.ShowTeacherEnterPassword();
                    return;
                }
                
                // && binds tighter than ||, so this reads as (password panel and its loading
                // indicator both active) or (a suggested teacher username and the loading panel
                // active).
                if ((PopupManager.Instance.currentSyncUserPopup.enterPasswordPanel.activeSelf &&
                    PopupManager.Instance.currentSyncUserPopup.enterPasswordLoadingIndicator.activeSelf) || aData.ContainsKey("suggested_teacher_username") && PopupManager.Instance.currentSyncUserPopup.loadingPanel.activeSelf)
                {
                    // A suggested username means the teacher has no user account yet; otherwise
                    // the password was wrong.
                    if (aData.ContainsKey("suggested_teacher_username"))
                    {
                        var suggestedTeacherUsername = (string) aData["suggested_teacher_username"];
                        var teacherEmail = (string) aData["teacherEmail"];
                        PopupManager.Instance.currentSyncUserPopup.TeacherWithNoUserAccount(suggestedTeacherUsername,
                            teacherEmail);
                    }
                    else
                    {
                        PopupManager.Instance.currentSyncUserPopup.EnterPasswordIncorrectPassword();
                    }
                    
                }
                else
                {
                    // Any other failure reports the existing teacher username when the reply has
                    // one, otherwise an empty string.
                    if (aData.ContainsKey("teacher_existing_username"))
                    {
                        PopupManager.Instance.currentSyncUserPopup.TestOfflineCredentialsReply(false, startSync,
                            (string) aData["teacher_existing_username"]);
                    }
                    else
                    {
                        PopupManager.Instance.currentSyncUserPopup.TestOfflineCredentialsReply(false, startSync, "");
                    }

                }
            }
        }

        void CheckTeacherPinReply(Dictionary<string, object> aData)
        {
            // The pin counts as checked even when the reply fails; on success the pin and its set
            // time go to UpdateTeacherPinIfNewer.
            SocialManager.Instance.teacherPinChecked = true;

            if ((int) aData["result"] != 0)
            {
                SocialManager.Instance.UpdateTeacherPinIfNewer((string) aData["teacher_pin"],
                    (string) aData["teacher_pin_set_at"]);
            }
        }

        /// <summary>
        /// For each uid the server reports missing, the mesh's base data is loaded if needed, and
        /// the mesh is saved only if that data is now loaded; meshes whose base data stays unloaded
        /// are skipped.
        /// </summary>
        void GetMeshesToSyncReply(Dictionary<string, object> aData)
        {
            if ((int) aData["result"] != 0)
            {
                if (aData.ContainsKey("MissingMeshesOnServer"))
                {
                    string[] missingMeshes = (string[]) aData["MissingMeshesOnServer"];
                    foreach (string meshUid in missingMeshes)
                    {
                        DataModelMesh mesh = MeshManager.Instance.GetMeshData(meshUid);
                        if (!mesh.isBaseDataLoaded)
                        {
                            mesh.GetBaseData(true);
                        }

                        if (mesh.isBaseDataLoaded)
                        {
                            mesh.Save(false, false, false, true);
                        }
                    }
                }
            }
        }
    }
}
