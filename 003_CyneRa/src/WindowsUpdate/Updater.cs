/*
 * Downloads text and files through WebClient and models update streams as text index files whose
 * lines name versions, patches between two versions and a launcher hash, with fields separated by
 * '>'. Stream.Parse feeds the index lines to Version.Parse and then Patch.Parse, which attach
 * shared Version and Patch objects to the parent VersionLib and record which streams contain each
 * one. AddVersion extends a stream's index in place, while Serialise rebuilds the whole index from
 * the library's versions and patches that belong to the stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Net.Security;
using System.Text;
using UnityEngine;

namespace WindowsUpdate
{
    public class NetworkHelper
    {
        /// <summary>
        /// The response bytes are decoded as UTF-8; a failure is logged and rethrown, so callers
        /// must catch it.
        /// </summary>
        public static string DownloadText(string url)
        {
            try
            {
                using (var wC = new WebClient())
                {
                    byte[] data = wC.DownloadData(url);
                    return Encoding.UTF8.GetString(data);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
                throw;
            }
        }

        public static void DownloadFile(string url, string localPath)
        {
            // The parent directory is created first and outside the try, so an error there is
            // thrown without being logged.
            Directory.CreateDirectory(Path.GetDirectoryName(localPath));

            try
            {
                using (WebClient wC = new WebClient())
                {
                    wC.DownloadFile(url, localPath);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
                throw;
            }
        }
    }

    public class Patch
    {
        public VersionLib parent;
        /// <summary>
        /// Streams whose index lists this patch; one patch can belong to several streams.
        /// </summary>
        public HashSet<Stream> streamsIn;
        public Version v1;
        public Version v2;
        public string hash;

        public Patch(Version v1, Version v2, string hash, VersionLib parent)
        {
            this.v1 = v1;
            this.v2 = v2;
            this.hash = hash;
            streamsIn = new HashSet<Stream>();
            this.parent = parent;
        }

        public override string ToString()
        {
            // Same line format that Parse reads and Serialise writes, for example
            // "update>1.0>1.1>abc>ZIP".
            return $"update>{v1.name}>{v2.name}>{hash}>ZIP";
        }

        public static void Parse(string[] lines, VersionLib parent, Stream stream)
        {
            foreach (var _line in lines)
            {
                // Leading whitespace and prefix case are ignored, so "  UPDATE>1.0>1.1>abc>ZIP" is
                // accepted; lines without exactly five '>'-separated fields are skipped, and the
                // last field is not checked.
                var line = _line.TrimStart();
                if (line.ToLower().StartsWith("update>") && line.Contains(">"))
                {
                    var tokens = line.Split('>');
                    if (tokens.Length == 5)
                    {
                        // Both versions must already be in the library, which is why Stream.Parse
                        // parses versions first.
                        Version v1 = parent.GetVersion(tokens[1]);
                        Version v2 = parent.GetVersion(tokens[2]);
                        var hash = tokens[3];
                        if (v1 == null)
                        {
                            UnityEngine.Debug.Log($"WARNING: Patch for nonexistant version \"{tokens[1]}\"");
                        }
                        else if (v2 == null)
                        {
                            UnityEngine.Debug.Log($"WARNING: Patch for nonexistant version \"{tokens[2]}\"");
                        }
                        else
                        {
                            // A patch already known for the same pair is reused, keeping its first
                            // hash, and only gains this stream.
                            var p = parent.GetPatch(v1, v2);
                            if (p == null)
                            {
                                p = new Patch(v1, v2, hash, parent);
                            }
                            p.streamsIn.Add(stream);
                            parent.patches.Add(p);
                            v1.patchesFrom.Add(p);
                            v2.patchesTo.Add(p);
                        }
                    }
                }
            }
        }

        public string Serialise()
        {
            return $"update>{v1.name}>{v2.name}>{hash}>ZIP";
        }
    }

    public class Stream
    {
        public VersionLib parent;
        public string name;
        public string serverUrl;
        public string serverPath;
        public string indexFile;
        /// <summary>
        /// Filled from the last "launcher&gt;" line of the index during Parse.
        /// </summary>
        public string currentCLauncherHash;

        public Stream(string name, VersionLib parent)
        {
            this.parent = parent;
            this.name = name;
        }

        /// <summary>
        /// Appends the version's line to this stream's index once, then appends each library patch
        /// whose other end is already in the stream; always returns true. Example: with 1.0 in the
        /// stream, adding 1.1 also appends the 1.0&gt;1.1 patch line.
        /// </summary>
        public bool AddVersion(Version v)
        {
            if (!v.streamsIn.Contains(this))
            {
                v.streamsIn.Add(this);
                indexFile += "\n" + v.ToString();
            }

            foreach (Patch patch in parent.patches)
            {
                if ((patch.v2 == v && patch.v1.streamsIn.Contains(this)) || (patch.v1 == v && patch.v2.streamsIn.Contains(this)))
                {
                    if (!patch.streamsIn.Contains(this))
                    {
                        patch.streamsIn.Add(this);
                        indexFile += "\n" + patch.ToString();
                    }
                }
            }

            UnityEngine.Debug.Log("index is now " + indexFile);
            return true;
        }

        private string getPath(string url)
        {
            Uri uri = new Uri(url);
            return "/var/www/cynera/shared/" + uri.AbsolutePath;
        }

        public bool ReadFromServer(string url = null)
        {
            // With no argument the stored serverUrl is reused; an invalid url throws from new Uri
            // before the try is reached.
            if (url != null)
            {
                serverUrl = url;
                serverPath = getPath(url);
            }

            if (String.IsNullOrWhiteSpace(serverUrl))
            {
                return false;
            }

            // Download failures are already logged by NetworkHelper and become a false result
            // here.
            try
            {
                indexFile = NetworkHelper.DownloadText(serverUrl);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces the whole index with version lines first, then patch lines; a launcher line
        /// read by Parse is not written back.
        /// </summary>
        public bool Serialise()
        {
            List<string> lines = new List<string>();
            foreach (Version v in parent.versions)
            {
                if (v.streamsIn.Contains(this))
                {
                    lines.Add(v.Serialise());
                }
            }

            foreach (Patch p in parent.patches)
            {
                if (p.streamsIn.Contains(this))
                {
                    lines.Add(p.Serialise());
                }
            }

            indexFile = String.Join("\n", lines);
            UnityEngine.Debug.Log(indexFile);
            return true;
        }

        public bool Parse()
        {
            var lines = indexFile.Split('\n');
            Version.Parse(lines, parent, this);
            Patch.Parse(lines, parent, this);
            foreach (var line in lines)
            {
                if (line.TrimStart().ToLower().StartsWith("launcher>"))
                {
                    // Splits at the first '>' only, so "launcher> a>b" yields "a>b".
                    currentCLauncherHash = line.Split(new char[] { '>' }, 2)[1].Trim();
                }
            }

            return true;
        }
    }

    internal class Updater_old
    {
    }
}
