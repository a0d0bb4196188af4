/*
 * Holds the collaboration settings for a planet and refreshes them from a server reply made of
 * string-keyed dictionaries. Each field starts at a built-in default. TryParseObjectDatas first
 * needs a "settings" dictionary and a "settings_changed_at" timestamp newer than the one already
 * held. It then copies in each setting whose key is present and readable, and leaves every other
 * field as it was. The private TryGet helpers convert each type: integers and enums come from
 * integer text, booleans from 0 or 1, floats and vectors from invariant-culture numbers, and
 * strings from ToString. Each setting is looked up under its own field name, so field names and
 * server keys must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;
using DataModel;

namespace CyneRa.Common.DataModels
{
    [Serializable]
    public class PlanetCollabConfigSettings
    {
        /// <summary>
        /// Header only groups the fields that follow under a caption in the Unity Inspector. It
        /// does not change parsing or the data.
        /// </summary>
        [Header("General")]
        public DateTime System_LastUpdateTime;
        /// <summary>
        /// Kept as text. Only IsVersionHigher compares it as a version, and that needs a form such
        /// as "5.2.0" that Version can parse.
        /// </summary>
        public string System_MinimumAppVersion = "5.2.0";
        [Header("Player Communication")]
        public bool PlayerComm_AllowCharAnim = true;
        public bool PlayerComm_AllowEmoteDialog = true;
        public bool PlayerComm_AllowPing = true;
        [Header("Player Control")]
        public bool PlayerControl_EnableAdminSetting = false;
        public bool PlayerControl_CanFly = false;
        /// <summary>
        /// The three gravity components default to (0, -9.81, 0). The server may replace each one
        /// separately, so a reply can change only y, for example.
        /// </summary>
        public float PlayerControl_Gravity_x = 0f;
        public float PlayerControl_Gravity_y = -9.81f;
        public float PlayerControl_Gravity_z = 0f;
        public float PlayerControl_GravityScale = 5f;
        /// <summary>
        /// Read with TryGetIntValue, so the server must send a whole number. A value such as "1.5"
        /// fails to parse and leaves 1 in place.
        /// </summary>
        public int PlayerControl_JumpMaxCount = 1;
        public float PlayerControl_JumpImpulse = 30f;
        public float PlayerControl_MaxWalkSpeed = 10f;
        public float PlayerControl_PlayerMass = 1f;
        public bool PlayerControl_EnablePhysicsInteraction = false;
        public bool PlayerControl_ConstrainExploreArea = false;
        /// <summary>
        /// The X, Z, highest and lowest bounds are four separate floats. Nothing here checks that
        /// highest stays above lowest (defaults 250 and -20).
        /// </summary>
        public float PlayerControl_ConstrainExploreAreaX = 250f;
        public float PlayerControl_ConstrainExploreAreaZ = 250f;
        public float PlayerControl_ConstrainExploreAreaHighest = 250f;
        public float PlayerControl_ConstrainExploreAreaLowest = -20f;
        /// <summary>
        /// Defaults to (0, 10, 0). The server sends it as one underscore-separated string, for
        /// example "0_10_0", which TryGetVec3Value parses.
        /// </summary>
        public SerializableVector3 PlayerControl_ResetPosition = new SerializableVector3(0, 10, 0);
        [Header("Player Outfit")]
        public bool PlayerOutfit_AllowRandomizeOutfit = true;
        public bool PlayerOutfit_EnableCustomOutfit = true;
        public bool PlayerOutfit_EnableLegacyHead = true;
        public bool PlayerOutfit_EnableLegacyBack = true;
        public bool PlayerOutfit_EnableLegacyRightHand = true;
        public bool PlayerOutfit_EnableLegacyLeftHand = true;
        public bool PlayerOutfit_EnableLegacyHair = true;
        public bool PlayerOutfit_EnableLegacyEye = true;
        public bool PlayerOutfit_EnableLegacyNose = true;
        public bool PlayerOutfit_EnableLegacyMouth = true;
        public bool PlayerOutfit_EnableLegacyEar = true;
        public bool PlayerOutfit_EnableLegacyBeard = true;
        public bool PlayerOutfit_EnableLegacyBase = true;
        [Header("Design Settings")]
        public PlanetDesignAddStrategy DesignSetting_AddingStrategy;
        public PlanetDesignModifyStrategy DesignSetting_ModifyingStrategy;
        public PlanetDesignDeleteStrategy DesignSetting_DeleteStrategy;
        public PlanetDesignCommentStrategy DesignSetting_CommentStrategy;
        /// <summary>
        /// Unlike the other strategy fields, this one has an explicit default instead of the
        /// zero-valued member.
        /// </summary>
        public PlanetDesignComplexityStrategy DesignSetting_ComplexityStrategy = PlanetDesignComplexityStrategy.BelowThresholdOnly;
        /// <summary>
        /// Read as an integer. A decimal value from the server fails to parse and leaves the
        /// current threshold.
        /// </summary>
        public int DesignSetting_MaxComplexityThreshold = 5000;
        public float DesignSetting_DesignNormalizeScale = 5f;
        public float DesignSetting_DesignMinScale = 0.05f;
        public float DesignSetting_DesignMaxScale = 10f;
        public float DesignSetting_DesignFocusDistance = 5f;
        public bool DesignSetting_ReactionDisabled;

        /// <summary>
        /// Returns true only when a newer reply was applied. A missing or malformed header, an
        /// older or equal timestamp, and a thrown exception all return false, so a false result
        /// does not tell callers which case happened. Each later field update is independent: a
        /// missing or unreadable key skips only that field.
        /// </summary>
        public bool TryParseObjectDatas(in Dictionary<string, object> serverDatas)
        {
            try
            {
                // The "settings" value must already be a Dictionary<string, object>. Any other
                // type, such as a raw JSON object, is treated like a missing key.
                if (!serverDatas.TryGetValue("settings", out object orgSettingsDict) || !(orgSettingsDict is Dictionary<string, object> settingsDict))
                {
                    Debug.LogError("[PlanetCollabConfigSettings]: failed to find settings from inputs...");
                    return false;
                }

                // The timestamp sits beside "settings" in the outer dictionary, not inside it.
                if (!serverDatas.TryGetValue("settings_changed_at", out object lastUpdateDateTime))
                {
                    Debug.LogError("[PlanetCollabConfigSettings]: failed to find last update time...");
                    return false;
                }

                // DateTime.TryParse here uses the current culture, so the accepted date text can
                // vary with the device locale.
                if (!DateTime.TryParse(lastUpdateDateTime.ToString(), out DateTime dtTime))
                {
                    Debug.LogError("[PlanetCollabConfigSettings]: failed to parse last update time...");
                    return false;
                }

                // An equal timestamp is also rejected. For example, a held time of 10:00 and an
                // incoming 10:00 skips the reply, so resending the same reply applies nothing
                // twice.
                if (System_LastUpdateTime >= dtTime)
                {
                    Debug.Log("[<color=blue>PlanetCollabConfigSettings</color>]: not latest settings, skipped...");
                    return false;
                }

                // The new timestamp is stored before any field is read. If a later step throws,
                // the catch below still leaves this timestamp and any fields already assigned with
                // their new values.
                System_LastUpdateTime = dtTime;

                // Because keys come from nameof, renaming a field silently changes which server
                // key it reads from.
                if (TryGetString(settingsDict, nameof(System_MinimumAppVersion), out string minimumAppVersionValue))
                {
                    System_MinimumAppVersion = minimumAppVersionValue;
                }

                // This test-then-assign pattern repeats for every setting. Only a successful parse
                // overwrites the field, so an absent key keeps the current value and never resets
                // it to the default.
                if (TryGetBoolValue(settingsDict, nameof(PlayerComm_AllowCharAnim), out bool playerCommAllowCharAnimValue))
                {
                    PlayerComm_AllowCharAnim = playerCommAllowCharAnimValue;
                }

                if (TryGetBoolValue(settingsDict, nameof(PlayerComm_AllowEmoteDialog), out bool playerCommAllowEmoteDialogValue))
                {
                    PlayerComm_AllowEmoteDialog = playerCommAllowEmoteDialogValue;
                }

                if (TryGetBoolValue(settingsDict, nameof(PlayerComm_AllowPing), out bool playerCommAllowPingValue))
                {
                    PlayerComm_AllowPing = playerCommAllowPingValue;
                }

                if (TryGetBoolValue(settingsDict, nameof(PlayerControl_EnableAdminSetting), out bool playerControlEnableAdminSettingValue))
                {
                    PlayerControl_EnableAdminSetting = playerControlEnableAdminSettingValue;
                }

                if (TryGetBoolValue(settingsDict, nameof(PlayerControl_CanFly), out bool playerControlCanFlyValue))
                {
                    PlayerControl_CanFly = playerControlCanFlyValue;
                }

                if (TryGetFloatValue(settingsDict, nameof(PlayerControl_Gravity_x), out float playerControlGravityXValue))
                {
                    PlayerControl_Gravity_x = playerControlGravityXValue;
                }

                if (TryGetFloatValue(settingsDict, nameof(PlayerControl_Gravity_y), out float playerControlGravityYValue))
                {
                    PlayerControl_Gravity_y = playerControlGravityYValue;
                }

                if (TryGetFloatValue(settingsDict, nameof(PlayerControl_Gravity_z), out float playerControlGravityZValue))
                {
                    PlayerControl_Gravity_z = playerControlGravityZValue;
                }

                if (TryGetFloatValue(settingsDict, nameof(PlayerControl_GravityScale), out float playerControlGravityScaleValue))
                {
                    PlayerControl_GravityScale = playerControlGravityScaleValue;
                }

                if (TryGetIntValue(settingsDict, nameof(PlayerControl_JumpMaxCount), out int playerControlJumpMaxCountValue))
                {
                    PlayerControl_JumpMaxCount = playerControlJumpMaxCountValue;
                }

                if (TryGetFloatValue(settingsDict, nameof(PlayerControl_JumpImpulse), out float playerControlJumpImpulseValue))
                {
                    PlayerControl_JumpImpulse = playerControlJumpImpulseValue;
                }

                if (TryGetFloatValue(settingsDict, nameof(PlayerControl_MaxWalkSpeed), out float playerControlMaxWalkSpeedValue))
                {
                    PlayerControl_MaxWalkSpeed = playerControlMaxWalkSpeedValue;
                }

                if (TryGetFloatValue(settingsDict, nameof(PlayerControl_PlayerMass), out float playerControlPlayerMassValue))
                {
                    PlayerControl_PlayerMass = playerControlPlayerMassValue;
                }

                if (TryGetBoolValue(settingsDict, nameof(PlayerControl_EnablePhysicsInteraction), out bool playerControlEnablePhysicsInteractionValue))
                {
                    PlayerControl_EnablePhysicsInteraction = playerControlEnablePhysicsInteractionValue;
                }

                if (TryGetBoolValue(settingsDict, nameof(PlayerControl_ConstrainExploreArea), out bool playerControlConstrainExploreAreaValue))
                {
                    PlayerControl_ConstrainExploreArea = playerControlConstrainExploreAreaValue;
                }

                if (TryGetFloatValue(settingsDict, nameof(PlayerControl_ConstrainExploreAreaX), out float playerControlConstrainExploreAreaXValue))
                {
                    PlayerControl_ConstrainExploreAreaX = playerControlConstrainExploreAreaXValue;
                }

                if (TryGetFloatValue(settingsDict, nameof(PlayerControl_ConstrainExploreAreaZ), out float playerControlConstrainExploreAreaZValue))
                {
                    PlayerControl_ConstrainExploreAreaZ = playerControlConstrainExploreAreaZValue;
                }

                if (TryGetFloatValue(settingsDict, nameof(PlayerControl_ConstrainExploreAreaHighest), out float playerControlConstrainExploreAreaHighestValue))
                {
                    PlayerControl_ConstrainExploreAreaHighest = playerControlConstrainExploreAreaHighestValue;
                }

                if (TryGetFloatValue(settingsDict, nameof(PlayerControl_ConstrainExploreAreaLowest), out float playerControlConstrainExploreAreaLowestValue))
                {
                    PlayerControl_ConstrainExploreAreaLowest = playerControlConstrainExploreAreaLowestValue;
                }

                // TryGetVec3Value yields a Vector3, which is converted back to the serializable
                // form the field stores.
                if (TryGetVec3Value(settingsDict, nameof(PlayerControl_ResetPosition), out Vector3 playerControlResetPositionValue))
                {
                    PlayerControl_ResetPosition = playerControlResetPositionValue.ToSerializeVec3();
                }

                if (TryGetBoolValue(settingsDict, nameof(PlayerOutfit_AllowRandomizeOutfit), out bool playerOutfitAllowRandomizeOutfitValue))
                {
                    PlayerOutfit_AllowRandomizeOutfit = playerOutfitAllowRandomizeOutfitValue;
                }

                if (TryGetBoolValue(settingsDict, nameof(PlayerOutfit_EnableCustomOutfit), out bool playerOutfitEnableCustomOutfitValue))
                {
                    PlayerOutfit_EnableCustomOutfit = playerOutfitEnableCustomOutfitValue;
                }

                if (TryGetBoolValue(settingsDict, nameof(PlayerOutfit_EnableLegacyHead), out bool playerOutfitEnableLegacyHeadValue))
                {
                    PlayerOutfit_EnableLegacyHead = playerOutfitEnableLegacyHeadValue;
                }

                if (TryGetBoolValue(settingsDict, nameof(PlayerOutfit_EnableLegacyBack), out bool playerOutfitEnableLegacyBackValue))
                {
                    PlayerOutfit_EnableLegacyBack = playerOutfitEnableLegacyBackValue;
                }

                if (TryGetBoolValue(settingsDict, nameof(PlayerOutfit_EnableLegacyRightHand), out bool playerOutfitEnableLegacyRightHandValue))
                {
                    PlayerOutfit_EnableLegacyRightHand = playerOutfitEnableLegacyRightHandValue;
                }

                if (TryGetBoolValue(settingsDict, nameof(PlayerOutfit_EnableLegacyLeftHand), out bool playerOutfitEnableLegacyLeftHandValue))
                {
                    PlayerOutfit_EnableLegacyLeftHand = playerOutfitEnableLegacyLeftHandValue;
                }

                if (TryGetBoolValue(settingsDict, nameof(PlayerOutfit_EnableLegacyHair), out bool playerOutfitEnableLegacyHairValue))
                {
                    PlayerOutfit_EnableLegacyHair = playerOutfitEnableLegacyHairValue;
                }

                if (TryGetBoolValue(settingsDict, nameof(PlayerOutfit_EnableLegacyEye), out bool playerOutfitEnableLegacyEyeValue))
                {
                    PlayerOutfit_EnableLegacyEye = playerOutfitEnableLegacyEyeValue;
                }

                if (TryGetBoolValue(settingsDict, nameof(PlayerOutfit_EnableLegacyNose), out bool playerOutfitEnableLegacyNoseValue))
                {
                    PlayerOutfit_EnableLegacyNose = playerOutfitEnableLegacyNoseValue;
                }

                if (TryGetBoolValue(settingsDict, nameof(PlayerOutfit_EnableLegacyMouth), out bool playerOutfitEnableLegacyMouthValue))
                {
                    PlayerOutfit_EnableLegacyMouth = playerOutfitEnableLegacyMouthValue;
                }

                if (TryGetBoolValue(settingsDict, nameof(PlayerOutfit_EnableLegacyEar), out bool playerOutfitEnableLegacyEarValue))
                {
                    PlayerOutfit_EnableLegacyEar = playerOutfitEnableLegacyEarValue;
                }

                if (TryGetBoolValue(settingsDict, nameof(PlayerOutfit_EnableLegacyBeard), out bool playerOutfitEnableLegacyBeardValue))
                {
                    PlayerOutfit_EnableLegacyBeard = playerOutfitEnableLegacyBeardValue;
                }

                if (TryGetBoolValue(settingsDict, nameof(PlayerOutfit_EnableLegacyBase), out bool playerOutfitEnableLegacyBaseValue))
                {
                    PlayerOutfit_EnableLegacyBase = playerOutfitEnableLegacyBaseValue;
                }

                // Enum settings come in as integers and must match a defined member, or the field
                // keeps its previous strategy.
                if (TryGetEnumValue(settingsDict, nameof(DesignSetting_AddingStrategy), out PlanetDesignAddStrategy designSettingAddingStrategyValue))
                {
                    DesignSetting_AddingStrategy = designSettingAddingStrategyValue;
                }

                if (TryGetEnumValue(settingsDict, nameof(DesignSetting_ModifyingStrategy), out PlanetDesignModifyStrategy designSettingModifyingStrategyValue))
                {
                    DesignSetting_ModifyingStrategy = designSettingModifyingStrategyValue;
                }

                if (TryGetEnumValue(settingsDict, nameof(DesignSetting_DeleteStrategy), out PlanetDesignDeleteStrategy designSettingDeleteStrategyValue))
                {
                    DesignSetting_DeleteStrategy = designSettingDeleteStrategyValue;
                }

                if (TryGetEnumValue(settingsDict, nameof(DesignSetting_CommentStrategy), out PlanetDesignCommentStrategy designSettingCommentStrategyValue))
                {
                    DesignSetting_CommentStrategy = designSettingCommentStrategyValue;
                }

                if (TryGetEnumValue(settingsDict, nameof(DesignSetting_ComplexityStrategy), out PlanetDesignComplexityStrategy designSettingComplexityStrategyValue))
                {
                    DesignSetting_ComplexityStrategy = designSettingComplexityStrategyValue;
                }

                if (TryGetIntValue(settingsDict, nameof(DesignSetting_MaxComplexityThreshold), out int designSettingMaxComplexityThresholdValue))
                {
                    DesignSetting_MaxComplexityThreshold = designSettingMaxComplexityThresholdValue;
                }

                if (TryGetFloatValue(settingsDict, nameof(DesignSetting_DesignNormalizeScale), out float designSettingDesignNormalizeScale))
                {
                    DesignSetting_DesignNormalizeScale = designSettingDesignNormalizeScale;
                }

                if (TryGetFloatValue(settingsDict, nameof(DesignSetting_DesignMinScale), out float designSettingDesignMinScaleValue))
                {
                    DesignSetting_DesignMinScale = designSettingDesignMinScaleValue;
                }

                if (TryGetFloatValue(settingsDict, nameof(DesignSetting_DesignMaxScale), out float designSettingDesignMaxScaleValue))
                {
                    DesignSetting_DesignMaxScale = designSettingDesignMaxScaleValue;
                }

                if (TryGetFloatValue(settingsDict, nameof(DesignSetting_DesignFocusDistance), out float designSettingDesignFocusDistanceValue))
                {
                    DesignSetting_DesignFocusDistance = designSettingDesignFocusDistanceValue;
                }

                // The last field has no initializer, so it stays false until the server sends 1.
                if (TryGetBoolValue(settingsDict, nameof(DesignSetting_ReactionDisabled), out bool designSettingReactionDisabledValue))
                {
                    DesignSetting_ReactionDisabled = designSettingReactionDisabledValue;
                }

                // Reaching here means the timestamp check passed, even if no individual setting
                // was found or readable.
                return true;
            }
            catch (Exception ex)
            {
                // Catches, among others, a null settings value: TryGetIntValue, TryGetBoolValue
                // and TryGetString call ToString on the stored object and throw on null. A null
                // serverDatas also ends here.
                Debug.LogError("[PlanetCollabConfigSettings]: failed to parse PlanetCollabConfigSettings | " + ex.Message + " |");
                return false;
            }
        }
        
        /// <summary>
        /// The value may be text or a boxed number, since it is parsed from ToString with the
        /// current culture's integer rules. For example, a boxed long 3 becomes "3" and gives 3,
        /// while "3.0" fails.
        /// </summary>
        private bool TryGetIntValue(in Dictionary<string, object> serverDatas, string key, out int retValue)
        {
            // The -1 survives only when the key is missing. A failed int.TryParse overwrites it
            // with 0, so callers must rely on the bool result, not the out value.
            retValue = -1;

            if (!serverDatas.TryGetValue(key, out object orgValue))
            {
                return false;
            }

            return int.TryParse(orgValue.ToString(), out retValue);
        }
        
        /// <summary>
        /// Same approach as TryGetIntValue, but the value (text or number) is written and read in
        /// the invariant culture, so "9.81" reads the same where the comma is the decimal
        /// separator; a stored null reads as no value.
        /// </summary>
        private bool TryGetFloatValue(in Dictionary<string, object> serverDatas, string key, out float retValue)
        {
            // As with integers, -1 remains only for a missing key. A failed parse leaves 0.
            retValue = -1;

            if (!serverDatas.TryGetValue(key, out object orgValue))
            {
                return false;
            }

            // Converting a boxed double 9.81 to text first gives "9.81", which then parses back to
            // 9.81f.
            return float.TryParse(Convert.ToString(orgValue, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out retValue);
        }
        
        /// <summary>
        /// Expects one string of three numbers joined by underscores, such as "1.5_-2_3e1", which
        /// gives (1.5, -2, 30). Underscore is the separator, so negative signs and exponents are
        /// fine. Unlike the other helpers, this one also tolerates a null dictionary or a null
        /// stored value and returns false.
        /// </summary>
        private bool TryGetVec3Value(in Dictionary<string, object> serverDatas, string key, out Vector3 retValue)
        {
            retValue = default;

            if (serverDatas == null || !serverDatas.TryGetValue(key, out object orgValue) || orgValue == null)
            {
                return false;
            }

            string strValue = orgValue.ToString();
            if (string.IsNullOrWhiteSpace(strValue))
            {
                return false;
            }

            string[] splitedArray = strValue.Split('_');
            // "1_2" or "1_2_3_4" is rejected outright, and no partial vector is produced.
            if (splitedArray.Length != 3)
            {
                return false;
            }

            // All three parts must parse. If any one fails, the result stays default and false is
            // returned.
            if (float.TryParse(splitedArray[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float tempX)
                && float.TryParse(splitedArray[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float tempY)
                && float.TryParse(splitedArray[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float tempZ))
            {
                retValue = new Vector3(tempX, tempY, tempZ);
                return true;
            }

            return false;
        }

        /// <summary>
        /// A boolean must arrive as the integer 0 or 1. A boxed bool true becomes the text "True",
        /// which fails int.TryParse, so real JSON booleans are not accepted here.
        /// </summary>
        private bool TryGetBoolValue(in Dictionary<string, object> serverDatas, string key, out bool retValue)
        {
            retValue = false;

            if (!serverDatas.TryGetValue(key, out object orgValue))
            {
                return false;
            }

            if (!int.TryParse(orgValue.ToString(), out int res))
            {
                return false;
            }

            switch (res)
            {
                case 0:
                    retValue = false;
                    return true;

                case 1:
                    retValue = true;
                    return true;

                // Any other integer, such as 2 or -1, counts as unreadable, so the field keeps its
                // current value instead of being treated as true.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Reuses TryGetIntValue, then rejects numbers that name no member. For example, 99 for an
        /// enum with members 0 to 2 returns false. For a flags enum, a combined value with no named
        /// member is rejected as well.
        /// </summary>
        private bool TryGetEnumValue<T>(Dictionary<string, object> serverDatas, string key, out T retValue) where T : struct, Enum
        {
            retValue = default;

            if (!TryGetIntValue(serverDatas, key, out int intValue))
            {
                return false;
            }

            if (!Enum.IsDefined(typeof(T), intValue))
            {
                return false;
            }

            retValue = (T)Enum.ToObject(typeof(T), intValue);
            return true;
        }
        
        /// <summary>
        /// Accepts any stored value by calling ToString, so a number 5 becomes "5". There is no
        /// format check, but a null stored value throws rather than returning false.
        /// </summary>
        private bool TryGetString(Dictionary<string, object> serverDatas, string key, out string retValue)
        {
            retValue = string.Empty;
            
            if (!serverDatas.TryGetValue(key, out object orgValue))
            {
                return false;
            }

            retValue = orgValue.ToString();
            return true;
        }
        /// <summary>
        /// Version compares each part as a number, so "5.10.0" is higher than "5.2.0", and equal
        /// versions give false. If either string fails to parse, the result is false rather than an
        /// error.
        /// </summary>
        private bool IsVersionHigher(string inputVersion, string minimumVersion)
        {
            if (!Version.TryParse(inputVersion, out var inputVer) ||
                !Version.TryParse(minimumVersion, out var minVer)) return false;

            return inputVer > minVer;
        }
    }
}
