/*
 * Turns server reply dictionaries into two plain records: design placements on a planet and a
 * summary of a planet. PlanetDesignInfo.TryParseObjectDatas is static and builds a fresh
 * dictionary of designs keyed by planetDesignUID from a "designs" array. It drops any entry that
 * fails to parse. PlanetSummaryInfo.TryParseObjectDatas instead updates an existing instance in
 * place and overwrites only the fields whose keys are present. Transform text is handed to
 * PlanetCollabSocialReplyHelper.TryParseTransform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CyneRa.PlanetCollabScene;
using Newtonsoft.Json;

namespace CyneRa.Common.DataModels
{
    [Serializable]
    public class PlanetDesignInfo
    {
        /// <summary>
        /// The key of the dictionary the parser returns, so two designs with the same value cannot
        /// both be kept.
        /// </summary>
        public string planetDesignUID;
        [System.Obsolete("Only server API needs to use this value, for local scene, try to use planetDesignUID")]
        public string planetDesignId;
        public string designId;
        public UnityEngine.Vector3 Position;
        public Quaternion rotation;
        public Vector3 scale;
        public DateTime createdAt;
        public DateTime lastUpdatedAt;
        /// <summary>
        /// Maps a reaction index to its count. The parser seeds indexes 0 to 5 with zero and
        /// overwrites them from the reply.
        /// </summary>
        public Dictionary<int, int> emoteReactions = new Dictionary<int, int>();
        public DateTime lastReactionChanged;
        public string createdByUserID;
        public string lastUpdatedByUserID;

        /// <summary>
        /// Returns false only when the "designs" key is absent. An empty array, or a value of
        /// another type, gives true with an empty result. Entries that throw while parsing are
        /// logged and skipped, so true does not mean every design was read.
        /// </summary>
        public static bool TryParseObjectDatas(in Dictionary<string, object> serverDatas, out Dictionary<string, PlanetDesignInfo> parsedPlanetDesignDict)
        {
            parsedPlanetDesignDict = new Dictionary<string, PlanetDesignInfo>();

            if (!serverDatas.TryGetValue("designs", out object subObject))
            {
                return false;
            }

            // The value must be exactly a Dictionary<string, object>[]. A list or other collection
            // is treated as an empty array.
            if (subObject is not Dictionary<string, object>[] designDatasArray || designDatasArray.Length == 0)
            {
                return true;
            }

            foreach (Dictionary<string, object> designData in designDatasArray)
            {
                if (designData == null)
                {
                    continue;
                }

                try
                {
                    // The indexers throw KeyNotFoundException when planet_design_uid, id,
                    // design_uid, user_id, created_at or updated_at is missing. The catch below
                    // then drops the whole entry. Both user fields start from user_id until
                    // updated_by overrides the last updater.
                    PlanetDesignInfo parsedDesign = new PlanetDesignInfo
                    {
                        planetDesignUID = designData["planet_design_uid"].ToString(),
                        planetDesignId = designData["id"].ToString(),
                        designId = designData["design_uid"].ToString(),
                        emoteReactions = new Dictionary<int, int>
                        {
                            {0, 0 },
                            {1, 0 },
                            {2, 0 },
                            {3, 0 },
                            {4, 0 },
                            {5, 0 },
                        },
                        createdByUserID = designData["user_id"].ToString(),
                        lastUpdatedByUserID = designData["user_id"].ToString(),
                        createdAt = DateTime.Parse(designData["created_at"].ToString()),
                        lastUpdatedAt = DateTime.Parse(designData["updated_at"].ToString())
                    };

                    // Only a non-empty string replaces the last updater. A null or non-string
                    // value keeps user_id.
                    if (designData.TryGetValue("updated_by", out object orgUpdatedBy))
                    {
                        if (orgUpdatedBy is string updatedBy && !string.IsNullOrEmpty(updatedBy))
                        {
                            parsedDesign.lastUpdatedByUserID = updatedBy;
                        }
                    }
                    
                    if (designData.TryGetValue("reactions_changed", out object orgReactionsChanged))
                    {
                        if (orgReactionsChanged is string reactionsChanged && !string.IsNullOrEmpty(reactionsChanged))
                        {
                            // Unlike the transform below, a malformed date here throws and drops
                            // the entry.
                            parsedDesign.lastReactionChanged = DateTime.Parse(reactionsChanged);
                        }
                    }
                    
                    if (designData.TryGetValue("transform", out object orgTransform))
                    {
                        // If the transform cannot be parsed, only an error is logged and the
                        // design is still added.
                        if (!PlanetCollabSocialReplyHelper.TryParseTransform(orgTransform.ToString(), out parsedDesign.Position,
                                out parsedDesign.rotation, out parsedDesign.scale))
                        {
                            Debug.LogError($"[PlanetDesignInfo]: failed to parse transform data...");
                        }
                    }

                    if (designData.TryGetValue("reactions", out object orgReactionList))
                    {
                        if (orgReactionList is Dictionary<string, object> reactionData)
                        {
                            foreach (KeyValuePair<string,object> kvPair in reactionData)
                            {
                                // Reaction keys arrive as numeric text. For example, {"2": 7} sets
                                // index 2 to 7. A key such as "9" adds a new index outside the
                                // seeded range, and a non-numeric key is skipped.
                                if (!int.TryParse(kvPair.Key, out int index))
                                {
                                    continue;
                                }
                                // Convert.ToInt32 throws on a value it cannot convert, which drops
                                // the whole design, not just that reaction.
                                parsedDesign.emoteReactions[index] = Convert.ToInt32(kvPair.Value);
                            }
                        }
                    }
                    
                    // Add throws on a duplicate planetDesignUID. The catch logs it, so the first
                    // design with that UID is kept and later ones are dropped.
                    parsedPlanetDesignDict.Add(parsedDesign.planetDesignUID, parsedDesign);
                }
                catch (Exception ex)
                {
                    Debug.LogError("[PlanetDesignInfo]: failed to parse PlanetDesignInfo | " + ex.Message + " |");
                }
            }

            return true;
        }
    }

    [Serializable]
    public class PlanetSummaryInfo
    {
        public int id;
        public string planetCode;
        public string displayName;
        public string classType;
        public int parentClassId;
        public string parentChallengeCourseId;
        public string planetEnvironmentId;
        public string planetEnvironmentName;
        public string planetEnvironmentURL;
        public string planetLobbyServerAddress;
        /// <summary>
        /// Parsed as ushort, so a port outside 0 to 65535 (for example "70000") fails and leaves
        /// the previous port.
        /// </summary>
        public ushort planetLobbyServerPort;

        /// <summary>
        /// Each field is set only when its key is present and, for numbers, parses. Absent keys
        /// keep whatever the instance held before. It returns false only when an exception is
        /// thrown, and fields assigned before that point keep their new values.
        /// </summary>
        public bool TryParseObjectDatas(in Dictionary<string, object> serverDatas)
        {
            try
            {
                // A null "id" value throws here, and so does a null "code" value below, because
                // ToString is called without a null check, unlike the later keys.
                if (serverDatas.TryGetValue("id", out object orgId) && int.TryParse(orgId.ToString(), out int parsedId))
                {
                    id = parsedId;
                }

                if (serverDatas.TryGetValue("code", out object orgPlanetCode))
                {
                    planetCode = orgPlanetCode.ToString();
                }

                if (serverDatas.TryGetValue("display_name", out object orgDisplayName) && orgDisplayName != null)
                {
                    displayName = orgDisplayName.ToString();
                }

                if (serverDatas.TryGetValue("class_type", out object orgClassType) && orgClassType != null)
                {
                    classType = orgClassType.ToString();
                }

                // The parent class is read from "class_id", and an unparseable value leaves it
                // unchanged.
                if (serverDatas.TryGetValue("class_id", out object orgParentClassId) && orgParentClassId != null &&  int.TryParse(orgParentClassId.ToString(), out int parsedParentClassId))
                {
                    parentClassId = parsedParentClassId;
                }

                if (serverDatas.TryGetValue("planet_environment_id", out object orgPlanetEnvironmentId) && orgPlanetEnvironmentId != null)
                {
                    planetEnvironmentId = orgPlanetEnvironmentId.ToString();
                }

                if (serverDatas.TryGetValue("environment", out object orgPlanetEnvironmentName) && orgPlanetEnvironmentName != null)
                {
                    planetEnvironmentName = orgPlanetEnvironmentName.ToString();
                }

                if (serverDatas.TryGetValue("environment_url", out object orgPlanetEnvironmentURL) && orgPlanetEnvironmentURL != null)
                {
                    planetEnvironmentURL = orgPlanetEnvironmentURL.ToString();
                }

                if (serverDatas.TryGetValue("multiplayer_address", out object orgPlanetLobbyServerAddress) && orgPlanetLobbyServerAddress != null)
                {
                    planetLobbyServerAddress = orgPlanetLobbyServerAddress.ToString();
                }

                if (serverDatas.TryGetValue("multiplayer_port", out object orgPlanetLobbyServerPort) && orgPlanetLobbyServerPort != null &&  ushort.TryParse(orgPlanetLobbyServerPort.ToString(), out ushort parsedLobbyServerPort))
                {
                    planetLobbyServerPort = parsedLobbyServerPort;
                }

                return true;
            }
            catch (Exception ex)
            {
                Debug.LogError("[PlanetSummaryInfo]: failed to parse PlanetSummaryInfo | " + ex.Message + " |");
                return false;
            }
        }
    }
}
