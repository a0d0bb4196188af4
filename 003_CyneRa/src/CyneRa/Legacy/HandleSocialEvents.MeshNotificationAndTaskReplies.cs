/*
 * Handles server replies for meshes, notifications, dialogue and audio files, storage tokens,
 * tasks and the print queue, and passes each result on to the manager singleton that owns that
 * part of the app. Most methods take the reply as a dictionary and read an integer "result", where
 * nonzero means success and zero means failure. Mesh replies build or refresh DataModelMesh
 * entries in MeshManager before any file download or editor load uses them. Notification replies
 * check a group number or the selected group before filling the scrollers, so late replies to
 * older queries are dropped. Text and audio replies write files only after IsPathInsideFolder
 * confirms the target stays inside its asset folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyneRa.FishNetModule.Client;
using DataModel;
using UnityEngine;

namespace CyneRa.Legacy
{
    public partial class HandleSocialEvents : MonoBehaviour, IMessageReplyHandler
    {
        /// <summary>
        /// Runs as a coroutine. It first refreshes metadata for every mesh in the reply, then hands
        /// the mesh files to whichever consumer is waiting: a design display, the sketch module,
        /// the shape editor for this design, or, failing those, the receiver object.
        /// </summary>
        IEnumerator GetMissingMeshesReply(Dictionary<string, System.Object> aData)
        {
            // The handlers below go through several singletons, so the coroutine waits one frame
            // at a time until ReferenceManagerStart exists.
            while (ReferenceManagerStart.Instance == null)
            {
                yield return null;
            }

            // clientData holds the design id that the mesh request was made for, and it is
            // compared with globalUID further down. An empty string marks a plain mesh download
            // that is not tied to a design.
            string clientData = (string)aData["clientData"];
            //Get the meshes and then we need to getfile the mesh attached to it

            int nResult = (int)aData["result"];

            // A nonzero result means the server answered with mesh data. Zero goes to the failure
            // branch at the end, which either finishes or skips the design load.
            if (nResult != 0)
            {
                bool just_mesh_download = clientData == "";
                
                // moreMissingMeshes is shared state. It only records whether the server included
                // the "not_all" key, meaning this reply did not carry every missing mesh. The
                // value of that key is never read.
                moreMissingMeshes = aData.ContainsKey("not_all");

                SocialManager.Instance.GenerateGUID();

                GameObject targetObj = aData["receiver"] as GameObject;
                
                // When there is no "meshes" key the array is empty, so both mesh loops below do
                // nothing. In the shape editor branch this leads straight to finishing the design
                // load.
                Dictionary<string, System.Object>[] mesh = aData.ContainsKey("meshes") ? (Dictionary<string, System.Object>[])aData["meshes"] : new Dictionary<string, object>[0];

                var designMeshData = new Dictionary<string, DataModelMesh>();

                // First pass: bring the local mesh record up to date and save it, so the file
                // downloads in the second pass find complete metadata.
                foreach (Dictionary<string, System.Object> data in mesh)
                {
                    string strMeshUID = (string)data["MeshUID"];
                    string strDataURL = (string)data["data_url"];

                    DateTime modificationDate;
                    // The server timestamp is treated as UTC and converted to local time. If it
                    // cannot be parsed, the current local time is used, which makes the mesh look
                    // freshly modified.
                    if (DateTime.TryParse((string)data["ModificationDate"], out modificationDate))
                        modificationDate = DateTime.SpecifyKind(modificationDate, DateTimeKind.Utc).ToLocalTime();
                    else
                        modificationDate = DateTime.Now;

                    // An existing MeshManager entry is reused and overwritten field by field, so
                    // local fields that the reply does not set are kept.
                    DataModelMesh newMesh = MeshManager.Instance.GetMeshData(strMeshUID);
                    if (newMesh == null)
                    {
                        newMesh = new DataModelMesh();
                    }

                    newMesh.uniqueID = strMeshUID;
                    newMesh.meshName = (string)data["DisplayName"];
                    // With no localised name the display name is used with underscores turned into
                    // spaces, so "red_cube" becomes "red cube".
                    if (data.ContainsKey("localised_name"))
                        newMesh.SetLocalisedName((string)data["localised_name"]);
                    else
                        newMesh.SetLocalisedName(newMesh.meshName.Replace('_', ' '));
                    if (data.ContainsKey("localised_description"))
                        newMesh.SetLocalisedDescription((string)data["localised_description"]);
                    else
                        newMesh.SetLocalisedDescription((string)data["description"]);
                    // The type arrives as a numeric string. A missing "type" gives 0, the first
                    // MeshType value.
                    newMesh.meshType = (MeshType)(data.ContainsKey("type") ? int.Parse((string)data["type"]) : 0);
                    newMesh.pictureUrl = data.ContainsKey("picture_url") ? (string)data["picture_url"] : "";
                    newMesh.largePictureUrl = data.ContainsKey("large_picture_url") ? (string)data["large_picture_url"] : "";
                    newMesh.languageCode = data.ContainsKey("language_code") ? (string)data["language_code"] : "";
                    newMesh.ownerID = int.Parse((string)data["OwnerUID"]);
                    // Boolean flags in these replies use the string "t" for true. Any other value,
                    // including "f", reads as false.
                    newMesh.isPublic = (string)data["IsPublic"] == "t";
                    newMesh.useCount = int.Parse((string)data["UseCount"]);
                    newMesh.modificationDate = modificationDate;
                    newMesh.source_link = (string)data["source_link"];

                    newMesh.isOnServer = true;
                    // Metadata is saved before the mesh is registered with MeshManager.
                    newMesh.SaveMetadata(false);

                    MeshManager.Instance.AddMeshData(newMesh);
                    newMesh.ownerName = newMesh.ownerID != -1  && data.ContainsKey("OwnerName") ? (string)data["OwnerName"] : ""; // OwnerName will be null when we access mobile game designs
                    if (newMesh.ownerName == null)
                    {
                        newMesh.ownerName = "";
                    }
                    // MeshUID values in one reply must be unique, because Dictionary.Add throws on
                    // a repeated key.
                    designMeshData.Add(newMesh.uniqueID, newMesh);
                }

                // The missing-mesh list is only logged when the reply belongs to a design. For a
                // plain mesh download (empty clientData) it is not.
                if (!just_mesh_download && aData.ContainsKey("missingMeshes"))
                {                    
                    Debug.LogError("[HandleSocialEvents]: there are missing meshes in the database for design " + clientData + ".\n Mesh IDs: " + (string)aData["missingMeshes"]);
                }
               

                //Find the design and update it to the new mesh
                DesignDisplay designDisplay = targetObj == null ? null : targetObj.GetComponent<DesignDisplay>();                
                // The consumers are checked in a fixed order and only the first match gets the
                // files. A DesignDisplay on the receiver wins over the sketch module, which wins
                // over the shape editor.
                if (designDisplay != null && designDisplay.canv.isWaitingForMissingMeshes)
                {
                    if (mesh.Count() > 0)
                    {

                        foreach (Dictionary<string, System.Object> fileMeshes in mesh)
                        {
                            string strMeshUID = (string)fileMeshes["MeshUID"];
                            string strDataURL = (string)fileMeshes["data_url"];

                            // Each file is downloaded into the waiting display's own canvas.
                            SocialManager.Instance.GetFile(strMeshUID, strDataURL, "", false, false, false, false, designDisplay.canv);
                        }
                    }
                }
                else if (Sketch.Core.DrawingManager.IsAdvanceModuleWaittingForMeshes(clientData))
                {

                    // The sketch module is chosen when the drawing manager reports it is waiting
                    // for meshes for this clientData. Files go into the sketch design's shape
                    // canvas.
                    if (mesh.Count() > 0)
                    {
                        foreach (Dictionary<string, System.Object> fileMeshes in mesh)
                        {
                            string strMeshUID = (string)fileMeshes["MeshUID"];
                            string strDataURL = (string)fileMeshes["data_url"];

                            SocialManager.Instance.GetFile(strMeshUID, strDataURL, "", false, false, false, false, Sketch.Core.DrawingManager.SketchDesignDataHandler.SketchShapeCanvas);
                        }
                    }
                }
                else if (ShapeManager.Instance != null && ShapeManager.Instance.shapeCanvas.isWaitingForMissingMeshes
                    && ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().globalUID == clientData)
                {
                    // The shape editor branch also requires the loaded design's globalUID to equal
                    // clientData, so a reply for an older design cannot finish loading the current
                    // one.
                    DesignManager.Instance.HideLoadingIndicator();
                    ShapeManager.Instance.HideLoadingIndicator();

                    if (mesh.Count() > 0)
                    {
                        foreach (Dictionary<string, System.Object> fileMeshes in mesh)
                        {
                            string strMeshUID = (string)fileMeshes["MeshUID"];
                            string strDataURL = (string)fileMeshes["data_url"];
                            // gettingMeshesForDesign is set before each download starts. The
                            // GetFile call in this branch passes no canvas, unlike the other two
                            // branches.
                            DesignManager.Instance.gettingMeshesForDesign = true;
                            SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
                            SocialManager.Instance.GetFile(strMeshUID, strDataURL, "", false, true);
                        }
                    }
                    else
                    {
                        // With no meshes to fetch, the design load finishes right away: through
                        // ProductCreator in image-maker mode, otherwise through DesignManager, and
                        // then only if the editor was waiting to open.
                        if (SocialManager.Instance.isImageMaker)
                        {
                            ProductCreator.Instance.FinishLoadingDesign();
                        }
                        else
                        {
                            //Only go to editor if we called it
                            if (ShapeManager.Instance.bWaitingToGoToEditor)
                            {
                                DesignManager.Instance.FinishLoadingDesign();
                            }
                        }
                    }

                    // The canvas stops waiting and its missing list is cleared whether or not any
                    // downloads were started.
                    ShapeManager.Instance.shapeCanvas.isWaitingForMissingMeshes = false;
                    ShapeManager.Instance.shapeCanvas.missingMeshes.Clear();
                }
                else
                {
                    // If nothing was waiting, the whole reply is forwarded to the receiver's
                    // HandleReplies. This only happens when the receiver exists and is active in
                    // the hierarchy.
                    if (targetObj && targetObj.activeInHierarchy)
                    {
                        targetObj.SendMessage("HandleReplies", aData);
                    }
                }
            }
            else
            {
                // Failure path. Outside image-maker mode the current design is copied into the
                // edit canvas save info, every loading indicator is hidden, and the load is
                // finished without the meshes.
                if (!SocialManager.Instance.isImageMaker)
                {
                    ShapeManager.Instance.CopyDesignIntoEditCanvasSaveInfo();
                    DesignManager.Instance.HideLoadingIndicator();
                    ShapeManager.Instance.HideLoadingIndicator();
                    SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();

                    if (SocialManager.Instance.isImageMaker)
                    {
                        ProductCreator.Instance.FinishLoadingDesign();
                    }
                    else
                    {
                        DesignManager.Instance.FinishLoadingDesign();
                    }
                }
                else
                {
                    // In image-maker mode the design is skipped instead. The server "msg" is
                    // passed along, or "unknown" when there is none.
                    ProductCreator.Instance.SkipCurrentDesign("GetMissingMeshes", aData.ContainsKey("msg") ? (string)aData["msg"] : "unknown", clientData);
                }                
            }
        }

        /// <summary>
        /// Fills the notification group list one page at a time. startIdx is where the page starts
        /// in the infinite scroller, and groupNum identifies the query it answers.
        /// </summary>
        void GetGroupNotificationsReply(Dictionary<string, System.Object> aData)
        {
            //handle not altering info properly
            if (!aData.ContainsKey("startIdx") || !aData.ContainsKey("groupNum") || !aData.ContainsKey("groupNotifications"))
            {
                // A malformed reply still hands the scroller an empty page at index 0, so the
                // scroller is not left waiting.
                NotificationsManager.Instance.messageScroller.AddSearchResults(new List<ISearchable>(), 0);
                return;
            }

            int startIdx = aData.ContainsKey("startIdx") ? int.Parse((string)aData["startIdx"]) : 0;
            int groupNum = int.Parse((string)aData["groupNum"]);

            //ignore if it's a response from an old search
            if (NotificationsManager.Instance.messageScroller.GetCurrentGroupNum() != groupNum)
            {
                // A different current group number means the user has started a newer query since
                // this one, so the reply is dropped and nothing is added.
                return;
            }

            int result = (int)aData["result"];

            // Results are only parsed when the call succeeded and the array is not null. In any
            // other case an empty page is added at startIdx, so the indexes still advance.
            if(result != 0 && aData["groupNotifications"] != null)
            {
                var groupNots = new List<GroupNotification>();
                foreach (Dictionary<string, System.Object> gNotifData in (Dictionary<string, System.Object>[])aData["groupNotifications"])
                {
                    var gNotif = NotificationsManager.Instance.ParseGroupNotification(gNotifData);
                    groupNots.Add(gNotif);
                }

                //Convert to serializable for InfiniteScroll... then add result to be listed!
                var mappedGroupNots = groupNots.ConvertAll<ISearchable>((x) => {return x;});
                // The log shows the covered range. For example, startIdx 20 with 10 results logs
                // 20 and 30.
                Debug.LogFormat("InfiniteScrollMessages results received {0}, {1}", startIdx, startIdx + mappedGroupNots.Count);
                NotificationsManager.Instance.messageScroller.AddSearchResults(mappedGroupNots, startIdx);

            }
            else
            {
                //we'll just add an empty results and set the indexes.
                NotificationsManager.Instance.messageScroller.AddSearchResults(new List<ISearchable>(), startIdx);
            }
        }

        /// <summary>
        /// Fills the detail scroller for one selected notification group, identified by groupType
        /// and targetId. The reply is used only while that group is still selected and the scroller
        /// is active.
        /// </summary>
        void GetSelectedGroupNotificationInfoReply(Dictionary<string, System.Object> aData)
        {
            //problem has occured... get out of here
            if (!aData.ContainsKey("startIdx") || !aData.ContainsKey("groupType") || !aData.ContainsKey("targetId"))
            {
                return;
            }

            // startIdx may arrive as an int or as a numeric string, and both forms are accepted.
            // focusIdx below is read the same way.
            int startIdx = aData["startIdx"] is int ? (int)aData["startIdx"] : int.Parse((string)aData["startIdx"]);
            string groupType = (string)aData["groupType"];
            string targetId = (string)aData["targetId"];

            //ignore if it's a response from an old search
            if (NotificationsManager.Instance.messageScroller.gameObject.activeInHierarchy 
                && NotificationsManager.Instance.messageScroller.IsSelectedGroup(groupType,targetId))
            {   //we need to parse the info and group it all together if they are a part of the same comment thread, then convert for infinite scroll
                // A failed call or a null "info" adds an empty page at startIdx.
                int result = (int)aData["result"];

                if (result != 0 && aData["info"] != null)
                {
                    Dictionary<string, System.Object>[] fields = aData["info"] as Dictionary<string, System.Object>[];

                    // When "info" is present but is not an array of dictionaries, an empty page is
                    // still added so the scroller settles.
                    if(fields == null)
                    {
                        //could not find message (probably deleted), but we'll still set info.
                        NotificationsManager.Instance.messageScroller.selectedMessageScroll.AddSearchResults( new List<ISearchable>(), startIdx);
                        return;
                    }


                    List<SelectedNotificationInfo> infoList = new List<SelectedNotificationInfo>();
                    
                    foreach (Dictionary<string, System.Object> currentData in fields)
                    {
                        // The last argument is true only for the very first entry of the first
                        // page, where startIdx is 0 and nothing has been parsed yet.
                        var notInfo = NotificationsManager.Instance.ParseSelectedNotificationInfo(groupType, currentData, startIdx == 0 && infoList.Count == 0);

                        infoList.Add(notInfo);
                    }

                    // For comment-style groups, each entry is underlined when it closes a thread:
                    // it is the last entry, or the next entry is a root comment. For [root, reply,
                    // root] this gives false, true, true.
                    if(groupType == "design_comment" || groupType == "user_mention" || groupType == "comment_reply")
                    {
                        for(int i = 0; i < infoList.Count; i++)
                        {
                            // The test checks i == Count - 1 first, so infoList[i+1] is never read
                            // past the end of the list.
                            bool lastOrNextDoesntMatch = i == infoList.Count - 1 || infoList[i+1].rootComent;
                            infoList[i].underline = lastOrNextDoesntMatch;
                        }
                    }

                    //Convert to serializable for InfiniteScroll... then add result to be listed!
                    var mappedGroupNots = infoList.ConvertAll<ISearchable>((x) => { return x; });

                    // When focusIdx is present, the visible range is set before the results are
                    // added, so the scroller can centre on that entry.
                    bool useFocusIdx = aData.ContainsKey("focusIdx");
                    if (useFocusIdx)
                    {
                        int focusIdx = aData["focusIdx"] is int ? (int)aData["focusIdx"] : int.Parse((string)aData["focusIdx"]);

                        NotificationsManager.Instance.messageScroller.selectedMessageScroll.SetVisibleIndexes(startIdx, focusIdx);
                        NotificationsManager.Instance.messageScroller.selectedMessageScroll.AddSearchResults(mappedGroupNots, startIdx, focusIdx);
                    }
                    else
                    {
                        NotificationsManager.Instance.messageScroller.selectedMessageScroll.AddSearchResults(mappedGroupNots, startIdx);
                    }

                    Debug.LogFormat("InfiniteScrollSelectedMessages filling results {0} to {1} {2}", startIdx, startIdx + mappedGroupNots.Count, useFocusIdx?"focusing index":"") ;
                }
                else
                {
                    //add empty for 0 idx
                    NotificationsManager.Instance.messageScroller.selectedMessageScroll.AddSearchResults(new List<ISearchable>(), startIdx);
                }
            }
            else
            {
                //didn't do anything
                Debug.LogFormat("got response for selected notification group {0} / {1} but it's not selected anymore... ignoring",groupType,targetId);
            }
        }
        /// <summary>
        /// On success, any "tokensAdded" amount is parsed from its string form and credited to the
        /// user. On failure only an error is logged.
        /// </summary>
        void ConsumeGroupNotificationRewardReply(Dictionary<string, System.Object> aData)
        {
            int result = (int)aData["result"];
            if (result != 0)
            {
                //updated successfully
                if (aData.ContainsKey("tokensAdded"))
                {
                    int tokensAdded = int.Parse((string)aData["tokensAdded"]);
                    SocialManager.Instance.GainedTokens(tokensAdded, true);
                }
            }
            else
            {
                UnityEngine.Debug.LogError("FAILED ConsumeGroupNotificationReward... what do we do");
            }
        }

        /// <summary>
        /// Saves a dialogue text sent by the server and passes it to the character manager. On
        /// failure nothing happens.
        /// </summary>
        void GetUpdatedDialogueReply(Dictionary<string, System.Object> aData)
        {
            int result = (int)aData["result"];
            if (result != 0)
            {
                string dialogue = (string)aData["text"];
                string languageCode = (string)aData["languageCode"];
                string dialogueFileName = (string)aData["dialogueFileName"];

                // The file name is the language code, an underscore, then the dialogue name, so
                // "en" and "intro" give "en_intro.txt" inside PATH_DIALOGUES.
                string dialoguePath = MakerAssets.PATH_DIALOGUES + languageCode + "_" + dialogueFileName + ".txt";
                // A dialogue name containing segments such as ".." could resolve outside the
                // dialogue folder. Such replies are logged and dropped before anything is written.
                if (!IsPathInsideFolder(MakerAssets.PATH_DIALOGUES, dialoguePath))
                {
                    Debug.LogWarning("[HandleSocialEvents]: ignoring dialogue with invalid file name " + dialogueFileName);
                    return;
                }

                //write this file
                File.WriteAllText(dialoguePath, dialogue);

                // The character manager is notified only after the file has been written.
                MECharacterManager.Instance.ReceivedDialogue(dialogueFileName, dialogue);
            }
        }

        /// <summary>
        /// Stores a text-to-speech clip as an .ogg file and raises audioReceivedEvent with its
        /// short code.
        /// </summary>
        void GetTextToSpeechReply(Dictionary<string, System.Object> aData)
        {
            int result = (int)aData["result"];
            if (result != 0)
            {
                string shortCode = (string)aData["shortCode"];
                string languageCode = (string)aData["languageCode"];

                // The clip arrives base64 encoded. It is decoded before the path is checked, so
                // bad base64 throws here even when the name would also be rejected.
                byte[] file = Convert.FromBase64String((string)aData["clip"]);

                // Language code and short code are joined with no separator, so "en" and "hello"
                // give "enhello.ogg".
                string audioPath = MakerAssets.PATH_AUDIO + languageCode + shortCode + ".ogg";
                if (!IsPathInsideFolder(MakerAssets.PATH_AUDIO, audioPath))
                {
                    Debug.LogWarning("[HandleSocialEvents]: ignoring audio clip with invalid file name " + shortCode);
                    return;
                }

                FileInfo fileInfo = new FileInfo(audioPath);
                FileStream stream = fileInfo.OpenWrite();
                // OpenWrite does not truncate an existing file, so the length is set to 0 first.
                // Otherwise a shorter clip would leave the tail of the old file behind.
                stream.SetLength(0);
                stream.Flush();
                stream.Write(file, 0, file.Length);
                stream.Close();

                // The event fires only when it has listeners, and only after the file has been
                // written.
                if (audioReceivedEvent != null)
                    audioReceivedEvent.Invoke(shortCode);

            }
        }

        /// <summary>
        /// Returns true when filePath, once fully resolved, starts with the resolved baseFolder
        /// followed by a separator. The comparison is ordinal, so it is case-sensitive.
        /// </summary>
        private static bool IsPathInsideFolder(string baseFolder, string filePath)
        {
            // Appending "_" and taking the directory name turns a base ending in a separator into
            // that folder itself: "data/dialogues/" becomes the full path of "data/dialogues". A
            // null base counts as empty, which resolves to the working directory.
            string folder = Path.GetDirectoryName(Path.GetFullPath((baseFolder ?? "") + "_"));
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                folder += Path.DirectorySeparatorChar;
            // The trailing separator stops a sibling folder whose name starts with the same text,
            // such as "dialogues2", from passing as inside "dialogues".
            return Path.GetFullPath(filePath).StartsWith(folder, StringComparison.Ordinal);
        }

        /// <summary>
        /// Turns a shape search reply into DataModelMesh objects for ShapeExplorer. New meshes are
        /// built from the reply, and known meshes only have their changed fields refreshed.
        /// </summary>
        void GetMatchingMeshesReply(Dictionary<string, System.Object> aData)
        {
            //store which we are waiting for... could be reason why we get any more results.
            if(ShapeExplorer.Instance != null && ShapeExplorer.Instance.awaitingSearch != "")
            {
                List<DataModelMesh> listOfMeshes = new List<DataModelMesh>();

                // If the call failed, the list stays empty and SearchResultsReceived is still
                // called with it.
                int result = (int)aData["result"];

                if (result != 0)
                {
                    //check that our searhc isn't an old one
                    if (aData.ContainsKey("searchTerms"))
                    {
                        // A reply for a search term other than the awaited one, or one that
                        // arrives after the cards panel is hidden, returns early without reporting
                        // any results.
                        string searchTerm = (string)aData["searchTerms"];
                        //the search res are are waiting changed, we've probably searched for something brand new or alread swapped away
                        if (ShapeExplorer.Instance.awaitingSearch != searchTerm || !ShapeExplorer.Instance.cardsPanel.activeInHierarchy)
                        {
                            return;
                        }
                    }
                    
                    

                    // Unlike the missing-mesh reply, this one requires "meshes" to be present.
                    Dictionary<string, System.Object>[] meshes = (Dictionary<string, System.Object>[])aData["meshes"];

                    foreach (Dictionary<string, System.Object> data in meshes)
                    {
                        string meshUID = (string)data["MeshUID"];

                        DateTime modificationDate;
                        if (DateTime.TryParse((string)data["ModificationDate"], out modificationDate))
                            modificationDate = DateTime.SpecifyKind(modificationDate, DateTimeKind.Utc).ToLocalTime();
                        else
                            modificationDate = DateTime.Now;

                        // A mesh MeshManager does not know yet is built from every field in the
                        // reply and registered. Its metadata is not saved here.
                        DataModelMesh mesh = MeshManager.Instance.GetMeshData(meshUID);
                        if (mesh == null)
                        {
                            mesh = new DataModelMesh();

                            mesh.uniqueID = meshUID;
                            mesh.meshName = (string)data["DisplayName"];
                            
                            if (data.ContainsKey("localised_name"))
                                mesh.SetLocalisedName((string)data["localised_name"]);
                            else
                                mesh.SetLocalisedName(mesh.meshName.Replace('_',' '));
                            if (data.ContainsKey("localised_description"))
                                mesh.SetLocalisedDescription((string)data["localised_description"]);
                            else
                                mesh.SetLocalisedDescription((string)data["description"]);
                            mesh.meshType = (MeshType)(data.ContainsKey("type") ? int.Parse((string)data["type"]) : 0);
                            mesh.pictureUrl = data.ContainsKey("picture_url") ? (string)data["picture_url"] : "";
                            mesh.largePictureUrl = data.ContainsKey("large_picture_url") ? (string)data["large_picture_url"] : "";
                            mesh.languageCode = data.ContainsKey("language_code") ? (string)data["language_code"] : "";
                            mesh.ownerID = int.Parse((string)data["OwnerUID"]);
                            mesh.isPublic = (string)data["IsPublic"] == "t";
                            mesh.useCount = int.Parse((string)data["UseCount"]);
                            mesh.modificationDate = modificationDate;
                            mesh.source_link = (string)data["source_link"];
                            // Cost is only read for new meshes. Known meshes keep the cost they
                            // already have.
                            mesh.cost = int.Parse((string)data["cost"]);
                            // && binds tighter than ||, so a mesh is unlocked when it is Generic
                            // or Decal and in _basicShapeIds, or Classic and in _classicShapeIds.
                            // Only other meshes take the server's "unlocked" flag.
                            if ((mesh.meshType == MeshType.Generic || mesh.meshType == MeshType.Decal) && _basicShapeIds.Contains(meshUID) ||
                                (mesh.meshType == MeshType.Classic && _classicShapeIds.Contains(meshUID)))
                            {
                                mesh.unlocked = true;
                            }
                            else
                            {
                                mesh.unlocked = (string)data["unlocked"] == "t";
                            }
                            mesh.category = (string)data["category"];
                            mesh.isOnServer = true;

                            if (data.ContainsKey("PopularTags"))
                            {
                                var popularTags = (Dictionary<string, object>[]) data["PopularTags"];
                                // Popular tags are extracted before the user's own tags. Both go
                                // through ExtractMeshTags into the same mesh.
                                ExtractMeshTags(mesh, popularTags);
                            }

                            if(data.ContainsKey("MyTags"))
                            {
                                var myTags = (Dictionary<string, System.Object>[])data["MyTags"];
                                ExtractMeshTags(mesh, myTags);
                            }
                            MeshManager.Instance.AddMeshData(mesh);
                        }
                        else
                        {
                            

                            // For a known mesh, tags, category and unlocked state are refreshed on
                            // every reply. These changes do not set bModified, so they are not
                            // saved here.
                            if (data.ContainsKey("PopularTags"))
                            {
                                var popularTags = (Dictionary<string, object>[])data["PopularTags"];
                                ExtractMeshTags(mesh, popularTags);
                            }
                            if(data.ContainsKey("MyTags"))
                            {
                                var myTags = (Dictionary<string, System.Object>[])data["MyTags"];
                                ExtractMeshTags(mesh, myTags);
                            }

                            mesh.category = (string)data["category"];
                            if((mesh.meshType == MeshType.Generic || mesh.meshType == MeshType.Decal) && _basicShapeIds.Contains(meshUID) ||
                                (mesh.meshType == MeshType.Classic && _classicShapeIds.Contains(meshUID)))
                            {
                                mesh.unlocked = true;
                            }
                            else
                            {
                                mesh.unlocked = (string)data["unlocked"] == "t";
                            }
                            

                            //Check for updates
                            bool bModified = false;
                            // The public flag can only change from private to public here. A reply
                            // saying "f" never makes a public mesh private.
                            if (!mesh.isPublic && ((string)data["IsPublic"]) == "t")
                            {
                                mesh.isPublic = true;
                                bModified = true;
                            }

                            // A changed use count counts as a modification and causes the metadata
                            // to be saved below.
                            int newUseCount = int.Parse((string)data["UseCount"]);
                            if (mesh.useCount != newUseCount)
                            {
                                mesh.useCount = newUseCount;
                                bModified = true;
                            }

                            // The name is only checked when the stored and received dates differ
                            // by at least one millisecond (10,000 ticks). This keeps rounding in
                            // the stored date from counting as a change.
                            if (Math.Abs(mesh.modificationDate.Ticks - modificationDate.Ticks) >= TimeSpan.TicksPerMillisecond)
                            {
                                string strDisplayName = (string)data["DisplayName"];
                                if (strDisplayName != mesh.meshName)
                                {
                                    mesh.meshName = strDisplayName;
                                    // This branch reads "localised_name", like the new-mesh branch
                                    // above. A reply without it falls back to the display name
                                    // with underscores turned into spaces.
                                    if (data.ContainsKey("localised_name"))
                                        mesh.SetLocalisedName((string)data["localised_name"]);
                                    else
                                        mesh.SetLocalisedName(mesh.meshName.Replace('_', ' '));
                                    mesh.languageCode = data.ContainsKey("language_code") ? (string)data["language_code"]:"";
                                    bModified = true;
                                }
                            }

                            // Metadata is saved only when the public flag, use count or name
                            // actually changed.
                            if (bModified)
                            {
                                mesh.isOnServer = true;
                                mesh.SaveMetadata(false);
                            }
                        }
                        // The owner name is reset on every reply for both new and known meshes,
                        // and is left empty for owner id -1.
                        mesh.ownerName = mesh.ownerID != -1 && data.ContainsKey("OwnerName") ? (string)data["OwnerName"] : ""; // OwnerName will be null when we access mobile game designs
                        if (mesh.ownerName == null)
                        {
                            mesh.ownerName = "";
                        }                        
                        listOfMeshes.Add(mesh);
                    }
                }

                // Results are always reported while a search is awaited, even when the reply
                // failed.
                ShapeExplorer.Instance.SearchResultsReceived(listOfMeshes);
            }
        }

        /// <summary>
        /// Adds the tags from the reply to a mesh, but only one MeshManager already knows. Unknown
        /// ids are ignored.
        /// </summary>
        void GetMeshTagsReply(Dictionary<string, System.Object> aData)
        {
            int result = (int)aData["result"];

            if(result != 0)
            {
                string meshId = (string)aData["mesh_id"];
                var mesh = MeshManager.Instance.GetMeshData(meshId);
                if(mesh != null)
                {
                    var tags = (Dictionary<string, object>[]) aData["MeshTags"];
                    ExtractMeshTags(mesh, tags);
                }
            }
        }

        /// <summary>
        /// On success, every id in the comma-separated "MeshIDs" string is removed from
        /// meshesToShare. For example, "a,b" removes "a" and "b".
        /// </summary>
        void MakeMeshesPublicReply(Dictionary<string, System.Object> aData)
        {
            int result = (int)aData["result"];
            if (result != 0)
            {
                //updated successfully... remove from our list of meshes to share, NOTE: we assume each success had a UID assocaited with it

                string[] uidsSuccessfullyPosted = (aData["MeshIDs"] as string).Split(',');
                foreach (string uid in uidsSuccessfullyPosted)
                {
                    meshesToShare.Remove(uid);
                }
            }

        }

        /// <summary>
        /// Loads one test mesh into ProductCreator, wrapped in a new design. The design type
        /// depends on ProductCreator.meshTypeForTest: 100 or more gives a hero, 3 gives voxel, and
        /// any other value gives a shaper design.
        /// </summary>
        public void GetTestMeshIdReply(Dictionary<string, System.Object> aData)
        {
            int result = (int)aData["result"];
            if(result != 0)
            {
                string uid = aData["MeshUID"] as string;

                // A missing id or name is reported to ProductCreator as an empty result, and
                // nothing is loaded.
                if (uid == null || aData["MeshName"] == null)
                {
                    ProductCreator.Instance.GetTestMeshIdEmptyResult();
                    return;
                }

                DesignInfo designInfo = new DesignInfo();
                designInfo.globalUID = uid;

                DataModelMesh mesh = new DataModelMesh();
                mesh.uniqueID = uid;

                // In connected-component mode the mesh type and owner come from the reply. In
                // other modes the type comes from meshTypeForTest.
                if (SocialManager.Instance.productCreatorType == EnuProductType.ConnectedComponent)
                {
                    mesh.meshType = (MeshType)int.Parse((string)aData["MeshType"]);
                    mesh.ownerID = int.Parse((string)aData["UserId"]);

                    // Meshes that MeshManager does not count as connected-component types, and all
                    // splines, are reported as empty results. Splines are also logged as errors.
                    if (!MeshManager.IsConnectedComponentType(mesh.meshType, mesh.ownerID) || mesh.meshType == MeshType.Spline)
                    {
                        if (mesh.meshType == MeshType.Spline)
                        {
                            Debug.LogError("SPLINE detected in defaults: " + mesh.uniqueID);
                        }
                        ProductCreator.Instance.GetTestMeshIdEmptyResult();
                        return;
                    }

                    // The mesh geometry arrives base64 encoded in "encode" and is deserialized
                    // into the new mesh.
                    byte[] rawCCMesh = Convert.FromBase64String((string)aData["encode"]);
                    mesh.DoDeserializeBase(rawCCMesh);
                }
                else
                {
                    mesh.meshType = (MeshType)ProductCreator.meshTypeForTest;
                    // Geometry is only decoded for test types below 100. Hero tests (100 and up)
                    // refer to the mesh by id only.
                    if (ProductCreator.meshTypeForTest < 100)
                    {
                        byte[] rawMesh = Convert.FromBase64String((string)aData["encode"]);
                        mesh.DoDeserializeBase(rawMesh);
                    }
                }

                mesh.meshName = (string)aData["MeshName"];

                if (aData.ContainsKey("localised_name"))
                    mesh.SetLocalisedName((string)aData["localised_name"]);
                else
                    mesh.SetLocalisedName(mesh.meshName.Replace('_', ' '));
                if (aData.ContainsKey("localised_description"))
                    mesh.SetLocalisedDescription((string)aData["localised_description"]);
                else
                    mesh.SetLocalisedDescription(aData.ContainsKey("description") ? (string)aData["description"] : "");
                mesh.largePictureUrl = (string)aData["LargePictureUrl"];

                MeshManager.Instance.AddMeshData(mesh);

                #region Add the edit canvas something to view the mesh on

                // Hero test: the mesh becomes the only part of a hero with white skin and the
                // first hair colour in HeroEditor's list.
                if (ProductCreator.meshTypeForTest >= 100)                
                {
                    designInfo.designType = EnuDesignType.Hero;
                    designInfo.heroData = new DataModelHero();
                    designInfo.heroData.skinColor = DataModelShape.Color32ToSerializableColor(Color.white);
                    designInfo.heroData.hairColor = DataModelShape.Color32ToSerializableColor(HeroEditor.Instance.hairColours[0]);
                    designInfo.heroData.parts = new List<DataHeroPartSetup>();
                    DataHeroPartSetup aPart = new DataHeroPartSetup();
                    aPart.meshUID = uid;
                    designInfo.heroData.parts.Add(aPart);
                    
                    ProductCreator.Instance.LoadDesign(designInfo.GetAnimationLength(), designInfo);
                }
                else if(ProductCreator.meshTypeForTest != 3)
                {
                    // Shaper test: the title is the mesh name with spaces turned into underscores.
                    designInfo.designType = EnuDesignType.Shaper;
                    designInfo.title = mesh.meshName.Replace(" ", "_");
                    designInfo.meshUid = uid;

                    //and then the editor will handle the template as default

                    //create a shape with this id
                    Vector3 shapeScale = 
                        (SocialManager.Instance.productCreatorType == EnuProductType.ConnectedComponent && ProductCreator.Instance.useDefaultMeshes && mesh.meshType == MeshType.Generic) || 
                        (ProductCreator.meshRendering && ProductCreator.meshTypeForTest == 0 && SocialManager.Instance.productCreatorType != EnuProductType.BabylonMesh 
                        && SocialManager.Instance.productCreatorType != EnuProductType.BabylonMeshFromDesign) ? 
                        new Vector3(1,1,10) : Vector3.one;
                    // The scale is stretched to (1, 1, 10) for default generic meshes in
                    // connected-component mode, and for type-0 mesh rendering outside the two
                    // Babylon product types. Otherwise it is 1. Either way it is multiplied by the
                    // mesh's initialScale.
                    DataModelShape shape = DataModelShape.CreateShape(uid, "", Vector3.zero, shapeScale * mesh.initialScale, -1, -1);
                    shape.SetColor(new Color(1, 1, 1, 1), "_Color", 0.0f);

                    designInfo.shapeList.Add(shape);
                    
                    // Outside connected-component mode, two more copies of the same mesh are added
                    // at the origin as template pieces.
                    if (SocialManager.Instance.productCreatorType != EnuProductType.ConnectedComponent)
                    {
                        //add in template pieces
                        Vector3 templatePosition = new Vector3(0, 0, 0);
                        float templateScale = 1.0f;
                        DataModelShape templateShape = DataModelShape.CreateShape(uid, "", Vector3.zero, shapeScale * mesh.initialScale * templateScale, -1, -1);
                        // The copies are black with alpha 80/255 and 50/255, drawn over the white
                        // main shape.
                        templateShape.SetColor(new Color(0, 0, 0, 80 / 255.0f), "_Color", 0.0f);
                        designInfo.shapeList.Add(templateShape);

                        DataModelShape underlineShape = DataModelShape.CreateShape(uid, "", templatePosition, shapeScale * mesh.initialScale * templateScale, -1, -1);
                        underlineShape.SetColor(new Color(0, 0, 0, 50 / 255.0f), "_Color", 0.0f);
                        designInfo.shapeList.Add(underlineShape);
                    }
                    
                    // The editor is configured for the design type before ProductCreator loads the
                    // design.
                    DesignManager.Instance.ConfigureEditor(designInfo.designType, designInfo.authorID == SocialManager.Instance.m_nUserID);
                    ProductCreator.Instance.LoadDesign(designInfo.GetAnimationLength(), designInfo);
                }
                else //Voxel mode
                {
                    designInfo.designType = EnuDesignType.Voxel;

                    DesignManager.Instance.ConfigureEditor(designInfo.designType, designInfo.authorID == SocialManager.Instance.m_nUserID);
                    ProductCreator.Instance.LoadDesign(designInfo.GetAnimationLength(), designInfo);
                    // Voxel test: the design loads without its mesh, and World.AddCapture is
                    // started as a coroutine to bring the mesh in.
                    StartCoroutine(World.Instance.AddCapture(mesh)); //voxel mode... as were are not actually loading the mesh into our own display, this will do that job for us

                }

                #endregion
            }
            else
            {
                // On failure, only connected-component mode reports an empty result. The other
                // modes do nothing.
                if(SocialManager.Instance.productCreatorType == EnuProductType.ConnectedComponent)
                {
                    ProductCreator.Instance.GetTestMeshIdEmptyResult();                    
                }
            }
        }

        /// <summary>
        /// Passes the message id and design uid to ProductCreator as the next design to render.
        /// Values that are not strings arrive as null.
        /// </summary>
        public void GetDesignToGenerateNonAzureReply(Dictionary<string, System.Object> aData)
        {
            int result = (int)aData["result"];
            if (result != 0)
            {
                string design_uid = aData["design_uid"] as string;
                string message_id = aData["message_id"] as string;
                ProductCreator.Instance.SetDesignToRender(message_id, design_uid);
            }
            else
            {
                Debug.LogWarning("Empty result");
            }
        }

        void UploadMeshForValidationReply(Dictionary<string, System.Object> aData)
        {
        }

        /// <summary>
        /// On success, stores the storage account, container and SAS token in SocialManager along
        /// with the time the token expires.
        /// </summary>
        void GenerateStorageTokenReply(Dictionary<string, System.Object> aData)
        {
            int result = (int)aData["result"];
            if (result != 0)
            {
                SocialManager.Instance.storageAccount = (string)aData["name"];
                SocialManager.Instance.storageContainer = (string)aData["container"];
                SocialManager.Instance.storageToken = (string)aData["sas"];
                int n = (int)aData["expiryMins"];
                // The expiry is measured on Unity's game clock: 30 minutes from a call at
                // Time.time 100 gives 100 + 1800 = 1900 seconds.
                SocialManager.Instance.storageTokenExpiryTime = Time.time + n * 60;
            }
            else
            {
                // On failure, image generation is held back for 600 seconds, which is ten minutes
                // of game time.
                SocialManager.Instance.timeToResumeGeneratingImages = Time.time + 600;
            }
        }

        /// <summary>
        /// Collects the advanced challenge tags, marks that location as fetched for this session,
        /// and shows the tags. fetchingTagInfo is cleared whether the call worked or not.
        /// </summary>
        void GetAdvancedChallengeTagsReply(Dictionary<string, object> aData)
        {
            var result = (int)aData["result"];

            if(result != 0)
            {
                var tags = (Dictionary<string, System.Object>[])aData["tags"];

                foreach (var tag in tags)
                {
                    var text = (string)tag["tag_text"];

                    // Null or empty tags are skipped. Other tags are trimmed of surrounding
                    // whitespace before they are added.
                    if (!string.IsNullOrEmpty(text))
                        ChallengeManager.Instance.AddAdvancedTutorialTag(text.Trim());
                }

                ChallengeManager.Instance.locationsFetchedThisSession[(int) ChallengeManager.ChallengeLocation.advancedChallenges] = true;

                ChallengeManager.Instance.ShowAdvancedTutorialTags();
            }
            else
            {
                // On failure, only the loading indicator is hidden. The location stays unfetched,
                // so it can be requested again.
                ChallengeManager.Instance.advancedChallengeTagLoading.SetActive(false);
            }

            ChallengeManager.Instance.fetchingTagInfo = false;
        }

        /// <summary>
        /// Nothing happens on success. Only a failure shows the user a popup.
        /// </summary>
        void UpdateWhoCanCommentReply(Dictionary<string, System.Object> aData)
        {
            int result = (int)aData["result"];

            if (result == 0)
            {
                PopupManager.Instance.ShowInfoPopup("Error", "Failed to update who can comment on your designs. Please try again.", "Ok");
            }
        }

        /// <summary>
        /// Acts only when the reply carries a non-empty email. It then saves the local user info
        /// and, if the members-only popup is open, tells it whether the call succeeded.
        /// </summary>
        void SendMemberEmailReply(Dictionary<string, System.Object> aData)
        {
            var success = (int)aData["result"] != 0;

            if (!string.IsNullOrEmpty((string)aData["email"]))
            {
                SocialManager.Instance.localUserInfo.Save();

                //email updated successfully.
                if(PopupManager.Instance.currentMembersOnlyPopup != null)
                {
                    PopupManager.Instance.currentMembersOnlyPopup.SendMemberEmailResult(success);
                }
            }
        }
        /// <summary>
        /// Tells the open task-complete popup whether the reward was granted.
        /// </summary>
        public void CompleteTODOTaskReply(Dictionary<string, System.Object> aData)
        {
            int nResult = (int)aData["result"];
            if (nResult != 0)
            {
                TODOList.Instance.ui.currentTaskCompletePopup.RewardReceived();
            }
            else
            {
                TODOList.Instance.ui.currentTaskCompletePopup.FailedToCollectReward();
            }
        }

        /// <summary>
        /// Builds a DataModelTODOTask from each onboarding task in the reply and saves it. Nothing
        /// else is updated.
        /// </summary>
        public void GetOnboardingTasksReply(Dictionary<string, System.Object> aData)
        {
            int nResult = (int)aData["result"];
            if (nResult != 0)
            {
                Dictionary<string, System.Object>[] tasks = (Dictionary<string, System.Object>[])aData["tasks"];

                for (int i = 0; i < tasks.Length; ++i )
                {
                    Dictionary<string, System.Object> data = tasks[i];

                    DataModelTODOTask task = new DataModelTODOTask();

                    task.id = int.Parse((string)data["id"]);
                    task.title = (string)data["title"];
                    task.objective = (string)data["objective"];
                    task.points = int.Parse((string)data["points"]);
                    task.onboarding = (string)data["onboarding"] == "t";
                    // Null optional fields fall back to defaults: i_value and parent_id become -1,
                    // and s_value becomes an empty string.
                    task.iValue = data["i_value"] != null ? int.Parse((string)data["i_value"]) : -1;
                    task.sValue = data["s_value"] != null ? (string)data["s_value"] : "";
                    task.parentId = data["parent_id"] != null ? int.Parse((string)data["parent_id"]) : -1;
                    task.cumulative = (string)data["cumulative"] == "t";
                    task.iconType = (string)data["icon_type"];

                    task.Save();
                }
            }
        }

        public void RefreshTODOTasksReply(Dictionary<string, System.Object> aData)
        {
            int nResult = (int)aData["result"];
            if (nResult != 0 && aData.ContainsKey("tasks"))
            {

                TODOList.Instance.AddTasks((Dictionary<string, System.Object>[])aData["tasks"]);
            }
            else
            {
                TODOList.Instance.ui.SetState(TODOListUI.UIState.Offline);
            }
        }

        public void AddCCMeshReply(Dictionary<string, System.Object> aData)
        {
            int nResult = (int)aData["result"];
            if (nResult != 0)
            {
                var errorMsg = (string) aData["path"];
            }
        }

        /// <summary>
        /// Acts only when the server rejected the design (result 0). The design's print queue flag
        /// is then cleared everywhere it is shown.
        /// </summary>
        public void AddDesignToPrintQueueReply(int result, string designUID)
        {
            if(result == 0)
            {
                Debug.LogWarning("Failed to add design " + designUID + " to print queue. Removing now");

                var designInfo = DesignManager.Instance.GetDesign(designUID);
                // Designs that DesignManager does not hold are looked up in the MakerAssets cache,
                // with DateTime.MinValue passed as the date.
                if (designInfo == null)
                    designInfo = MakerAssets.Instance.GetCachedDesign(designUID, DateTime.MinValue);

                if (designInfo != null)
                {
                    designInfo.isInPrintQueue = false;
                    // The cleared flag is saved to the design's metadata.
                    designInfo.SaveMetadata(true);
                }

                // Any browser item for the design is refreshed so it stops showing the queued
                // state.
                var browserItem = DesignManager.Instance.GetBrowserItemByDesignUid(designUID);
                if(browserItem != null)
                {
                    browserItem.RefreshDesignInfo();
                }
                
                // The gallery detail view is updated only while it is open on this same design.
                if(DesignManager.Instance.selectedGalleryItemRoot.activeInHierarchy && DesignManager.Instance.selectedDesign != null && DesignManager.Instance.selectedDesign.globalUID == designUID)
                {
                    SelectedGalleryItem.Instance.UpdateInfo(false);
                }
            }
        }

    }
}
