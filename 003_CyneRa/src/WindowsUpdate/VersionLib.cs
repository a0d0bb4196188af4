/*
 * Holds the update catalogue: the streams read from the server, the versions kept newest first and
 * the patch list. GetServerVersions rebuilds the streams from the server index and lets each one
 * read and parse its info file. AddVersion, which Version.Parse calls, keeps one entry per name
 * and inserts in order. Lookups compare names, so separately created objects with the same name
 * are treated alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneRa.Legacy.PatchUpdater;
using UnityEngine;

namespace WindowsUpdate {
    public class VersionLib {
        public List<Version> versions = new List<Version>();
        public List<Patch> patches = new List<Patch>();
        public List<Stream> streams = new List<Stream>();

        public Stream defaultStream;

        public Stream selectedStream;

        /// <summary>
        /// Rebuilds every list from the server index, where each line is "streamName&gt;infoFile".
        /// The first stream found becomes the default and selected one unless one is already set. A
        /// failed index download (offline) gives false.
        /// </summary>
        public bool GetServerVersions() {
            streams.Clear();
            versions.Clear();
            patches.Clear();

            string versionIndexUrl = UpdateServerSettings.IndexRoot + "index";
            string versionsIndexChecksum;
            try {
                versionsIndexChecksum = NetworkHelper.DownloadText(versionIndexUrl);
            } catch (Exception) {
                return false;
            }

            string[] lines = versionsIndexChecksum.Split(new char[]{'\n'});

            foreach (string line in lines) {
                if (line.Contains('>')) {
                    string[] bits = line.Split('>');
                    // Lines with an empty stream name are skipped. A stream without an info file
                    // name is still listed, but nothing is read for it.
                    if (!string.IsNullOrWhiteSpace(bits[0])) {
                        Stream stream = new Stream(bits[0].Trim(),this);
                        streams.Add(stream);
                        if (defaultStream == null)
                            defaultStream = stream;
                        if (selectedStream == null)
                            selectedStream = stream;
                        if (bits.Length >= 2 && !string.IsNullOrWhiteSpace(bits[1])) {
                            stream.ReadFromServer(UpdateServerSettings.IndexRoot + "version_info/"+bits[1].Trim());
                            stream.Parse();
                        }
                    }
                }
            }

            // A stored stream name, matched ignoring case, overrides the first-stream default;
            // with several matches the last one wins.
            string lastStream = Updater.selectedStreamName;
            if (!string.IsNullOrEmpty(lastStream))
                foreach (Stream s in streams)
                    if (s.name.ToUpper() == lastStream.ToUpper())
                        selectedStream = s;

            return true;
        }

        public void SetSelectedStream (Stream s) {

        }

        /// <summary>
        /// Returns the existing version for a known name, and a blank name gives null. New versions
        /// go before the first entry that is not newer, so the list stays newest first.
        /// </summary>
        public Version AddVersion(string versionString) {
            if (GetVersion(versionString) != null)
                return GetVersion(versionString);

            if (versionString.Trim().Length == 0)
                return null;

            Version v = null;

            foreach (Version check in versions)
                if (check.name.Trim() == versionString.Trim())
                    v = check;

            if (v == null) {
                v = new Version(versionString.Trim(), this);

                int i = 0;
                for (i = 0; i < versions.Count; i++)
                    if (Version.Compare(versions[i],v) <= 0)
                        break;

                versions.Insert(i,v);
            }

            return v;
        }

        /// <summary>
        /// Trims the query but not the stored names; names made by AddVersion are already trimmed.
        /// </summary>
        public Version GetVersion (string name) {
            name = name.Trim();
            foreach (Version v in versions)
                if (v.name == name)
                    return v;

            return null;
        }

        /// <summary>
        /// Direction counts: p.v1 must match v1 and p.v2 must match v2, each by reference or by
        /// name.
        /// </summary>
        public Patch GetPatch (Version v1, Version v2) {
            foreach (Patch p in patches)
                if ((p.v1 ==v1 || p.v1.name == v1.name) && (p.v2 == v2 || p.v2.name == v2.name))
                    return p;
            return null;
        }

        /// <summary>
        /// Matches exact names, case included, unlike the stream lookup in GetServerVersions.
        /// </summary>
        public Stream AddStream (string name) {
            foreach (Stream s in streams)
                if (s.name == name)
                    return s;

            Stream stream = new Stream(name,this);
            streams.Add(stream);
            return stream;
        }
    }
}
