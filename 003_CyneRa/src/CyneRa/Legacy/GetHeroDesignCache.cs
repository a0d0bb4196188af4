/*
 * Downloads a character's cache archive, unpacks it and turns its contents into the local design
 * (.psv) and mesh (.mshmeta/.msh) files kept under MakerAssets.PATH_ME_CHARACTERS. GetFileFromUrl
 * waits for the asset root URL, downloads the archive and hands it to GenerateCache. GenerateCache
 * extracts the tar.gz, runs GeneratePSV on the designs folder and GenerateMshMeta on the meshes
 * folder, deletes the extracted folder and records the character. Both converters read base64 text
 * holding UTF-8 JSON and map each record onto a DesignInfo or DataModelMesh before serializing it.
 * Two static lists are shared: GetFileFromUrl removes its character from coroutines when it ends,
 * and RecordCacheTime waits for that list to empty before writing cachedCharacters to disk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DataModel;
using CyneRa.Utilities;
using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Every member is static; the MonoBehaviour base is not used by the code here, so the methods
    /// can be called without an instance.
    /// </summary>
    public class GetHeroDesignCache : MonoBehaviour
    {
        /// <summary>
        /// Shape of one .jpsv design record as read by JsonUtility, so field names must match the
        /// JSON keys exactly; yes/no flags arrive as strings and count as true only when equal to
        /// "t".
        /// </summary>
        [Serializable] private class Design
        {
            public string DesignUID, ParentUID, BaseParentUID;
            public int Type;
            public string PictureUrl, ThumbnailUrl;
            public string DisplayName, bg_color, Description;
            public int Likes, Comments;
            public string IsShared;
            public int cost, original_cost, ViewCount;
            public string IsCustomisable;
            public string CreationDate, ModificationDate;
            public int OwnerUID;
            public string OwnerName, OwnerPictureUrl;
            public string language_code;
            public string mesh_uid, AppVersion, HasReplayData;
            /// <summary>
            /// Data and CameraData are base64; Data holds the design body, which is decoded by the
            /// reader that matches Type, while OtherData is copied across as plain text.
            /// </summary>
            public string Data, OtherData, CameraData;
        }

        /// <summary>
        /// Shape of one entry in the mesh list; every field is a string, so GenerateMshMeta parses
        /// numbers itself, with Int32.Parse on a non-empty value and a default when the value is
        /// empty.
        /// </summary>
        [Serializable] private class Mesh
        {
            public string MeshUID, OwnerUID, DisplayName, design_uid;
            public string rarity, UseCount, IsPublic, ModificationDate, type, description, parent_uid;
            public string cost, original_cost, picture_url, large_picture_url, extra_picture_url, source_link, language_code;
            public string OwnerName, username_approved;
            public string md_id, md_rainbow, md_unlocked_on;
            public string vmd_id, vmd_rainbow, vmd_unlocked_on;
            public string hmd_id, hmd_rainbow, hmd_unlocked_on;
            public string use_count, unlocked, unlocked_on, category, data_url;
        }

        /// <summary>
        /// Base64 of each character ID whose GenerateCache reached its end; RecordCacheTime writes
        /// these out, one per line.
        /// </summary>
        public static List<string> cachedCharacters = new List<string>();
        /// <summary>
        /// Character IDs whose download is still running; GetFileFromUrl removes its ID after cache
        /// generation, even when that generation threw, and RecordCacheTime waits until this list
        /// is empty.
        /// </summary>
        public static List<string> coroutines = new List<string>();

        /// <summary>
        /// Converts every .jpsv file in inputPath into a serialized DesignInfo at outputPath + UID
        /// + ".psv". outputPath is concatenated directly with the UID, so it must end with a
        /// separator. Exceptions from decoding one file are not caught here and stop the whole
        /// loop.
        /// </summary>
        private static void GeneratePSV(string inputPath, string outputPath)
        {
            DirectoryInfo mDirInfo = new DirectoryInfo(inputPath);
            // A missing source folder only logs a warning, so a character whose archive has no
            // designs still continues on to the mesh step.
            if (!mDirInfo.Exists)
            {
                Debug.LogWarning("[GetHeroDesignCache]: Source directory does not exist or could not be found = " + inputPath);
                return;
            }

            foreach (FileInfo file in mDirInfo.GetFiles("*.jpsv"))
            {
                // Two layers of decoding: the file text is base64, and it decodes to UTF-8 JSON.
                Design design = JsonUtility.FromJson<Design>(Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(file.ToString()))));

                DesignInfo tDesign = new DesignInfo();

                byte[] bytes = Convert.FromBase64String(design.Data);
                // Hero and HeroLook bodies go to the hero reader, Voxel to the item reader, and
                // every other type to the shape reader.
                tDesign.designType = (EnuDesignType)design.Type;
                if (tDesign.designType == EnuDesignType.Hero || tDesign.designType == EnuDesignType.HeroLook)
                {
                    // get hero data
                    tDesign.HeroDataFromByteArray(bytes);
                }
                else if (tDesign.designType == EnuDesignType.Voxel)
                {
                    tDesign.ItemsFromGameData(bytes);
                }
                else
                {
                    tDesign.ReadShapesFromByteArray(bytes);
                }

                // The design's content came entirely from the cache, so it is marked loaded and,
                // further down, synced and not waiting for a server reply.
                tDesign.isDataLoaded = true;
                tDesign.otherData = design.OtherData;

                tDesign.globalUID = design.DesignUID;
                tDesign.waitingForResponse = false;
                // Parent UIDs are only assigned when present, leaving DesignInfo's own value
                // otherwise.
                if (!string.IsNullOrEmpty(design.ParentUID)) tDesign.parentUID = design.ParentUID;
                if (!string.IsNullOrEmpty(design.BaseParentUID)) tDesign.baseParentUID = design.BaseParentUID;
                tDesign.title = design.DisplayName;
                tDesign.languageCode = design.language_code;
                tDesign.snapshotUrl = design.PictureUrl;
                // Image URLs are switched from PNG to JPEG, e.g. ".../snap.png" becomes
                // ".../snap.jpg"; every occurrence of ".png" in the URL is replaced.
                tDesign.snapshotUrl = tDesign.snapshotUrl.Replace(".png", ".jpg");
                tDesign.thumbnailUrl = design.ThumbnailUrl;
                tDesign.thumbnailUrl = tDesign.thumbnailUrl.Replace(".png", ".jpg");
                if (!string.IsNullOrEmpty(design.mesh_uid)) tDesign.meshUid = design.mesh_uid;
                if (!string.IsNullOrEmpty(design.CameraData)) tDesign.SetCameraData(Convert.FromBase64String(design.CameraData));
                tDesign.appVersion = design.AppVersion;
                // Server flags are the string "t" for true; any other value, including null, gives
                // false.
                tDesign.hasReplayData = design.HasReplayData == "t";
                tDesign.bgColor = design.bg_color;

                tDesign.authorID = design.OwnerUID;
                tDesign.authorName = design.OwnerName;

                tDesign.likes = design.Likes;
                tDesign.views = design.ViewCount;
                tDesign.comments = design.Comments;
                tDesign.description = design.Description;

                // Parsed dates are treated as UTC and converted to local time; an unparseable or
                // missing date falls back to the current local time.
                if (DateTime.TryParse(design.CreationDate, out tDesign.creationDate))
                {
                    tDesign.creationDate = DateTime.SpecifyKind(tDesign.creationDate, DateTimeKind.Utc).ToLocalTime();
                }
                else
                {
                    tDesign.creationDate = DateTime.Now;
                }

                if (DateTime.TryParse(design.ModificationDate, out tDesign.modificationDate))
                {
                    tDesign.modificationDate = DateTime.SpecifyKind(tDesign.modificationDate, DateTimeKind.Utc).ToLocalTime();
                }
                else
                {
                    tDesign.modificationDate = DateTime.Now;
                }

                // The cached record carries no per-user state, so liked and favorited always start
                // false.
                tDesign.isLikedByMe = false;
                tDesign.isFavorited = false;
                tDesign.isShared = design.IsShared == "t";
                tDesign.cost = design.cost;
                tDesign.originalCost = design.original_cost;

                tDesign.isCustomisable = design.IsCustomisable == "t";

                tDesign.isSynced = true;

                // If the UID would place the file outside outputPath (for example a UID containing
                // "../"), the design is skipped and the loop moves to the next file.
                string psvPath = outputPath + tDesign.globalUID + ".psv";
                if (!IsInsideFolder(outputPath, psvPath))
                {
                    Debug.LogWarning("[GetHeroDesignCache]: Design UID does not resolve to a file inside the designs folder, skipped = " + tDesign.globalUID);
                    continue;
                }

                byte[] serialisedDesign = tDesign.Serialize();

                // OpenWrite does not truncate an existing file, so SetLength(0) clears it first;
                // otherwise bytes from an older, longer file would remain after the new data.
                FileStream designFile = new FileInfo(psvPath).OpenWrite();
                designFile.SetLength(0);
                designFile.Flush();
                designFile.Write(serialisedDesign, 0, serialisedDesign.Length);
                designFile.Close();
            }
        }

        /// <summary>
        /// Reads the fixed-name mesh list file from inputPath, writes a .mshmeta for each entry
        /// into outputPath, and copies the matching .msh binary across when one exists. If the list
        /// file is absent, nothing is written.
        /// </summary>
        private static void GenerateMshMeta(string inputPath, string outputPath)
        {
            // basic mesh info
            FileInfo tMshFile = new FileInfo(inputPath + "QmFzaWNNZXNoSW5mbw==.jmsh");
            if (tMshFile.Exists)
            {
                string meshStr = Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(tMshFile.ToString())));
                // The raw JSON is passed through JsonHelper.addWrapper before JsonHelper.FromJson
                // turns it into a Mesh array.
                Mesh[] meshes = JsonHelper.FromJson<Mesh>(JsonHelper.addWrapper(meshStr));

                if (meshes.Length > 0)
                {
                    for (int i = 0; i < meshes.Length; i++)
                    {
                        Mesh mesh = meshes[i];
                        DataModelMesh tMeshModel = new DataModelMesh();

                        tMeshModel.uniqueID = mesh.MeshUID;
                        // An empty OwnerUID becomes -1, which also blanks ownerName further down;
                        // a non-numeric value throws and aborts GenerateCache.
                        tMeshModel.ownerID = !string.IsNullOrEmpty(mesh.OwnerUID) ? Int32.Parse(mesh.OwnerUID) : -1;
                        tMeshModel.meshName = mesh.DisplayName;
                        tMeshModel.designUid = mesh.design_uid;
                        tMeshModel.rarity = mesh.rarity;
                        tMeshModel.useCount = !string.IsNullOrEmpty(mesh.UseCount) ? Int32.Parse(mesh.UseCount) : 0;
                        tMeshModel.isPublic = mesh.IsPublic == "t";
                        DateTime tMeshModificationDate;
                        if (DateTime.TryParse(mesh.ModificationDate, out tMeshModificationDate))
                        {
                            tMeshModificationDate = DateTime.SpecifyKind(tMeshModificationDate, DateTimeKind.Utc).ToLocalTime();
                        }
                        else
                        {
                            tMeshModificationDate = DateTime.Now;
                        }

                        tMeshModel.modificationDate = tMeshModificationDate;
                        // An empty type string gives MeshType value 0.
                        tMeshModel.meshType = (MeshType)(!string.IsNullOrEmpty(mesh.type) ? Int32.Parse(mesh.type) : 0);
                        tMeshModel.SetLocalisedDescription(mesh.description);
                        tMeshModel.parentUID = mesh.parent_uid;
                        tMeshModel.cost = !string.IsNullOrEmpty(mesh.cost) ? Int32.Parse(mesh.cost) : 0;
                        tMeshModel.originalCost = !string.IsNullOrEmpty(mesh.original_cost) ? Int32.Parse(mesh.original_cost) : 0;
                        tMeshModel.pictureUrl = mesh.picture_url;
                        tMeshModel.largePictureUrl = mesh.large_picture_url;
                        tMeshModel.extraTextureUrl = mesh.extra_picture_url;
                        tMeshModel.source_link = mesh.source_link;

                        tMeshModel.languageCode = mesh.language_code;
                        tMeshModel.ownerName = tMeshModel.ownerID != -1 ? mesh.OwnerName : "";

                        tMeshModel.unlocked = mesh.unlocked != null && mesh.unlocked == "t" ? true : false;
                        // When unlocked_on is null, unlockedOn keeps its default; a present but
                        // unparseable value becomes the current time.
                        if (mesh.unlocked_on != null)
                        {
                            if (DateTime.TryParse(mesh.unlocked_on, out tMeshModel.unlockedOn))
                            {
                                tMeshModel.unlockedOn = DateTime.SpecifyKind(tMeshModel.unlockedOn, DateTimeKind.Utc).ToLocalTime();
                            }
                            else
                            {
                                tMeshModel.unlockedOn = DateTime.Now;
                            }
                        }

                        tMeshModel.category = mesh.category;

                        tMeshModel.waitingForResponse = false;

                        // Underscores in the display name become spaces for the localised name,
                        // e.g. "red_hat" becomes "red hat".
                        tMeshModel.SetLocalisedName(mesh.DisplayName.Replace('_', ' '));
                        tMeshModel.isOnServer = true;
                        tMeshModel.tagDatas.Clear();
                        tMeshModel.isInToyDesignerDrawer = false;

                        string mshMetaPath = outputPath + tMeshModel.uniqueID + ".mshmeta";
                        string mshSourcePath = inputPath + tMeshModel.uniqueID + ".msh";
                        string mshTargetPath = outputPath + tMeshModel.uniqueID + ".msh";
                        // The meta target, the binary target and the binary source must all
                        // resolve inside their folders; if any of them does not, the mesh is
                        // skipped and nothing is written for it.
                        if (!IsInsideFolder(outputPath, mshMetaPath) ||
                            !IsInsideFolder(outputPath, mshTargetPath) ||
                            !IsInsideFolder(inputPath, mshSourcePath))
                        {
                            Debug.LogWarning("[GetHeroDesignCache]: Mesh UID does not resolve to a file inside the meshes folder, skipped = " + tMeshModel.uniqueID);
                            continue;
                        }

                        byte[] serialisedMsm =
                            tMeshModel.DoSerializeMetadata();

                        // Truncated before writing for the same reason as the .psv files.
                        FileStream outfsMsm = new FileInfo(mshMetaPath).OpenWrite();
                        outfsMsm.SetLength(0);
                        outfsMsm.Flush();
                        outfsMsm.Write(serialisedMsm, 0, serialisedMsm.Length);
                        outfsMsm.Close();

                        //also copy msh over, if necessary
                        FileInfo tM = new FileInfo(mshSourcePath);
                        // The binary is copied only if the archive contains it, overwriting any
                        // earlier copy; without it only the metadata is written.
                        if (tM.Exists)
                        {
                            File.Copy(mshSourcePath, mshTargetPath, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and requires filePath to lie strictly below folder.
        /// The trailing separator stops "/x/Designs" from matching "/x/DesignsOld/a.psv", and the
        /// length check rejects the folder itself. An empty folder means the current directory. The
        /// comparison is ordinal, so it is case-sensitive.
        /// </summary>
        private static bool IsInsideFolder(string folder, string filePath)
        {
            string fullFolder = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                fullFolder += Path.DirectorySeparatorChar;
            }

            string fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(fullFolder, StringComparison.Ordinal) && fullPath.Length > fullFolder.Length;
        }

        /// <summary>
        /// Coroutine: waits until SocialManager has an asset root URL, downloads root + dataPath to
        /// savePath, then builds the cache from that file.
        /// </summary>
        public static IEnumerator GetFileFromUrl(string dataPath, string savePath, string extractDir, string characterID)
        {
            yield return new WaitWhile(() => String.IsNullOrEmpty(SocialManager.Instance.m_sAssetRootUrl));
            yield return SocialManager.Instance.DownloadCoroutine(SocialManager.Instance.m_sAssetRootUrl + dataPath, savePath);

            try
            {
                // Any exception during cache generation is only logged, so the coroutine still
                // removes the character from coroutines afterwards.
                GenerateCache(savePath, extractDir, characterID);
            }
            catch (Exception e)
            {
                Debug.LogError("[GetHeroDesignCache]: " + e.Message);
            }
            coroutines.Remove(characterID);
        }

        /// <summary>
        /// Extracts the archive, converts its designs and meshes, then removes the extracted files
        /// and records the character as cached.
        /// </summary>
        public static void GenerateCache(string cacheGzPath, string extractDir, string characterID)
        {
            // extract the tar.gz
            try
            {
                // Extraction errors are only logged; the directory check below decides whether to
                // continue.
                TarGzManager.ExtractTarGz(cacheGzPath, extractDir);
            }
            catch (Exception e)
            {
                Debug.LogError("[GetHeroDesignCache]: " + e.Message);
            }

            if (!Directory.Exists(extractDir))
            {
                Debug.LogError("[GetHeroDesignCache]: extractDir does not exist, skipped...");
                return;
            }

            // generate .psvs
            Directory.CreateDirectory(MakerAssets.PATH_ME_CHARACTERS+"/Designs");
            // The output path ends with a separator because GeneratePSV appends UIDs directly to
            // it.
            GeneratePSV(extractDir + "/designs/", MakerAssets.PATH_ME_CHARACTERS+"Designs/");

            // generate .mshmetas
            Directory.CreateDirectory(MakerAssets.PATH_ME_CHARACTERS+"/Meshes");
            GenerateMshMeta(extractDir + "/meshes/", MakerAssets.PATH_ME_CHARACTERS+"Meshes/");

            // The extracted folder is deleted recursively, and the character is recorded, only if
            // both converters finished without throwing.
            Directory.Delete(extractDir, true);
            // Stored as base64 of the UTF-8 ID, e.g. "abc" is stored as "YWJj".
            cachedCharacters.Add(Convert.ToBase64String(Encoding.UTF8.GetBytes(characterID)));
        }

        /// <summary>
        /// Polls once per second until no downloads remain, then overwrites filePath with one
        /// cachedCharacters entry per line; if the list never empties, nothing is written.
        /// </summary>
        public static IEnumerator RecordCacheTime(string filePath)
        {
            while(coroutines.Count > 0) yield return new WaitForSeconds(1f); // ensure all hero cache files are written

            File.WriteAllLines(filePath, cachedCharacters);
        }
    }
}
