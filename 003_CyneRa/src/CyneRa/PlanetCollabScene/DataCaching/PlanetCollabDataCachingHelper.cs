/*
 * Reads and writes gzip-compressed binary cache files for merged meshes and material settings
 * under the app's persistent data folder, and clears them. The save methods hand a synchronous
 * writer, keyed by file path, to FileWriteQueue. The load methods parse on a worker through
 * Task.Run and report failure as false in the returned tuple instead of throwing. Each load reads
 * fields in exactly the order its matching save writes them, so each pair must change together.
 * Path helpers build the mesh file names used by the checker and the targeted clear, and two
 * lookups pick a device memory tier and find matcap textures by name.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using CyneRa.Common;
using NodeCanvas.Framework;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.DataCaching
{
    public static class PlanetCollabDataCachingHelper
    {
        #region Mesh
        
        /// <summary>
        /// The layout inside the gzip stream is: the vertex count, then x, y, z floats for each
        /// vertex; the normal count, then the normals written the same way; the submesh count, then
        /// for each submesh its index count and indices; then the material name count and each name
        /// as a length-prefixed string. LoadMeshAsync reads this exact order.
        /// </summary>
        public static async Task SaveMeshAsync(PlanetMeshCachingData meshData, string path)
        {
            // Does all its writing synchronously and returns a task that is already complete.
            // FileMode.Create truncates any earlier file at the path, and FileShare.None keeps
            // other handles out while it writes.
            Task HandleWriteTask()
            {
                using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                using (GZipStream gzipStream = new GZipStream(fileStream, CompressionMode.Compress))
                using (BinaryWriter writer = new BinaryWriter(gzipStream))
                {
                    // Write vertices
                    writer.Write(meshData.vertices.Length);
                    foreach (Vector3 vertex in meshData.vertices)
                    {
                        writer.Write(vertex.x);
                        writer.Write(vertex.y);
                        writer.Write(vertex.z);
                    }
                    
                    // Write normals
                    writer.Write(meshData.normals.Length);
                    foreach (Vector3 normal in meshData.normals)
                    {
                        writer.Write(normal.x);
                        writer.Write(normal.y);
                        writer.Write(normal.z);
                    }

                    // Write submesh indices
                    writer.Write(meshData.submeshIndices.Count);
                    foreach (int[] submesh in meshData.submeshIndices)
                    {
                        writer.Write(submesh.Length);
                        foreach (int index in submesh)
                        {
                            writer.Write(index);
                        }
                    }

                    // Write mat file names
                    writer.Write(meshData.matFileNames.Count);
                    foreach (string matName in meshData.matFileNames)
                    {
                        // BinaryWriter writes a length prefix and then the text, and it rejects a
                        // null string, so no material name may be null.
                        writer.Write(matName);
                    }
                    
                    // The return sits inside the using blocks, but the writer, gzip and file
                    // streams are still disposed and flushed before control leaves the method.
                    return Task.CompletedTask;
                }
            }
            
            // Queue the write so it can't race with clear etc
            await FileWriteQueue.EnqueueAsync(path, HandleWriteTask);
        }
        
        /// <summary>
        /// Returns (success, mesh, data). A missing or truncated file, or any other read error, is
        /// caught, logged and returned as (false, null, null), and so is data that ToMesh rejects.
        /// uploadToGPU is passed straight to ToMesh.
        /// </summary>
        public static async Task<(bool,Mesh,PlanetMeshCachingData)> LoadMeshAsync(string path, bool uploadToGPU = true)
        {
            try
            {
                PlanetMeshCachingData loadedData = null;
                // Only the file parsing runs inside Task.Run. loadedData is assigned there and
                // read after the await.
                await Task.Run(() =>
                {
                    using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (GZipStream gzipStream = new GZipStream(fileStream, CompressionMode.Decompress))
                    using (BinaryReader reader = new BinaryReader(gzipStream))
                    {
                        // Read vertices
                        int vertexCount = reader.ReadInt32();
                        // Array sizes come from counts stored in the file. A count larger than the
                        // data left in the stream ends in an EndOfStreamException, which the catch
                        // below handles.
                        Vector3[] loadedVertices = new Vector3[vertexCount];
                        for (int i = 0; i < vertexCount; i++)
                        {
                            float x = reader.ReadSingle();
                            float y = reader.ReadSingle();
                            float z = reader.ReadSingle();
                            loadedVertices[i] = new Vector3(x,y,z);
                        }
                        
                        // Read normals
                        int normalCount = reader.ReadInt32();
                        Vector3[] loadedNormals = new Vector3[normalCount];
                        for (int i = 0; i < normalCount; i++)
                        {
                            float x = reader.ReadSingle();
                            float y = reader.ReadSingle();
                            float z = reader.ReadSingle();
                            loadedNormals[i] = new Vector3(x,y,z);
                        }

                        // Read submesh indices
                        int submeshCount = reader.ReadInt32();
                        List<int[]> loadedSubmeshIndices = new List<int[]>();
                        for (int i = 0; i < submeshCount; i++)
                        {
                            int size = reader.ReadInt32();
                            int[] submesh = new int[size];
                            for (int j = 0; j < size; j++)
                            {
                                submesh[j] = reader.ReadInt32();
                            }
                            loadedSubmeshIndices.Add(submesh);
                        }
                        
                        // Read mat file names
                        int matNameCount = reader.ReadInt32();
                        List<string> loadedMatFileNames = new List<string>();
                        for (int i = 0; i < matNameCount; i++)
                        {
                            loadedMatFileNames.Add(reader.ReadString());
                        }
                        
                        // Store mesh cashing data
                        loadedData = new PlanetMeshCachingData(loadedVertices, loadedSubmeshIndices, loadedMatFileNames, loadedNormals);
                    }
                });
                
                // Mesh building stays outside the Task.Run body, because Unity's Mesh API is meant
                // to be used from the main thread.
                Mesh mesh = loadedData.ToMesh(uploadToGPU);

                // ToMesh returns null when there are fewer than three vertices or when the normal
                // count differs from the vertex count.
                if (mesh == null)
                {
                    return (false, null, null);
                }
                return (true, mesh, loadedData);
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[PlanetCollabDataCachingHelper]: LoadMeshAndMaterialAsync failed = {e?.Message}");
                return (false, null, null);
            }
        }
        
        #endregion

        #region Material

        /// <summary>
        /// The field order written here is the order LoadMaterialAsync reads: two strings, six
        /// colors, two floats, three ints, four pivot floats, four more floats and six bools.
        /// shaderName and matCapName must be non-null, because BinaryWriter rejects null strings.
        /// </summary>
        public static async Task SaveMaterialAsync(TCP2MaterialData matData, string path)
        {
            Task HandleWriteTask()
            {
                using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                using (GZipStream gzipStream = new GZipStream(fileStream, CompressionMode.Compress))
                using (BinaryWriter writer = new BinaryWriter(gzipStream))
                {
                    writer.Write(matData.shaderName);
                    writer.Write(matData.matCapName);
                    WriteColor(matData.color, writer);
                    WriteColor(matData.highlightColor, writer);
                    WriteColor(matData.shadowColor, writer);
                    WriteColor(matData.outlineColor, writer);
                    WriteColor(matData.outlineInnerColor, writer);
                    WriteColor(matData.specularColor, writer);
                    writer.Write(matData.outlineWidth);
                    writer.Write(matData.outlineScale);
                    writer.Write(matData.outlineRef);
                    writer.Write(matData.colorWriteMask);
                    writer.Write(matData.stencilWrite);
                    writer.Write(matData.pivotPoint.x);
                    writer.Write(matData.pivotPoint.y);
                    writer.Write(matData.pivotPoint.z);
                    writer.Write(matData.pivotPoint.w);
                    writer.Write(matData.shininess);
                    writer.Write(matData.specSmooth);
                    writer.Write(matData.rampThreshold);
                    writer.Write(matData.rampSmooth);
                    writer.Write(matData.kwDisableWrappedLight);
                    writer.Write(matData.kwRampText);
                    writer.Write(matData.kwBump);
                    writer.Write(matData.kwSpecToon);
                    writer.Write(matData.kwMatcap);
                    writer.Write(matData.kwMatcapMask);
                }
                
                // This return comes after the using block, so the gzip stream is disposed and
                // flushed before the task completes.
                return Task.CompletedTask;
            }
            
            // Queue the write so it can't race with clear etc
            await FileWriteQueue.EnqueueAsync(path, HandleWriteTask);
        }

        /// <summary>
        /// Writes r, g, b and a in that order, and ReadColor reads the same four values back as
        /// floats.
        /// </summary>
        private static void WriteColor(SerializableColor tempColor, BinaryWriter tempWriter)
        {
            tempWriter.Write(tempColor.r);
            tempWriter.Write(tempColor.g);
            tempWriter.Write(tempColor.b);
            tempWriter.Write(tempColor.a);
        }

        private static SerializableColor ReadColor(BinaryReader tempReader)
        {
            float r = tempReader.ReadSingle();
            float g = tempReader.ReadSingle();
            float b = tempReader.ReadSingle();
            float a = tempReader.ReadSingle();
            return new SerializableColor(r,g,b,a);
        }

        /// <summary>
        /// Returns (true, data) once every field has been read. Any exception, such as a missing
        /// file or a stream that ends early, is logged and gives (false, null).
        /// </summary>
        public static async Task<(bool, TCP2MaterialData)> LoadMaterialAsync(string path)
        {
            try
            {
                TCP2MaterialData loadedData = null;
                await Task.Run(() =>
                {
                    using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (GZipStream gzipStream = new GZipStream(fileStream, CompressionMode.Decompress))
                    using (BinaryReader reader = new BinaryReader(gzipStream))
                    {
                        // Object initializer assignments run in the order they are written, so
                        // shaderName is read before matCapName, which matches the save order.
                        loadedData = new TCP2MaterialData
                        {
                            shaderName = reader.ReadString(),
                            matCapName = reader.ReadString()
                        };
                        loadedData.color = ReadColor(reader);
                        loadedData.highlightColor = ReadColor(reader);
                        loadedData.shadowColor = ReadColor(reader);
                        loadedData.outlineColor = ReadColor(reader);
                        loadedData.outlineInnerColor = ReadColor(reader);
                        loadedData.specularColor = ReadColor(reader);
                        loadedData.outlineWidth = reader.ReadSingle();
                        loadedData.outlineScale = reader.ReadSingle();
                        loadedData.outlineRef = reader.ReadInt32();
                        loadedData.colorWriteMask = reader.ReadInt32();
                        loadedData.stencilWrite = reader.ReadInt32();
                        // C# evaluates constructor arguments left to right, so the four reads fill
                        // x, y, z and w in the saved order.
                        loadedData.pivotPoint = new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                        loadedData.shininess = reader.ReadSingle();
                        loadedData.specSmooth = reader.ReadSingle();
                        loadedData.rampThreshold = reader.ReadSingle();
                        loadedData.rampSmooth = reader.ReadSingle();
                        loadedData.kwDisableWrappedLight = reader.ReadBoolean();
                        loadedData.kwRampText = reader.ReadBoolean();
                        loadedData.kwBump = reader.ReadBoolean();
                        loadedData.kwSpecToon = reader.ReadBoolean();
                        loadedData.kwMatcap = reader.ReadBoolean();
                        loadedData.kwMatcapMask = reader.ReadBoolean();
                    }
                });

                return (true, loadedData);
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[PlanetCollabDataCachingHelper]: LoadMaterialAsync failed = {e?.Message}");
                return (false, null);
            }
        }
        #endregion

        #region Path
        /// <summary>
        /// Returns an empty string for a null or empty designId or for a negative level. Otherwise,
        /// designId "abc" with level 2 gives PlanetMergedMeshes/abc_2.msh under persistentDataPath.
        /// Building the path also creates the root folder through GetDataRootPath.
        /// </summary>
        public static string GetMergedMeshLODPath(string designId, int lodLevel)
        {
            if (string.IsNullOrEmpty(designId))
            {
                return string.Empty;
            }
            if (lodLevel < 0)
            {
                return string.Empty;
            }
            return Path.Combine(GetDataRootPath(), $"{designId}_{lodLevel}.msh");
        }
        
        public static string GetDataRootPath()
        {
            string tempRootPath = Path.Combine(Application.persistentDataPath, "PlanetMergedMeshes");
            // CreateDirectory does nothing when the folder already exists, so every call leaves
            // the folder in place. This also lets ClearLocalCaches delete the folder without a
            // missing-folder error.
            Directory.CreateDirectory(tempRootPath);
            return tempRootPath;
        }
        
        #endregion

        #region Checker
        
        /// <summary>
        /// Checks only the single file for level expectLevels; for example, expectLevels 3 looks
        /// for designId_3.msh, and lower levels are not checked. An empty designId or a negative
        /// value gives an empty path, and File.Exists returns false for that path.
        /// </summary>
        public static bool HasFoundLODMeshes(string designId, int expectLevels)
        {
            var lodPath = GetMergedMeshLODPath(designId, expectLevels);
            return File.Exists(lodPath);
        }
        #endregion
        
        #region Clear
        /// <summary>
        /// Deletes the whole mesh folder recursively, then the environment config folder, then
        /// Unity's asset bundle cache. Unlike the other two steps, errors from the first delete are
        /// not caught here, so a failure there skips the two later steps.
        /// </summary>
        public static void ClearLocalCaches()
        {
            string rootPath = GetDataRootPath();
            Directory.Delete(rootPath, true);
            ClearLocalEnvironmentCache();
            ClearAddressableBundleCache();
        }
        
        private static void ClearAddressableBundleCache()
        {
            try
            {
                // The success flag from Caching.ClearCache is only logged. Any exception is logged
                // and not rethrown.
                bool cleared = UnityEngine.Caching.ClearCache();
                UnityEngine.Debug.Log($"[{nameof(PlanetCollabDataCachingHelper)}]: Addressable bundle cache clear requested, success = {cleared}");
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError($"[{nameof(PlanetCollabDataCachingHelper)}]: error clearing addressable bundle cache, err msg = {e?.Message}");
            }
        }

        private static void ClearLocalEnvironmentCache()
        {
            string tempPath = Path.Combine(Application.persistentDataPath, "PlanetEnvironmentConfigs");
            // Directory.Delete throws for a missing folder, so the folder's existence is checked
            // first.
            if (Directory.Exists(tempPath))
            {
                Directory.Delete(tempPath, true);
            }
        }
        
        public static void ClearTargetCaches(string designId)
        {
            // Only clear the caches with this exact designId attached
            try
            {
                // Selects every top-level file in the mesh folder whose name contains designId
                // anywhere, ignoring case; for example, "abc" matches abc_0.msh and ABC_1.msh. An
                // empty designId matches every file. A null designId throws inside the filter, and
                // the catch below logs it.
                var meshFilePaths = Directory.GetFiles(GetDataRootPath(), "*.*", SearchOption.TopDirectoryOnly)
                    .Where(filePath => Path.GetFileName(filePath).Contains(designId, System.StringComparison.OrdinalIgnoreCase));
                foreach (var p in meshFilePaths)
                {
                    // The Where filter is lazy, so the folder is listed when this loop starts, and
                    // each file's existence is checked again just before it is deleted.
                    if (File.Exists(p))
                    {
                        File.Delete(p);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any failure is logged, and deletion stops at the file where it happened.
                UnityEngine.Debug.LogError($"[{nameof(PlanetCollabDataCachingHelper)}]: error found during ClearTargetCaches({designId}), err msg = {e?.Message}");
            }
        }
        #endregion

        /// <summary>
        /// Picks a memory tier by comparing the device RAM in megabytes against the table's
        /// thresholds. Debug mode skips the table and RAM check and returns a fixed tier.
        /// </summary>
        public static DeviceMemorySizeType GetDeviceMemoryScore(in MemorySizeToIntSerializableDictionary memoryTable, bool isDebugMode)
        {
            // If debugging with more performant maybe our device lie to us on info
            // Override it to a lower tier mostly bottom tier
            if (isDebugMode == true)
            {
                return DeviceMemorySizeType.BelowOrEqual_2GB;
            }
            
            // Measure RAM, in mb
            int totalSystemMemoryIn_MB = SystemInfo.systemMemorySize;
            var score = DeviceMemorySizeType.BelowOrEqual_1GB;
            // Keys are ordered by their enum value. The walk below relies on the table's megabyte
            // values rising in that same order.
            var sortedMemoryType = new List<DeviceMemorySizeType>(memoryTable.Keys.OrderBy(x =>
            {
                return x;
            }));
            
            // Found the memory type which is the closest expected min GB value, e.g. device GB between 3 and 4 then it should use 3GB min for scale
            for (int index = 0; index < sortedMemoryType.Count; index++)
            {
                DeviceMemorySizeType memorySizeType = sortedMemoryType[index];
                int expectedMinMemoryForThisLODType_MB = memoryTable[memorySizeType];
                // Stops at the first tier whose threshold is at or above the device RAM and keeps
                // the tier before it. With thresholds 1024, 2048, 3072 and 4096 and 3500 MB of
                // RAM, the loop passes 1024, 2048 and 3072, stops at 4096, and returns the 3072
                // tier. RAM of exactly 2048 returns the 1024 tier. An empty table, or a first
                // threshold that already stops the loop, gives BelowOrEqual_1GB.
                if (totalSystemMemoryIn_MB <= expectedMinMemoryForThisLODType_MB)
                {
                    break;
                }
                score = memorySizeType;
            }
            
            // Final score
            return score;
        }

        /// <summary>
        /// Reads the Texture[] variable ME_Matcap_Texture from the global blackboard
        /// CyneRaBlackBoard. Returns the first non-null texture whose name equals matcapName
        /// exactly, with case counted. A missing or empty list, or no match, gives null.
        /// </summary>
        public static Texture GetMatCapTexture(string matcapName)
        {
            var matcapTexList = GlobalBlackboard.Find("CyneRaBlackBoard").GetVariableValue<Texture[]>("ME_Matcap_Texture");
            if (matcapTexList == null || matcapTexList.Length == 0)
            {
                return null;
            }
            return matcapTexList.FirstOrDefault(t => t != null && t.name == matcapName);
        }
    }
}
