/*
 * Holds one shape's metadata and geometry and moves them between memory, local files under
 * MakerAssets.PATH_MESHES and bundled Resources. Metadata and geometry travel separately:
 * DoSerializeMetadata and DoDeserializeMetadata handle the .mshmeta bytes, while DoSerializeBase
 * and DoDeserializeBase handle the .msh or _cc.msh bytes. GetBaseData loads geometry on demand and
 * records it in isBaseDataLoaded, and Clone and DoSerializeBase call it first when that flag is
 * false. After geometry is read, the split arrays are derived from the welded arrays by a plain
 * copy, by GenerateSmoothSplitMesh or by GenerateSplitMesh, depending on the mesh type and the
 * connected-component flag. Textures load lazily from Resources and then from disk into cached
 * fields, and Save writes the files and may also register the mesh with the social layer.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using CyneRa.Utilities;
using CyneRa.Helper;
using DataModel;
using ProtoBuf.Meta;
using CyneRa.Geometry3Sharp;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Metadata members used here, such as uniqueID, meshType, tagDatas and the localisation
    /// dictionaries, come from DataModelMeshMetadata; this class adds geometry, textures and the
    /// file logic. The ISearchable members are GetId and GetValue near the end.
    /// </summary>
    public class DataModelMesh : DataModelMeshMetadata, ISearchable
    {
        /// <summary>
        /// All three handler types take no arguments, so a listener has to read the changed state
        /// back from the mesh itself.
        /// </summary>
        public delegate void MeshChangeHandler();
        public delegate void TextureChangeHandler();
        public delegate void OwnerNameChangeHandler();

        /// <summary>
        /// Only OnMeshChanged raises this event, so code that edits the geometry must call
        /// OnMeshChanged itself for listeners to hear about it.
        /// </summary>
        public event MeshChangeHandler onMeshChangedE;
        /// <summary>
        /// Raised by SetTexture only when a thumbnail is set. Extra and large texture changes raise
        /// nothing.
        /// </summary>
        public event TextureChangeHandler onTextureChangedE;
        /// <summary>
        /// Raised by SetOwnerName after the new name has been stored.
        /// </summary>
        public event OwnerNameChangeHandler onOwnerNameChangedE;

        /// <summary>
        /// True for a piece of an imported SVG group that is kept out of the shape lists: the
        /// mesh carries the tag "svg-piece-member".
        /// </summary>
        public bool IsHiddenSvgGroupPiece()
        {
            if (tagDatas == null)
                return false;
            // Null entries are skipped and the comparison ignores case, so a tag written in upper
            // case also marks the piece as hidden.
            for (int i = 0; i < tagDatas.Count; i++)
            {
                if (tagDatas[i] != null && string.Equals(tagDatas[i].text, "svg-piece-member", StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Welded geometry: triangles holds three indices into vertices per triangle, and uv is
        /// indexed like vertices. The polygon paths of DoSerializeBase and DoDeserializeBase index
        /// uv once per vertex, so uv must be at least as long as vertices there.
        /// </summary>
        public Vector3[] vertices;
        public Vector2[] uv;
        public int[] triangles;

        /// <summary>
        /// Clone copies triangleSets and triangleSetOffsets, but DoSerializeBase never writes them,
        /// so they exist only in memory.
        /// </summary>
        public List<int[]> triangleSets;
        public List<int> triangleSetOffsets;
        /// <summary>
        /// DoDeserializeBase fills this as a copy of triangles for baked curve meshes; it is not
        /// serialized.
        /// </summary>
        public int[] trianglesWeldedVerts;
        public Vector3[] normals;
        /// <summary>
        /// Serialized as doublePrecisionVerts only for POLYGON meshes, and the array is handed over
        /// by reference in both directions.
        /// </summary>
        public double[] doubleVerts;
        /// <summary>
        /// Each inner list holds one polygon's vertex indices. When saved, the lists are flattened
        /// with -1 after each polygon. When non-empty, ConvertTrianglesToConnectedComponent tests
        /// connectivity on these polygons instead of on triangles.
        /// </summary>
        public List<List<int>> polygonIndices;
        /// <summary>
        /// Created at construction and emptied with Clear by ClearBaseData and both Extract
        /// methods, so the list object itself is never replaced. Each fragment is an array of
        /// vertex indices.
        /// </summary>
        public List<int[]> outlineFragmentsList = new List<int[]>();
        public string objStr;

        /// <summary>
        /// Derived per-corner arrays, where splitTriangles indexes splitVertices. DoDeserializeBase
        /// rebuilds them from the welded arrays, and they are never serialized.
        /// </summary>
        public Vector3[] splitVertices;
        public int[] splitTriangles;
        public Vector3[] splitNormals;
        public Vector2[] splitUVs;
        /// <summary>
        /// DoSerializeBase writes this only for BLOCK meshes.
        /// </summary>
        public SerializableSurfaceData SerializableSurfaceData { get; set; }

        /// <summary>
        /// GetBaseData sets this from the file it finds, before calling DoDeserializeBase.
        /// DoDeserializeBase then reads it to choose a smooth split for polygons, so the order of
        /// those two steps matters.
        /// </summary>
        public bool isConnectedComponent = false;

        /// <summary>
        /// Parallel arrays, one rotation per point. Polygon deserialisation always leaves at least
        /// one pair, falling back to the origin with zero rotation.
        /// </summary>
        public Vector3[] attachmentPoints;
        public Vector3[] attachmentRotations;

        // rage curve
        public Vector3[] points;
        /// <summary>
        /// Two handles per curve point: the in-handle at index 2i and the out-handle at 2i+1, so
        /// controls must hold twice as many entries as points. natural and vertexCount are passed
        /// through serialization unchanged.
        /// </summary>
        public Vector3[] controls;
        public bool[] natural;
        public bool isFilled;
        public int vertexCount = 0;

        // voxel
        public byte[] voxelData;

        /// <summary>
        /// Defaults to 20, and DoDeserializeBase also turns a stored 0 into 20.
        /// </summary>
        public bool newShape = false;
        public float initialScale = 20;

        // rarity
        public string rarity = "Common";

        /// <summary>
        /// Set only after geometry has been read from a real buffer. DoSerializeBase and Clone call
        /// GetBaseData while it is false, and ClearBaseData resets it.
        /// </summary>
        [HideInInspector]
        public bool isBaseDataLoaded = false;
        [HideInInspector]
        public bool isText = false;

        public bool waitingForResponse = false;

        // texture
        [HideInInspector]
        public bool isTextureRequestRunning = false;
        /// <summary>
        /// Caches filled by the Get*Texture methods and by SetTexture. A null value means "not
        /// loaded yet or the load failed", so each getter tries the sources again on every call
        /// while its field is null.
        /// </summary>
        public Texture2D texture;
        public Texture2D largeTexture;
        public Texture2D extraTexture;

        /// <summary>
        /// Shared by all instances and incremented once per Clone. The copy's copyCount is the
        /// counter after that increment plus one: the first clone in a session gets 2.
        /// </summary>
        public static int globalCopyCount;
        public int copyCount;

        /// <summary>
        /// Checks only the metadata file, so this can be true while the .msh or _cc.msh geometry
        /// file is missing.
        /// </summary>
        public bool IsStoredLocally
        {
            get
            {
                return new FileInfo(MakerAssets.PATH_MESHES + uniqueID + ".mshmeta").Exists;
            }
        }

        /// <summary>
        /// A zero size marks the cache as not yet computed. Nothing in this class resets it, so
        /// after vertices change (for example through ScaleAndRotate) GetBounds keeps returning the
        /// old box until cachedBounds is set back to a zero-size Bounds.
        /// </summary>
        public Bounds cachedBounds = new Bounds();

        /// <summary>
        /// Computes the box once and caches it. A mesh whose true bounds have zero size, such as a
        /// single point or no vertices, is recomputed on every call because it looks uncomputed.
        /// </summary>
        public Bounds GetBounds()
        {
            if (cachedBounds.size != Vector3.zero)
            {
                return cachedBounds;
            }
            else
            {
                // The box is seeded at the first vertex and not at the default empty Bounds, which
                // would also enclose the origin. For example, vertices (5,5,5) and (6,6,6) give
                // center 5.5 and size 1, not a box that stretches down to (0,0,0).
                if (vertices.Length > 0)
                {
                    cachedBounds = new Bounds(vertices[0], Vector3.zero);
                }
                foreach (var vertex in vertices)
                {
                    cachedBounds.Encapsulate(vertex);
                }

                return cachedBounds;
            }
        }


        /// <summary>
        /// Looks up the name for the currently loaded culture code. An empty entry falls back to
        /// the en-GB entry, and if no entry is usable the result is meshName.
        /// </summary>
        public string GetLocalisedName()
        {
            string currentLans = SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
            if (localisationsName != null && localisationsName.ContainsKey(currentLans))
            {
                string returnValue = localisationsName[currentLans];

                // Example: with culture fr-FR, an entry "" under fr-FR and "Car" under en-GB, the
                // result is "Car". If the culture is en-GB and its entry is empty, the result is
                // meshName.
                if (string.IsNullOrEmpty(returnValue))
                {
                    if (currentLans != "en-GB" && localisationsName.ContainsKey("en-GB"))
                    {
                        return localisationsName["en-GB"];
                    }
                }
                else
                {
                    // The Arabic shaping fix applies only to a non-empty entry for the current
                    // culture, not to the en-GB fallback or to meshName.
                    if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
                    {
                        return ArabicSupport.ArabicFixer.Fix(returnValue);
                    }
                    return returnValue;
                }
            }
            return meshName;
        }

        /// <summary>
        /// Unlike the name lookup, there is no en-GB fallback and no Arabic fix. An entry that
        /// exists but is empty is returned as it is, and localisedDescription is used only when the
        /// culture has no entry.
        /// </summary>
        public string GetLocalisedDescription()
        {
            string currentLans = SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
            if (localisationsDescription != null && localisationsDescription.ContainsKey(currentLans))
            {
                return localisationsDescription[currentLans];
            }
            return localisedDescription;
        }

        /// <summary>
        /// Writes only the entry for the current culture and creates the dictionary if needed.
        /// Other languages and the localisedName field are left unchanged.
        /// </summary>
        public void SetLocalisedName(string name)
        {
            string currentLans = SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;

            if (localisationsName == null)
            {
                localisationsName = new Dictionary<string, string>();
            }

            if (localisationsName.ContainsKey(currentLans))
            {
                localisationsName[currentLans] = name;
            }
            else
            {
                localisationsName.Add(currentLans, name);
            }
        }

        /// <summary>
        /// Same as SetLocalisedName but for descriptions; the parameter holds the description text.
        /// </summary>
        public void SetLocalisedDescription(string name)
        {
            string currentLans = SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;

            if (localisationsDescription == null)
            {
                localisationsDescription = new Dictionary<string, string>();
            }

            if (localisationsDescription.ContainsKey(currentLans))
            {
                localisationsDescription[currentLans] = name;
            }
            else
            {
                localisationsDescription.Add(currentLans, name);
            }
        }

        /// <summary>
        /// Builds an editable copy owned by the current user. Metadata is copied first, then the
        /// source's geometry is loaded if needed and the geometry arrays are copied element by
        /// element. Fields not assigned here, such as the textures, keep their defaults on the
        /// copy.
        /// </summary>
        public DataModelMesh Clone()
        {
            // Example: with globalCopyCount at 4, it becomes 5 and the copy's copyCount is 6.
            globalCopyCount++;
            DataModelMesh newMesh = new DataModelMesh();
            newMesh.copyCount = globalCopyCount + 1;
            // The copy keeps the source's uniqueID. Every file path in this class is built from
            // uniqueID, so saving or deleting the copy before it gets a new id affects the
            // source's files.
            newMesh.uniqueID = this.uniqueID;
            newMesh.meshType = this.meshType;
            newMesh.localisedName = this.localisedName;
            newMesh.languageCode = this.languageCode;
            newMesh.source_link = this.source_link;
            newMesh.isText = this.isText;

            // Marked as loaded, local-only and unmodified. A cost of -1 is stored instead of the
            // source's cost.
            newMesh.isBaseDataLoaded = true;
            newMesh.isOnServer = false;
            newMesh.isModifiedLocally = false;
            newMesh.category = this.category;
            newMesh.cost = -1;
            // localisedName is assigned twice in this method, and the later value, meshName plus "
            // copy", is the one kept.
            newMesh.meshName = this.meshName + " copy";
            newMesh.localisedName = this.meshName + " copy";
            // Ownership moves to the logged-in user, whatever the owner of the source was.
            newMesh.ownerID = SocialManager.Instance.m_nUserID;
            newMesh.ownerName = SocialManager.Instance.m_sUsername;
            newMesh.rarity = this.rarity;
            newMesh.unlocked = true;
            newMesh.unlockedOn = DateTime.Now;

            // These are plain reference assignments, so the copy and the source share the same
            // points and attachment arrays, and an in-place edit through one is seen by the other.
            newMesh.points = this.points;
            newMesh.attachmentPoints = this.attachmentPoints;
            newMesh.attachmentRotations = this.attachmentRotations;
            newMesh.isGenerated = this.isGenerated;
            newMesh.parentUID = this.parentUID;

            newMesh.localisationsName = new Dictionary<string, string>();
            if (this.localisationsName != null)
            {
                foreach (KeyValuePair<string, string> pair in localisationsName)
                {
                    // Every localised name gets the " copy" suffix. Localised descriptions are
                    // copied unchanged.
                    newMesh.localisationsName.Add(pair.Key, pair.Value + " copy");
                }
            }

            newMesh.localisationsDescription = new Dictionary<string, string>();
            if (this.localisationsDescription != null)
            {
                foreach (KeyValuePair<string, string> pair in localisationsDescription)
                {
                    newMesh.localisationsDescription.Add(pair.Key, pair.Value);
                }
            }
            // Loads the source's own geometry before it is copied, so a source whose base data was
            // never loaded still gives the copy its vertices. If no file or resource exists, the
            // arrays stay as they were.
            if (!isBaseDataLoaded)
            {
                GetBaseData();
            }

            // Element-by-element copies give the copy arrays of its own, so editing its vertices
            // does not move the source.
            if (vertices != null)
            {
                newMesh.vertices = new Vector3[vertices.Length];
                for (int i = 0; i < vertices.Length; i++)
                {
                    newMesh.vertices[i] = vertices[i];
                }
            }
            if (uv != null)
            {
                newMesh.uv = new Vector2[uv.Length];
                for (int i = 0; i < uv.Length; i++)
                {
                    newMesh.uv[i] = uv[i];
                }
            }

            if (this.triangles != null)
            {
                newMesh.triangles = new int[triangles.Length];
                for (int i = 0; i < triangles.Length; i++)
                {
                    newMesh.triangles[i] = triangles[i];
                }
            }

            // Each set is cloned on its own, so the two lists share no int arrays.
            if (triangleSets != null)
            {
                newMesh.triangleSets = new List<int[]>();
                foreach (var originalSet in triangleSets)
                {
                    newMesh.triangleSets.Add((int[])originalSet.Clone());
                }
            }

            if (triangleSetOffsets != null)
            {
                newMesh.triangleSetOffsets = new List<int>(triangleSetOffsets);
            }


            if (this.trianglesWeldedVerts != null)
            {
                newMesh.trianglesWeldedVerts = new int[trianglesWeldedVerts.Length];
                for (int i = 0; i < trianglesWeldedVerts.Length; i++)
                {
                    newMesh.trianglesWeldedVerts[i] = trianglesWeldedVerts[i];
                }
            }

            if (this.normals != null)
            {
                newMesh.normals = new Vector3[normals.Length];
                for (int i = 0; i < normals.Length; i++)
                {
                    newMesh.normals[i] = normals[i];
                }
            }


            // newMesh.outlineFragmentsList already exists from the field initializer, so fragments
            // are appended to it rather than assigned.
            if (outlineFragmentsList != null)
            {
                foreach (var fragment in outlineFragmentsList)
                {
                    int[] newFragment = new int[fragment.Length];
                    for (int i = 0; i < fragment.Length; i++)
                    {
                        newFragment[i] = fragment[i];
                    }
                    newMesh.outlineFragmentsList.Add(newFragment);
                }
            }


            if (splitVertices != null)
            {
                newMesh.splitVertices = new Vector3[splitVertices.Length];
                for (int i = 0; i < splitVertices.Length; i++)
                {
                    newMesh.splitVertices[i] = splitVertices[i];
                }
            }

            if (this.splitUVs != null)
            {
                newMesh.splitUVs = new Vector2[splitUVs.Length];
                for (int i = 0; i < splitUVs.Length; i++)
                {
                    newMesh.splitUVs[i] = splitUVs[i];
                }
            }

            if (splitTriangles != null)
            {
                newMesh.splitTriangles = new int[splitTriangles.Length];
                for (int i = 0; i < splitTriangles.Length; i++)
                {
                    newMesh.splitTriangles[i] = splitTriangles[i];
                }
            }

            if (splitNormals != null)
            {
                newMesh.splitNormals = new Vector3[splitNormals.Length];
                for (int i = 0; i < splitNormals.Length; i++)
                {
                    newMesh.splitNormals[i] = splitNormals[i];
                }
            }

            if (this.polygonIndices != null)
            {
                newMesh.polygonIndices = new List<List<int>>();

                for (int i = 0; i < polygonIndices.Count; i++)
                {
                    newMesh.polygonIndices.Add(new List<int>());

                    for (int j = 0; j < polygonIndices[i].Count; j++)
                    {
                        newMesh.polygonIndices[i].Add(polygonIndices[i][j]);
                    }
                }
            }

            if (this.doubleVerts != null)
            {
                newMesh.doubleVerts = new double[doubleVerts.Length];
                for (int i = 0; i < doubleVerts.Length; i++)
                {
                    newMesh.doubleVerts[i] = doubleVerts[i];
                }
            }

            // controls and natural are cloned arrays, unlike points, which stays shared with the
            // source.
            newMesh.initialScale = this.initialScale;
            newMesh.controls = this.controls != null ? (Vector3[])this.controls.Clone() : null;
            newMesh.natural = this.natural != null ? (bool[])this.natural.Clone() : null;
            newMesh.isFilled = this.isFilled;

            return newMesh;
        }

        /// <summary>
        /// Changes vertices in place: each vertex is rotated, then multiplied by 0.05 × newScale,
        /// then shifted by newPosition × 5. Example: with scale 20 and no rotation, (1,0,0) stays
        /// (1,0,0) and a position of (1,0,0) moves it to (6,0,0). The split arrays and cachedBounds
        /// are not updated.
        /// </summary>
        public void ScaleAndRotate(float newScale, Quaternion newRotation, Vector3 newPosition)
        {
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = 0.05f * newScale * (newRotation * vertices[i]);
                vertices[i] = vertices[i] + (newPosition * 100 * 0.05f);
            }
        }



        /// <summary>
        /// Copies the persistent metadata fields into a fresh DataModelMeshMetadata and serializes
        /// it to bytes. Fields that belong only to this class, such as rarity and the geometry, are
        /// not included.
        /// </summary>
        public byte[] DoSerializeMetadata()
        {
            DataModelMeshMetadata m = new DataModelMeshMetadata();

            m.isGenerated = isGenerated;
            m.uniqueID = uniqueID;
            m.ownerID = ownerID;
            m.ownerName = ownerName;
            m.meshName = meshName;
            m.localisedName = localisedName;
            m.isPublic = isPublic;
            m.isInDrawer = isInDrawer;
            m.isInToyDesignerDrawer = isInToyDesignerDrawer;
            m.isInVoxelDrawer = isInVoxelDrawer;
            m.isInHeroDrawer = isInHeroDrawer;
            m.unlocked = unlocked;
            m.unlockedOn = unlockedOn;
            m.drawerID = drawerID;
            m.meshType = meshType;
            m.pictureUrl = pictureUrl;
            m.largePictureUrl = largePictureUrl;
            m.extraTextureUrl = extraTextureUrl;
            m.languageCode = languageCode;
            m.source_link = source_link;
            m.cost = cost;
            m.localisedDescription = localisedDescription;
            m.useCount = useCount;
            m.modificationDate = modificationDate;
            m.isOnServer = isOnServer;
            m.isModifiedLocally = isModifiedLocally;
            m.category = category;
            m.tagDatas = new List<DataModelTag>();
            m.designUid = this.designUid;
            // Duplicate tags, as judged by DesignActionHelper.TagExists, are written only once.
            // The legacy string tags array is not filled here.
            foreach (var tagData in tagDatas)
            {
                if (!DesignActionHelper.TagExists(m.tagDatas, tagData))
                {
                    m.tagDatas.Add(tagData);
                }
            }

            m.wasDeleted = wasDeleted;
            m.parentUID = parentUID;
            m.readOnly = readOnly;

            // Empty dictionaries are written rather than null when the mesh has no localisations.
            m.localisationsName = new Dictionary<string, string>();
            if (this.localisationsName != null)
            {
                foreach (KeyValuePair<string, string> pair in localisationsName)
                {
                    m.localisationsName.Add(pair.Key, pair.Value);
                }
            }

            m.localisationsDescription = new Dictionary<string, string>();
            if (this.localisationsDescription != null)
            {
                foreach (KeyValuePair<string, string> pair in localisationsDescription)
                {
                    m.localisationsDescription.Add(pair.Key, pair.Value);
                }
            }
            // The stream is read back with ToArray before it is closed, so the returned array
            // holds the whole serialized object.
            var serializer = new DataModelSerializer();
            MemoryStream stream = new MemoryStream();
            serializer.Serialize(stream, m);
            byte[] data = stream.ToArray();
            stream.Close();

            return data;
        }

        /// <summary>
        /// Serializes the geometry for the current meshType into a DataModelMeshBase. Curves store
        /// control points, polygons store vertices, attachments and polygons, voxels store raw
        /// bytes, and BLOCK stores surface data.
        /// </summary>
        public byte[] DoSerializeBase()
        {
            // Loads the geometry from disk or Resources first when it is not in memory yet, so
            // saving an untouched mesh writes its real geometry rather than empty arrays.
            if (!isBaseDataLoaded)
            {
                GetBaseData();
            }

            DataModelMeshBase meshBase = new DataModelMeshBase();

            // Curve meshes are stored as points with in and out handles. Each handle is taken from
            // the interleaved controls array, so controls must have 2 × points.Length entries.
            if (meshType == MeshType.RAGE_CURVE)
            {
                meshBase.isFilled = isFilled;
                meshBase.vertexCount = vertexCount;

                meshBase.points = new SerializableVector3[points.Length];
                meshBase.inControls = new SerializableVector3[points.Length];
                meshBase.outControls = new SerializableVector3[points.Length];
                meshBase.natural = natural;
                for (int i = 0; i < points.Length; i++)
                {
                    Vector3 currentpoint = points[i];
                    meshBase.points[i] = new SerializableVector3(currentpoint.x, currentpoint.y, currentpoint.z);
                    currentpoint = controls[i * 2];
                    meshBase.inControls[i] = new SerializableVector3(currentpoint.x, currentpoint.y, currentpoint.z);
                    currentpoint = controls[i * 2 + 1];
                    meshBase.outControls[i] = new SerializableVector3(currentpoint.x, currentpoint.y, currentpoint.z);
                }


                // A curve with no control points but with vertices is written as baked geometry
                // instead. DoDeserializeBase takes the branch that reads vertices when both
                // vertices and triangles are present.
                if (points.Length == 0 && vertices != null && vertices.Length > 0)
                {
                    meshBase.vertices = new SerializableVector3[vertices.Length];
                    meshBase.uv = new SerializableVector2[vertices.Length];
                    if (normals != null)
                    {
                        meshBase.normals = new SerializableVector3[vertices.Length];
                    }
                    for (int i = 0; i < vertices.Length; i++)
                    {
                        meshBase.vertices[i] = new SerializableVector3(vertices[i].x, vertices[i].y, vertices[i].z);
                        // Missing UVs are padded with (0,0) so that uv always has one entry per
                        // vertex.
                        Vector2 uvParam = uv != null && i < uv.Length ? uv[i] : Vector2.zero;
                        meshBase.uv[i] = new SerializableVector2(uvParam.x, uvParam.y);
                        if (normals != null)
                        {
                            meshBase.normals[i] = new SerializableVector3(normals[i].x, normals[i].y, normals[i].z);
                        }
                    }
                    // The triangles array is passed by reference, not copied.
                    meshBase.triangles = triangles;
                }
            }
            else if (meshType == MeshType.POLYGON)
            {
                // Requires uv to have at least one entry per vertex and attachmentRotations to be
                // at least as long as attachmentPoints. An empty points array is written so that
                // readers never see null points.
                meshBase.points = new SerializableVector3[0];
                meshBase.vertices = new SerializableVector3[vertices.Length];
                meshBase.uv = new SerializableVector2[uv.Length];
                if (normals != null)
                {
                    meshBase.normals = new SerializableVector3[vertices.Length];
                }
                for (int i = 0; i < vertices.Length; i++)
                {
                    meshBase.vertices[i] = new SerializableVector3(vertices[i].x, vertices[i].y, vertices[i].z);
                    meshBase.uv[i] = new SerializableVector2(uv[i].x, uv[i].y);
                    if (normals != null)
                    {
                        meshBase.normals[i] = new SerializableVector3(normals[i].x, normals[i].y, normals[i].z);
                    }
                }
                meshBase.triangles = triangles;
                meshBase.attachmentPoints = new SerializableVector3[attachmentPoints.Length];
                meshBase.attachmentRotations = new SerializableVector3[attachmentRotations.Length];
                for (int i = 0; i < attachmentPoints.Length; i++)
                {
                    meshBase.attachmentPoints[i] = new SerializableVector3(attachmentPoints[i].x, attachmentPoints[i].y, attachmentPoints[i].z);
                    meshBase.attachmentRotations[i] = new SerializableVector3(attachmentRotations[i].x, attachmentRotations[i].y, attachmentRotations[i].z);
                }


                // Each polygon is followed by -1. Example: [[0,1,2],[2,3,4]] becomes
                // [0,1,2,-1,2,3,4,-1].
                if (polygonIndices != null)
                {
                    List<int> flattenedPolygonTris = new List<int>();

                    for (int i = 0; i < polygonIndices.Count; i++)
                    {
                        flattenedPolygonTris.AddRange(polygonIndices[i]);
                        flattenedPolygonTris.Add(-1);
                    }

                    meshBase.flattenedPolygonTris = flattenedPolygonTris.ToArray();
                }

                // initialScale is written only for polygons; DoDeserializeBase maps a stored 0
                // back to 20.
                meshBase.doublePrecisionVerts = doubleVerts;
                meshBase.initialScale = initialScale;
            }
            else if (meshType == MeshType.VOXEL)
            {
                // Voxel meshes store only the raw voxel bytes plus an empty points array.
                meshBase.points = new SerializableVector3[0];
                meshBase.voxelData = voxelData;
            }
            else
            {
                // BLOCK stores its surface data. Any other type is written as an empty
                // DataModelMeshBase.
                if (meshType == MeshType.BLOCK)
                {
                    meshBase.SerializableSurfaceData = SerializableSurfaceData;
                }
            }
            var serializer = new DataModelSerializer();
            MemoryStream stream = new MemoryStream();
            serializer.Serialize(stream, meshBase);
            byte[] data = stream.ToArray();
            stream.Close();

            return data;
        }

        /// <summary>
        /// Reads a metadata buffer into a temporary object and copies its fields onto this mesh.
        /// Along the way it fixes the drawer id, merges the legacy string tags into tagDatas and
        /// normalises the modification date to UTC.
        /// </summary>
        public void DoDeserializeMetadata(byte[] data)
        {
            DataModelMeshMetadata m = new DataModelMeshMetadata();
            var serializer = new DataModelSerializer();
            MemoryStream stream = new MemoryStream(data, 0, data.Length);
            serializer.Deserialize(stream, m, typeof(DataModelMeshMetadata));
            stream.Close();

            isGenerated = m.isGenerated;
            uniqueID = m.uniqueID;
            ownerID = m.ownerID;
            ownerName = m.ownerName;
            meshName = m.meshName;
            localisedName = m.localisedName;
            isPublic = m.isPublic;
            isInDrawer = m.isInDrawer;
            isInToyDesignerDrawer = m.isInToyDesignerDrawer;
            isInVoxelDrawer = m.isInVoxelDrawer;
            isInHeroDrawer = m.isInHeroDrawer;
            unlocked = m.unlocked;
            unlockedOn = m.unlockedOn;
            drawerID = m.drawerID;
            // An unlocked mesh with drawer 0 is placed in drawer 1.
            if (drawerID == 0 && unlocked)
            {
                drawerID = 1;
            }
            meshType = m.meshType;
            pictureUrl = m.pictureUrl;
            largePictureUrl = m.largePictureUrl;
            extraTextureUrl = m.extraTextureUrl;
            languageCode = m.languageCode;
            source_link = m.source_link;
            cost = m.cost;
            localisedDescription = m.localisedDescription;
            useCount = m.useCount;
            isOnServer = m.isOnServer;
            isModifiedLocally = m.isModifiedLocally;
            category = m.category;
            designUid = m.designUid;
            tagDatas = new List<DataModelTag>();
            // Tag objects are merged without duplicates. Any legacy string tag whose text matches
            // a tag object is blanked so the later pass skips it. Example: tags ["car","red"] with
            // a tag object "car" gives tagDatas "car" plus a new "red".
            foreach (var tagdata in m.tagDatas)
            {
                if (!DesignActionHelper.TagExists(tagDatas, tagdata))
                {
                    tagDatas.Add(tagdata);
                }

                if (m.tags != null)
                {
                    // Array.IndexOf blanks only the first equal string, so a repeated legacy tag
                    // can survive to the later pass, where TagExists decides whether it is added.
                    var match = Array.IndexOf(m.tags, tagdata.text);
                    if (match != -1)
                    {
                        m.tags[match] = "";
                    }
                }
            }
            wasDeleted = m.wasDeleted;
            parentUID = m.parentUID;
            readOnly = m.readOnly;

            localisationsName = new Dictionary<string, string>();
            if (m.localisationsName != null)
            {
                foreach (KeyValuePair<string, string> pair in m.localisationsName)
                {
                    localisationsName.Add(pair.Key, pair.Value);
                }
            }

            localisationsDescription = new Dictionary<string, string>();
            if (m.localisationsDescription != null)
            {
                foreach (KeyValuePair<string, string> pair in m.localisationsDescription)
                {
                    localisationsDescription.Add(pair.Key, pair.Value);
                }
            }

            // The remaining non-empty legacy strings become tag objects with userID -1 and
            // language en-GB.
            if (m.tags != null)
            {
                foreach (var tag in m.tags)
                {
                    if (tag == "")
                    {
                        continue;
                    }
                    DataModelTag dtag = new DataModelTag();
                    dtag.text = tag;
                    dtag.userID = -1;
                    dtag.languageCode = "en-GB";
                    if (!DesignActionHelper.TagExists(tagDatas, dtag))
                    {
                        tagDatas.Add(dtag);
                    }
                }
            }

            DateTime newTime;
            // The stored date is formatted to millisecond precision and parsed back, which drops
            // sub-millisecond ticks and the original Kind. The result is then marked UTC.
            if (DateTime.TryParse(m.modificationDate.ToString("yyyy-MM-dd HH:mm:ss.fff"), out newTime))
            {
                modificationDate = DateTime.SpecifyKind(newTime, DateTimeKind.Utc);
            }
            else
            {
                // If parsing fails, the current local time is used instead.
                modificationDate = DateTime.Now;
            }
        }

        /// <summary>
        /// Chooses the split vertex for one triangle corner and writes it into splitTriangles. The
        /// corner reuses a vertex already given to an earlier triangle whose normal is within 30
        /// degrees, or else gets a new copy appended to newSplitVertices. vertIndex is replaced
        /// with the chosen split index.
        /// </summary>
        void UseOrDuplicateVert(ref List<int>[] vertexTriangleArrayIndices, ref Vector3[] triangleNormals, ref List<Vector3> newSplitVertices, int triangleArrayIndex, ref int vertIndex, Vector3 vertex, Vector3 normal)
        {
            // The first triangle to touch an original vertex keeps that vertex's own index, so
            // untouched indices in newSplitVertices stay valid.
            if (vertexTriangleArrayIndices[vertIndex] == null)
            {
                vertexTriangleArrayIndices[vertIndex] = new List<int>();
                vertexTriangleArrayIndices[vertIndex].Add(triangleArrayIndex);

                splitTriangles[triangleArrayIndex] = vertIndex;
                return;
            }

            bool share = false;
            // The list holds positions in the triangle array, and dividing a position by 3 gives
            // the triangle number used to index triangleNormals.
            for (int j = 0; j < vertexTriangleArrayIndices[vertIndex].Count; j++)
            {
                Vector3 n = triangleNormals[vertexTriangleArrayIndices[vertIndex][j] / 3];

                // A zero normal from a degenerate triangle never matches, so such corners always
                // get their own vertex once the original index is taken.
                if (n != Vector3.zero && normal != Vector3.zero && Mathf.Abs(Vector3.Angle(normal, n)) < 30)
                {
                    // The corner shares the split index that the matching earlier corner ended up
                    // with, which can itself be a duplicate.
                    splitTriangles[triangleArrayIndex] = splitTriangles[vertexTriangleArrayIndices[vertIndex][j]];
                    vertIndex = splitTriangles[triangleArrayIndex];
                    share = true;
                    break;
                }
            }

            // This triangle is recorded under the original vertex before vertIndex is overwritten,
            // so later triangles can match against its normal and reuse the new copy.
            if (!share)
            {
                vertexTriangleArrayIndices[vertIndex].Add(triangleArrayIndex);

                vertIndex = newSplitVertices.Count;
                splitTriangles[triangleArrayIndex] = vertIndex;
                newSplitVertices.Add(vertex);
            }
        }

        /// <summary>
        /// Builds smoothing-aware split geometry: a vertex is shared between triangles whose
        /// normals differ by less than 30 degrees and is duplicated otherwise. Each triangle is
        /// assigned to the closest of six axis directions, and UVs come from a planar projection
        /// scaled to each group's bounds. Example: at a cube corner, the three faces meet at 90
        /// degrees and get three vertices, while two triangles on the same face share one.
        /// </summary>
        public void GenerateSmoothSplitMesh()
        {
            int totalTriangles = triangles.Length;
            int originalVertexCount = vertices.Length;

            splitTriangles = new int[totalTriangles];
            List<Vector3> newSplitVertices = new List<Vector3>();
            // Starts from all original vertices so the first use of each keeps its index;
            // duplicates are appended after them.
            newSplitVertices.AddRange(vertices);

            // Groups 0 to 5 stand for +X, -X, +Y, -Y, +Z and -Z. The bounds start at ±100000 so
            // the first vertex of each group replaces them.
            var faceGroups = new List<int>[6];
            var minUVBounds = new Vector2[6];
            var maxUVBounds = new Vector2[6];
            for (int s = 0; s < 6; s++)
            {
                minUVBounds[s] = Vector2.one * 100000;
                maxUVBounds[s] = -Vector2.one * 100000;
            }
            // For each original vertex, the positions in the triangle array that were given their
            // own split index for it, used to find earlier triangles to share with.
            var vertexTriangleArrayIndices = new List<int>[originalVertexCount];
            var triangleNormals = new Vector3[totalTriangles / 3];

            for (int i = 0; i < totalTriangles; i += 3)
            {
                int triangleIndex = i / 3;
                int triangleArrayIndexA = i;
                int triangleArrayIndexB = i + 1;
                int triangleArrayIndexC = i + 2;

                int vertIndexA = triangles[triangleArrayIndexA];
                int vertIndexB = triangles[triangleArrayIndexB];
                int vertIndexC = triangles[triangleArrayIndexC];

                Vector3 vertA = vertices[vertIndexA];
                Vector3 vertB = vertices[vertIndexB];
                Vector3 vertC = vertices[vertIndexC];

                Vector3 AB = vertB - vertA;
                Vector3 AC = vertC - vertA;
                // Built from the winding order A→B→C; a degenerate triangle gives a zero normal.
                Vector3 normal = Vector3.Cross(AB, AC).normalized;

                // figure out which face this is on
                int which = 0;
                // The direction with the smallest angle to the normal wins, and ties keep the
                // lower index. Example: normal (0.9, 0.1, 0) is nearest Vector3.right, so the
                // triangle joins group 0.
                float angle = 360;
                for (int f = 0; f < 6; f++)
                {
                    Vector3 dir;

                    switch (f)
                    {
                        case (0):
                            {
                                dir = Vector3.right;
                                break;
                            }
                        case (1):
                            {
                                dir = Vector3.left;
                                break;
                            }
                        case (2):
                            {
                                dir = Vector3.up;
                                break;
                            }
                        case (3):
                            {
                                dir = Vector3.down;
                                break;
                            }
                        case (4):
                            {
                                dir = Vector3.forward;
                                break;
                            }
                        default:
                            {
                                dir = Vector3.back;
                                break;
                            }
                    }

                    float dot = Vector3.Angle(normal, dir);
                    if (dot < angle)
                    {
                        which = f;
                        angle = dot;
                    }
                }

                // The projection drops the dominant axis: X groups use (y,z), Y groups use (x,z)
                // and Z groups use (x,y).
                int uIndex;
                int vIndex;
                switch (which)
                {
                    case 0:
                    case 1:
                        {
                            uIndex = 1;
                            vIndex = 2;
                            break;
                        }
                    case 2:
                    case 3:
                        {
                            uIndex = 0;
                            vIndex = 2;
                            break;
                        }
                    default:
                        {
                            uIndex = 0;
                            vIndex = 1;
                            break;
                        }
                }

                //check there is a group list
                if (faceGroups[which] == null)
                {
                    // Groups are created only when a triangle lands in them; a group that stays
                    // null is skipped when UVs are assigned.
                    faceGroups[which] = new List<int>();
                }
                // Stored before the corners are processed so that this triangle's normal is ready
                // for any later lookup through the triangle-array positions.
                triangleNormals[triangleIndex] = normal;

                UseOrDuplicateVert(ref vertexTriangleArrayIndices, ref triangleNormals, ref newSplitVertices, triangleArrayIndexA, ref vertIndexA, vertA, normal);
                UseOrDuplicateVert(ref vertexTriangleArrayIndices, ref triangleNormals, ref newSplitVertices, triangleArrayIndexB, ref vertIndexB, vertB, normal);
                UseOrDuplicateVert(ref vertexTriangleArrayIndices, ref triangleNormals, ref newSplitVertices, triangleArrayIndexC, ref vertIndexC, vertC, normal);

                //Add verts to current group if they are not in there already, update bounds stuff
                if (!faceGroups[which].Contains(vertIndexA))
                {
                    // Membership and bounds are tracked by split index. The position equals the
                    // original vertex, because duplicates copy it.
                    faceGroups[which].Add(vertIndexA);
                    // The bounds hold the projected (u,v) coordinates of each group's members and
                    // are later used to scale UVs into 0..1.
                    if (minUVBounds[which].x > vertA[uIndex])
                    {
                        minUVBounds[which].x = vertA[uIndex];
                    }

                    if (minUVBounds[which].y > vertA[vIndex])
                    {
                        minUVBounds[which].y = vertA[vIndex];
                    }

                    if (maxUVBounds[which].x < vertA[uIndex])
                    {
                        maxUVBounds[which].x = vertA[uIndex];
                    }

                    if (maxUVBounds[which].y < vertA[vIndex])
                    {
                        maxUVBounds[which].y = vertA[vIndex];
                    }
                }

                if (!faceGroups[which].Contains(vertIndexB))
                {
                    faceGroups[which].Add(vertIndexB);

                    if (minUVBounds[which].x > vertB[uIndex])
                    {
                        minUVBounds[which].x = vertB[uIndex];
                    }

                    if (minUVBounds[which].y > vertB[vIndex])
                    {
                        minUVBounds[which].y = vertB[vIndex];
                    }

                    if (maxUVBounds[which].x < vertB[uIndex])
                    {
                        maxUVBounds[which].x = vertB[uIndex];
                    }

                    if (maxUVBounds[which].y < vertB[vIndex])
                    {
                        maxUVBounds[which].y = vertB[vIndex];
                    }
                }

                if (!faceGroups[which].Contains(vertIndexC))
                {
                    faceGroups[which].Add(vertIndexC);

                    if (minUVBounds[which].x > vertC[uIndex])
                    {
                        minUVBounds[which].x = vertC[uIndex];
                    }

                    if (minUVBounds[which].y > vertC[vIndex])
                    {
                        minUVBounds[which].y = vertC[vIndex];
                    }

                    if (maxUVBounds[which].x < vertC[uIndex])
                    {
                        maxUVBounds[which].x = vertC[uIndex];
                    }

                    if (maxUVBounds[which].y < vertC[vIndex])
                    {
                        maxUVBounds[which].y = vertC[vIndex];
                    }
                }
            }

            // Split vertices are final at this point. UVs are sized to match, and any vertex left
            // out of every group keeps (0,0).
            splitVertices = newSplitVertices.ToArray();
            splitUVs = new Vector2[newSplitVertices.Count];
            for (int i = 0; i < 6; i++)
            {
                if (faceGroups[i] != null)
                {
                    int uIndex, vIndex;
                    switch (i)
                    {
                        case 0:
                        case 1:
                            {
                                uIndex = 1;
                                vIndex = 2;
                                break;
                            }
                        case 2:
                        case 3:
                            {
                                uIndex = 0;
                                vIndex = 2;
                                break;
                            }
                        default:
                            {
                                uIndex = 0;
                                vIndex = 1;
                                break;
                            }
                    }

                    // InverseLerp places each coordinate within its group's range: with u bounds 0
                    // to 4, u = 1 maps to 0.25. A split vertex shared across two groups, possible
                    // when normals near a 45-degree boundary differ by under 30 degrees, takes the
                    // UV of the group processed later.
                    foreach (int vertIndex in faceGroups[i])
                    {
                        splitUVs[vertIndex] = new Vector2(
                            Mathf.InverseLerp(minUVBounds[i].x, maxUVBounds[i].x, newSplitVertices[vertIndex][uIndex]),
                            Mathf.InverseLerp(minUVBounds[i].y, maxUVBounds[i].y, newSplitVertices[vertIndex][vIndex])
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Fully unwelds the mesh: every triangle corner gets its own vertex and the triangle's
        /// flat normal, so splitTriangles becomes 0,1,2,…. Example: 4 triangles (12 indices) give
        /// 12 split vertices and normals.
        /// </summary>
        public void GenerateSplitMesh()
        {
            int totalTriangles = triangles.Length;
            int[] originalVertIndices = new int[totalTriangles];
            splitVertices = new Vector3[totalTriangles];
            splitNormals = new Vector3[totalTriangles];
            splitTriangles = new int[totalTriangles];
            for (int i = 0; i < totalTriangles; i += 3)
            {
                int triangleArrayIndexA = i;
                int triangleArrayIndexB = i + 1;
                int triangleArrayIndexC = i + 2;

                int vertIndexA = triangles[triangleArrayIndexA];
                int vertIndexB = triangles[triangleArrayIndexB];
                int vertIndexC = triangles[triangleArrayIndexC];

                Vector3 vertA = vertices[vertIndexA];
                Vector3 vertB = vertices[vertIndexB];
                Vector3 vertC = vertices[vertIndexC];

                Vector3 AB = vertB - vertA;
                Vector3 AC = vertC - vertA;
                Vector3 norm = Vector3.Cross(AB, AC).normalized;

                splitVertices[triangleArrayIndexA] = vertA;
                splitVertices[triangleArrayIndexB] = vertB;
                splitVertices[triangleArrayIndexC] = vertC;

                splitNormals[triangleArrayIndexA] = norm;
                splitNormals[triangleArrayIndexB] = norm;
                splitNormals[triangleArrayIndexC] = norm;

                splitTriangles[triangleArrayIndexA] = triangleArrayIndexA;
                splitTriangles[triangleArrayIndexB] = triangleArrayIndexB;
                splitTriangles[triangleArrayIndexC] = triangleArrayIndexC;

                originalVertIndices[triangleArrayIndexA] = vertIndexA;
                originalVertIndices[triangleArrayIndexB] = vertIndexB;
                originalVertIndices[triangleArrayIndexC] = vertIndexC;
            }

            // UVs are computed from the unwelded positions by UvCalculator with a scale of 1.
            splitUVs = UvCalculator.CalculateUVs(splitVertices, 1.0f);

        }

        /// <summary>
        /// Turns a base buffer into geometry for the current meshType and then fills the split
        /// arrays. A null buffer gives type-specific empty geometry and leaves isBaseDataLoaded
        /// false.
        /// </summary>
        public void DoDeserializeBase(byte[] data)
        {
            bool success = true;
            DataModelMeshBase meshBase = new DataModelMeshBase();
            // meshType and, for polygons, isConnectedComponent must already be set, since both
            // choose the branch taken below.
            if (data != null)
            {
                var serializer = new DataModelSerializer();
                MemoryStream stream = new MemoryStream(data, 0, data.Length);
                serializer.Deserialize(stream, meshBase, typeof(DataModelMeshBase));
                stream.Close();
            }
            else
            {
                if (meshType == MeshType.VOXEL)
                {
                    // A null voxel buffer becomes a freshly generated 2×2×2 frame.
                    PicaVoxel.Frame frame = new PicaVoxel.Frame();
                    frame.XSize = 2;
                    frame.YSize = 2;
                    frame.ZSize = 2;
                    frame.GenerateNewFrame();
                    frame.SaveForSerialize();
                    meshBase.voxelData = frame.bserializedVoxels;
                }
                else if (meshType == MeshType.RAGE_CURVE)
                {
                    meshBase.points = new SerializableVector3[0];
                }
                else
                {
                    meshBase.vertices = new SerializableVector3[0];
                    meshBase.uv = new SerializableVector2[0];
                    meshBase.triangles = new int[0];
                    meshBase.normals = null;
                }
                // The placeholder geometry is still applied below, but success stays false, so the
                // mesh is not marked as loaded.
                success = false;
            }

            // Curve meshes either hold baked vertices or are rebuilt from their control points.
            if (meshType == MeshType.RAGE_CURVE)
            {
                isFilled = meshBase.isFilled;
                vertexCount = meshBase.vertexCount;

                // Baked geometry replaces the curve with empty points, controls and natural
                // arrays, and the split arrays become straight copies.
                if (meshBase.vertices != null && meshBase.triangles != null)
                {
                    points = new Vector3[0];
                    controls = new Vector3[0];
                    natural = new bool[0];

                    vertices = new Vector3[meshBase.vertices.Length];
                    uv = new Vector2[meshBase.vertices.Length];
                    normals = null;
                    if (meshBase.normals != null)
                    {
                        normals = new Vector3[meshBase.vertices.Length];
                    }
                    for (int i = 0; i < vertices.Length; i++)
                    {
                        SerializableVector3 currentVert = meshBase.vertices[i];
                        vertices[i] = new Vector3(currentVert.x, currentVert.y, currentVert.z);
                        // A vertex without a stored UV keeps (0,0). Stored normals, when present,
                        // must cover every vertex.
                        if (meshBase.uv != null && i < meshBase.uv.Length)
                        {
                            SerializableVector2 currentUv = meshBase.uv[i];
                            uv[i] = new Vector2(currentUv.x, currentUv.y);
                        }
                        if (normals != null)
                        {
                            SerializableVector3 currentNormals = meshBase.normals[i];
                            normals[i] = new Vector3(currentNormals.x, currentNormals.y, currentNormals.z);
                        }
                    }
                    triangles = meshBase.triangles;
                    // Clones, not shared references, so editing the split arrays leaves the welded
                    // arrays as they are.
                    trianglesWeldedVerts = (int[])triangles.Clone();

                    splitVertices = (Vector3[])vertices.Clone();
                    splitTriangles = (int[])triangles.Clone();
                    splitUVs = (Vector2[])uv.Clone();
                    if (normals != null)
                    {
                        splitNormals = (Vector3[])normals.Clone();
                    }
                }
                else
                {
                    // Rebuilds from points: inControls and outControls must have one entry per
                    // point, and they are interleaved back into controls at 2i and 2i+1.
                    if (meshBase.points == null)
                    {
                        meshBase.points = new SerializableVector3[0];
                    }

                    points = new Vector3[meshBase.points.Length];
                    controls = new Vector3[meshBase.points.Length * 2];
                    natural = meshBase.natural;
                    // Every point gets weight 1.
                    float[] weights = new float[meshBase.points.Length];
                    for (int i = 0; i < points.Length; i++)
                    {
                        SerializableVector3 currenPoint = meshBase.points[i];
                        points[i] = new Vector3(currenPoint.x, currenPoint.y, currenPoint.z);
                        currenPoint = meshBase.inControls[i];
                        controls[i * 2] = new Vector3(currenPoint.x, currenPoint.y, currenPoint.z);
                        currenPoint = meshBase.outControls[i];
                        controls[i * 2 + 1] = new Vector3(currenPoint.x, currenPoint.y, currenPoint.z);
                        weights[i] = 1;
                    }
                    RageCurve rageCurve = new RageCurve(points, controls, natural, weights);
                    // MeshManager fills this mesh's welded geometry from the curve. Connectivity
                    // is fixed next and GenerateSplitMesh runs last, because it reads the final
                    // vertices and triangles.
                    MeshManager.Instance.GenerateMeshData(rageCurve, this);
                    ConvertTrianglesToConnectedComponent();
                    GenerateSplitMesh();
                }
            }
            else if (meshType == MeshType.POLYGON)
            {
                // Requires uv to have at least one entry per vertex, since uv[i] is read for each
                // vertex.
                if (meshBase.vertices != null)
                {
                    vertices = new Vector3[meshBase.vertices.Length];
                    uv = new Vector2[meshBase.uv.Length];
                    if (meshBase.normals != null)
                    {
                        normals = new Vector3[meshBase.vertices.Length];
                    }
                    for (int i = 0; i < meshBase.vertices.Length; i++)
                    {
                        SerializableVector3 currentVert = meshBase.vertices[i];
                        vertices[i] = new Vector3(currentVert.x, currentVert.y, currentVert.z);
                        SerializableVector2 currentUv = meshBase.uv[i];
                        uv[i] = new Vector2(currentUv.x, currentUv.y);
                        if (meshBase.normals != null)
                        {
                            SerializableVector3 currentNormal = meshBase.normals[i];
                            normals[i] = new Vector3(currentNormal.x, currentNormal.y, currentNormal.z);
                        }
                    }
                    triangles = meshBase.triangles;

                    // Connected-component polygons get a smooth split, except the mesh whose uid
                    // is AnnotationsManager.Instance.noteMeshUid.
                    if (isConnectedComponent && uniqueID != AnnotationsManager.Instance.noteMeshUid)
                    {
                        GenerateSmoothSplitMesh();
                    }
                    else
                    {
                        // Otherwise the split arrays are independent copies of the welded ones.
                        splitVertices = new Vector3[vertices.Length];
                        Array.Copy(vertices, 0, splitVertices, 0, vertices.Length);
                        if (normals != null)
                        {
                            splitNormals = new Vector3[vertices.Length];
                            Array.Copy(normals, 0, splitNormals, 0, vertices.Length);
                        }
                        splitTriangles = new int[triangles.Length];
                        Array.Copy(triangles, 0, splitTriangles, 0, triangles.Length);
                        if (uv != null)
                        {
                            splitUVs = new Vector2[vertices.Length];
                            Array.Copy(uv, 0, splitUVs, 0, vertices.Length);
                        }
                    }

                    // A polygon saved without attachment points gets one at the origin with zero
                    // rotation, so attachmentPoints always has at least one entry afterwards.
                    if (meshBase.attachmentPoints == null || meshBase.attachmentPoints.Length == 0)
                    {
                        meshBase.attachmentPoints = new SerializableVector3[1];
                        meshBase.attachmentPoints[0] = new SerializableVector3(0f, 0f, 0f);
                        meshBase.attachmentRotations = new SerializableVector3[1];
                        meshBase.attachmentRotations[0] = new SerializableVector3(0f, 0f, 0f);
                    }

                    // attachment points
                    if (meshBase.attachmentPoints != null)
                    {
                        attachmentPoints = new Vector3[meshBase.attachmentPoints.Length];
                        attachmentRotations = new Vector3[meshBase.attachmentRotations.Length];

                        for (int i = 0; i < meshBase.attachmentPoints.Length; i++)
                        {
                            SerializableVector3 currentVert = meshBase.attachmentPoints[i];
                            attachmentPoints[i] = new Vector3(currentVert.x, currentVert.y, currentVert.z);

                            currentVert = meshBase.attachmentRotations[i];
                            attachmentRotations[i] = new Vector3(currentVert.x, currentVert.y, currentVert.z);
                        }
                    }

                    // Rebuilds polygonIndices from the -1 separated list. The loop stops before
                    // the final entry, the trailing -1, so no empty last polygon is created:
                    // [0,1,2,-1,2,3,4,-1] gives [[0,1,2],[2,3,4]].
                    if (meshBase.flattenedPolygonTris != null)
                    {
                        polygonIndices = new List<List<int>>();

                        polygonIndices.Add(new List<int>());

                        int count = 0;

                        for (int i = 0; i < meshBase.flattenedPolygonTris.Length - 1; i++)
                        {
                            if (meshBase.flattenedPolygonTris[i] != -1)
                            {
                                polygonIndices[count].Add(meshBase.flattenedPolygonTris[i]);
                            }
                            else
                            {
                                polygonIndices.Add(new List<int>());
                                count++;
                            }
                        }
                    }

                    doubleVerts = meshBase.doublePrecisionVerts;
                    // A stored initialScale of 0 becomes 20.
                    initialScale = (meshBase.initialScale == 0) ? 20f : meshBase.initialScale;
                }
                else
                {
                    // A polygon buffer without vertices leaves the old geometry in place and the
                    // mesh unloaded.
                    success = false;
                }
            }
            else if (meshType == MeshType.VOXEL)
            {
                voxelData = meshBase.voxelData;
            }

            // For any other type, a non-null buffer counts as loaded even though no geometry is
            // read.
            if (success)
            {
                isBaseDataLoaded = true;
            }
        }

        /// <summary>
        /// A null name is stored as an empty string, and the change event fires in either case.
        /// </summary>
        public void SetOwnerName(string name)
        {
            if (name == null)
            {
                ownerName = "";
            }
            else
            {
                ownerName = name;
            }

            if (onOwnerNameChangedE != null)
            {
                onOwnerNameChangedE();
            }
        }

        /// <summary>
        /// Empties the geometry for curves and polygons and marks the base data as unloaded. Other
        /// types only have the flag cleared, and no event is raised.
        /// </summary>
        public void ClearBaseData()
        {
            if (meshType == MeshType.RAGE_CURVE)
            {
                vertexCount = 0;
                vertices = new Vector3[0];
                uv = new Vector2[0];
                triangles = new int[0];
                normals = null;
                outlineFragmentsList.Clear();
                points = new Vector3[0];
                controls = new Vector3[0];
                natural = new bool[0];
            }
            else if (meshType == MeshType.POLYGON)
            {
                vertices = new Vector3[0];
                uv = new Vector2[0];
                triangles = new int[0];
                normals = null;
                attachmentPoints = new Vector3[0];
                attachmentRotations = new Vector3[0];
            }
            isBaseDataLoaded = false;
        }

        /// <summary>
        /// Finds the geometry file or bundled resource and, when deserializeNow is true, loads it.
        /// Returns whether a source exists. With deserializeNow false, only existence is checked
        /// and isBaseDataLoaded is not changed.
        /// </summary>
        public bool GetBaseData(bool deserializeNow = true)
        {
            bool success = false;
            // Curves always use .msh. Other types use _cc.msh when MeshManager reports a
            // connected-component type for this owner, and .msh otherwise.
            FileInfo file = new FileInfo(MakerAssets.PATH_MESHES + uniqueID + ((meshType == MeshType.RAGE_CURVE) ? ".msh" : MeshManager.IsConnectedComponentType(meshType, ownerID) ? "_cc.msh" : ".msh"));
            // The flag ends up false only when a _cc.msh was expected but the plain .msh fallback
            // is used; in every other path, including the Resources path, it is true.
            isConnectedComponent = true;
            if (!file.Exists && meshType != MeshType.RAGE_CURVE && MeshManager.IsConnectedComponentType(meshType, ownerID))
            {
                file = new FileInfo(MakerAssets.PATH_MESHES + uniqueID + ".msh");
                isConnectedComponent = false;
            }
            if (file.Exists)
            {
                if (deserializeNow)
                {
                    // The whole file is read into a buffer of the file's length before it is
                    // decoded.
                    FileStream stream = file.OpenRead();
                    byte[] bytes = new byte[file.Length];
                    stream.Read(bytes, 0, bytes.Length);
                    stream.Close();
                    DoDeserializeBase(bytes);
                }
                success = true;
            }
            else
            {
                isConnectedComponent = true;
                TextAsset textAsset = null;
                // The fallback is a bundled TextAsset named uniqueID + "_msh" under
                // DefaultAssets/MeshData.
                textAsset = Resources.Load<TextAsset>("DefaultAssets/MeshData/" + uniqueID + "_msh");
                if (textAsset != null)
                {

                    if (deserializeNow)
                    {
                        DoDeserializeBase(textAsset.bytes);
                    }
                    success = true;
                }
            }
            // The non-short-circuit & gives the same result as && here.
            if (success & deserializeNow)
            {
                isBaseDataLoaded = true;
            }

            if (success)
            {
                // BigMeshSplitter processes the mesh whenever a source exists and vertices is not
                // null, including when deserializeNow was false and vertices still holds earlier
                // data.
                if (vertices != null)
                {
                    (new BigMeshSplitter()).Process(this);
                }
            }


            return success;
        }

        /// <summary>
        /// Returns the cached large texture or loads it: Resources first, then uniqueID_lrg.png,
        /// then .jpg in PATH_MESHES. A failed load leaves the field null, so the next call tries
        /// again.
        /// </summary>
        public Texture2D GetLargeTexture()
        {
            if (largeTexture == null)
            {
                // Low-memory devices read from the compressed subfolder of the Resources path.
                string uid = ((PerfManager.Instance.IsLowMemoryDevice())
                   ? "DefaultAssets/Meshes/" + "compressed/" + uniqueID
                   : "DefaultAssets/Meshes/" + uniqueID) + "_lrg";

                largeTexture = Resources.Load<Texture2D>(uid);
                if (largeTexture == null)
                {
                    // The .jpg name is tried only when the .png file is absent.
                    string path = MakerAssets.PATH_MESHES + uniqueID + "_lrg.png";
                    FileInfo file = new FileInfo(path);
                    if (!file.Exists)
                    {
                        file = new FileInfo(path.Replace(".png", ".jpg"));
                    }
                    if (file.Exists)
                    {
                        FileStream stream = file.OpenRead();
                        byte[] bytes = new byte[file.Length];
                        stream.Read(bytes, 0, (int)file.Length);
                        stream.Close();

                        largeTexture = new Texture2D(4, 4);
                        // LoadImage resizes the 4×4 placeholder to the image size. An image that
                        // fails to decode, or is 8 pixels or smaller on a side, is discarded.
                        if (!largeTexture.LoadImage(bytes) || largeTexture.width <= 8 || largeTexture.height <= 8)
                        {
                            largeTexture = null;
                        }
                        else
                        {
                            largeTexture.name = "DataModelMesh largeTexture " + uniqueID;
                        }
                    }
                }
            }
            return largeTexture;
        }

        /// <summary>
        /// Same load order as GetLargeTexture but for thumbnails, using the very-low-memory check
        /// and the Thumbnails resource folder. The name given on load is replaced below by the bare
        /// uniqueID.
        /// </summary>
        public Texture2D GetTexture()
        {
            if (texture == null)
            {
                string uid = ((PerfManager.Instance.IsVeryLowMemoryDevice())
                   ? "DefaultAssets/Meshes/Thumbnails/" + "compressed/" + uniqueID
                   : "DefaultAssets/Meshes/Thumbnails/" + uniqueID);
                texture = Resources.Load<Texture2D>(uid);


                if (texture == null)
                {
                    string path = MakerAssets.PATH_MESHES + uniqueID + ".png";
                    FileInfo file = new FileInfo(path);
                    if (!file.Exists)
                    {
                        file = new FileInfo(path.Replace(".png", ".jpg"));
                    }
                    if (file.Exists)
                    {
                        FileStream stream = file.OpenRead();
                        byte[] bytes = new byte[file.Length];
                        stream.Read(bytes, 0, (int)file.Length);
                        stream.Close();

                        texture = new Texture2D(4, 4);
                        if (!texture.LoadImage(bytes) || texture.width <= 8 || texture.height <= 8)
                        {
                            texture = null;
                        }
                        else
                        {
                            texture.name = "DataModelMesh texture " + uniqueID;
                        }
                    }
                }
            }

            // Every returned thumbnail, cached or newly loaded, is named after uniqueID.
            if (texture != null)
            {
                texture.name = uniqueID;
            }
            return texture;
        }

        /// <summary>
        /// Like GetTexture, but with the Extra resource folder and PATH_MESHES/Extra/uniqueID_extra
        /// on disk.
        /// </summary>
        public Texture2D GetExtraTexture()
        {
            if (extraTexture == null)
            {
                string uid = ((PerfManager.Instance.IsVeryLowMemoryDevice())
                   ? "DefaultAssets/Meshes/Extra/" + "compressed/" + uniqueID
                   : "DefaultAssets/Meshes/Extra/" + uniqueID) + "_extra";
                extraTexture = Resources.Load<Texture2D>(uid);


                if (extraTexture == null)
                {
                    string path = MakerAssets.PATH_MESHES + "Extra/" + uniqueID + "_extra.png";
                    FileInfo file = new FileInfo(path);
                    if (!file.Exists)
                    {
                        file = new FileInfo(path.Replace(".png", ".jpg"));
                    }
                    if (file.Exists)
                    {
                        FileStream stream = file.OpenRead();
                        byte[] bytes = new byte[file.Length];
                        stream.Read(bytes, 0, (int)file.Length);
                        stream.Close();

                        extraTexture = new Texture2D(4, 4);
                        if (!extraTexture.LoadImage(bytes) || extraTexture.width <= 8 || extraTexture.height <= 8)
                        {
                            extraTexture = null;
                        }
                        else
                        {
                            extraTexture.name = "DataModelMesh texture " + uniqueID;
                        }
                    }
                }
            }

            if (extraTexture != null)
            {
                extraTexture.name = uniqueID;
            }
            return extraTexture;
        }

        /// <summary>
        /// Stores an image in one of three slots. Thumbnails and extras are saved to disk straight
        /// away, and a large image is saved only when default mesh data is being produced or the
        /// call is for a clone.
        /// </summary>
        public void SetTexture(Texture2D image, bool isThumbnail, bool isExtra, bool isClone = false)
        {
            if (isThumbnail)
            {
                texture = image;
                if (texture != null)
                {
                    texture.name = uniqueID;
                    SaveTexture(true, false);
                }

                if (onTextureChangedE != null)
                {
                    onTextureChangedE();
                }
            }
            else if (isExtra)
            {
                extraTexture = image;
                if (extraTexture != null)
                {
                    extraTexture.name = uniqueID;
                    SaveTexture(false, true);
                }
            }
            else
            {
                largeTexture = image;
                if (largeTexture != null)
                {
                    // Saving happens before the selection check below, so a large image can reach
                    // disk even if the field is cleared afterwards.
                    if (ProductCreator.saveDefaultMeshData || isClone)
                    {
                        SaveTexture(false, false);
                    }

                    // A large image is not kept in memory when this mesh is not the one selected
                    // in the shape explorer, unless the image maker is rendering meshes or the
                    // call is for a clone. The early return also skips naming it.
                    if (ShapeExplorer.Instance.SelectedMeshId != uniqueID)
                    {
                        if (!SocialManager.Instance.isImageMaker || !ProductCreator.meshRendering)
                        {
                            if (!isClone)
                            {
                                largeTexture = null;
                                return;
                            }
                        }
                    }

                    largeTexture.name = uniqueID;
                }
            }
        }

        /// <summary>
        /// Writes one of the three textures as a PNG through ImageCompression. Paths are passed
        /// without an extension.
        /// </summary>
        public void SaveTexture(bool isThumbnail, bool isExtra)
        {
            // && binds tighter than ||, so this returns exactly when the texture chosen by the two
            // flags is null.
            if (isThumbnail && texture == null || !isExtra && !isThumbnail && largeTexture == null || isExtra && extraTexture == null)
            {
                return;
            }

            Texture2D textureToSave = null;
            string path = null;

            if (isThumbnail)
            {
                // With saveDefaultMeshData, thumbnails go to a Thumbnails subfolder, which is
                // created if missing; otherwise they go straight into PATH_MESHES.
                if (ProductCreator.saveDefaultMeshData)
                {
                    DirectoryInfo dir = new DirectoryInfo(MakerAssets.PATH_MESHES + "Thumbnails/");
                    if (!dir.Exists)
                    {
                        dir.Create();
                    }
                    path = MakerAssets.PATH_MESHES + "Thumbnails/" + uniqueID;
                }
                else
                {
                    path = MakerAssets.PATH_MESHES + uniqueID;
                }
                textureToSave = texture;
            }
            else if (isExtra)
            {
                DirectoryInfo dir = new DirectoryInfo(MakerAssets.PATH_MESHES + "Extra/");
                if (!dir.Exists)
                {
                    dir.Create();
                }
                path = MakerAssets.PATH_MESHES + "Extra/" + uniqueID + "_extra";
                textureToSave = extraTexture;
            }
            else
            {
                path = MakerAssets.PATH_MESHES + uniqueID + "_lrg";
                textureToSave = largeTexture;
            }

            // The extra folder is created above when missing; the large and plain thumbnail paths
            // assume PATH_MESHES already exists.
            ImageCompression.EncodePNGToFile_Legacy(textureToSave, path);
        }

        /// <summary>
        /// Deletes the local thumbnail, large and extra images. For each one the .png is preferred,
        /// so when both .png and .jpg exist only the .png is deleted.
        /// </summary>
        public void DeleteTexture()
        {
            string path = MakerAssets.PATH_MESHES + uniqueID + ".png";
            FileInfo file = new FileInfo(path);
            if (!file.Exists)
            {
                file = new FileInfo(path.Replace(".png", ".jpg"));
            }
            if (file.Exists)
            {
                file.Delete();
            }

            path = MakerAssets.PATH_MESHES + uniqueID + "_lrg.png";
            file = new FileInfo(path);
            if (!file.Exists)
            {
                file = new FileInfo(path.Replace(".png", ".jpg"));
            }
            if (file.Exists)
            {
                file.Delete();
            }

            path = MakerAssets.PATH_MESHES + "Extra/" + uniqueID + "_extra.png";
            file = new FileInfo(path);
            if (!file.Exists)
            {
                file = new FileInfo(path.Replace(".png", ".jpg"));
            }
            if (file.Exists)
            {
                file.Delete();
            }
        }

        /// <summary>
        /// Removes the textures, both geometry files and the metadata file, after which
        /// IsStoredLocally becomes false.
        /// </summary>
        public void DeleteCache()
        {
            DeleteTexture();
            FileInfo file = new FileInfo(MakerAssets.PATH_MESHES + uniqueID + ".msh");
            if (file.Exists)
            {
                file.Delete();
            }

            FileInfo fileCC = new FileInfo(MakerAssets.PATH_MESHES + uniqueID + "_cc.msh");
            if (fileCC.Exists)
            {
                fileCC.Delete();
            }

            file = new FileInfo(MakerAssets.PATH_MESHES + uniqueID + ".mshmeta");
            if (file.Exists)
            {
                file.Delete();
            }

        }

        /// <summary>
        /// Fills outlineFragmentsList with one fragment per boundary, numbering the points with
        /// consecutive indices across boundaries. Example: boundaries of 4 and 3 points give
        /// [0,1,2,3] and [4,5,6]. The last outline in ttfText.outlines is not included.
        /// </summary>
        public void ExtractOutlineFromText(TTFText ttfText)
        {
            outlineFragmentsList.Clear();

            int totalPoints = 0;
            if (ttfText.outlines.Length > 0)
            {
                foreach (TTFTextOutline.Boundary bound in ttfText.outlines[0].boundaries)
                {
                    totalPoints += bound.Count;
                }
            }

            int currentIndex = 0;
            int totalFragmentPoints;
            for (int i = 0; i < ttfText.outlines.Length - 1; i++)
            {
                totalFragmentPoints = 0;
                foreach (TTFTextOutline.Boundary bound in ttfText.outlines[i].boundaries)
                {
                    // Boundaries with one point or none log a warning but are still added as
                    // fragments.
                    if (bound.Count <= 1)
                    {
                        Debug.LogWarning("Pathlogical boundary");
                    }

                    int[] outlineFragment = new int[bound.Count];

                    for (int j = 0; j < bound.Count; j++)
                    {
                        outlineFragment[j] = currentIndex;
                        currentIndex++;
                        totalFragmentPoints++;
                    }
                    outlineFragmentsList.Add(outlineFragment);
                }
            }
        }

        /// <summary>
        /// Polygons end with no outline. For other types the outline is one fragment with indices 0
        /// to vertices.Length/8 − 1.
        /// </summary>
        public void ExtractOutlinePoints()
        {
            outlineFragmentsList.Clear();

            if (meshType == MeshType.POLYGON)
            {
                return;
            }

            if ((vertices == null) || (vertices.Length == 0)) return;

            // Integer division: 80 vertices give [0..9], and fewer than 8 vertices give an empty
            // fragment.
            int[] outline = new int[vertices.Length / 8];
            for (int j = 0; j < outline.Length; j++)
            {
                outline[j] = j;
            }
            outlineFragmentsList.Add(outline);
        }

        /// <summary>
        /// Writes metadata and geometry to PATH_MESHES and may first register the mesh with the
        /// social layer. The isConnectedComponent parameter hides the field of the same name and
        /// alone decides between the _cc.msh and .msh file names.
        /// </summary>
        public void Save(bool saveBase = true, bool saveMeta = true, bool localOnly = false, bool forceAddToServer = false, bool isConnectedComponent = false)
        {
            // In image-maker mode only local-only saves go ahead.
            if (SocialManager.Instance.isImageMaker && !localOnly)
            {
                return;
            }

            // Registration happens when forced, or on a non-local save by a logged-in user of a
            // mesh that has no owner or belongs to the default user while someone else is logged
            // in. ownerID is set before AddMesh, so the registered mesh already carries the new
            // owner.
            if (forceAddToServer || (!localOnly && SocialManager.Instance.m_nUserID != 0 && (ownerID == 0 || (ownerID == SocialManager.Instance.m_nDefaultUserID && SocialManager.Instance.m_nUserID != SocialManager.Instance.m_nDefaultUserID))))
            {
                ownerID = SocialManager.Instance.m_nUserID;
                HandleSocialEvents.Instance.AddMesh(this);
            }


            if (saveMeta)
            {
                byte[] metaData = DoSerializeMetadata();
                // OpenWrite does not truncate an existing file, so SetLength(0) is needed; without
                // it, a shorter buffer would leave old bytes at the end of the file.
                FileStream metaFile = new FileInfo(MakerAssets.PATH_MESHES + uniqueID + ".mshmeta").OpenWrite();
                metaFile.SetLength(0);
                metaFile.Flush();
                metaFile.Write(metaData, 0, metaData.Length);
                metaFile.Close();
            }
            if (saveBase)
            {
                byte[] baseData = DoSerializeBase();

                // DoSerializeBase may load the geometry from disk first when it is not in memory
                // yet.
                FileStream baseFile = new FileInfo(MakerAssets.PATH_MESHES + uniqueID + ((isConnectedComponent) ? "_cc.msh" : ".msh")).OpenWrite();
                baseFile.SetLength(0);
                baseFile.Flush();
                baseFile.Write(baseData, 0, baseData.Length);
                baseFile.Close();
            }

        }

        /// <summary>
        /// Writes only the metadata file. The call is not local-only, so it can still trigger the
        /// server registration in Save.
        /// </summary>
        public void SaveMetadata(bool modifiedLocally = false)
        {
            isModifiedLocally = modifiedLocally;
            Save(false, true);
        }

        /// <summary>
        /// The only place onMeshChangedE is raised.
        /// </summary>
        public void OnMeshChanged()
        {
            if (onMeshChangedE != null)
            {
                onMeshChangedE();
            }
        }

        /// <summary>
        /// The search id is the mesh's uniqueID.
        /// </summary>
        public string GetId()
        {
            return this.uniqueID;
        }

        /// <summary>
        /// The search value is this mesh itself.
        /// </summary>
        public object GetValue()
        {
            return this;
        }



        // Returns true if the mesh is a connected component or was converted into one
        public bool ConvertTrianglesToConnectedComponent()
        {
            // Tests connectivity on polygonIndices when present and on triangles otherwise. On
            // failure it rebuilds the triangle geometry through the Geometry3Sharp helper and then
            // regenerates UVs.
            bool alreadyACC = false;

            if (polygonIndices != null && polygonIndices.Count > 0)
            {
                alreadyACC = MCut_Dotnet.MCutController.Instance.IsSingleConnectedComponent_Polygon(vertices, polygonIndices);
            }
            else
            {
                alreadyACC = MCut_Dotnet.MCutController.Instance.IsSingleConnectedComponent_Triangulated(vertices, triangles);
            }

            if (!alreadyACC)
            {
                // A successful conversion replaces vertices and triangles with new arrays. normals
                // and the split arrays are not rebuilt here.
                if (Geometry3SharpLibHelper.ConvertMeshDataToDMesh(vertices.ToList(), triangles.ToList(), out (List<Vector3> newVertices, List<int> newTriangles) newData))
                {
                    vertices = newData.newVertices.ToArray();
                    triangles = newData.newTriangles.ToArray();


                    // Check again whether the converted mesh is a single connected component

                    alreadyACC = MCut_Dotnet.MCutController.Instance.IsSingleConnectedComponent_Triangulated(vertices, triangles);

                    // UVs are reallocated to match the new vertex count before RuntimeEditor fills
                    // them.
                    uv = new Vector2[vertices.Length];
                    RuntimeEditor.UVGeneratingAndMeshShrink(ref vertices, ref uv); // always normalises the vertices
                    return true;
                }
                else
                {
                    // When conversion fails, the original arrays are left unchanged and the method
                    // returns false.
                    Debug.LogError("Failed to find any Single Connected Component in drawn mesh");
                    return false;
                }
            }


            return true;
        }
    }
}
