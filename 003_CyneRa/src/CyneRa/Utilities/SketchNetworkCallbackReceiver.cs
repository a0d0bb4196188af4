/*
 * Receives reply dictionaries from the network layer and turns a GetMissingMeshes reply into mesh
 * records. HandleReplies routes each reply by its request_type entry. The reply handler builds or
 * updates a DataModelMesh per returned entry, saves its metadata and registers it with
 * MeshManager. It then raises OnGetMissingMeshes once, with all the meshes keyed by MeshUID. The
 * first instance to wake becomes the static Instance.
 */
using System;
using System.Collections.Generic;
using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.Utilities
{
    public class SketchNetworkCallbackReceiver : MonoBehaviour, IMessageReplyHandler
    {
        public static SketchNetworkCallbackReceiver Instance;

        /// <summary>
        /// Raised only for a successful reply, even one that carried no meshes, in which case the
        /// dictionary is empty.
        /// </summary>
        public static Action<Dictionary<string, DataModelMesh>> OnGetMissingMeshes;

        void Awake()
        {
            if(Instance != null)
            {
                // Destroy(this) removes only this component from a later duplicate; its GameObject
                // stays.
                Destroy(this);
                return;
            }

            Instance = this;
        }

        public void HandleReplies(Dictionary<string, object> aData)
        {
            if(!aData.ContainsKey("request_type"))
            {
                Debug.LogError("request_type not in aData - how did this happen? ");

                // Every key and value is logged so the malformed reply can be inspected; nothing
                // else is done with it.
                foreach (KeyValuePair<string, object> dat in aData)
                {
                    Debug.LogError(dat.Key + " : " + dat.Value);
                }

                return;
            }

            //instead of sending messages which return strings, we send a unique type to return which we can then expect
            if((string)aData["request_type"] == "GetMissingMeshes")
            {
                // Any other request_type is ignored without logging.
                GetMissingMeshesReply(aData);
            }
        }

        void GetMissingMeshesReply(Dictionary<string, object> aData)
        {
            // The value must be a boxed int; a string or long here throws InvalidCastException.
            int result = (int)aData["result"];                        // "0" = FAILED / otherwise SUCCESS
            string clientData = (string)aData["clientData"];

            if (result != 0)
            {
                Dictionary<string, object>[] meshes;
                if(aData.ContainsKey("meshes"))
                {
                    meshes = (Dictionary<string, object>[])aData["meshes"];
                }
                else
                {
                    //no new meshes were returned
                    meshes = new Dictionary<string, object>[0];
                }

                Dictionary<string, DataModelMesh> newMeshes = new Dictionary<string, DataModelMesh>();
                foreach (Dictionary<string, object> mesh in meshes)
                {
                    string uniqueID = (string)mesh["MeshUID"];
                    string dataUrl = (string)mesh["data_url"];

                    DateTime modificationDate;
                    // The timestamp is taken as UTC and converted to local time; an unparseable
                    // value falls back to the current local time.
                    if (DateTime.TryParse((string)mesh["ModificationDate"], out modificationDate))
                    {
                        modificationDate = DateTime.SpecifyKind(modificationDate, DateTimeKind.Utc);
                        modificationDate = modificationDate.ToLocalTime();
                    }
                    else
                        modificationDate = DateTime.Now;


                    // An already-known mesh is updated in place, so its existing object and any
                    // fields not set below are kept.
                    DataModelMesh dataModelMesh = MeshManager.Instance.GetMeshData(uniqueID);

                    if (dataModelMesh == null)
                        dataModelMesh = new DataModelMesh();

                    dataModelMesh.uniqueID = uniqueID;
                    dataModelMesh.meshName = (string)mesh["DisplayName"];
                    if (mesh.ContainsKey("localised_name"))
                        dataModelMesh.SetLocalisedName((string)mesh["localised_name"]);
                    else
                        dataModelMesh.SetLocalisedName(dataModelMesh.meshName.Replace('_', ' '));

                    if (mesh.ContainsKey("localised_description"))
                    {
                        dataModelMesh.SetLocalisedDescription((string)mesh["localised_description"]);
                    }
                    else
                    {
                        dataModelMesh.SetLocalisedDescription((string)mesh["description"]);
                    }

                    // type arrives as a numeric string such as "2" and is parsed, then cast to the
                    // enum; a non-numeric value throws FormatException.
                    dataModelMesh.meshType = mesh.ContainsKey("type") ? (DataModel.MeshType)Int32.Parse((string)mesh["type"]) : DataModel.MeshType.UNKNOWN;

                    dataModelMesh.pictureUrl = mesh.ContainsKey("picture_url") ? (string)mesh["picture_url"] : "";

                    dataModelMesh.largePictureUrl = mesh.ContainsKey("large_picture_url") ? (string)mesh["large_picture_url"] : "";

                    dataModelMesh.languageCode = mesh.ContainsKey("language_code") ? (string)mesh["language_code"] : "";

                    dataModelMesh.ownerID = Int32.Parse((string)mesh["OwnerUID"]);
                    // Only the exact string "t" counts as public.
                    dataModelMesh.isPublic = (string)mesh["IsPublic"] == "t";
                    dataModelMesh.useCount = Int32.Parse((string)mesh["UseCount"]);
                    dataModelMesh.modificationDate = modificationDate;

                    dataModelMesh.source_link = (string)mesh["source_link"];

                    dataModelMesh.isOnServer = true;

                    dataModelMesh.SaveMetadata(false);

                    MeshManager.Instance.AddMeshData(dataModelMesh);


                    // ownerName is set only after SaveMetadata and AddMeshData have run. It stays
                    // empty when ownerID is -1 or OwnerName is absent, and a null value becomes
                    // empty below.
                    dataModelMesh.ownerName = dataModelMesh.ownerID != -1 && mesh.ContainsKey("OwnerName") ? (string)mesh["OwnerName"] : "";
                    if(dataModelMesh.ownerName == null)
                    {
                        dataModelMesh.ownerName = "";
                    }
                    
                    // Add throws ArgumentException if one reply lists the same MeshUID twice.
                    newMeshes.Add(dataModelMesh.uniqueID, dataModelMesh);
                }

                OnGetMissingMeshes?.Invoke(newMeshes);
            }
        }
    }
}
