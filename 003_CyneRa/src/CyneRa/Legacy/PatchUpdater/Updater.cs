/*
 * Keeps a set of side-by-side build folders under a shared root up to date on a background thread,
 * and passes progress to the Unity main thread. Updater.Start reads Unity values on the main
 * thread. A low-priority thread then sets up the proxy, fetches the server's versions and records
 * disk folders in an OnDisk stream. It then refreshes the launcher executable, checks files
 * against per-version SHA-1 indexes, patches forward and deletes surplus folders. Launcher starts
 * the updater unless a registry value turns it off, and each frame it drains a mutex-guarded
 * message list that the thread fills.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using MHLab.PATCH;
using MHLab.PATCH.Utilities;
using UnityEngine;

namespace CyneRa.Legacy.PatchUpdater
{


    public class Updater
    {
        /// <summary>
        /// Both server addresses pass through LocalServer.Redirect before use; URLs for the
        /// launcher, checksum indexes and build files are built by appending paths to CdnServer.
        /// </summary>
        public static string CdnServer => LocalServer.Redirect("https://cdn.cynera.com");
        public static string DashServer => LocalServer.Redirect("http://dash.cynera.com");
        /// <summary>
        /// Holds every known version and stream; GetServerVersions adds the server's entries and
        /// GetLocalVersions adds the disk folders, so the order of those calls in Update matters.
        /// </summary>
        WindowsUpdate.VersionLib versionLib = new WindowsUpdate.VersionLib();
        /// <summary>
        /// The entry whose name equals Application.version, set by DoChecksums; while it is null,
        /// DownloadNew accepts any target version and posts no install messages.
        /// </summary>
        WindowsUpdate.Version us;
        /// <summary>
        /// Pseudo-stream for versions whose folders exist under root; later steps tell installed
        /// versions from server-only ones by membership in it.
        /// </summary>
        WindowsUpdate.Stream onDisk;
        /// <summary>
        /// The parent of the data folder, which is the folder holding the running executable; root
        /// is one level up and holds the version folders and the launcher executable.
        /// </summary>
        public static DirectoryInfo workingDir;
        public static DirectoryInfo root;
        /// <summary>
        /// Set by DownloadNew to the full path of the folder being patched into, before the patch
        /// is applied.
        /// </summary>
        public static String newVersionFileName;
        public static string selectedStreamName;
        private static string proxyUsername;
        private static string proxyPassword;

        private static string dataPath;
        private string appVersion;

        public void Start()
        {
            // Application and PlayerPrefs values are read here, before the thread starts, because
            // Unity's API is meant to be called from the main thread.
            workingDir = System.IO.Directory.GetParent(Application.dataPath);
            root = workingDir.Parent;
            proxyUsername = PlayerPrefs.GetString("proxyUsername");
            proxyPassword = PlayerPrefs.GetString("proxyPassword");
            selectedStreamName = PlayerPrefs.GetString("ReleaseStream", "");
            appVersion = UnityEngine.Application.version;
            dataPath = System.IO.Directory.GetParent(UnityEngine.Application.dataPath).ToString();
            // As a background thread it won't keep the process alive on exit, and lowest priority
            // keeps it from competing with the game.
            Thread thread = new Thread(Update);
            thread.Priority = ThreadPriority.Lowest;
            thread.IsBackground = true;
            thread.Start();
        }

        private void Update()
        {

            // Proxy setup comes before any network call in this sequence; if the server versions
            // can't be fetched, nothing after that point runs.
            SetProxySettings();
            Debugger.Log("Hello from the updater thread! We are at " + dataPath);
            if (!GetServerVersions())
                return;

            // The disk scan follows the server fetch; DoChecksums later reads a streamsIn count
            // above one as an installed version that also belongs to some other stream.
            GetLocalVersions();
            if (UserSettings.Instance != null)
            {
                UserSettings.Instance.SetReleaseOptions(versionLib.streams, versionLib.selectedStream);
            }

            // DownloadNew depends on the ConfirmedGood states and the us entry that DoChecksums
            // sets, so these calls must stay in this order.
            UpdateLauncher();
            DoChecksums();
            DownloadNew();
            DeleteOld();
        }

        /// <summary>
        /// Replaces the launcher executable in root when its SHA-1 differs from the selected
        /// stream's hash; a missing file gets a placeholder hash, so it never matches and is
        /// downloaded.
        /// </summary>
        private void UpdateLauncher()
        {
            string serverHash = versionLib.selectedStream.currentCLauncherHash;
            string hash = "Non-existant";
            if (FileManager.FileExists(Path.Combine(root.FullName, "CyneRa3D.exe")))
            {
                hash = Hashing.SHA1(Path.Combine(root.FullName, "CyneRa3D.exe"));
            }
            Debugger.Log("Server launcher is: " + serverHash + ", ours is " + hash);
            if (serverHash != hash)
            {

                Debugger.Log("  Downloading new launcher.");
                try
                {
                    // Downloads to a temporary name first; the live executable is deleted and
                    // replaced only if the download's hash matches the server's, so a bad download
                    // leaves the old launcher in place.
                    FileManager.DownloadFile(CdnServer + "/versions/win/clauncher.exe", Path.Combine(root.FullName, "Clauncher.exe"));
                    string newLauncherHash = Hashing.SHA1(Path.Combine(root.FullName, "Clauncher.exe"));
                    Debugger.Log("  New launcher hash is: " + newLauncherHash);
                    if (newLauncherHash == serverHash)
                    {
                        FileManager.DeleteFile(Path.Combine(root.FullName, "CyneRa3D.exe"));
                        FileManager.FileRename(Path.Combine(root.FullName, "Clauncher.exe"), "CyneRa3D.exe");
                    }
                    // When the hashes differed, the temporary file is still there and is removed
                    // here.
                    if (FileManager.FileExists(Path.Combine(root.FullName, "Clauncher.exe")))
                    {
                        FileManager.DeleteFile(Path.Combine(root.FullName, "Clauncher.exe"));
                    }

                }
                catch (Exception e)
                {
                    Debugger.Log("  Exception: "+e);
                    // Cleanup runs on failure too, so no partial download is left beside the
                    // launcher.
                    if (FileManager.FileExists(Path.Combine(root.FullName, "Clauncher.exe")))
                    {
                        FileManager.DeleteFile(Path.Combine(root.FullName, "Clauncher.exe"));
                    }
                }

            }

        }
        /// <summary>
        /// Adds the OnDisk stream, then records each subfolder of root whose name parses as a
        /// version. The 10 ms sleep per folder spreads the scan out on the background thread.
        /// </summary>
        private void GetLocalVersions()
        {
            onDisk = versionLib.AddStream("OnDisk");
            DirectoryInfo[] dirs = root.GetDirectories("*");
            foreach (DirectoryInfo dir in dirs)
            {
                Thread.Sleep(10);
                Debugger.Log("  Directory is " + dir.Name+" goodfile? "+dir.GetFiles("good").Length);
                ParseAndRecordVersionFromDir(dir);

            }
        }

        private int[] ParseVersionNumber(string name)
        {
            int[] numbers = new int[4];
            string[] parts = name.Trim().Split('.');
            if (parts.Length != 4)
            {
                return null;
            }
            for (int i = 0; i < 4; i++)
            {
                if (!int.TryParse(parts[i], out numbers[i]))
                {
                    return null;
                }
            }
            return numbers;
        }
        /// <summary>
        /// Registers one version folder. Its state starts as Unknown and becomes ReportedGood only
        /// when a good marker file is present; CheckChecksum writes that marker after a full check
        /// and deletes it on any mismatch. Returns null for names that aren't versions or that
        /// AddVersion rejects.
        /// </summary>
        private WindowsUpdate.Version ParseAndRecordVersionFromDir(DirectoryInfo dir)
        {
            string version_name = dir.Name;
            WindowsUpdate.Version v;
            if (WindowsUpdate.Version.ParseVersionNumber(version_name.Trim()) == null)
            {
                return null;
            }
            v = versionLib.AddVersion(version_name);
            if (v == null)
            {
                return null;
            }
            v.state = WindowsUpdate.Version.VersionState.Unknown;
            v.streamsIn.Add(onDisk);
            Debugger.Log(" Version " + v.name + " found on disk, adding to onDisk stream");
            if (dir.GetFiles("good").Length > 0)
            {
                v.state = WindowsUpdate.Version.VersionState.ReportedGood;
            }
            return v;
        }


        private bool GetServerVersions()
        {
            return versionLib.GetServerVersions();
        }
        /// <summary>
        /// Walks all versions, picks out the running one as us, and checks each installed version
        /// that is also in another stream; installed folders in no other stream are left unchecked.
        /// The running version is checked with repair off.
        /// </summary>
        private void DoChecksums()
        {
            foreach (WindowsUpdate.Version v in versionLib.versions)
            {
                bool us_b = (appVersion.Trim().Equals(v.name));
                Debugger.Log(" Version " + v.name + " is onDisk " + v.streamsIn.Contains(onDisk).ToString() + " is us " + (us_b).ToString());
                foreach (WindowsUpdate.Stream s in v.streamsIn) Debugger.Log("    in stream: " + s.name);
                if (us_b)
                {
                    us = v;
                }
                if (v.streamsIn.Contains(onDisk))
                {
                    if (v.streamsIn.Count > 1)
                    {
                        CheckChecksum(v, !us_b);
                    }
                }
            }
        }

        /// <summary>
        /// Checks a version folder against the server index of file &gt; hash lines, redownloading
        /// bad files when repair is true. The index is fetched once and cached on v.checksumIndex.
        /// Returns false if the index fails, an entry points outside the folder, or a redownload
        /// fails or still mismatches, and at the first bad file when repair is false. Otherwise it
        /// writes the marker and sets ConfirmedGood.
        /// </summary>
        private bool CheckChecksum(WindowsUpdate.Version v, bool repair = true)
        {
            string URL = CdnServer + "/versions/win/builds/";
            if ((v.checksumIndex == null) || (v.checksumIndex == string.Empty))
            {
                try
                {
                    v.checksumIndex = FileManager.DownloadFileToString(URL + "index_" + v.name + ".bix", false);
                }
                catch (Exception e)
                {
                    Debugger.Log("ERROR: " + e);
                    return false;
                }
            }
            string[] indexlines = v.checksumIndex.Split('\n');

            foreach (string s in indexlines)
            {
                // Pauses 10 ms per index line; lines without '>' are ignored.
                Thread.Sleep(10);
                if (s.Contains(">"))
                {
                    // A line a/b.dll > <sha1> gives the file a/b.dll and the expected hash, both
                    // trimmed; only the text between the first and second '>' is used as the hash.
                    string[] parts = s.Split('>');
                    bool good = true;
                    string file = parts[0].Trim();
                    string cs = parts[1].Trim();
                    if (!file.Equals("version"))    // every index starts with a version line
                    {
                        // Any entry that resolves outside the version folder, such as
                        // ..\other.exe, fails the whole check before that file is read or
                        // downloaded.
                        if (!IsInsideDirectory(Path.Combine(root.FullName, v.name), Path.Combine(root.FullName, Path.Combine(v.name, file))))
                        {
                            Debugger.Log("ERROR: Index entry " + file + " is outside the version folder " + v.name);
                            return false;
                        }
                        if (FileManager.FileExists(Path.Combine(Path.Combine(root.FullName, v.name), file)))
                        {
                            string mysum = Hashing.SHA1(Path.Combine(root.FullName, Path.Combine(v.name, file)));
                            if (!cs.Equals(mysum))
                            {
                                Debugger.Log("   Bad: " + file + " expected hash " + cs + " != " + mysum);
                                good = false;
                            }
                        }
                        else
                        {
                            good = false;
                            Debugger.Log("  File ..\\" + v.name + "\\" + file + " is missing");
                        }
                        // A bad version loses its marker first, so if repair fails or the process
                        // stops, the next scan won't report the folder as good.
                        if (!good)
                        {

                            v.state = WindowsUpdate.Version.VersionState.Bad;
                            try { File.Delete(Path.Combine(root.FullName, Path.Combine(v.name, "good"))); }
                            catch (Exception e) { Debugger.Log("ERROR: Couldn't remove 'good' file " + e); }
                            if (!repair)    //don't try to repair us if we are running or exit will cause crash
                                return false;
                            try
                            {
                                // The redownloaded file is hashed again, and only a match lets the
                                // loop move on to the next entry.
                                FileManager.DownloadFile(URL + v.name + "/" + file, Path.Combine(root.FullName, Path.Combine(v.name, file)));
                                string mysum = Hashing.SHA1(Path.Combine(root.FullName, Path.Combine(v.name, file)));
                                if (!cs.Equals(mysum))
                                {
                                    Debugger.Log("ERROR: Attempted redownload but new copy is also bad. " + cs + " != " + mysum);
                                    return false;
                                }
                            }
                            catch (Exception e)
                            {
                                Debugger.Log("ERROR: Redownload failed " + e);
                                return false;
                            }



                        }
                    };
                }
            }
            try
            {
                // The marker lists the version's server streams one per line, leaving out OnDisk;
                // if it can't be written, that is only logged and the version is still marked
                // ConfirmedGood in memory.
                FileStream fs = File.Create(Path.Combine(root.FullName, Path.Combine(v.name, "good")));
                StreamWriter sw = new StreamWriter(fs);
                foreach (WindowsUpdate.Stream s in v.streamsIn)
                {
                    if (s.name.ToUpper() != "ONDISK")
                    {
                        sw.WriteLine(s.name);
                    }
                }
                sw.Close();
                fs.Close();
            }
            catch
            {
                Debugger.Log("WARNING: Couldn't create 'good' file");
            }

            v.state = WindowsUpdate.Version.VersionState.ConfirmedGood;
            return true;
        }

        private static bool IsInsideDirectory(string baseDir, string path)
        {
            string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Patches forward from an installed, checked version. It treats versions[0] as the newest
        /// and returns at once if that entry is installed and ConfirmedGood. Otherwise, for each
        /// installed ConfirmedGood version in list order, it picks from patchesFrom the highest
        /// target that is newer than us, not installed and in the selected stream. It stops after
        /// the first patch that applies and passes its check.
        /// </summary>
        private void DownloadNew()
        {
            Debugger.Log("DownloadNew3");

            Debugger.Log("Checking latest version");
            bool gotnewversion = false;
            if (versionLib.versions.Count > 0)
            {
                Debugger.Log("version count " + versionLib.versions.Count);
                if (versionLib.versions[0].streamsIn.Contains(onDisk))
                {
                    Debugger.Log("stream contains ondisk");
                    if (versionLib.versions[0].state == WindowsUpdate.Version.VersionState.ConfirmedGood)
                    {
                        Debugger.Log("We are at latest version. No need to patch");
                        return;
                    }
                }
            }
            Debugger.Log("Not at latest version");

            foreach (WindowsUpdate.Version v1 in versionLib.versions)
            {
                if ((v1.streamsIn.Contains(onDisk)) && (v1.state == WindowsUpdate.Version.VersionState.ConfirmedGood))
                {
                    Debugger.Log("Most recent version on disk is " + v1.name + " and there are " + v1.patchesFrom.Count + " patches from here. Must be at least: " + ((us == null) ? "Anything" : us.ToString()));
                    WindowsUpdate.Patch p = null;
                    foreach (WindowsUpdate.Patch patch in v1.patchesFrom)
                    {
                        Debugger.Log("  Can patch to: " + patch.v2.name);
                        if (us != null && WindowsUpdate.Version.Compare(patch.v2, us) == 0)
                        {
                            Debugger.Log("    Skip because it's the version currently running!");
                            continue;   // don't update to us
                        }
                        if (us != null && WindowsUpdate.Version.Compare(patch.v2, us) < 0)
                        {
                            Debugger.Log("    Skip because it's older than the version currently running!");
                            continue;   // don't update to versions older than us
                        }
                        if (patch.v2.streamsIn.Contains(onDisk))
                        {
                            Debugger.Log("    Skip because we already have this version.");
                            continue;   // don't update to versions we already have
                        }
                        if (!patch.v2.streamsIn.Contains(versionLib.selectedStream))
                        {
                            Debugger.Log("    Skip because it's not in the active stream");
                            continue;   // don't update to versions in the wrong stream
                        }
                        if (p == null || WindowsUpdate.Version.Compare(patch.v2, p.v2) > 0)
                        {
                            p = patch;
                        }
                    }
                    if (p != null)
                    {
                        Debugger.Log("  We got an update: " + p.v1.name + " -> " + p.v2.name);
                        if (us != null && WindowsUpdate.Version.Compare(p.v2, us) > 0)
                        {
                            // Messages and isInstalling are shared with Launcher.Update on the
                            // main thread, so they change only while MessageMutex is held.
                            Launcher.MessageMutex.WaitOne();
                            Launcher.isInstalling = true;
                            Launcher.Messages.Add("Installing version " + p.v2.name);
                            Launcher.MessageMutex.ReleaseMutex();
                        }
                        newVersionFileName = Path.Combine(root.FullName, p.v2.name);

                        // The target folder is rebuilt as a copy of the source version, and
                        // PatchApplier then patches that copy using the two version names and the
                        // patch hash.
                        FileManager.DeleteDirectory(Path.Combine(root.FullName, p.v2.name));
                        FileManager.CopyDirectory(Path.Combine(root.FullName, p.v1.name), Path.Combine(root.FullName, p.v2.name), "\\good");
                        PatchApplier AP = new PatchApplier();
                        if (AP.NewPerformUpdate(p.v1.name, p.v2.name, p.hash))
                        {
                            // Checked without repair, so any mismatch in the patched folder leaves
                            // gotnewversion false and the loop moves on to the next installed
                            // version.
                            if (CheckChecksum(p.v2, false))
                            {
                                if (us != null && WindowsUpdate.Version.Compare(p.v2, us) > 0)
                                {
                                    Launcher.MessageMutex.WaitOne();
                                    Launcher.isInstalling = false;
                                    Launcher.Messages.Add("Version " + p.v2.name + " installed. Please restart.");
                                    Launcher.MessageMutex.ReleaseMutex();
                                }
                                gotnewversion = true;
                            }
                        }
                    }
                }
                if (gotnewversion)
                {

                    return;
                }
            }
        }
        /// <summary>
        /// Removes surplus version folders. In list order, an installed version is kept if it is
        /// the first seen in any of its streams; OnDisk counts too, so the first installed version
        /// always stays. One more is kept as a spare, and the rest are deleted unless named after
        /// the running version. Example, with installed A(stable), B(stable), C(beta), D(stable) in
        /// that order: A and C are kept as firsts, B uses the spare, and D is deleted.
        /// </summary>
        private void DeleteOld()
        {
            Debugger.Log("DeleteOld starting");
            int pad = 1;
            HashSet<WindowsUpdate.Stream> latestStreams = new HashSet<WindowsUpdate.Stream>();
            foreach (WindowsUpdate.Version v in versionLib.versions)
            {
                Debugger.Log("Delete version " + v.name + "? Does it contain stream " + onDisk.name + "? " + v.streamsIn.Contains(onDisk));
                if (v.streamsIn.Contains(onDisk))
                {
                    bool keep = false;
                    foreach (WindowsUpdate.Stream s in v.streamsIn)
                    {
                        if (!latestStreams.Contains(s))
                        {
                            keep = true;
                            latestStreams.Add(s);
                            Debugger.Log("Found a version in stream " + s.name);
                        }
                    }
                    if (keep)
                    {
                        Debugger.Log("Version " + v.name + " is the latest version in at least one stream");
                    }
                    else if (pad > 0)
                    {
                        pad -= 1;
                    }

                    else if (v.name != appVersion)
                    {

                        Debugger.Log(" Delete: " + v.name);
                        try
                        {
                            FileManager.DeleteDirectory(Path.Combine(root.FullName, v.name));
                            // Removed from OnDisk only after the delete returns without throwing,
                            // so a failed delete leaves the version recorded as installed.
                            v.streamsIn.Remove(onDisk);
                        }
                        catch (Exception e) { Debugger.Log("ERROR: can't delete " + v.name + " because " + e); }
                    }
                    else { Debugger.Log("Don't delete current version " + v.name); }
                }
            }
        }


        /// <summary>
        /// Reads an optional proxy file from the LocalLow folder beside local application data and,
        /// if it names a host, sets it as WebRequest.DefaultWebProxy. Lines starting with // are
        /// skipped. The first remaining line is [user@]host[:port], and each later line overwrites
        /// the password, so the last one wins. If the file is missing or gives no host, the default
        /// proxy is left unchanged.
        /// </summary>
        public static void SetProxySettings()
        {
            string path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "..\\LocalLow\\CyneRa\\CyneRa 3D\\Webpipeconfig.txt"
            );

            bool foundProxySettings = false;
            string proxyHost = "";
            string proxyPort = "";
            Debugger.Log("looking in " + path);
            if (File.Exists(path))
            {
                var lines = File.ReadAllText(path)
                    .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                int lineCounter = 0;
                string uName = "";
                foreach (var line in lines)
                {
                    if (!line.StartsWith("//"))
                    {
                        if (lineCounter == 0)
                        {
                            uName = line;
                        }
                        else
                        {
                            proxyPassword = line;
                        }
                        lineCounter++;
                    }
                }


                string[] usercombo = uName.Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries);


                // Splitting on @ lets a username hold one @: me@corp@proxy:8080 gives the user
                // me@corp and the host proxy:8080. With a single part, the username keeps whatever
                // value it already had.
                if (usercombo.Length > 2)
                {
                    proxyUsername = usercombo[0] + '@' + usercombo[1];
                    proxyHost = usercombo[2];
                }
                else if (usercombo.Length > 1)
                {
                    proxyUsername = usercombo[0];
                    proxyHost = usercombo[1];
                }
                else if (usercombo.Length > 0)
                {
                    proxyHost = usercombo[0];
                }
                if (proxyHost != "")
                {
                    Debugger.Log("found proxy info in " + path);
                    // A port is taken only when the host contains a colon; proxy:8080 becomes host
                    // proxy and port 8080.
                    string[] hostinfo = proxyHost.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                    if (hostinfo.Length > 1)
                    {
                        proxyPort = hostinfo[1];
                        proxyHost = hostinfo[0];
                    }
                    foundProxySettings = true;
                }
            }

            if (foundProxySettings)
            {
                string proxy = proxyHost + ":" + proxyPort;
                try
                {
                    Uri proxyURI = null;
                    if (proxy.StartsWith("http:") || proxy.StartsWith("https:"))
                    {
                        proxyURI = new Uri(proxy);
                    }
                    else
                    {
                        proxyURI = new Uri("http://" + proxy);
                    }

                    WebProxy myProxy = new WebProxy(proxyURI);

                    // With a username, the stored password is sent; otherwise the proxy gets the
                    // process's default credentials.
                    if (proxyUsername != "")
                    {
                        myProxy.Credentials = new NetworkCredential(proxyUsername, proxyPassword);
                    }
                    else
                    {
                        myProxy.Credentials = CredentialCache.DefaultCredentials;
                    }

                    WebRequest.DefaultWebProxy = myProxy;

                }
                catch (System.Exception err)
                {
                    UnityEngine.Debug.Log("Exception when setting proxy details - " + (err != null ? err.Message : "null"));
                }
            }
        }
    }

    /// <summary>
    /// Runs on the main thread: it starts the updater and turns the messages the updater thread
    /// queues into in-app notifications, sharing Messages, MessageMutex and isInstalling with that
    /// thread.
    /// </summary>
    public class Launcher : MonoBehaviour
    {
        public static List<string> Messages = new List<string>();
        public static Mutex MessageMutex = new Mutex();
        public static bool isInstalling = false;


        void Start()
        {
            bool autoUpdate = true;
            var key = Microsoft.Win32.Registry.LocalMachine?.OpenSubKey(@"Software\CyneRa\CyneRa"); // no registry off Windows: no key
            // Auto-update stays on unless the AutoUpdate value under this machine-wide key is the
            // integer 0; a missing key or value leaves it on.
            if (key != null)
            {
                var value = key.GetValue("AutoUpdate");
                if (value != null && ((int)value) == 0)
                {
                    autoUpdate = false;
                }
                key.Close();
            }
            if (autoUpdate)
            {
                Updater.SetProxySettings();
                Updater upd = new Updater();
                upd.Start();
            }
        }

        /// <summary>
        /// Shows at most one queued message per frame. WaitOne(0) tries the mutex without blocking,
        /// so a busy updater thread costs a skipped frame rather than a stall. The mutex is
        /// released on this same thread, as Mutex requires.
        /// </summary>
        void Update()
        {
            if (MessageMutex.WaitOne(0))
            {
                // Messages stay queued until NotificationsManager exists.
                if (Messages.Count > 0 && NotificationsManager.Instance != null)
                {
                    NotificationsManager.Instance.AddInAppNotification(-1234 + Messages[0].Length, "auto_update", "", Messages[0], "", "aaa", "", "", "", 0, false, "", "", "", false, "");
                    // While installing, the loading indicator is shown; after installing ends, the
                    // next message swaps it for the open-new-version button, but only if the
                    // indicator is still active.
                    if (isInstalling)
                    {
                        UserSettings.Instance.appInstallingLoadingIndicator.SetActive(true);
                    }
                    else
                    {
                        if (UserSettings.Instance.appInstallingLoadingIndicator.activeSelf)
                        {
                            UserSettings.Instance.appInstallingLoadingIndicator.SetActive(false);
                            UserSettings.Instance.openNewVersionButton.SetActive(true);
                        }
                    }
                    // Removed after display, so the next frame shows the next message in order.
                    Messages.RemoveAt(0);
                }

                MessageMutex.ReleaseMutex();
            }

        }
    }
}
