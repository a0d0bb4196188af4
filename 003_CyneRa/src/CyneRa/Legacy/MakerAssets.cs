using System.Collections;
using Crosstales.FB;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Custom.Tool;
using CyneRa.SvgImporter;
using CyneRa.Utilities;
using SmartLocalization;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace CyneRa.Legacy
{
    public class MakerAssets : MonoBehaviour
    {
        public static MakerAssets Instance;
        public static int hiResMinSize = 2048;
        static public bool? isChromebook = null;

        GameObject loadItemInfoPopup;
        FileInputType currentInputType;

        public List<DesignInfo> defaultDesigns = new List<DesignInfo>();

        [HideInInspector]
        string fileName;

        [HideInInspector] public bool isLoadingLocalDesigns = false;
        [HideInInspector] public bool isLoadingLocalMeshes = false;
        [HideInInspector] public bool isLoadingLocalUser = false;

        public bool imageShared;
        public static string PATH_ROOT;
        public static string PATH_MESHES;
        public static string PATH_VIDEOS;
        public static string PATH_TEXTURES;
        public static string PATH_DESIGNS;

        // user path's
        public static string PATH_USER_ROOT;
        public static string PATH_USER_LIST;
        public static string PATH_USER_CHALLENGES;

        // helper paths
        public static string PATH_EXPORT;
        public static string PATH_IMPORT;
        public static string PATH_TEMP_IMAGES;
        public static string PATH_UI_TEXTURES;
        public static string PATH_CARDS;
        public static string PATH_ASSESSMENTS;
        public static string PATH_HEX_CODES;
        public static string PATH_DIALOGUES;
        public static string PATH_AUDIO;
        public static string PATH_ME_CHARACTERS;
        public static string PATH_GHOSTS;
        public static string PATH_TODO_TASKS;
        public static string PATH_USER_TODO_TASKS;
        public static string PATH_PLANETS;
        public static string PATH_EXTERNAL;

        public static long ticksAtStart;
        public static bool showTimeStamps = false;

        static int cheatCounter = 0;

        public bool fileBrowserShowing;
        public bool lastFileBrowserWasSuccessful;
        public Coroutine loadLocalDesignCoroutine;
        public Coroutine loadLocalMeshCoroutine;

        void Awake()
        {
            ticksAtStart = DateTime.Now.Ticks;
            showTimeStamps = false;
            cheatCounter = 0;
            Instance = this;
        }

        void Start()
        {
            string serverUrl = "default";
            string[] split = SocialManager.Instance.m_sApplicationServerAddress.Split(new char[] { '.' });
            if (split.Length > 1)
            {
                string[] protocolSplit = split[0].Split(new string[] { ":/" }, StringSplitOptions.RemoveEmptyEntries);
                protocolSplit[1] = protocolSplit[1].Replace(":", "");
                serverUrl = protocolSplit[1];
            }
            PATH_ROOT = Application.persistentDataPath + serverUrl + "/";
            PATH_ME_CHARACTERS = Application.persistentDataPath + serverUrl + "/MECharacters/";
            PATH_EXTERNAL = PATH_ROOT;

            var rootDir = new DirectoryInfo(PATH_ROOT);
            if (!rootDir.Exists)
            {
                rootDir.Create();
            }

            Directory.CreateDirectory(PATH_ME_CHARACTERS);

            LoadDefaultAssets();
        }

        static string GetAndroidExternalFilesDir()
        {
            using (AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    AndroidJavaObject[] externalFilesDirs = currentActivity.Call<AndroidJavaObject[]>("getExternalFilesDirs", new object[] { null });

                    AndroidJavaObject emulated = null;
                    AndroidJavaObject sdCard = null;

                    for (int i = 0; i < externalFilesDirs.Length; i++)
                    {
                        AndroidJavaObject directory = externalFilesDirs[i];
                        using (AndroidJavaClass environment = new AndroidJavaClass("android.os.Environment"))
                        {
                            bool isRemovable = environment.CallStatic<bool>("isExternalStorageRemovable", directory);
                            bool isEmulated = environment.CallStatic<bool>("isExternalStorageEmulated", directory);
                            if (isEmulated)
                                emulated = directory;
                            else if (isRemovable && !isEmulated)
                                sdCard = directory;
                        }
                    }

                    if (sdCard != null)
                    {
                        return sdCard.Call<string>("getAbsolutePath");
                    }
                    else
                    {
                        return emulated.Call<string>("getAbsolutePath");
                    }
                }
            }
        }

        public List<LocalUser> GetLocalUsers()
        {
            List<LocalUser> userList = new List<LocalUser>();
            DirectoryInfo rootDir = new DirectoryInfo(PATH_ROOT);

            List<DirectoryInfo> directoriesToDelete = new List<DirectoryInfo>();
            foreach (DirectoryInfo directory in rootDir.GetDirectories())
            {
                if (directory.Name == "_generators"
                    || directory.Name == "_temp"
                    || directory.Name == "challenges"
                    || directory.Name == "Audio"
                    || directory.Name == "MECharacters"
                    || directory.Name == "Ghosts")
                    continue;

                int lastDashIndex = directory.Name.LastIndexOf('_');
                if (lastDashIndex <= 0)
                {
                    directoriesToDelete.Add(directory);
                    continue;
                }
                int secondLastDashIndex = directory.Name.LastIndexOf('_', lastDashIndex - 1);
                if (secondLastDashIndex < 0)
                {
                    continue;
                }

                userList.Add(new LocalUser(
                    directory.Name.Substring(0, secondLastDashIndex),
                    directory.Name.Substring(secondLastDashIndex + 1, lastDashIndex - secondLastDashIndex - 1),
                    Int32.Parse(directory.Name.Substring(lastDashIndex + 1)),
                    directory.FullName + "/"));
            }

            for (int i = directoriesToDelete.Count - 1; i >= 0; i--)
            {
                directoriesToDelete[i].Delete(true); // recursive true => will delete all files in subdirectories as well
            }

            return userList;
        }

        public string[] GetLocalUserNames()
        {
            List<LocalUser> userList = GetLocalUsers();
            string[] nameList = new string[userList.Count];
            for (int i = 0; i < userList.Count; ++i)
            {
                nameList[i] = userList[i].username;
            }

            return nameList;
        }

        public static string Sanitise(string name, bool clean = false)
        {
            string output = "";
            for (int i = 0; i < name.Length; ++i)
            {
                char c = name[i];
                if (c < ' ' || "/\\<>:\"\'|?*%".Contains(c))
                {
                    output += clean ? "" : "%" + ((int)c).ToString("X2");
                }
                else
                {
                    output += c.ToString();
                }
            }
            return output;
        }

        public void RenameTempPath()
        {
            DirectoryInfo rootDir = new DirectoryInfo(PATH_ROOT + "_temp");
            string newDirName = Sanitise(SocialManager.Instance.m_sUsername, false) + '_' + SocialManager.Instance.m_sPassword + '_' + SocialManager.Instance.m_nUserID.ToString();
            rootDir.MoveTo(PATH_ROOT + newDirName);
        }

        public void SetPaths(bool useTempPath = false)
        {
            string serverUrl = "default";
            string[] split = SocialManager.Instance.m_sApplicationServerAddress.Split(new char[] { '.' });
            if (split.Length > 1)
            {
                string[] protocolSplit = split[0].Split(new string[] { ":/" }, StringSplitOptions.RemoveEmptyEntries);
                protocolSplit[1] = protocolSplit[1].Replace(":", "");
                serverUrl = protocolSplit[1];
            }

            // paths
            string userName = useTempPath ? "_temp" : Sanitise(SocialManager.Instance.m_sUsername, false) + '_' + SocialManager.Instance.m_sPassword + '_' + SocialManager.Instance.m_nUserID.ToString();
            if (SocialManager.Instance.isImageMaker)  // Dirty way to do it (I feel bad deleting this line)
                userName = "_generators";

            PATH_MESHES = Application.persistentDataPath + serverUrl + '/' + userName + "/Meshes/";
            PATH_VIDEOS = Application.persistentDataPath + serverUrl + '/' + userName + "/Videos/";
            PATH_TEXTURES = Application.persistentDataPath + serverUrl + '/' + userName + "/Textures/";
            PATH_DESIGNS = Application.persistentDataPath + serverUrl + '/' + userName + "/Designs/";
            PATH_EXPORT = Application.persistentDataPath + serverUrl + '/' + userName + "/Export/";
            PATH_IMPORT = Application.persistentDataPath + serverUrl + '/' + userName + "/Import/";
            PATH_TEMP_IMAGES = Application.persistentDataPath + serverUrl + '/' + userName + "/TempImages/";
            PATH_UI_TEXTURES = Application.persistentDataPath + serverUrl + '/' + userName + "/UITextures/";
            PATH_CARDS = Application.persistentDataPath + serverUrl + '/' + userName + "/Cards/";
            PATH_HEX_CODES = Application.persistentDataPath + serverUrl + '/' + userName + "/HexCodes/";
            PATH_ASSESSMENTS = Application.persistentDataPath + serverUrl + '/' + userName + "/Assessments/";

            // user paths
            PATH_USER_ROOT = Application.persistentDataPath + serverUrl + '/' + userName + "/";
            PATH_USER_LIST = Application.persistentDataPath + serverUrl + '/' + userName + "/UserList/";
            PATH_USER_CHALLENGES = Application.persistentDataPath + serverUrl + '/' + userName + "/UserChallenges/";
            PATH_DIALOGUES = Application.persistentDataPath + serverUrl + '/' + userName + "/Dialogues/";

            // shared paths
            PATH_AUDIO = Application.persistentDataPath + serverUrl + "/Audio/";
            PATH_GHOSTS = Application.persistentDataPath + serverUrl + "/Ghosts/";
            PATH_TODO_TASKS = Application.persistentDataPath + serverUrl + "/TODOTasks/";
            PATH_USER_TODO_TASKS = Application.persistentDataPath + serverUrl + '/' + userName + "/UserTODOTasks/";
            PATH_PLANETS = Application.persistentDataPath + serverUrl + '/' + userName + "/Planets/";

            CreatePaths();

            Utilities.UnifiedHttpClient.SendLogFile();

            NodeCanvas.Framework.Blackboard ME_GBlackboard = NodeCanvas.Framework.GlobalBlackboard.Find("CyneRaBlackBoard");
            if (((UnityEngine.Object)SocialManager.Instance == (UnityEngine.Object)null))
                return;
            if (((UnityEngine.Object)DesignManager.Instance == (UnityEngine.Object)null))
                return;
            if (((UnityEngine.Object)UserSettings.Instance == (UnityEngine.Object)null))
                return;

            ME_GBlackboard.AddVariable("ME_WebPipeClient", SocialManager.Instance.webPipe);
            ME_GBlackboard.AddVariable("ME_PATH_DESIGNS", PATH_DESIGNS);
            ME_GBlackboard.AddVariable("ME_ClientSessionToken", SocialManager.Instance.m_sClientSessionToken);
            ME_GBlackboard.AddVariable("ME_SessionToken", SocialManager.Instance.m_sSessionToken);
            ME_GBlackboard.AddVariable("ME_UserName", SocialManager.Instance.m_sUsername);
            ME_GBlackboard.AddVariable("ME_UserID", SocialManager.Instance.m_nUserID);
            ME_GBlackboard.AddVariable("ME_ServerUrl", SocialManager.Instance.m_sServiceUrl);
            ME_GBlackboard.AddVariable("ME_IsAdmin", SocialManager.Instance.isAdmin);
            ME_GBlackboard.AddVariable("ME_IsLoggedIn", SocialManager.Instance.m_bIsLoggedIn);
            ME_GBlackboard.AddVariable("ME_IsConnectedToInternet", SocialManager.Instance.m_bIsConnectedToInternet);
            ME_GBlackboard.AddVariable("ME_PlayerOwnedDesigns", DesignManager.Instance.ownedDesigns);
            ME_GBlackboard.AddVariable("ME_Matcap_Texture", DesignManager.Instance.customColour.matcapTextures);
            ME_GBlackboard.AddVariable("ME_AppVersion", SocialManager.Instance.appVersion);
            ME_GBlackboard.AddVariable("ME_DeviceModel", SocialManager.Instance.deviceModel);
            ME_GBlackboard.AddVariable("ME_OperatingSystem", SocialManager.Instance.operatingSystem);
            ME_GBlackboard.AddVariable("ME_UsingUnifiedHttpClient", SocialManager.usingUnifiedHttpClient);
            ME_GBlackboard.AddVariable("ME_UsingNativeRequest", SocialManager.usingNativeRequest);
            ME_GBlackboard.AddVariable("ME_UseWWW", SocialManager.Instance._useWWW);
            ME_GBlackboard.AddVariable("ME_SingleRequestMode", SocialManager.Instance.singleRequestMode);
            ME_GBlackboard.AddVariable("ME_RequestInProgress", SocialManager.Instance.requestInProgress);
            ME_GBlackboard.AddVariable("ME_AssetRootURL", SocialManager.Instance.m_sAssetRootUrl);
            ME_GBlackboard.AddVariable("ME_IsSchoolUser", UserSettings.Instance.IsSchoolUser);
            ME_GBlackboard.AddVariable("ME_Legacy_UserLevel", UserSettings.Instance.userLevel);
        }

        private void CreatePaths()
        {
            string[] paths = {PATH_TEMP_IMAGES, PATH_UI_TEXTURES, PATH_MESHES, PATH_VIDEOS, PATH_TEXTURES, PATH_DESIGNS, PATH_USER_LIST,
            PATH_EXPORT, PATH_IMPORT, PATH_CARDS, PATH_TODO_TASKS, PATH_USER_TODO_TASKS , PATH_HEX_CODES, PATH_ASSESSMENTS,
            PATH_USER_CHALLENGES, PATH_DIALOGUES, PATH_AUDIO, PATH_GHOSTS, PATH_PLANETS};
            foreach (string path in paths)
            {
                DirectoryInfo tempDir = new DirectoryInfo(path);
                if (!tempDir.Exists)
                {
                    tempDir.Create();
                }
            }
            SetRunSettings();
        }

        public void LoadDefaultAssets()
        {
            //LOAD SHAPES
            TextAsset[] shapes = Resources.LoadAll("DefaultAssets/Designs", typeof(TextAsset)).Cast<TextAsset>().ToArray();
            foreach (var item in shapes)
            {
                var design = new DesignInfo();
                design.Deserialize(item.bytes);
                defaultDesigns.Add(design);
            }
            //LOAD MESHES
            TextAsset[] meshes = Resources.LoadAll("DefaultAssets/Meshes", typeof(TextAsset)).Cast<TextAsset>().ToArray();
            for (int i = 0; i < meshes.Length; ++i)
            {
                DataModelMesh mesh = new DataModelMesh();
                try
                {
                    mesh.DoDeserializeMetadata(meshes[i].bytes);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Mesh failed to load: {meshes[i].name} ex {ex.Message}");
                }

                if ((!mesh.unlocked && MeshManager.Instance.initialHeroMeshUids.Contains(mesh.uniqueID)) ||
                    mesh.uniqueID == AnnotationsManager.Instance.noteMeshUid)
                {
                    mesh.unlocked = true;
                }

                MeshManager.Instance.defaultMeshes.Add(mesh);
            }

            MeshManager.Instance.RemoveNonDefaultMeshes();

            if (PerfManager.Instance.IsLowMemoryDevice())
            {
                Resources.UnloadUnusedAssets();
            }
        }

        public IEnumerator LoadLocalContent(bool ignoreUserList = false)
        {
            while (ReferenceManagerStart.Instance == null)
            {
                yield return null;
            }
            if (showTimeStamps)
                Debug.LogWarning("Timestamp: " + new TimeSpan(DateTime.Now.Ticks - ticksAtStart).TotalSeconds.ToString("N2") + " - MakerAssets->LoadUserContent timestamps"); 

            isLoadingLocalDesigns = true;
            isLoadingLocalMeshes = true;
            isLoadingLocalUser = true;

            loadLocalDesignCoroutine = StartCoroutine(DesignManager.Instance.LoadLocalDesigns());
            loadLocalMeshCoroutine = StartCoroutine(MeshManager.Instance.LoadLocalMeshes());
            if (!ignoreUserList)
                SetLocalUserInfo(false);
        }

        public void SetLocalUserInfo(bool overwrite = false)
        {
            FileInfo localUserInfoFile = new FileInfo(PATH_USER_ROOT + SocialManager.Instance.m_nUserID.ToString() + ".user");
            if (localUserInfoFile.Exists && overwrite == false)
            {
                FileStream localUserInfoData = localUserInfoFile.OpenRead();
                UserInfo userInfo = new UserInfo();
                byte[] fileBytes = new byte[localUserInfoFile.Length];
                localUserInfoData.Read(fileBytes, 0, fileBytes.Length);
                localUserInfoData.Close();
                userInfo.Deserialize(fileBytes);
                SocialManager.Instance.localUserInfo = userInfo;
            }
            else
            {
                SocialManager.Instance.localUserInfo = new UserInfo();
                if (SocialManager.Instance.m_nUserID < 0)
                {
                    if (LoginManager.Instance.loginUserPanel.activeInHierarchy)
                        SocialManager.Instance.localUserInfo.secret = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(LoginManager.Instance.passwordStep1Input[LoginManager.Instance.visibleIdx].value.Trim()));
                    else
                        SocialManager.Instance.localUserInfo.secret = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(LoginManager.Instance.offlineAddPasswordInput[LoginManager.Instance.visibleIdx].value.Trim()));
                }
                else
                {
                    SocialManager.Instance.localUserInfo.secret = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(LoginManager.Instance.passwordInputText));
                }

                SocialManager.Instance.localUserInfo.curriculum = SocialManager.Instance.curriculum;

                SocialManager.Instance.localUserInfo.Save();
            }
        }

        public void DeleteLocalUserData()
        {
            DirectoryInfo userDir = new DirectoryInfo(PATH_USER_ROOT);
            if (userDir.Exists)
            {
                userDir.Delete(true);
            }
            SocialManager.Instance.localUserInfo = new UserInfo();
        }

        public string GetOfflineUserInfoString()
        {
            List<string> passwords = new List<string>();
            foreach (var user in GetLocalUsers())
            {
                FileInfo localUserInfoFile = new FileInfo(user.rootPath + user.id + ".user");
                if (localUserInfoFile.Exists)
                {
                    FileStream localUserInfoData = localUserInfoFile.OpenRead();
                    UserInfo userInfo = new UserInfo();
                    byte[] fileBytes = new byte[localUserInfoFile.Length];
                    localUserInfoData.Read(fileBytes, 0, fileBytes.Length);
                    localUserInfoData.Close();
                    userInfo.Deserialize(fileBytes);
                    string password = "";
                    if (userInfo.secret != null)
                    {
                        password = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(userInfo.secret));
                    }
                    if (!string.IsNullOrEmpty(password))
                    {
                        passwords.Add("username: " + user.username + ", password: " + password);
                    }
                }
            }
            return string.Join("\n", passwords.ToArray());
        }

        public void MoveCurrentDataToNewUser()
        {
            string oldPath_Root = PATH_USER_ROOT;
            string oldPath_Designs = PATH_DESIGNS;
            string oldPath_Meshes = PATH_MESHES;
            string oldPath_UserChallenges = PATH_USER_CHALLENGES;
            string oldPath_Assessments = PATH_ASSESSMENTS;

            SetPaths();

            bool copyFailed = false;
            var designsDir = new DirectoryInfo(oldPath_Designs);
            foreach (var file in designsDir.GetFiles())
            {
                try
                {
                    file.CopyTo(PATH_DESIGNS + file.Name, true);
                }
                catch
                {
                    copyFailed = true;
                    Debug.LogError("failed copying file " + PATH_DESIGNS + file.Name);
                }
            }

            var meshesDir = new DirectoryInfo(oldPath_Meshes);
            foreach (var file in meshesDir.GetFiles())
            {
                try
                {
                    file.CopyTo(PATH_MESHES + file.Name, true);
                }
                catch
                {
                    copyFailed = true;
                    Debug.LogError("failed copying file " + PATH_MESHES + file.Name);
                }
            }

            var assessmentsDir = new DirectoryInfo(oldPath_Assessments);
            foreach (var file in assessmentsDir.GetFiles())
            {
                try
                {
                    file.CopyTo(PATH_ASSESSMENTS + file.Name, true);
                }
                catch
                {
                    copyFailed = true;
                    Debug.LogError("failed copying file " + PATH_ASSESSMENTS + file.Name);
                }
            }

            var userChallengesDir = new DirectoryInfo(oldPath_UserChallenges);
            foreach (var file in userChallengesDir.GetFiles())
            {
                FileStream challengeInfoData = file.OpenRead();
                UserChallenge challengeInfo = new UserChallenge();
                byte[] fileBytes = new byte[file.Length];
                challengeInfoData.Read(fileBytes, 0, fileBytes.Length);  // Read the contents of the file
                challengeInfoData.Close();
                challengeInfo.Deserialize(fileBytes);

                challengeInfo.userId = SocialManager.Instance.m_nUserID;
                if (challengeInfo.assessment != null)
                {
                    challengeInfo.assessment.UserId = SocialManager.Instance.m_nUserID;
                }
                challengeInfo.Save();
            }

            DirectoryInfo oldRoot = new DirectoryInfo(oldPath_Root);
            if (!copyFailed)
                oldRoot.Delete(true);
        }

        #region Debug 

        [ContextMenu("Cache currently loaded Design and Meshes")]
        public void CacheCurrentDesignAndMeshes()
        {
            DesignInfo design = ShapeManager.Instance.GetDesign();
            if (design == null) return;

            // cache design
            string defaultAssetsPath = Application.dataPath + "/Resources/DefaultAssets/";

            byte[] data = design.Serialize();
            FileInfo designFile = new FileInfo(defaultAssetsPath + "Designs/" + design.globalUID + ".psv.bytes");
            FileStream designData = designFile.OpenWrite();
            designData.SetLength(0);
            designData.Flush();
            designData.Write(data, 0, data.Length);
            designData.Close();

            // cache shape meshes
            foreach (DataModelShape shape in ShapeManager.Instance.shapeCanvas.dataShapes)
            {
                DataModelMesh mesh = MeshManager.Instance.GetMeshData(shape.modelBase.meshUID);

                data = mesh.DoSerializeMetadata();
                FileInfo meshFile = new FileInfo(defaultAssetsPath + "Meshes/" + mesh.uniqueID + ".mshmeta.bytes");
                FileStream meshData = meshFile.OpenWrite();
                meshData.SetLength(0);
                meshData.Flush();
                meshData.Write(data, 0, data.Length);
                meshData.Close();

                data = mesh.DoSerializeBase();
                FileInfo mshFile = new FileInfo(defaultAssetsPath + "MeshData/" + mesh.uniqueID + "_msh.bytes");
                FileStream mshData = mshFile.OpenWrite();
                mshData.SetLength(0);
                mshData.Flush();
                mshData.Write(data, 0, data.Length);
                mshData.Close();
            }

            if (design.designType >= EnuDesignType.Hero)
            {
                // cache hero meshes
                DataModelMesh mesh = MeshManager.Instance.GetMeshData(design.meshUid);

                byte[] meshBytes = mesh.DoSerializeMetadata();
                FileInfo meshFile = new FileInfo(defaultAssetsPath + "Meshes/" + mesh.uniqueID + ".mshmeta.bytes");
                FileStream meshData = meshFile.OpenWrite();
                meshData.SetLength(0);
                meshData.Flush();
                meshData.Write(meshBytes, 0, meshBytes.Length);
                meshData.Close();

                meshBytes = mesh.DoSerializeBase();
                FileInfo mshFile = new FileInfo(defaultAssetsPath + "MeshData/" + mesh.uniqueID + "_msh.bytes");
                FileStream mshData = mshFile.OpenWrite();
                mshData.SetLength(0);
                mshData.Flush();
                mshData.Write(meshBytes, 0, meshBytes.Length);
                mshData.Close();

                if (mesh.GetTexture() == null)
                {
                    Debug.LogError("Missing thumbnail texture for this hero part");
                    return;
                }

                ImageCompression.EncodePNGToFile_Legacy(mesh.GetTexture(), defaultAssetsPath + "Meshes/Thumbnails/" + mesh.uniqueID, true);
                ImageCompression.EncodePNGToFile_Legacy(mesh.GetTexture(), defaultAssetsPath + "Meshes/Thumbnails/compressed/" + mesh.uniqueID, true);
            }
        }

        #endregion

        public List<string> GetLocalMeshListForCategory(List<DataModelMesh> meshes, bool includeLocked = false)
        {
            var meshList = new List<string>();
            List<DataModelMesh> unlockedMeshes = meshes.Where(s => s.unlocked == true).ToList();
            unlockedMeshes = unlockedMeshes.OrderByDescending(s => s.unlockedOn).ToList();

            // only show unlocked
            if (!includeLocked)
            {
                meshList.AddRange(unlockedMeshes.Select(s => s.uniqueID));
            }
            // show unlocked and callable
            else
            {
                meshes = meshes.Except(unlockedMeshes).ToList();
                meshes = meshes.OrderByDescending(s => s.useCount).ToList();

                meshList.AddRange(unlockedMeshes.Select(s => s.uniqueID));

                int extraMeshesLoadCount = 50 - meshList.Count;
                if (extraMeshesLoadCount > 0)
                {
                    meshList.AddRange(meshes.Take(extraMeshesLoadCount).Select(s => s.uniqueID));
                }
            }
            return meshList;
        }

        #region Tutorials

        public Challenge GetDefaultPracticeChallenge()
        {
            string prefix = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Substring(0, 2);
            TextAsset practiceChallengeBinary = Resources.Load<TextAsset>("challenges/" + prefix + "/" + "advanced" + "/" + "1011023" + ".chl");
            Challenge challenge = new Challenge();
            challenge.Deserialize(practiceChallengeBinary.bytes);
            return challenge;
        }

        public DataModelTODOTask[] GetOnboardingTasks()
        {
            string lang = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;

            TextAsset[] onboarding_tasks = Resources.LoadAll("OnboardingTasks/" + lang + "/", typeof(TextAsset)).Cast<TextAsset>().ToArray();

            if (onboarding_tasks.Length == 0 && lang != "en-GB")
            {
                onboarding_tasks = Resources.LoadAll("OnboardingTasks/en-GB/", typeof(TextAsset)).Cast<TextAsset>().ToArray();
            }

            DataModelTODOTask[] output = new DataModelTODOTask[onboarding_tasks.Length];
            int counter = 0;
            foreach (var item in onboarding_tasks)
            {
                DataModelTODOTask onboarding_task = new DataModelTODOTask();
                onboarding_task.Deserialize(item.bytes);
                output[counter] = onboarding_task;
                counter++;
            }
            return output;
        }

        public DataModelUserTODOTask GetUserTODOTaskForTaskId(int taskId)
        {
            string userTODOTaskPath = PATH_USER_TODO_TASKS + SocialManager.Instance.m_nUserID.ToString() + "_" + taskId.ToString() + ".utask";

            FileInfo todoTaskInfoFile = new FileInfo(userTODOTaskPath);
            if (todoTaskInfoFile.Exists)
            {
                FileStream userTODOTaskInfoData = todoTaskInfoFile.OpenRead();
                DataModelUserTODOTask userTODOTaskInfo = new DataModelUserTODOTask();
                byte[] fileBytes = new byte[todoTaskInfoFile.Length];
                userTODOTaskInfoData.Read(fileBytes, 0, fileBytes.Length);
                userTODOTaskInfoData.Close();
                userTODOTaskInfo.Deserialize(fileBytes);
                return userTODOTaskInfo;
            }
            return null;
        }

        public byte[] GetMEPlanetData(string uid)
        {
            if (uid == OldPlanet.PlanetManager.Instance.mePlanetUid)
            {
                return Resources.Load<TextAsset>("Planets/" + uid + ".planet").bytes;
            }

            string path = PATH_PLANETS + uid + ".planet";

            FileInfo planetInfoFile = new FileInfo(path);
            if (planetInfoFile.Exists)
            {
                FileStream planetInfoData = planetInfoFile.OpenRead();
                var mePlanet = new DataModel.MEPlanet();
                byte[] fileBytes = new byte[planetInfoFile.Length];
                planetInfoData.Read(fileBytes, 0, fileBytes.Length);
                planetInfoData.Close();
                return fileBytes;
            }
            return null;
        }

        public Challenge GetCurriculumChallenge(int challengeId)
        {
            string prefix = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Substring(0, 2);
            for (int curriculum = 1; curriculum <= 9; curriculum++)
            {
                TextAsset practiceChallengeBinary = Resources.Load<TextAsset>("challenges/" + prefix + "/" + "curriculum" + "/" + curriculum + "/" + challengeId + ".chl");
                if (practiceChallengeBinary != null)
                {
                    Challenge challenge = new Challenge();
                    challenge.Deserialize(practiceChallengeBinary.bytes);
                    var userChallenges = Directory.GetFiles(PATH_USER_CHALLENGES, SocialManager.Instance.m_nUserID.ToString() + "_" + challenge.id.ToString() + "_*");
                    if (userChallenges.Length > 0)
                    {
                        foreach (var userChallengePath in userChallenges)
                        {
                            FileInfo challengeInfoFile = new FileInfo(userChallengePath);
                            FileStream challengeInfoData = challengeInfoFile.OpenRead();
                            UserChallenge userChallenge = new UserChallenge();
                            byte[] fileBytes = new byte[challengeInfoFile.Length];
                            challengeInfoData.Read(fileBytes, 0, fileBytes.Length);
                            challengeInfoData.Close();
                            userChallenge.Deserialize(fileBytes);
                            challenge.userChallenges.Add(userChallenge);
                        }
                        if (userChallenges.Length > 1)
                        {
                            challenge.userChallenges = challenge.userChallenges.OrderBy(x => x.createdAt).ToList();
                        }
                    }

                    return challenge;
                }
            }
            return null;
        }

        public Challenge GetTutorialWithId(int id)
        {
            string langPrefix = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("zh") ? "zh" : "en";

            TextAsset tutChallengeBinary = Resources.Load<TextAsset>($"challenges/{langPrefix}/tutorial/{id}.chl");
            if (tutChallengeBinary != null)
            {
                Challenge returnChallenge = new Challenge();
                returnChallenge.Deserialize(tutChallengeBinary.bytes);
                return returnChallenge;
            }

            return null;
        }

        public List<Challenge> GetChallenges(int challengeType, int curriculum = -1)
        {
            Challenge.ChallengeType challengeTypeEnum = (Challenge.ChallengeType)challengeType;
            List<Challenge> challenges = new List<Challenge>();

            string path = string.Empty;
            string prefix = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Substring(0, 2);
            if (challengeTypeEnum == Challenge.ChallengeType.curriculum)
            {
                path = PATH_ROOT + "challenges/paths/" + prefix + "/" + curriculum + "/";
                DirectoryInfo curriculumChallengesDirectory = new DirectoryInfo(path);
                if (curriculumChallengesDirectory.Exists)
                {
                    foreach (FileInfo challengeFile in curriculumChallengesDirectory.GetFiles())
                    {
                        FileStream challengeInfoData = challengeFile.OpenRead();
                        byte[] fileBytes = new byte[challengeFile.Length];
                        challengeInfoData.Read(fileBytes, 0, fileBytes.Length);  // Read the contents of the file  
                        challengeInfoData.Close();
                        Challenge challenge = new Challenge();
                        challenge.Deserialize(fileBytes);
                        challenges.Add(challenge);
                    }
                }
            }

            if (challenges.Count == 0)
            {
                if (challengeType == (int)Challenge.ChallengeType.all)
                {
                    challengeTypeEnum = Challenge.ChallengeType.advanced;
                }

                path = "challenges/" + prefix + "/" + challengeTypeEnum.ToString() + "/";
                if (challengeTypeEnum == Challenge.ChallengeType.curriculum)
                {
                    path += curriculum + "/";
                }

                TextAsset[] challengeBinaries = Resources.LoadAll(path, typeof(TextAsset)).Cast<TextAsset>().ToArray();
                foreach (var challengeBinary in challengeBinaries)
                {
                    Challenge challenge = new Challenge();
                    challenge.Deserialize(challengeBinary.bytes);
                    challenges.Add(challenge);
                }
            }

            foreach (var challenge in challenges)
            {
                var userChallenges = Directory.GetFiles(PATH_USER_CHALLENGES, SocialManager.Instance.m_nUserID.ToString() + "_" + challenge.id.ToString() + "_*");
                if (userChallenges.Length > 0)
                {
                    foreach (var userChallengePath in userChallenges)
                    {
                        FileInfo challengeInfoFile = new FileInfo(userChallengePath);
                        FileStream challengeInfoData = challengeInfoFile.OpenRead();
                        UserChallenge userChallenge = new UserChallenge();
                        byte[] fileBytes = new byte[challengeInfoFile.Length];
                        challengeInfoData.Read(fileBytes, 0, fileBytes.Length);
                        challengeInfoData.Close();
                        userChallenge.Deserialize(fileBytes);
                        challenge.userChallenges.Add(userChallenge);
                    }
                    if (userChallenges.Length > 1)
                    {
                        challenge.userChallenges = challenge.userChallenges.OrderBy(x => x.createdAt).ToList();
                    }
                }
            }

            challenges = challenges.OrderBy(x => x.idx).ToList();

            if (challengeType != (int)Challenge.ChallengeType.practice)
            {
                int numCompleteInitial = 0;
                int numCompleteInitialTutorial = 0;
                int numCompleteCurriculum = 0;
                bool falseEncountered = false;
                foreach (var challenge in challenges)
                {
                    bool completed = false;
                    foreach (var userChallenge in challenge.userChallenges)
                    {
                        if (userChallenge.status == "complete")
                            completed = true;
                    }
                    bool isCameraTutorial = challenge.challengeType == Challenge.ChallengeType.tutorial && challenge.IsCameraTutorial;
                    if (completed && falseEncountered == false)
                    {
                        if (isCameraTutorial)
                            numCompleteInitialTutorial++;
                        else
                            numCompleteInitial++;
                    }
                    else if (!isCameraTutorial)
                    {
                        falseEncountered = true;
                    }
                    else
                    {
                        numCompleteCurriculum++;
                    }
                }
                if (numCompleteInitial > 1)
                {
                    numCompleteInitial += numCompleteCurriculum+ numCompleteInitialTutorial;
                }
                else
                {
                    numCompleteInitial += numCompleteInitialTutorial;
                    falseEncountered = true;
                }
                ChallengeManager.Instance.numCompleted = numCompleteInitial;
            }
            return challenges;
        }

        public Challenge GetDailyChallenge()
        {
            string prefix = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Substring(0, 2);

            string path = "challenges/" + prefix + "/" + "daily" + "/";

            Debug.Log("Attempting to get local daily challenge.");
            TextAsset[] dailyChallenges = Resources.LoadAll<TextAsset>(path);
            if (dailyChallenges.Length == 0 && prefix != "en")
            {
                dailyChallenges = Resources.LoadAll<TextAsset>("challenges/en/daily/");
            }
            if (dailyChallenges.Length == 0)
            {
                return null;
            }
            int index = (int)(DateTime.Now - DateTime.Parse("2021-01-02")).TotalDays % dailyChallenges.Length;
            Challenge challenge = new Challenge();
            challenge.Deserialize(dailyChallenges[index].bytes);

            var userChallenges = Directory.GetFiles(PATH_USER_CHALLENGES, SocialManager.Instance.m_nUserID.ToString() + "_" + challenge.id.ToString() + "_*");
            if (userChallenges.Length > 0)
            {
                foreach (var userChallengePath in userChallenges)
                {
                    FileInfo challengeInfoFile = new FileInfo(userChallengePath);
                    FileStream challengeInfoData = challengeInfoFile.OpenRead();
                    UserChallenge userChallenge = new UserChallenge();
                    byte[] fileBytes = new byte[challengeInfoFile.Length];
                    challengeInfoData.Read(fileBytes, 0, fileBytes.Length);
                    challengeInfoData.Close();
                    userChallenge.Deserialize(fileBytes);
                    challenge.userChallenges.Add(userChallenge);
                }
                if (userChallenges.Length > 1)
                {
                    challenge.userChallenges = challenge.userChallenges.OrderBy(x => x.createdAt).ToList();
                }
            }

            ChallengeManager.Instance.dailyChallenge = challenge;

            return challenge;
        }

        public void UpdateUserChallenge(Challenge challenge, int userId, string designUid, string status, DataModel.DataModelAssessment assessment = null, int score = -1, int score2 = -1, int score3 = -1, int bestScore = -1)
        {
            if (challenge.UserChallenge == null || challenge.UserDesignUID != designUid)
            {
                UserChallenge userChallenge = new UserChallenge();
                userChallenge.challengeId = challenge.id;
                userChallenge.userId = userId;
                userChallenge.createdAt = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc).ToLocalTime();
                challenge.userChallenges.Add(userChallenge);
            }
            challenge.UserChallenge.designUID = designUid;
            challenge.UserChallenge.status = status;


            if (score != -1)
            {
                challenge.UserChallenge.score = score;
            }
            if (score2 != -1)
            {
                challenge.UserChallenge.score2 = score2;
            }
            if (score3 != -1)
            {
                challenge.UserChallenge.score3 = score3;
            }
            if (bestScore != -1)
            {
                challenge.UserChallenge.bestScore = bestScore;
            }

            if (!string.IsNullOrEmpty(designUid))
            {
                DesignInfo linkedDesign = DesignManager.Instance.GetDesign(designUid);
                if (linkedDesign != null)
                {
                    if (linkedDesign.designType == challenge.module)
                    {
                        linkedDesign.linkedId = challenge.id;
                        linkedDesign.challengeType = (int)challenge.challengeType;
                        linkedDesign.linkedStatus = status;
                        linkedDesign.linkedTitle = challenge.title;
                        if (status == "pass" || status == "fail")
                            linkedDesign.locked = true;

                        linkedDesign.SaveMetadata();
                    }
                    else
                    {
                        challenge.UserChallenge.designUID = "";
                    }
                }
            }

            if (assessment != null)
            {
                challenge.UserChallenge.assessment = assessment;
            }

            if (!SocialManager.Instance.m_bIsConnectedToInternet)
            {
                challenge.UserChallenge.isSynced = false;
            }

            challenge.UserChallenge.updatedAt = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc).ToLocalTime();  ;
            challenge.UserChallenge.Save();
        }

        public UserChallenge GetLocalUserChallenge(int userId, int challengeId, string designUID)
        {
            FileInfo challengeInfoFile = new FileInfo(PATH_USER_CHALLENGES + userId + "_" + challengeId + "_" + designUID + ".uchl");
            if (challengeInfoFile.Exists)
            {
                FileStream challengeInfoData = challengeInfoFile.OpenRead();
                UserChallenge challengeInfo = new UserChallenge();
                byte[] fileBytes = new byte[challengeInfoFile.Length];
                challengeInfoData.Read(fileBytes, 0, fileBytes.Length);  // Read the contents of the file
                challengeInfoData.Close();  // Close the file
                challengeInfo.Deserialize(fileBytes);
                return challengeInfo;
            }
            else
            {
                return null;
            }
        }

        public void DeleteUserChallengeWithDesignUid(string designUid)
        {
            var userChallenges = Directory.GetFiles(PATH_USER_CHALLENGES, "*.uchl");
            if (userChallenges.Length > 0)
            {
                foreach (var userChallengePath in userChallenges)
                {
                    var lastUnderscoreIdx = userChallengePath.LastIndexOf('_');
                    if (lastUnderscoreIdx != -1 && lastUnderscoreIdx + 36 < userChallengePath.Length)
                    {
                        var uId = userChallengePath.Substring(lastUnderscoreIdx + 1, 36);
                        if (uId == designUid)
                        {
                            FileInfo challengeInfoFile = new FileInfo(userChallengePath);
                            challengeInfoFile.Delete();
                        }
                    }
                }
            }
        }

        public void CleanPathChallenges(List<Challenge> pathChallenges, string languagePrefix, int curriculum)
        {
            DirectoryInfo curriculumChallengesDirectory = new DirectoryInfo(PATH_ROOT + "challenges/curriculum/" + languagePrefix + "/" + curriculum + "/");
            if (curriculumChallengesDirectory.Exists)
            {
                FileInfo[] challengeFiles = curriculumChallengesDirectory.GetFiles();
                if (challengeFiles.Length > 0)
                {
                    foreach (FileInfo challengeFile in challengeFiles)
                    {
                        int dotIndex = challengeFile.Name.IndexOf('.');
                        int challengeId = -1;
                        Int32.TryParse(challengeFile.Name.Substring(0, dotIndex), out challengeId);
                        if (challengeId > 0)
                        {
                            var challenge = pathChallenges.Find(x => x.id == challengeId);
                            if (challenge == null)
                            {
                                challengeFile.Delete();
                            }
                        }
                    }
                }
            }
        }

        #endregion

        public static void SetRunSettings()
        {
            if (!PlayerPrefs.HasKey("AutoLogin"))  // #ME-10996
            {
                PlayerPrefs.SetInt("AutoLogin", 1);
            }

            if (!PlayerPrefs.HasKey("DefaultUserPassword"))
            {
                // Use MD5 CSP class
                System.Security.Cryptography.MD5CryptoServiceProvider md5Csp = new System.Security.Cryptography.MD5CryptoServiceProvider();
                //Create String Input
                string input = SystemInfo.deviceUniqueIdentifier;

                for (int i = input.Length; i >= 0; i -= 3)
                {
                    input = input.Insert(i, i.ToString());
                }

                //Convert To Byte Array
                byte[] bs = System.Text.Encoding.ASCII.GetBytes(input);

                //Calculate The Hash
                byte[] hs = md5Csp.ComputeHash(bs);

                //Iterate Each Byte Of Hashed Data
                System.Text.StringBuilder s = new System.Text.StringBuilder();
                for (int x = 0; x < hs.Length; x++)
                {
                    //Add Formatted String To StringBuilder
                    s.Append(hs[x].ToString("x2"));
                }

                PlayerPrefs.SetString("DefaultUserPassword", s.ToString());
            }

            if (!PlayerPrefs.HasKey("DefaultHumanPassword") || PlayerPrefs.GetString("DefaultHumanPassword", "") == string.Empty)
            {
                string[] animals = new string[] { "cat", "dog", "wolf", "lion", "bull", "fish", "bird", "bear", "fox" };
                string defaultAnimalPassword = animals[UnityEngine.Random.Range(0, animals.Length)] + UnityEngine.Random.Range(0, 9);
                PlayerPrefs.SetString("DefaultHumanPassword", defaultAnimalPassword);
            }

            PlayerPrefs.Save();
        }

        #region File Picking

        [Obsolete("Only used in webGL thing which is not supported anymore. Remove")]
        public void OpenBrowserWindow(string sURL)
        {
            Application.OpenURL(sURL);
        }

        public IEnumerator ShowFileInput(FileInputType inputType, int objectType = 0)
        {
            if (inputType == FileInputType.Stl || inputType == FileInputType.Zip)
            {
                // if notification is for new stl ready and we are trying to download and save the file to the machine
                if (NotificationsManager.Instance.currentlyDisplayedInAppNotification != null && NotificationsManager.Instance.currentlyDisplayedInAppNotification.type == "design_stl_ready")
                {
                    var d = DesignManager.Instance.GetDesign(NotificationsManager.Instance.currentlyDisplayedInAppNotification.target_uid);
                    if (d != null)
                        fileName = d.title;
                    else
                        fileName = NotificationsManager.Instance.currentlyDisplayedInAppNotification.message;
                }
                else if (NotificationsManager.Instance.messageScroller._selectedGroupNotification != null && NotificationsManager.Instance.messageScroller._selectedGroupNotification.groupType == "stl_ready")
                {
                    fileName = NotificationsManager.Instance.messageScroller._selectedGroupNotification.param1;
                    NotificationsManager.Instance.messageScroller.downloadingSTLPanel.SetActive(false);
                    NotificationsManager.Instance.messageScroller.saveSTLPanel.SetActive(true);
                }
            }
            else
            {
                fileName = inputType == FileInputType.Log ? "output.log" : inputType == FileInputType.Screenshot ? GetSnapShot.Instance.snapShotTexture.name : inputType == FileInputType.ARPhoto ? ARManager.Instance.photoTexture.name : "";
            }

            PlatformPermissions.StoragePermission.RequestWindowsStoragePermission();
            string popupContent = Application.platform == RuntimePlatform.IPhonePlayer ? "PopupContentPermissionGalleryiOS" : "PopupContentPermissionGalleryWindows";
            while (!PlatformPermissions.StoragePermission.hasCheckedStoragePermission)
            {
                yield return null;
            }

            if (!PlatformPermissions.StoragePermission.isStoragePermission)
            {
                LanguageManager lang = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lang.GetTextValue("PopupTitlePermissionGallery"), lang.GetTextValue(popupContent), lang.GetTextValue("ButtonOk"), null, string.Empty, PopupType.message);
            }
            else
            {
                StartCoroutine(ShowFileInputCoroutine(inputType, objectType));
            }

        }

        public IEnumerator ShowFileInputCoroutine(FileInputType inputType, int objectType = 0)
        {
            fileBrowserShowing = true;
            currentInputType = inputType;

            if (fileName == string.Empty)
            {
                fileName = LanguageManager.Instance.GetTextValue("DetailsPanel31", false);
            }

            loadItemInfoPopup = PopupManager.CreateLoadingIndicator(ReferenceManagerSplash.Instance.popupsCamera.gameObject, true);
            loadItemInfoPopup.GetComponent<LoadingIndicator>().SetSize(new Vector3((float)Screen.width, (float)Screen.height, 1f));

            if (currentInputType == FileInputType.Screenshot || currentInputType == FileInputType.ARPhoto)
            {
                FileBrowser.Instance.SaveFileAsync(path => OnFileSelected(string.IsNullOrEmpty(path), path), "", "", fileName, new string[] { "jpg" });
            }
            else if (currentInputType == FileInputType.MovieCapture)
            {
                FileBrowser.Instance.SaveFileAsync(path => OnFileSelected(string.IsNullOrEmpty(path), path), "", "", fileName, new string[] { "mp4" });
            }
            else if (currentInputType == FileInputType.Stl)
            {
                FileBrowser.Instance.SaveFileAsync(path => OnFileSelected(string.IsNullOrEmpty(path), path), "", "", fileName, new string[] { "stl" });
            }
            else if (currentInputType == FileInputType.Zip)
            {
                FileBrowser.Instance.SaveFileAsync(path => OnFileSelected(string.IsNullOrEmpty(path), path), "", "", fileName, new string[] { "zip" });
            }
            else if (currentInputType == FileInputType.Text || currentInputType == FileInputType.Test)
            {
                FileBrowser.Instance.SaveFileAsync(path => OnFileSelected(string.IsNullOrEmpty(path), path), "", "", fileName, new string[] { "txt" });
            }
            else if (currentInputType == FileInputType.Log)
            {
                FileBrowser.Instance.SaveFileAsync(path => OnFileSelected(string.IsNullOrEmpty(path), path), "", "", fileName, new string[] { "log" });
            }
            else if (currentInputType == FileInputType.Mesh)
            {
                var path = FileBrowser.Instance.OpenSingleFile("Open file", "", "", new string[] { "svg" });
                OnFileSelected(string.IsNullOrEmpty(path), path);
            }
            else if (currentInputType == FileInputType.Video)
            {
                FileBrowser.Instance.SaveFileAsync(path => OnFileSelected(string.IsNullOrEmpty(path), path), "", "", fileName, new string[] { "mp4" });
            }
            else if (currentInputType == FileInputType.Report)
            {

#if UNITY_IOS

                LanguageManager lang = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lang.GetTextValue("PopupTitle81"), lang.GetTextValue("PopupContent68"), lang.GetTextValue("ButtonOk"), null, "", PopupType.message, "", "", true);

#else
                FileBrowser.Instance.OpenFoldersAsync(paths =>
                {
                    bool canceled = paths == null || paths.Length == 0 || string.IsNullOrEmpty(paths[0]);
                    OnFileSelected(canceled, canceled ? string.Empty : paths[0]);
                }, string.Empty, string.Empty, true);
#endif
            }
            else
            {
                FileBrowser.Instance.OpenFoldersAsync(paths =>
                {
                    bool canceled = paths == null || paths.Length == 0 || string.IsNullOrEmpty(paths[0]);
                    OnFileSelected(canceled, canceled ? string.Empty : paths[0]);
                }, string.Empty, System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures), true);
            }

            yield return null;
        }

        public void HideFileInput()
        {
        }

        private void OnFileSelected(bool canceled, string path)
        {
            if (canceled)
            {
                // Operation was canceled by the user, no file was selected
                PickerCancelled();
                return;
            }

            FileSelectedCallback(path);
        }

        void FileSelectedCallback(string path)
        {
            fileBrowserShowing = false;

            HideLoadingIndicator();

            if (path.Length < 4)
            {
                PickerCancelled();
                return;
            }

            if (currentInputType == FileInputType.Video)
            {
                // Check file type
                if (!path.ToUpper().EndsWith(".MP4"))
                {
                    PickerCancelled();

                    LanguageManager lang = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lang.GetTextValue("PopupTitle46"), lang.GetTextValue("PopupContent33"), lang.GetTextValue("ButtonOk"), null, "", PopupType.message);
                    return;
                }
            }
            else if (currentInputType == FileInputType.Mesh)
            {
                if (!path.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
                {
                    PickerCancelled();

                    LanguageManager lang = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lang.GetTextValue("PopupTitle50"), lang.GetTextValue("PopupContent35"), lang.GetTextValue("ButtonOk"), null, "", PopupType.message);
                    return;
                }
                FileInfo file = new FileInfo(path);
                // Check alternate path if file does not exist
                if (!file.Exists)
                {
                    path = path.Replace("%20", " ");
                    file = new FileInfo(path);
                }
                if (file.Exists)
                {
                    if (file.Length > 1048576)
                    {
                        LanguageManager lang = LanguageManager.Instance;
                        PopupManager.Instance.ShowInfoPopup(lang.GetTextValue("PopupTitle45"), lang.GetTextValue("PopupContentSvgFileSize"), lang.GetTextValue("ButtonOk"));
                        return;
                    }

                    AnalyticsManager.Instance.LogEvent("Shaper:Import:Success");
                    FileStream svgFile = file.OpenRead();
                    var svgData = new byte[file.Length];
                    svgFile.Read(svgData, 0, svgData.Length);
                    svgFile.Close();
                    fileName = Path.GetFileNameWithoutExtension(path);
                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileName = DateTime.Now.ToShortTimeString();
                    }

                    SvgImporterHelper.TryImportSvg(ref svgData, fileName, new string[] { "shaper" }, true);
                    return;
                }
                PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("PopupTitle50"), LanguageManager.Instance.GetTextValue("PopupContent68"), LanguageManager.Instance.GetTextValue("ButtonOk"), null, "", PopupType.message);
            }
            else
            {
                if (currentInputType == FileInputType.Photo || currentInputType == FileInputType.Avatar)
                {
                    string ext = Path.GetExtension(path).ToUpper();
                    if (ext != ".PNG" && ext != ".JPG" && ext != ".JPEG")
                    {
                        PickerCancelled();

                        LanguageManager lang = LanguageManager.Instance;
                        PopupManager.Instance.ShowInfoPopup((currentInputType == FileInputType.Avatar) ? lang.GetTextValue("PopupTitle47") : lang.GetTextValue("PopupTitle49"), lang.GetTextValue("PopupContent34"), lang.GetTextValue("ButtonOk"), null, "", PopupType.message);
                        return;
                    }
                    ImagePickerChoseImage(path);
                    return;
                }
                else if (currentInputType == FileInputType.Text)
                {
                    string ext = Path.GetExtension(path);
                    if (ext == null || ext == "")
                    {
                        ext = ".txt";
                        path = path + ext;
                    }

                    ext = ext.ToUpper();

                    string contents = GetOfflineUserInfoString();
                    File.WriteAllText(path, contents);

                    lastFileBrowserWasSuccessful = true;
                    LoginManager.Instance.teacherPasswordPanel[LoginManager.Instance.visibleIdx].SetActive(false);

                    Process.Start("explorer.exe", ("/root,\"" + path + "\"").Replace('/', '\\'));
                }
                else if (currentInputType == FileInputType.Test)
                {
                    string ext = Path.GetExtension(path);
                    if (ext == null || ext == "")
                    {
                        ext = ".txt";
                        path = path + ext;
                    }

                    ext = ext.ToUpper();

                    lastFileBrowserWasSuccessful = true;
                }
                else if (currentInputType == FileInputType.Log)
                {
                    string ext = Path.GetExtension(path);
                    if (ext == null || ext == "")
                    {
                        ext = ".log";
                        path = path + ext;
                    }

                    ext = ext.ToUpper();

                    byte[] logData = Convert.FromBase64String(SocialManager.Instance.GetOutputLogData());
                    string stringData = System.Text.Encoding.UTF8.GetString(logData);

                    File.WriteAllText(path, stringData);

                    lastFileBrowserWasSuccessful = true;
                }
                else if (currentInputType == FileInputType.Screenshot || currentInputType == FileInputType.ARPhoto)
                {
                    string ext = Path.GetExtension(path);
                    if (ext == null || ext == "")
                    {
                        ext = ".jpg";
                        path = path + ext;
                    }

                    ext = ext.ToUpper();

                    if (ext != ".PNG" && ext != ".JPG" && ext != ".JPEG")
                    {
                        PickerCancelled();
                        return;
                    }
                    path = Path.ChangeExtension(path, ".jpg");
                    ImageCompression.EncodeJPGToFile(currentInputType == FileInputType.ARPhoto ? ARManager.Instance.photoTexture : GetSnapShot.Instance.snapShotTexture, 95, path);
                    lastFileBrowserWasSuccessful = true;
                }
                else if (currentInputType == FileInputType.Stl)
                {
                    string ext = Path.GetExtension(path);
                    if (ext == null || ext == "")
                    {
                        ext = ".stl";
                        path = path + ext;
                    }

                    ext = ext.ToUpper();

                    if (ext != ".STL")
                    {
                        PickerCancelled();
                        return;
                    }

                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }

                    // if notification is for new stl ready and we are trying to download and save the file to the machine
                    if (NotificationsManager.Instance.currentlyDisplayedInAppNotification != null && NotificationsManager.Instance.currentlyDisplayedInAppNotification.type == "design_stl_ready")
                    {
                        File.Move(NotificationsManager.Instance.currentlyDisplayedInAppNotification.location, path);
                        NotificationsManager.Instance.CloseNotification();
                    }
                    else if (NotificationsManager.Instance.messageScroller._selectedGroupNotification != null && NotificationsManager.Instance.messageScroller._selectedGroupNotification.groupType == "stl_ready")
                    {
                        File.Move(PATH_DESIGNS + NotificationsManager.Instance.messageScroller._selectedGroupNotification.targetId + (NotificationsManager.Instance.messageScroller._selectedGroupNotification.IsZip ? ".zip" : ".stl"), path);
                    }

                    lastFileBrowserWasSuccessful = true;
                }
                else if (currentInputType == FileInputType.Zip)
                {
                    string ext = Path.GetExtension(path);
                    if (ext == null || ext == "")
                    {
                        ext = ".zip";
                        path = path + ext;
                    }

                    ext = ext.ToUpper();

                    if (ext != ".ZIP")
                    {
                        PickerCancelled();
                        return;
                    }

                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }

                    File.Move(NotificationsManager.Instance.currentlyDisplayedInAppNotification.location, path);
                    lastFileBrowserWasSuccessful = true;
                }
                else if (currentInputType == FileInputType.MovieCapture)
                {
                    if (Path.GetExtension(path).ToUpper() != ".MP4")
                    {
                        path += ".mp4";
                    }
                    Debug.Log("[MakerAssets]: moview capture in paht '" + path + "'");
                    lastFileBrowserWasSuccessful = true;
                }
                else if (currentInputType == FileInputType.Report)
                {
                    ReportGenerator.Instance.GenerateReportAtLocation(path);
                }
            }
        }

        void FileCanceledCallback()
        {
            HideLoadingIndicator();
            PickerCancelled();
        }

        public void ShowLoadingIndicator(bool showSpinner = true)
        {
            loadItemInfoPopup = PopupManager.CreateLoadingIndicator(ReferenceManagerSplash.Instance.popupsCamera.gameObject, true);
            loadItemInfoPopup.GetComponent<LoadingIndicator>().SetSize(new Vector3((float)Screen.width, (float)Screen.height, 1f));
            if(!showSpinner)
            {
                loadItemInfoPopup.GetComponent<LoadingIndicator>().spinner.gameObject.SetActive(false);
            }
        }

        public void HideLoadingIndicator()
        {
            if (loadItemInfoPopup != null)
            {
                Destroy(loadItemInfoPopup);
                loadItemInfoPopup = null;
            }
        }

        private void PickerCancelled()
        {
            fileBrowserShowing = false;
            lastFileBrowserWasSuccessful = false;

            HideLoadingIndicator();

            if (currentInputType == FileInputType.Mesh)
            {
                AnalyticsManager.Instance.LogEvent("Shaper:Import:Cancelled");
            }
        }

        private void ImagePickerChoseImage(string imagePath)
        {
            lastFileBrowserWasSuccessful = true;

            imagePath = imagePath.Replace('/', System.IO.Path.DirectorySeparatorChar);

            StartCoroutine(TextureFromFileAtPath("file://" + imagePath, TextureLoaded, TextureLoadFailed));
        }

        public void ConvertToSingleCCAndUpload(string shapeUID)
        {
            Debug.Log("Not supported");
        }

        public void ConvertFileToSingleCCAndUpload(string path)
        {
            Dummiesman.OBJLoader loader = new Dummiesman.OBJLoader();
            Mesh mesh = loader.Load(path).GetComponentInChildren<MeshFilter>().mesh;

            string newUid = SocialManager.Instance.GenerateGUID();

            MeshToMesh(newUid, path, mesh, false, new string[] { "_connected_component" }, true, -1, false, false, false, null, true);
        }

        public void MeshPickerChoseMesh(string shapePath, bool placeOnZPlane, string[] aTags, bool bIsInDrawer)
        {
            fileName = Path.GetFileNameWithoutExtension(shapePath);
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = DateTime.Now.ToShortTimeString();
            }

            FileInfo file = new FileInfo(shapePath);
            if (!file.Exists)
            {
                LoadMeshFromFile(string.Empty, "File does not exist");
                return;
            }

            HideLoadingIndicator();

            FileStream meshFile = file.OpenRead();
            var meshData = new byte[meshFile.Length];
            meshFile.Read(meshData, 0, meshData.Length);
            meshFile.Close();

            if (shapePath.ToUpper().EndsWith("SVG"))
            {
                SvgImporterHelper.TryImportSvg(ref meshData, fileName, aTags, bIsInDrawer);
            }
            else
            {
                StlToMesh(SocialManager.Instance.GenerateGUID(), shapePath, ref meshData, placeOnZPlane, aTags, bIsInDrawer);
            }
        }

        IEnumerator TextureFromFileAtPath(string filePath, TextureDelegate del, TextureFailedDelegate errorDel)
        {
            using (WWW www = new WWW(filePath))
            {
                yield return www;
                if (www.error != null)
                {
                    errorDel?.Invoke(www.error);
                }
                else
                {
                    Texture2D texture = www.texture;
                    if (texture != null)
                    {
                        texture.name = filePath;
                        del(texture);
                    }
                    else
                    {
                        errorDel("null texture");
                    }
                }
            }
        }

        public IEnumerator SaveImageForSharing(string title)
        {
            ShapeManager.Instance.showLogo = true;
            yield return StartCoroutine(ShapeManager.Instance.GetSnapshotAndSave(false, false, true, true, false, null, false, null, null));
            ShapeManager.Instance.showLogo = false;

            if (title == "")
            {
                title = string.Format("{0:yyyy-MM-dd_hh-mm-ss-tt}", System.DateTime.Now);
            }
            GetSnapShot.Instance.snapShotTexture.name = title;
            yield return StartCoroutine(ShowFileInput(FileInputType.Screenshot));

            if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.saveImage)
            {
                DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.normal;
                LoginManager.Instance.OnBackButtonClicked();
            }
        }

        public IEnumerator ShareVideo()
        {
            yield return null;
        }

        public delegate void TextureDelegate(Texture2D texture);

        public void TextureLoaded(Texture2D texture)
        {
            HideLoadingIndicator();
            var design = ShapeManager.Instance.GetDesign();
            if (design != null && design.designType == EnuDesignType.Voxel && World.Instance != null)
            {
                World.Instance.CreateBlockerImage(texture);
                return;
            }
            FinishLoadingTexture(texture);
        }

        public delegate void TextureFailedDelegate(string error);

        public void TextureLoadFailed(string error)
        {
            LoadTextureFromFile(string.Empty, error);
        }

        private void LoadTextureFromFile(string stringData)
        {
            LoadTextureFromFile(stringData, string.Empty);
        }

        private void LoadTextureFromFile(string stringData, string error = "")
        {
            HideLoadingIndicator();

            if (stringData == string.Empty)
            {
                // clean user has selected an empty video/photo file
                LanguageManager lang = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup((currentInputType == FileInputType.Avatar) ? lang.GetTextValue("PopupTitle47") : lang.GetTextValue("PopupTitle49"), lang.GetTextValue("PopupContent34"), lang.GetTextValue("ButtonOk"), null, "", PopupType.message);
                return;
            }

            string[] decomposedStringData = stringData.Split(new string[] { "?<picto>?" }, System.StringSplitOptions.None);
            fileName = decomposedStringData[0];

            if (decomposedStringData.Length > 1)
            {
                if (string.IsNullOrEmpty(fileName))
                {
                    // clean user has selected a video/photo with no file name
                    fileName = DateTime.Now.ToShortTimeString();
                }
                else
                {
                    // strip off file extension
                    int dotIndex = fileName.LastIndexOf('.');
                    if (dotIndex > 0)
                    {
                        fileName = fileName.Substring(0, dotIndex);
                    }
                }
                decomposedStringData = decomposedStringData[1].Split(',');
                char[] charData = decomposedStringData[1].ToCharArray();
                byte[] imageData = Convert.FromBase64CharArray(charData, 0, charData.Length);
                LoadTextureFromByteArray(imageData);
            }
            else
            {
                WWW thePhoto = new WWW("file:///" + fileName);
                var texture = new Texture2D(1, 1);
                thePhoto.LoadImageIntoTexture(texture);
                if (texture == null || texture.width <= 8 || texture.height <= 8)
                {
                    LanguageManager lang = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup((currentInputType == FileInputType.Avatar) ? lang.GetTextValue("PopupTitle47") : lang.GetTextValue("PopupTitle49"), lang.GetTextValue("PopupContent11"), lang.GetTextValue("ButtonOk"), null, "", PopupType.message);
                    Destroy(texture);
                    return;
                }
                else
                {
                    texture.name = "LoadTextureFromFile " + fileName + " size: " + texture.width + "x" + texture.height;
                }

                if (currentInputType == FileInputType.Photo)
                {
                    var design = DesignManager.Instance.selectedDesign;
                    if (design != null)
                    {
                        int shortestSide = Math.Min(texture.width, texture.height);
                        var colorData = texture.GetPixels((int)((texture.width - shortestSide) * 0.5f), (int)((texture.height - shortestSide) * 0.5f), shortestSide, shortestSide);
                        Destroy(texture);
                        texture = new Texture2D(shortestSide, shortestSide, TextureFormat.RGB24, false);
                        texture.SetPixels(colorData);
                        design.currentPhotoTexture = texture;
                        SocialManager.Instance.AddDesignPhoto(design.globalUID, texture.EncodeToPNG(), null, HandleSocialEvents.Instance.gameObject);
                        return;
                    }
                }
            }

        }

        private void LoadTextureFromByteArray(byte[] bytes)
        {
            try
            {
                var texture = new Texture2D(1, 1);

                if (texture.LoadImage(bytes) && texture.width > 8 && texture.height > 8)
                {
                    FinishLoadingTexture(texture);
                }
                else
                {
                    LanguageManager lang = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup((currentInputType == FileInputType.Avatar) ? lang.GetTextValue("PopupTitle47") : lang.GetTextValue("PopupTitle49"), lang.GetTextValue("PopupContent34"), lang.GetTextValue("ButtonOk"), null, "", PopupType.message);
                    Destroy(texture);
                }
            }
            catch (Exception)
            {
                LanguageManager lang = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup((currentInputType == FileInputType.Avatar) ? lang.GetTextValue("PopupTitle47") : lang.GetTextValue("PopupTitle49"), lang.GetTextValue("PopupContent11"), lang.GetTextValue("ButtonOk"), null, "", PopupType.message);
            }
        }

        private void FinishLoadingTexture(Texture2D tex)
        {
            if (currentInputType == FileInputType.Photo)
            {
                PopupManager.Instance.ShowImageEditor();
                if (ImageEditor.Instance != null)
                {
                    ImageEditor.Instance.SetTexture(tex);
                }
                tex.name = "DesignPhoto " + fileName + " size: " + tex.width + "x" + tex.height;
            }
        }

        private void LoadMeshFromFile(string stringData)
        {
            LoadMeshFromFile(stringData, "");
        }

        private void LoadMeshFromFile(string stringData, string error = "")
        {
            HideLoadingIndicator();

            if (stringData == string.Empty)
            {
                // clean user has selected an empty mesh file
                LanguageManager lang = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lang.GetTextValue("PopupTitle50"), string.IsNullOrEmpty(error) ? lang.GetTextValue("PopupContent35") : error, lang.GetTextValue("ButtonOk"), null, "", PopupType.message);
                return;
            }

            string[] decomposedStringData = stringData.Split(new string[] { "?<picto>?" }, System.StringSplitOptions.None);
            fileName = decomposedStringData[0];

            if (string.IsNullOrEmpty(fileName))
            {
                // clean user has selected a video/photo with no file name
                fileName = DateTime.Now.ToShortTimeString();
            }
            else
            {
                // strip off file extension
                int dotIndex = fileName.LastIndexOf('.');
                if (dotIndex > 0)
                {
                    fileName = fileName.Substring(0, dotIndex);
                }
            }
            decomposedStringData = decomposedStringData[1].Split(',');
            char[] charData = decomposedStringData[1].ToCharArray();
            byte[] meshBytes = Convert.FromBase64CharArray(charData, 0, charData.Length);

            SvgImporterHelper.TryImportSvg(ref meshBytes, fileName, null, true);
        }

        // Goal of this function is to create a datamodelmesh that conforms to the shape pack specification
        // and then save that mesh in the good old msh/mshmeta combination
        // We also provide this pack of mesh to the server
        public void StlToMesh(string uid, string path, ref byte[] data, bool placeOnZPlane, string[] aTags, bool bIsInDrawer, int userId = -1, bool beenScaled = false, bool isImport = false)
        {
            fileName = Path.GetFileNameWithoutExtension(path);

            Mesh[] meshes = STL.ImportMeshesFromData(data);
            Mesh mesh = null;

            foreach (var m in meshes)
            {
                if (mesh == null)
                {
                    mesh = m;
                    break;
                }
            }

            // Sometimes the file is badly exported and we cant import it
            if (mesh == null)
            {
                // we don't need a popup here because its handled in the meshmanager, but this is server stuff so lets just notify that its probably a bad export of a file
                if (SocialManager.Instance.isImageMaker)
                {
                    ProductCreator.Instance.SkipCurrentDesign("StlToMesh", "Mesh is null after reading STL file " + path);
                }
            }
            else
            {
                MeshToMesh(uid, path, mesh, placeOnZPlane, aTags, bIsInDrawer, userId, beenScaled, false, isImport);
            }

        }

        public void MeshToMesh(string uid, string path, Mesh mesh, bool placeOnZPlane, string[] aTags, bool bIsInDrawer, int userId = -1, bool beenScaled = false, bool keepNormals = false, bool isImport = false, TriangleMeshResult meshResult = null, bool addCCMesh = false)
        {
            // Build Datamodelmesh with variable that can be instantiated
            DataModelMesh newMesh = new DataModelMesh();
            newMesh.isOnServer = false;
            newMesh.uniqueID = uid;

            fileName = Path.GetFileNameWithoutExtension(path);
            newMesh.meshName = fileName; // used for AWS, we don't actually need this within the file, but need it when uploading to the server
            newMesh.SetLocalisedName(fileName);  // auto set for name as well
            newMesh.isPublic = true;
            newMesh.meshType = DataModel.MeshType.Shaper;

            foreach (var tag in aTags)
            {
                DataModel.DataModelTag dataModelTag = new DataModel.DataModelTag();
                dataModelTag.text = tag;
                dataModelTag.userID = SocialManager.Instance.m_nUserID;
                dataModelTag.languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
                if (!Helper.DesignActionHelper.TagExists(in newMesh.tagDatas, in dataModelTag))
                {
                    newMesh.tagDatas.Add(dataModelTag);
                }
            }
            newMesh.isInDrawer = bIsInDrawer;

            newMesh.attachmentPoints = new Vector3[0];
            newMesh.attachmentRotations = new Vector3[0];

            if (meshResult != null)
            {
                newMesh.vertices = meshResult.MeshVertices.ToArray();
                newMesh.triangles = meshResult.TriangulatedMesh.triangles;
                newMesh.uv = UvCalculator.CalculateUVs(newMesh.vertices, 1f);
            }
            else
            {
                newMesh.triangles = mesh.triangles;
                newMesh.vertices = mesh.vertices;
                newMesh.uv = mesh != null ? mesh.uv : null;
                if (newMesh.uv.Length == 0)
                {
                    newMesh.uv = UvCalculator.CalculateUVs(mesh.vertices, 1f);
                }

                if (keepNormals)
                {
                    newMesh.normals = mesh.normals;
                }
            }

            // so that the isBaseDataLoaded check doesn't kick us off at serializing
            newMesh.isBaseDataLoaded = true;

            // try and load images that match this mesh for the preview
            string extension = path.Substring(path.LastIndexOf("."));
            string previewFilePath = path.Replace(extension, "_smll.png");
            Texture2D smallImageTex = null;
            Texture2D largeImageTex = null;

            if (isImport)
            {
                ProductCreator.waitingOnAddMesh = true;

                DesignInfo newDesign = new DesignInfo();
                newDesign.globalUID = newMesh.uniqueID;
                newDesign.designType = EnuDesignType.Shaper;
                DataModelShape shape = DataModelShape.CreateShape(newMesh.uniqueID, "", Vector3.zero, Vector3.one, -1, -1);
                shape.SetColor(new Color(0.41960785f, 0.37254903f, 0.3254902f, 1), "_Color", 0);
                newDesign.shapeList.Add(shape);
                MeshManager.Instance.AddMeshData(newMesh);
                DesignManager.Instance.ConfigureEditor(newDesign.designType, false);
                ProductCreator.Instance.LoadDesign(newDesign.GetAnimationLength(), newDesign);
            }
            else
            {
                previewFilePath = path.Replace(extension, "_smll.png");
                FileInfo previewFile = new FileInfo(previewFilePath);
                if (!previewFile.Exists)
                {
                    previewFile = new FileInfo(previewFilePath.Replace(".png", ".jpg"));
                }
                if (previewFile.Exists)
                {

                    FileStream imageData = previewFile.OpenRead();
                    byte[] imageBytes = new byte[imageData.Length];
                    imageData.Read(imageBytes, 0, imageBytes.Length);  // Read the contents of the file
                    imageData.Close();  // Close the file
                    smallImageTex = new Texture2D(2, 2);
                    smallImageTex.LoadImage(imageBytes);
                    smallImageTex.name = "MeshToMesh small";
                }

                previewFilePath = path.Replace(extension, "_lrg.png");
                previewFile = new FileInfo(previewFilePath);
                if (!previewFile.Exists)
                {
                    previewFile = new FileInfo(previewFilePath.Replace(".png", ".jpg"));
                }
                if (previewFile.Exists)
                {
                    FileStream imageData = previewFile.OpenRead();
                    byte[] imageBytes = new byte[imageData.Length];
                    imageData.Read(imageBytes, 0, imageBytes.Length);  // Read the contents of the file
                    imageData.Close();  // Close the file
                    largeImageTex = new Texture2D(2, 2);
                    largeImageTex.LoadImage(imageBytes);
                    largeImageTex.name = "MeshToMesh large";
                }
            }

            // Send to server
            List<string> tags = new List<string>();
            foreach (var item in newMesh.tagDatas)
            {
                tags.Add(item.text);
            }
            if ((SocialManager.Instance.isImageMaker && SocialManager.Instance.productCreatorType == EnuProductType.ConnectedComponent) || addCCMesh)
            {
                byte[] dataModel = newMesh.DoSerializeBase();
                SocialManager.Instance.AddCCMesh(newMesh.uniqueID, dataModel, HandleSocialEvents.Instance.gameObject);

                //saving the ccs for social 
                if (ProductCreator.Instance.defaultUids.Contains(uid))
                {
                    string ccPath = PATH_EXPORT + "_Defaults/";
                    if (!new DirectoryInfo(ccPath).Exists)
                    {
                        Directory.CreateDirectory(ccPath);
                    }
                    FileInfo mshFile = new FileInfo(ccPath + newMesh.uniqueID + "_msh.bytes");
                    FileStream mshData = mshFile.OpenWrite();
                    mshData.SetLength(0);
                    mshData.Flush();
                    mshData.Write(dataModel, 0, dataModel.Length);
                    mshData.Close();
                }
            }
            else
            {
                SocialManager.Instance.AddMesh(newMesh.uniqueID, newMesh.meshName, newMesh.GetLocalisedDescription(), newMesh.cost, newMesh.designUid, newMesh.parentUID, newMesh.readOnly, newMesh.isPublic, newMesh.isInDrawer,
                    newMesh.isInToyDesignerDrawer, newMesh.isInVoxelDrawer, newMesh.isInHeroDrawer, newMesh.meshType, string.Join(",", tags.ToArray()), newMesh.DoSerializeBase(),
                    smallImageTex != null ? smallImageTex.EncodeToJPG() : null, largeImageTex != null ? largeImageTex.EncodeToJPG() : null, null, false, userId, beenScaled, isImport, SocialManager.Instance.gameObject,
                    SvgImporterHelper.CountsTowardSvgImportAllowance(newMesh));
            }
        }

        public IEnumerator LoadLocalDesigns()
        {
            List<DesignInfo> canvasSaveInfo = new List<DesignInfo>();
            DirectoryInfo canvasDir = new DirectoryInfo(PATH_DESIGNS);
            FileInfo[] designFiles = canvasDir.GetFiles("*.psv");
            long startTicks = DateTime.Now.Ticks;
            foreach (FileInfo familyDir in designFiles)
            {
                byte[] fileBytes = null;

                try
                {
                    FileStream sceneInfoData = familyDir.OpenRead();
                    fileBytes = new byte[familyDir.Length];
                    sceneInfoData.Read(fileBytes, 0, fileBytes.Length);  // Read the contents of the file
                    sceneInfoData.Close();  // Close the file
                }
                catch (Exception ex)
                {
                    Debug.LogError("Error reading file " + familyDir.FullName + " exception " + ex.ToString());
                }

                if (fileBytes != null)
                {
                    var design = new DesignInfo();
                    if (!design.Deserialize(fileBytes))
                    {
                        Debug.LogError("Deserializing design " + familyDir.FullName + " failed");
                        continue;
                    }
                    // check if everything is not quite right where all we have is the design metadata, but not the shape data
                    if (design.isDataLoaded && design.shapeList.Count == 0 && design.doodleData == null && design.otherData == "" && design.heroData == null && design.designType != EnuDesignType.HeroCostume)
                    {
                        design.isDataLoaded = false;
                    }
                    canvasSaveInfo.Add(design);

                    if (DateTime.Now.Ticks - startTicks > TimeSpan.TicksPerMillisecond * 20)
                    {
                        yield return null;
                        startTicks = DateTime.Now.Ticks;
                    }
                }
            }
            DesignManager.Instance.localDesignList = canvasSaveInfo;
        }

        public DesignInfo GetCachedDesign(string sDesignUID, DateTime updatedAt)
        {
            var designFile = new FileInfo(PATH_DESIGNS + sDesignUID + ".psv");
            if (!designFile.Exists)
            {
                designFile = new FileInfo(PATH_ME_CHARACTERS + "Designs/" + sDesignUID + ".psv");
            }
            if (designFile.Exists)
            {
                byte[] fileBytes = null;
                try
                {
                    FileStream sceneInfoData = designFile.OpenRead();
                    fileBytes = new byte[designFile.Length];
                    sceneInfoData.Read(fileBytes, 0, fileBytes.Length);  // Read the contents of the file
                    sceneInfoData.Close();  // Close the file
                }
                catch (Exception ex)
                {
                    Debug.LogError("GetCachedDesign: error reading file " + designFile.FullName + " exception " + ex.ToString());
                }

                if (fileBytes != null)
                {
                    var design = new DesignInfo();
                    if (!design.Deserialize(fileBytes))
                    {
                        Debug.LogWarning("GetCachedDesign: deserializing design " + designFile.FullName + " failed... continuing");
                    }
                    else
                    {
                        if (design.isDataLoaded && design.shapeList.Count == 0 && design.doodleData == null && design.otherData == "" && design.heroData == null)
                        {
                            design.isDataLoaded = false;
                        }
                        if (design.isDataLoaded)
                        {
                            if ((design.modificationDate - updatedAt).TotalSeconds > -10)
                            {
                                return design;
                            }
                        }
                    }
                }
                else
                {
                    Debug.LogError("GetCachedDesign: couldn't serialize the data... proceeding");
                }
            }
            return null;
        }

        public void GetListOfLocalMeshesToImport(DataModel.MeshType meshType, out string[] fileNames)
        {
            DirectoryInfo meshDir = new DirectoryInfo(Application.persistentDataPath);
            FileInfo[] meshFiles;
            if (meshType == DataModel.MeshType.svg)
            {
                meshFiles = meshDir.GetFiles("*.svg");
            }
            else
            {
                meshFiles = meshDir.GetFiles("*.stl");
            }

            fileNames = new string[meshFiles.Length];
            for (int i = 0; i < meshFiles.Length; ++i)
            {
                fileNames[i] = meshFiles[i].Name;
            }
        }

        public IEnumerator LoadLocalMeshes()
        {
            List<DataModelMesh> savedMeshList = new List<DataModelMesh>();
            List<string> savedMeshUids = new List<string>();

            DirectoryInfo meshDir = new DirectoryInfo(PATH_MESHES);
            FileInfo[] meshFiles = meshDir.GetFiles("*.mshmeta");
            if (meshFiles.Length == 0)
                PlayerPrefs.SetString("LastMeshInfoUpdateForCurrentUser", "");
            long startTicks = DateTime.Now.Ticks;
            foreach (FileInfo file in meshFiles)
            {
                FileStream fileStream = file.OpenRead();
                var mesh = new DataModelMesh();
                byte[] fileBytes = new byte[file.Length];
                fileStream.Read(fileBytes, 0, fileBytes.Length);  // Read the contents of the file
                fileStream.Close();  // Close the file
                mesh.DoDeserializeMetadata(fileBytes);
                savedMeshList.Add(mesh);
                savedMeshUids.Add(mesh.uniqueID);
                if (DateTime.Now.Ticks - startTicks > TimeSpan.TicksPerMillisecond * 20)
                {
                    yield return null;
                    startTicks = DateTime.Now.Ticks;
                }
            }

            MeshManager.Instance.localMeshList = savedMeshList;
        }

        public void DeleteMesh(string meshUid)
        {
            if (SocialManager.Instance.isImageMaker)
                return;

            FileInfo metaFile = new FileInfo(PATH_MESHES + meshUid + ".mshmeta");
            if (metaFile.Exists)
            {
                metaFile.Delete();
            }

            metaFile = new FileInfo(PATH_MESHES + meshUid + ".msh");
            if (metaFile.Exists)
            {
                metaFile.Delete();
            }

            string previewFilePath = PATH_MESHES + meshUid + ".png";
            metaFile = new FileInfo(previewFilePath);
            if (!metaFile.Exists)
            {
                metaFile = new FileInfo(previewFilePath.Replace(".png", ".jpg"));
            }
            if (metaFile.Exists)
            {
                metaFile.Delete();
            }

            previewFilePath = PATH_MESHES + meshUid + "_lrg.png";
            metaFile = new FileInfo(previewFilePath);
            if (!metaFile.Exists)
            {
                metaFile = new FileInfo(previewFilePath.Replace(".png", ".jpg"));
            }
            if (metaFile.Exists)
            {
                metaFile.Delete();
            }
        }

        public void DeleteCanvas(DesignInfo canvasInfo)
        {
            if (SocialManager.Instance.isImageMaker)
                return;

            string previewFilePath = PATH_DESIGNS + canvasInfo.globalUID + "_thumb.png";
            FileInfo previewFile = new FileInfo(previewFilePath);
            if (!previewFile.Exists)
            {
                previewFile = new FileInfo(previewFilePath.Replace(".png", ".jpg"));
            }
            if (previewFile.Exists)
            {
                previewFile.Delete();
            }

            previewFilePath = PATH_DESIGNS + canvasInfo.globalUID + ".png";
            previewFile = new FileInfo(previewFilePath);
            if (!previewFile.Exists)
            {
                previewFile = new FileInfo(previewFilePath.Replace(".png", ".jpg"));
            }
            if (previewFile.Exists)
            {
                previewFile.Delete();
            }

            previewFile = new FileInfo(string.IsNullOrEmpty(canvasInfo.fileName) ? PATH_DESIGNS + canvasInfo.globalUID + ".psv" : canvasInfo.fileName);
            if (previewFile.Exists)
            {
                previewFile.Delete();
            }
        }

        public void ClearLocalAssets()
        {
            DirectoryInfo designsDir = new DirectoryInfo(PATH_ROOT);

            if (designsDir.Exists)
            {
                foreach (DirectoryInfo di in designsDir.GetDirectories())
                {
                    di.Delete(true);
                }

                PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ButtonDone"), "", LanguageManager.Instance.GetTextValue("ButtonOk"));
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("PopupTitle55"), "", LanguageManager.Instance.GetTextValue("ButtonOk"));
                designsDir.Create();
            }

            var path = System.IO.Path.Combine(Application.persistentDataPath, "curriculum_paths");
            if (System.IO.Directory.Exists(path))
            {
                System.IO.Directory.Delete(path, true);    
            }
            
            if (System.IO.File.Exists(Application.persistentDataPath + "/config.txt"))
            {
                System.IO.File.Delete(Application.persistentDataPath + "/config.txt");
            }        
            
            global::CyneRa.PlanetCollabScene.DataCaching.PlanetCollabDataCachingHelper.ClearLocalCaches();

            PlayerPrefs.DeleteAll();
        }

        [ContextMenu("Delete & Update Default Shape Pack Meshes")]
        public void ClearLocalDefaultShapePackMeshes()
        {
            foreach (var uid in HandleSocialEvents.Instance.BasicShapeIds)
            {
                var mesh = MeshManager.Instance.GetMeshData(uid);
                MeshManager.Instance.RemoveMesh(mesh.uniqueID);
                mesh.DeleteCache();
                
                // If its default (read only) then we need to clear baseData too and all the required bools
                mesh.ClearBaseData();
                mesh.GetBaseData();
                
                // Add it back to the mesh manager
                MeshManager.Instance.AddMeshData(mesh);
            }
            
            PopupGenerator.ShowToast("Default Shaper Pack Meshes Updated");
        }

        public void UploadConfigFile()
        {
        }

        //save server list config to persistent
        public void SaveFileToPersistentData(string path)
        {
            string ext = Path.GetExtension(path);
            if (ext == null || ext == "")
            {
                ext = ".txt";
                path = path + ext;
            }

            if (!File.Exists(path))
            {
                return;
            }

            string file = File.ReadAllText(path);
            File.WriteAllText(Application.persistentDataPath + "/config.txt", file);
        }

        public void ReceiveImagePath(string path)
        {
            if (path == "")
            {
                PickerCancelled();
                return;
            }

            ImagePickerChoseImage(path);
        }

        public IEnumerator CacheRuntimeImages(string cacheLocation, string fileName = null, string fileURL = null, int ttl_in_hours = 168)
        {
            if(!String.IsNullOrEmpty(fileName))
            {
                string path = MakerAssets.PATH_UI_TEXTURES + cacheLocation;
                if(!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                string filePath = Path.Combine(path, fileName);
                FileInfo file = new FileInfo(filePath + ".jpg");
                var ts = DateTime.Now.Subtract(file.LastWriteTime);
                if(!file.Exists || ts.TotalHours > ttl_in_hours)
                {
                    Texture2D tex = null;
                    if(!String.IsNullOrEmpty(fileURL))
                    {
                        yield return StartCoroutine(SocialManager.Instance.LoadTexturePerformQuery(fileURL, "", 2, true));
                        tex = SocialManager.Instance.m_dRequestedTextures[fileURL];
                        SocialManager.Instance.m_dRequestedTextures.Remove(fileURL);
                    }

                    if (tex != null)
                    {
                        ImageCompression.EncodeJPGToFile(tex, 95, filePath);
                    }
                }
            }
        }
        #endregion
    }
}
