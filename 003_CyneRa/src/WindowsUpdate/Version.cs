/*
 * Describes one build version in the update catalogue: its four-part number, its patch and stream
 * sets and a cached checksum index. Parse collects "version>" lines from a stream's text into the
 * parent VersionLib, and Compare orders versions part by part. DownloadRepair checks each file of
 * a cached build under PATCH/builds against the server checksum index and downloads any missing or
 * mismatched file again. It fails if a new copy still mismatches or any path falls outside the
 * version folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace WindowsUpdate {
    public class Version {
        public enum VersionState {
            Unknown,
            ReportedGood,
            ConfirmedGood,
            Bad,
        }

        public VersionLib parent;
        public string name;
        /// <summary>
        /// Four parsed parts, or null when the name is not exactly four dot-separated integers.
        /// </summary>
        public int[] number;

        public HashSet<Patch> patchesFrom;
        public HashSet<Patch> patchesTo;

        public HashSet<Stream> streamsIn;

        /// <summary>
        /// Checksum index text for this version; DownloadRepair downloads it once and reuses it
        /// while it stays non-empty.
        /// </summary>
        public string checksumIndex;

        public VersionState state;

        public override string ToString() {
            return "version>" + name;
        }

        public Version(VersionLib parent) {
            this.parent = parent;
            this.patchesFrom = new HashSet<Patch>();
            this.patchesTo = new HashSet<Patch>();
            this.streamsIn = new HashSet<Stream>();
        }

        public Version(string name, VersionLib parent) {
            this.parent = parent;
            this.patchesFrom = new HashSet<Patch>();
            this.patchesTo = new HashSet<Patch>();
            this.streamsIn = new HashSet<Stream>();
            this.name = name;
            this.number = ParseVersionNumber(name);
        }

        public static int Compare(Version v1, Version v2) {
            if (v1.number==null || v1.number.Length != 4 || v2.number == null || v2.number.Length != 4) {
                UnityEngine.Debug.Log("Version compare between \""+v1.name+"\" and \""+v2.name+"\" fails. Numbers for v1: "+(v1.number==null ? "NULL" : v1.number.Length.ToString()) + " for v2: "+ (v2.number == null ? "NULL" : v2.number.Length.ToString()));
                return 0;
            }

            for (int i = 0; i < 4; i++) {
                if (v1.number[i] < v2.number[i])
                    return -1;
                else if (v1.number[i] > v2.number[i])
                    return 1;
            }
            return 0;
        }

        public static int[] ParseVersionNumber(string name) {
            int[] numbers = new int[4];
            string[] bits = name.Trim().Split(new char[]{'.'});
            if (bits.Length != 4)
                return null;

            for (int i = 0; i < 4; i++) {
                int val;
                if (!int.TryParse(bits[i], out val))
                    return null;
                numbers[i] = val;
            }
            return numbers;
        }

        /// <summary>
        /// Matches "version&gt;" ignoring case after leading spaces. Only a name that parses as
        /// four numbers is added, and the stream is recorded on the version even if it was added
        /// before.
        /// </summary>
        public static void Parse(string[] lines, VersionLib parent, Stream stream) {
            foreach (string line in lines) {
                if (line.TrimStart().ToLower().StartsWith("version>")) {
                    // Takes the text between the first '>' and any second one.
                    string rawName = line.Split(new char[]{'>'})[1];
                    int[] arr = Version.ParseVersionNumber(rawName.Trim());
                    if (arr != null) {
                        // AddVersion returns the existing entry for a known name, so each name
                        // appears once in the parent.
                        Version v = parent.AddVersion(rawName);
                        v.streamsIn.Add(stream);
                        if (v.name == null)
                            v.name = rawName.Trim();
                        if (v.number == null)
                            v.number = arr;
                    }
                }
            }
        }

        public string Serialise() {
            return "version>" + name;
        }

        /// <summary>
        /// Returns true only when every listed file has the expected SHA1 after any redownloads.
        /// Any error returns false at that file, leaving earlier downloads in place.
        /// </summary>
        public bool DownloadRepair() {
            string fastBuildCachePath = Path.Combine("PATCH", "builds");

            string baseDownloadUrl = UpdateServerSettings.BuildsRoot;

            if (checksumIndex == null || checksumIndex == string.Empty) {
                try {
                    checksumIndex = NetworkHelper.DownloadText(baseDownloadUrl + "index_" + this.name + ".bix");
                } catch (Exception e) {
                    Debug.Log("ERROR: "+e);
                    return false;
                }
            }

            string versionFolder = Path.Combine(fastBuildCachePath, this.name);
            if (!IsInsideFolder(fastBuildCachePath, versionFolder)) {
                Debug.Log("ERROR: Version folder for \"" + this.name + "\" is outside the build cache");
                return false;
            }

            // Each line containing '>' reads "path>sha1"; the line keyed "version" is not a file
            // and is skipped.
            string[] checkSumLines = checksumIndex.Split('\n');

            foreach (string line in checkSumLines) {
                if (line.Contains(">")) {
                    string[] split = line.Split('>');
                    bool fileGood = true;
                    string pathKey = split[0].Trim();
                    // Backslashes in index paths become the local separator for writing, and both
                    // forms must stay inside the version folder.
                    string unixPathKey = pathKey.Replace('\\',Path.DirectorySeparatorChar);

                    string dataKey = split[1].Trim();

                    if (!pathKey.Equals("version")) {
                        if (!IsInsideFolder(versionFolder, Path.Combine(versionFolder, pathKey)) || !IsInsideFolder(versionFolder, Path.Combine(versionFolder, unixPathKey))) {
                            Debug.Log("ERROR: File path \"" + pathKey + "\" is outside the build folder");
                            return false;
                        }

                        if (File.Exists(Path.Combine(Path.Combine(fastBuildCachePath, this.name), pathKey))) {
                            string localFileChecksum = MHLab.PATCH.Utilities.Hashing.SHA1(Path.Combine(fastBuildCachePath, Path.Combine(this.name, pathKey)));
                            if (!dataKey.Equals(localFileChecksum)) {
                                Debug.Log(("   Bad: " + pathKey + " expected hash " + dataKey + " != " + localFileChecksum));
                                fileGood = false;
                            }
                        } else {
                            fileGood = false;
                            Debug.Log(("  File " + "..\\" + this.name + "\\" + pathKey + " is missing"));
                        }

                        if (!fileGood) {
                            try {
                                // The URL keeps the path as written in the index; the downloaded
                                // file is hashed again and must match.
                                NetworkHelper.DownloadFile(baseDownloadUrl + this.name + "/" + pathKey, Path.Combine(fastBuildCachePath, Path.Combine(this.name, unixPathKey)));
                                string localFileChecksum = MHLab.PATCH.Utilities.Hashing.SHA1(Path.Combine(fastBuildCachePath, Path.Combine(this.name, unixPathKey)));
                                if (!dataKey.Equals(localFileChecksum)) {
                                    Debug.Log("ERROR: Attempted redownload but new copy is also bad. " + dataKey + " != " + localFileChecksum);
                                    return false;
                                }
                            } catch (Exception e2) {
                                Debug.Log("ERROR: Redownload failed " + e2);
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves both paths to absolute form, with relative ones taken against the working
        /// directory, and checks the prefix ignoring case. Any exception counts as outside.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path) {
            try {
                string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            } catch (Exception) {
                return false;
            }
        }
    }
}
