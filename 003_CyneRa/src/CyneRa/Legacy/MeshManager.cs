/*
 * Keeps a registry of mesh data keyed by unique ID, fills it from default meshes, local metadata
 * files and server-driven adds, and turns those records into Unity meshes. Lookups fall back from
 * the staging list to the registry, then to the importer's current mesh, then to metadata files on
 * disk, and a record loaded from disk is cached in the registry. LoadLocalMeshes and
 * CheckMeshSyncRequired share the server hash field and the MakerAssets loading flag, so a sync
 * request goes out only after both the local load and the server hash have arrived, in either
 * order. ClearMeshes must reseed the "_44" and "_23" category entries before
 * RemoveNonDefaultMeshes reads them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FileInfo = System.IO.FileInfo;
using DataModel;
namespace CyneRa.Legacy
{
	public class MeshManager : MonoBehaviour
    {
        /// <summary>
        /// Singleton reference assigned in Awake, so the last MeshManager to wake is the one other
        /// code reaches.
        /// </summary>
        public static MeshManager Instance;

        /// <summary>
        /// IDs that count as unlocked and that GetHeroMeshesForSlot draws from.
        /// </summary>
        public List<string> initialHeroMeshUids = new List<string>();

        /// <summary>
        /// Entries that RemoveNonDefaultMeshes puts back into the registry after clearing it; in
        /// image-maker mode AddMeshData also appends new meshes with ownerID -1 here.
        /// </summary>
        public List<DataModelMesh> defaultMeshes = new List<DataModelMesh>();
        /// <summary>
        /// Main registry keyed by uniqueID, holding at most one record per ID.
        /// </summary>
        private Dictionary<string, DataModelMesh> meshes = new Dictionary<string, DataModelMesh>();
        /// <summary>
        /// Shared spline builder that GenerateMeshData reconfigures on every call, so calls must
        /// not overlap.
        /// </summary>
        public RageSpline rageSpline;

        /// <summary>
        /// Passed to the spline as extrusion depth; a value above zero also sets the last argument
        /// of the UV and shrink step.
        /// </summary>
        public float extrudeDepth = 0.02f;

        [HideInInspector]
        public List<DataModelMesh> localMeshList = new List<DataModelMesh>();

        /// <summary>
        /// Holds "not-retrieved" until the server reports a hash; CheckMeshSyncRequired does
        /// nothing while this sentinel is in place.
        /// </summary>
        public string serverOwnedMeshesHash = "not-retrieved";

        public Dictionary<string, DataModelMesh> Meshes
        {
            get { return meshes; }
        }

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Resets every mesh-related collection to its starting state: the hash goes back to the
        /// sentinel, shape panels and categories are emptied, and only the default meshes stay in
        /// the registry.
        /// </summary>
        public void ClearMeshes()
        {
            serverOwnedMeshesHash = "not-retrieved";

            if (PopulateAssets.Instance != null)
            {
                PopulateAssets.Instance.ClearShapes(false);
                PopulateAssets.Instance.ClearShapes(false, true);
            }

            if (ShapeExplorer.Instance != null)
            {
                ShapeExplorer.Instance.Reset();
            }

            // The basic and classic shape lists are re-added under "_44" and "_23" because
            // RemoveNonDefaultMeshes and LoadLocalMeshes index those keys directly and would throw
            // KeyNotFoundException without them.
            HandleSocialEvents.Instance.meshInCategoriesIds.Clear();
            HandleSocialEvents.Instance.meshInCategoriesIds.Add("_44", HandleSocialEvents.Instance.BasicShapeIds);

            HandleSocialEvents.Instance.meshInVoxelCategoriesIds.Clear();
            HandleSocialEvents.Instance.meshInVoxelCategoriesIds.Add("_23", HandleSocialEvents.Instance.ClassicShapeIds);

            UserSettings.Instance.userCategories.Clear();
            UserSettings.Instance.newShapesInCategory.Clear();
            UserSettings.Instance.newBlocksInCategory.Clear();
            UserSettings.Instance.userCategoriesVoxel.Clear();
            UserSettings.Instance.currentCategory = "";
            UserSettings.Instance.currentCategoryVoxel = "";
            if (PopulateAssets.Instance != null)
            {
                PopulateAssets.Instance.ResetCurrentCategories();
            }

            RemoveNonDefaultMeshes();
        }

        /// <summary>
        /// Rebuilds the registry from defaultMeshes alone, recomputing each entry's unlocked flag
        /// on the way.
        /// </summary>
        public void RemoveNonDefaultMeshes()
        {
            meshes.Clear();

            foreach (DataModelMesh dataModel3DObject in defaultMeshes)
            {
                // A default mesh is unlocked when its ID is in the basic or classic category list,
                // in initialHeroMeshUids, or equals the note mesh ID; otherwise the flag is set to
                // false.
                dataModel3DObject.unlocked = HandleSocialEvents.Instance.meshInCategoriesIds["_44"].Contains(dataModel3DObject.uniqueID) ||
                                      HandleSocialEvents.Instance.meshInVoxelCategoriesIds["_23"].Contains(dataModel3DObject.uniqueID) ||
                                      initialHeroMeshUids.Contains(dataModel3DObject.uniqueID) ||
                                      dataModel3DObject.uniqueID == AnnotationsManager.Instance.noteMeshUid;

                // Duplicate IDs in defaultMeshes are skipped, so the first entry with a given ID
                // wins.
                if (!meshes.ContainsKey(dataModel3DObject.uniqueID))
                {
                    meshes.Add(dataModel3DObject.uniqueID, dataModel3DObject);
                }
            }
        }

        /// <summary>
        /// Returns true only when the type is none of the seven listed spline, cube and
        /// character-piece types and the second condition does not apply; for example, a type whose
        /// integer value is 100 or more with userId -1 yields false.
        /// </summary>
        public static bool IsConnectedComponentType(MeshType meshType, int userId)
        {
            bool isConnectedToPivot = meshType != MeshType.OnlineSchoolboySpline &&
                                      meshType != MeshType.OnlineSchoolboyCube &&
                                      meshType != MeshType.MeCharacterBodyShape &&
                                      meshType != MeshType.MeCharacterDetailPiece &&
                                      meshType != MeshType.MeCharacterHairPiece &&
                                      meshType != MeshType.MeCharacterHandPiece &&
                                      meshType != MeshType.MeCharacterMakeupPiece;

            bool isJoinedToHead = (int)meshType >= 100 && userId == -1;
            return isConnectedToPivot && (!isJoinedToHead);
        }

        /// <summary>
        /// Merges a record into the registry; a null ID is ignored.
        /// </summary>
        public void AddMeshData(DataModelMesh meshData)
        {
            if (meshData.uniqueID == null)
            {
                return;
            }

            if (meshes.ContainsKey(meshData.uniqueID))
            {
                // An existing entry is swapped out only when it has no base data loaded; if it
                // already has base data, the incoming record is dropped.
                if (!meshes[meshData.uniqueID].isBaseDataLoaded)
                {
                    // replace old meshData with base one
                    meshes[meshData.uniqueID] = meshData;
                }
            }
            else
            {
                meshes.Add(meshData.uniqueID, meshData);

                if (SocialManager.Instance.isImageMaker && meshData.ownerID == -1 && !defaultMeshes.Exists(m => m == meshData))
                {
                    defaultMeshes.Add(meshData);
                }
            }
        }

        /// <summary>
        /// Reports whether a mesh can be found in the registry or on disk, without loading it.
        /// </summary>
        public bool IsMeshAvailable(string idKey)
        {
            if (idKey == null)
                return false;

            if (meshes.ContainsKey(idKey))
            {
                return true;
            }

            // When a .mshmeta file exists, the answer depends only on the matching .msh file;
            // defaultMeshes is searched only when no metadata file exists.
            if (new FileInfo(MakerAssets.PATH_MESHES + idKey + ".mshmeta").Exists)
            {
                if (new FileInfo(MakerAssets.PATH_MESHES + idKey + ".msh").Exists)
                {
                    return true;
                }
            }
            else
            {
                foreach (DataModelMesh m in defaultMeshes)
                {
                    if (m.uniqueID == idKey)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Filters the registry for records still awaiting a response of the given type; the result
        /// is a new list, so callers may change it.
        /// </summary>
        public List<DataModelMesh> GetWaitingForResponseMeshesOfType(MeshType meshType)
        {
            return meshes.Values.Where(x => x.waitingForResponse && x.meshType == meshType).ToList();
        }

        /// <summary>
        /// Checks only for the .msh file, unlike IsMeshAvailable, which also accepts registry and
        /// default entries.
        /// </summary>
        public bool IsMeshFileAvailable(string idKey)
        {
            if (idKey == null)
                return false;

            if (new FileInfo(MakerAssets.PATH_MESHES + idKey + ".msh").Exists)
            {
                return true;
            }

            return false;
        }

        private DataModelMesh GetMeshFromLocalList(string meshId)
        {
            foreach(DataModelMesh mesh in localMeshList)
            {
                if(mesh.uniqueID == meshId)
                {
                    return mesh;
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves an ID by searching, in order, the staging list, the registry, the importer's
        /// current mesh, the meshes folder and then the character meshes folder; returns null for a
        /// null ID or when nothing matches.
        /// </summary>
        public DataModelMesh GetMeshData(string idKey)
        {
            if (idKey == null)
                return null;

            var localMesh = GetMeshFromLocalList(idKey);
            if (localMesh != null)
            {
                return localMesh;
            }

            if (meshes.ContainsKey(idKey))
            {
                return meshes[idKey];
            }

            if (MeshImporter.Instance != null && MeshImporter.Instance.CurrentMesh != null && MeshImporter.Instance.CurrentMesh.uniqueID == idKey)
            {
                return MeshImporter.Instance.CurrentMesh;
            }

            // The character folder is tried only when the main meshes folder has no metadata file
            // for this ID.
            FileInfo fileInfo = new FileInfo(MakerAssets.PATH_MESHES + idKey + ".mshmeta");

            if (!fileInfo.Exists)
            {
                fileInfo = new FileInfo(MakerAssets.PATH_ME_CHARACTERS + "Meshes/" + idKey + ".mshmeta");
            }

            if (fileInfo.Exists)
            {
                // The whole metadata file is read into a buffer of its length and deserialized;
                // only metadata is loaded here, and base geometry is fetched later through
                // GetBaseData.
                var fileStream = fileInfo.OpenRead();

                DataModelMesh meshData = new DataModelMesh();
                var buffer = new byte[fileInfo.Length];
                fileStream.Read(buffer, 0, buffer.Length);

                fileStream.Close();

                meshData.DoDeserializeMetadata(buffer);

                // Caches the loaded record so later lookups stop at the registry instead of
                // reading the file again.
                meshes.Add(meshData.uniqueID, meshData);

                return meshData;
            }

            return null;
        }

        /// <summary>
        /// Collects initial hero meshes of one slot type; the right-hand slot is answered with
        /// left-hand meshes, so both hand slots share one pool.
        /// </summary>
        public List<DataModelMesh> GetHeroMeshesForSlot(MeshType meshType)
        {
            List<DataModelMesh> meshDatas = new List<DataModelMesh>();
            if (meshType == MeshType.RightHandShape)
            {
                meshType = MeshType.LeftHandShape;
            }

            foreach (string meshId in initialHeroMeshUids)
            {
                DataModelMesh meshData = GetMeshData(meshId);

                if (meshData.meshType == meshType)
                {
                    meshDatas.Add(meshData);
                }
            }

            return meshDatas;
        }

        /// <summary>
        /// Removes the mesh tied to a design from the hero, the share list, the slot lists and,
        /// when online, from the server, then marks it deleted in its saved metadata.
        /// </summary>
        public void RemoveDesignRelatedMesh(string designUid)
        {
            string meshUid = "";
            DataModelMesh meshData = GetMeshDataWithDesignUid(designUid);
            if (meshData != null)
            {
                meshUid = meshData.uniqueID;
            }

            // An empty meshUid means no mesh was found for the design, and nothing else runs.
            if (meshUid != string.Empty)
            {
                // Hand meshes are normalized to the left-hand type, which is the key used for the
                // slot list and the drawer removal below.
                MeshType meshType = (meshData.meshType == MeshType.RightHandShape) ? MeshType.LeftHandShape : meshData.meshType;
                if (SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    SocialManager.Instance.DeleteMeshAndAssociatedDesign(meshUid, HandleSocialEvents.Instance.gameObject);
                }

                if (DesignManager.Instance.selectedGalleryItemRoot.activeSelf)
                {
                    // While the gallery item is open, the hero is cleared and saved only when it
                    // wears this mesh; if the part is still worn after clearing its own slot, the
                    // opposite hand slot is cleared too.
                    if (HeroEditor.Instance.WearingPartInSelectedSlot(meshUid))
                    {
                        HeroEditor.Instance.ClearPart(ReferenceManagerSplash.Instance.editorHero, true, true, meshData.meshType);

                        if (HeroEditor.Instance.WearingPartInSelectedSlot(meshUid))
                        {
                            if (meshData.meshType == MeshType.RightHandShape)
                            {
                                HeroEditor.Instance.ClearPart(ReferenceManagerSplash.Instance.editorHero, true, true, MeshType.LeftHandShape);
                            }
                            else if (meshData.meshType == MeshType.LeftHandShape)
                            {
                                HeroEditor.Instance.ClearPart(ReferenceManagerSplash.Instance.editorHero, true, true, MeshType.RightHandShape);
                            }
                        }

                        HandleSocialEvents.Instance.SaveChanges(DesignManager.Instance.GetUserHero(), false, 0, false, false);
                    }
                }
                else
                {
                    // With the gallery item closed, the hero is saved without any part being
                    // cleared.
                    HandleSocialEvents.Instance.SaveChanges(DesignManager.Instance.GetUserHero(), false, 0, false, false);
                }

                HandleSocialEvents.Instance.meshesToShare.Remove(meshUid);

                if (HeroEditor.Instance.meshesBySlot[meshType] != null && HeroEditor.Instance.meshesBySlot[meshType].Contains(meshData))
                {
                    HeroEditor.Instance.meshesBySlot[meshType].Remove(meshData);
                }

                if (SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    SocialManager.Instance.RemoveMeshFromDrawer(meshUid, meshType, HandleSocialEvents.Instance.gameObject);
                }

                // These flags are saved locally even when offline, so the deletion persists when
                // the server calls above are skipped.
                meshData.isInHeroDrawer = false;
                meshData.wasDeleted = true;
                meshData.SaveMetadata();
            }
        }

        /// <summary>
        /// Returns the first record whose designUid matches, searching the staging list before the
        /// registry; null or empty input gives null.
        /// </summary>
        public DataModelMesh GetMeshDataWithDesignUid(string designUid)
        {
            if (string.IsNullOrEmpty(designUid))
            {
                return null;
            }

            DataModelMesh localMesh = localMeshList.Where(x => x.designUid == designUid).FirstOrDefault();

            if (localMesh != null)
            {
                return localMesh;
            }

            foreach (KeyValuePair<string, DataModelMesh> keyValuePair in meshes)
            {
                if (keyValuePair.Value.designUid == designUid)
                {
                    return keyValuePair.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Drops the ID from the registry, then removes it from the first hero slot list where
        /// GetPartIndexOfMesh finds it; later slots are not searched.
        /// </summary>
        public void RemoveMesh(string idKey)
        {
            if (idKey != null && meshes.ContainsKey(idKey))
            {
                meshes.Remove(idKey);
            }

            foreach (var meshType in HeroEditor.Instance.meshesBySlot.Keys)
            {
                int partIdx = HeroEditor.Instance.GetPartIndexOfMesh(meshType, idKey);
                if (partIdx != -1)
                {
                    HeroEditor.Instance.meshesBySlot[meshType].RemoveAt(partIdx);
                    break;
                }
            }
        }

        /// <summary>
        /// The loop breaks straight after Remove because changing defaultMeshes during its own
        /// foreach would make the next iteration throw.
        /// </summary>
        public void RemoveDefaultMesh(string idKey)
        {
            foreach (DataModelMesh mesh in defaultMeshes)
            {
                if (mesh.uniqueID == idKey)
                {
                    defaultMeshes.Remove(mesh);
                    break;
                }
            }

            RemoveMesh(idKey);
        }

        /// <summary>
        /// Finds a default mesh by display name, where ownerID -1 marks a default; if several share
        /// a name, the first in registry enumeration order is returned.
        /// </summary>
        public DataModelMesh GetDefaultMeshDataByName(string name)
        {
            foreach (KeyValuePair<string, DataModelMesh> mesh in meshes)
            {
                if (mesh.Value.meshName == name && mesh.Value.ownerID == -1)
                {
                    return mesh.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// The ID must be in the registry; the dictionary indexer throws KeyNotFoundException
        /// otherwise.
        /// </summary>
        public string GetMeshName(string idKey)
        {
            return meshes[idKey].meshName;
        }

        public int GetNumOfMeshes()
        {
            return meshes.Count;
        }

        public List<string> GetMeshIdsByType(MeshType meshType)
        {
            var ids = new List<string>();
            foreach (KeyValuePair<string, DataModelMesh> keyValuePair in meshes)
            {
                if (keyValuePair.Value.meshType == meshType)
                {
                    ids.Add(keyValuePair.Key);
                }
            }

            return ids;
        }

        /// <summary>
        /// Frees base geometry of loaded 3D meshes only; GetMesh and GetWeldedMesh reload it
        /// through GetBaseData when needed.
        /// </summary>
        public void ClearMeshData()
        {
            foreach (DataModelMesh mesh in meshes.Values)
            {
                if (mesh.meshType == MeshType.MeshType3D && mesh.isBaseDataLoaded)
                {
                    mesh.ClearBaseData();
                }
            }
        }

        /// <summary>
        /// Builds a Unity mesh, preferring the split arrays; the unsplit UVs, triangles and normals
        /// are used only alongside the unsplit vertices, so they are never mixed with split
        /// vertices.
        /// </summary>
        public Mesh GetMesh(DataModelMesh meshData)
        {
            Mesh mesh = new Mesh();

            if (!meshData.isBaseDataLoaded)
            {
                meshData.GetBaseData();
            }

            var splitVerticesUsed = false;

            if (meshData.splitVertices != null)
            {
                mesh.vertices = meshData.splitVertices;
                splitVerticesUsed = true;
            }
            else
            {
                mesh.vertices = meshData.vertices;
            }

            if (meshData.splitUVs != null)
            {
                mesh.uv = meshData.splitUVs;
            }
            else if (!splitVerticesUsed)
            {
                mesh.uv = meshData.uv;
            }

            // Triangle sets become submeshes; each set's indices are offset by its entry in
            // triangleSetOffsets, so index 0 in a set with offset 40 refers to vertex 40.
            if (meshData.triangleSets != null && meshData.triangleSetOffsets != null)
            {
                mesh.subMeshCount = meshData.triangleSets.Count;
                for (int setIndex = 0; setIndex < meshData.triangleSets.Count; setIndex++)
                {
                    mesh.SetTriangles(meshData.triangleSets[setIndex], setIndex, true, meshData.triangleSetOffsets[setIndex]);
                }
            }
            else if (meshData.splitTriangles != null)
            {
                mesh.triangles = meshData.splitTriangles;
            }
            else if (!splitVerticesUsed)
            {
                mesh.triangles = meshData.triangles;
            }

            mesh.RecalculateBounds();

            // Split normals are used only when their count matches the vertex count; otherwise
            // stored normals are used for unsplit vertices, and failing both, normals are
            // recalculated.
            if (meshData.splitNormals != null && mesh.vertices.Length == meshData.splitNormals.Length)
            {
                mesh.normals = meshData.splitNormals;
            }
            else if (!splitVerticesUsed && meshData.normals != null)
            {
                mesh.normals = meshData.normals;
            }
            else
            {
                mesh.RecalculateNormals();
            }

            // Runs after normals are set because the tangent pass reads mesh.normals.
            calculateMeshTangents(mesh);

            // For example, name "Star", ID "abc" and copy count 2 produce "Star-abc-2".
            mesh.name = meshData.meshName + "-" + meshData.uniqueID + "-" + meshData.copyCount;

            return mesh;
        }

        //Welded but still stretchy (no verts split for UV seams)
        public Mesh GetWeldedMesh(DataModelMesh meshData)
        {
            // Always uses the welded vertex, UV, triangle and normal arrays, ignoring any split
            // data.
            Mesh mesh = new Mesh();

            if (!meshData.isBaseDataLoaded)
            {
                meshData.GetBaseData();
            }

            mesh.vertices = meshData.vertices;
            mesh.uv = meshData.uv;

            if (meshData.triangleSets != null && meshData.triangleSetOffsets != null)
            {
                mesh.subMeshCount = meshData.triangleSets.Count;
                for (int setIndex = 0; setIndex < meshData.triangleSets.Count; setIndex++)
                {
                    mesh.SetTriangles(meshData.triangleSets[setIndex], setIndex, true, meshData.triangleSetOffsets[setIndex]);
                }
            }
            else
            {
                mesh.triangles = meshData.triangles;
            }

            mesh.RecalculateBounds();

            if (meshData.normals != null)
            {
                mesh.normals = meshData.normals;
            }
            else
            {
                mesh.RecalculateNormals();
            }

            calculateMeshTangents(mesh);

            mesh.name = meshData?.meshName + "-Welded-" + meshData?.uniqueID + "-" + meshData?.copyCount + "-tris-" + meshData.triangles?.Length;

            return mesh;
        }

        /// <summary>
        /// Builds a mesh from the result of Clone rather than from meshDataOriginal itself, puts it
        /// on the object's MeshFilter (adding one if missing) and tags the object "Layer" or
        /// "Untagged".
        /// </summary>
        public Mesh GenerateMesh(GameObject go, DataModelMesh meshDataOriginal, bool isLayer = true)
        {
            DataModelMesh meshData = meshDataOriginal.Clone();

            Mesh mesh = GetMesh(meshData);

            MeshFilter filter = go.GetComponent<MeshFilter>();
            if (filter == null)
            {
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
            }
            else
            {
                filter.sharedMesh = mesh;
            }

            go.tag = isLayer ? "Layer" : "Untagged";

            return mesh;
        }

        /// <summary>
        /// Turns a 2D spline into vertex, UV and triangle arrays on meshData by driving the shared
        /// rageSpline; any other mesh type only logs an error.
        /// </summary>
        public void GenerateMeshData(RageCurve spline, DataModelMesh meshData)
        {
            if (meshData.meshType == MeshType.MeshType2D)
            {
                rageSpline.spline = spline;

                // A spline without points leaves the record with empty arrays and skips the
                // builder entirely.
                if (rageSpline.spline.points.Length == 0)
                {
                    meshData.vertices = new Vector3[0];
                    meshData.uv = new Vector2[0];
                    meshData.triangles = new int[0];
                    meshData.trianglesWeldedVerts = new int[0];
                    return;
                }

                // A shape counts as simple when every point has zero in and out handles; it then
                // gets one vertex per point, and otherwise the record's vertexCount sets the
                // density.
                bool simpleShape = true;

                foreach (RageSplinePoint point in rageSpline.spline.points)
                {
                    if (point.inCtrl != Vector3.zero || point.outCtrl != Vector3.zero)
                    {
                        simpleShape = false;
                    }
                }

                if (simpleShape)
                {
                    rageSpline.SetVertexCount(rageSpline.spline.points.Length);
                }
                else
                {
                    rageSpline.SetVertexCount(meshData.vertexCount);
                }

                if (meshData.isFilled)
                {
                    rageSpline.SetFill(RageSpline.Fill.Solid);
                    rageSpline.SetOutline(RageSpline.Outline.Loop);
                }
                else
                {
                    rageSpline.SetFill(RageSpline.Fill.None);
                    rageSpline.SetOutline(RageSpline.Outline.Free);
                }

                rageSpline.SetExtrustionDepth(extrudeDepth);

                rageSpline.RefreshMesh();

                meshData.isBaseDataLoaded = true;

                // Vertices are moved through this manager's transform into world space before the
                // UV and shrink step.
                meshData.vertices = new Vector3[rageSpline.rageMeshVerts.Length];
                meshData.uv = new Vector2[rageSpline.rageMeshVerts.Length];
                meshData.triangles = rageSpline.rageMeshTris;
                meshData.trianglesWeldedVerts = rageSpline.rageMeshTrisWeldedVerts;

                for (int vertNo = 0; vertNo < rageSpline.rageMeshVerts.Length; vertNo++)
                {
                    meshData.vertices[vertNo] = transform.TransformPoint(rageSpline.rageMeshVerts[vertNo]);
                    meshData.uv[vertNo] = rageSpline.rageMeshUVs[vertNo];
                }

                var shapeBounds = RuntimeEditor.UVGeneratingAndMeshShrink(ref meshData.vertices, ref meshData.uv, extrudeDepth > 0);

                // A NaN centre or a zero-sized bounds is logged, and the record falls back to
                // empty arrays.
                if (float.IsNaN(shapeBounds.center.x) || float.IsNaN(shapeBounds.center.y) || shapeBounds.size.sqrMagnitude == 0)
                {
                   
                    Debug.LogError("Invalid shape bounds " + shapeBounds + " on mesh " + meshData.uniqueID + " - proceeding with empty mesh");
                    meshData.vertices = new Vector3[0];
                    meshData.uv = new Vector2[0];
                    meshData.triangles = new int[0];
                    meshData.trianglesWeldedVerts = new int[0];
                }

                // The builder's generated mesh and physics children are destroyed so the shared
                // rageSpline starts clean for the next call.
                rageSpline.DestroyPhysicsChildren();
                rageSpline.DestroyMesh();
            }
            else
            {
                Debug.LogError("Called GenerateMeshData for mesh that isn't Spline type - " + meshData.meshName);
            }
        }

        /// <summary>
        /// Coroutine that loads local metadata into the staging list, fixes unlock flags, merges
        /// the entries into the registry and then checks whether a sync is needed.
        /// </summary>
        public System.Collections.IEnumerator LoadLocalMeshes()
        {
            localMeshList.Clear();

            if (!SocialManager.Instance.isImageMaker)
            {
                //Load the local meshes
                yield return StartCoroutine(MakerAssets.Instance.LoadLocalMeshes());

                //Check local meshes to set the 'unlocked' flag and add meshes to the hash
                foreach (DataModelMesh mesh in localMeshList)
                {
                    // Metadata is saved only when the flag actually changes from locked to
                    // unlocked, so meshes that are already unlocked are not rewritten.
                    if ((HandleSocialEvents.Instance.meshInCategoriesIds["_44"].Contains(mesh.uniqueID) ||
                        HandleSocialEvents.Instance.meshInVoxelCategoriesIds["_23"].Contains(mesh.uniqueID) ||
                        initialHeroMeshUids.Contains(mesh.uniqueID) ||
                        mesh.uniqueID == AnnotationsManager.Instance.noteMeshUid)
                        && !mesh.unlocked)
                    {
                        mesh.unlocked = true;
                        mesh.SaveMetadata();
                    }

                    AddMeshData(mesh);
                }

                // The staging list is emptied after merging so GetMeshData no longer prefers these
                // entries over the registry.
                localMeshList.Clear();
            }

            // The flag is cleared in image-maker mode too, otherwise CheckMeshSyncRequired would
            // never pass its guard.
            MakerAssets.Instance.isLoadingLocalMeshes = false;

            CheckMeshSyncRequired(serverOwnedMeshesHash, false);
        }

        /// <summary>
        /// Compares the given hash with the MD5 of the owned mesh ID list and requests a sync when
        /// they differ; a server call stores its hash first, and nothing happens until local
        /// loading has finished and a server hash exists.
        /// </summary>
        public void CheckMeshSyncRequired(string ownedMeshesHash, bool fromServer)
        {
            if (fromServer)
            {
                serverOwnedMeshesHash = ownedMeshesHash;
            }

            if (!MakerAssets.Instance.isLoadingLocalMeshes && serverOwnedMeshesHash != "not-retrieved")
            {
                string ownedMeshUids = Instance.GetOwnedMeshIDs();
                if (ownedMeshesHash != SocialManager.Instance.GetMd5Hash(ownedMeshUids))
                {
                    SocialManager.Instance.GetMeshesToSync(ownedMeshUids);
                }
            }
        }

        /// <summary>
        /// Derives per-vertex tangents: each triangle's position and UV edges give an s and a t
        /// direction that are summed onto its three vertices, then each tangent is orthonormalized
        /// against the normal, and w stores handedness as +1 or -1.
        /// </summary>
        public static void calculateMeshTangents(Mesh mesh) {

            //speed up math by copying the mesh arrays
            int[] triangles = mesh.triangles;
            Vector3[] vertices = mesh.vertices;
            Vector2[] uv = mesh.uv;
            Vector3[] normals = mesh.normals;
            
            
            //variable definitions
            int triangleCount = triangles.Length;
            int vertexCount = vertices.Length;

            Vector3[] tan1 = new Vector3[vertexCount];
            Vector3[] tan2 = new Vector3[vertexCount];

            Vector4[] tangents = new Vector4[vertexCount];

            for (long a = 0; a < triangleCount; a += 3) {
                long i1 = triangles[a + 0];
                long i2 = triangles[a + 1];
                long i3 = triangles[a + 2];

                Vector3 v1 = vertices[i1];
                Vector3 v2 = vertices[i2];
                Vector3 v3 = vertices[i3];

                Vector2 w1 = uv[i1];
                Vector2 w2 = uv[i2];
                Vector2 w3 = uv[i3];
                
                float x1 = v2.x - v1.x;
                float x2 = v3.x - v1.x;
                float y1 = v2.y - v1.y;
                float y2 = v3.y - v1.y;
                float z1 = v2.z - v1.z;
                float z2 = v3.z - v1.z;
                
                float s1 = w2.x - w1.x;
                float s2 = w3.x - w1.x;
                float t1 = w2.y - w1.y;
                float t2 = w3.y - w1.y;

                // A zero UV determinant, for example when all three UVs are equal, gives r = 0, so
                // that triangle adds nothing instead of dividing by zero.
                float div = s1 * t2 - s2 * t1;
                float r = div == 0.0f ? 0.0f : 1.0f / div;

                Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
                Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

                tan1[i1] += sdir;
                tan1[i2] += sdir;
                tan1[i3] += sdir;

                tan2[i1] += tdir;
                tan2[i2] += tdir;
                tan2[i3] += tdir;
            }
           

            for (long a = 0; a < vertexCount; ++a) {
                Vector3 n = normals[a];
                Vector3 t = tan1[a];


                Vector3.OrthoNormalize(ref n, ref t);
                tangents[a].x = t.x;
                tangents[a].y = t.y;
                tangents[a].z = t.z;
                // The sign is -1 when the cross product of normal and tangent points away from the
                // accumulated t direction, marking mirrored UVs.
                tangents[a].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[a]) < 0.0f) ? -1.0f : 1.0f;
            }

            //one array call per function call is expensive, so we call it once at the end here
            mesh.tangents = tangents;
        }

        /// <summary>
        /// Counts meshes that are neither on the server nor generated.
        /// </summary>
        public int GetNumMeshesNotOnServer()
        {
            int numMeshesNotOnServer = 0;
            foreach (KeyValuePair<string, DataModelMesh> keyValuePair in meshes)
            {
                if (!keyValuePair.Value.isOnServer && !keyValuePair.Value.isGenerated)
                {
                    numMeshesNotOnServer++;
                }
            }
            return numMeshesNotOnServer;
        }

        /// <summary>
        /// IDs are sorted before joining so the hash is independent of dictionary order; owned IDs
        /// "b" and "a" give "a,b".
        /// </summary>
        public string GetOwnedMeshIDs()
        {
            List<string> allUids = new List<string>();

            foreach(KeyValuePair<string, DataModelMesh> keyValuePair in meshes)
            {
                if (keyValuePair.Value.ownerID == SocialManager.Instance.m_nUserID)
                {
                    allUids.Add(keyValuePair.Value.uniqueID);
                }
            }

            allUids.Sort();
            return string.Join(",", allUids.ToArray());
        }

        /// <summary>
        /// Creates and saves a new record owned by the current user, with a fresh GUID, marked
        /// unlocked and not yet on the server; isBaseDataLoaded is true because there is no stored
        /// geometry to load.
        /// </summary>
        public DataModelMesh CreateDataModelMesh(MeshType meshType, string name, string designUid = "")
        {
            DataModelMesh dataModelMesh = new DataModelMesh
            {
                uniqueID = SocialManager.Instance.GenerateGUID(),
                isBaseDataLoaded = true,
                meshName = name,
            };

            dataModelMesh.SetLocalisedName(name);

            dataModelMesh.languageCode = "en-GB";
            dataModelMesh.meshType = meshType;
            dataModelMesh.unlocked = true;
            dataModelMesh.unlockedOn = System.DateTime.Now;
            dataModelMesh.ownerID = SocialManager.Instance.m_nUserID;
            dataModelMesh.ownerName = SocialManager.Instance.m_sUsername;
            dataModelMesh.designUid = designUid;
            dataModelMesh.isOnServer = false;
            dataModelMesh.Save();

            return dataModelMesh;
        }
    }
}
