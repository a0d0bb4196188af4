/*
 * Imports a design from a JSON payload, such as text on the system clipboard, into a design the
 * current user owns, replacing the target's content and most of its metadata. The entry points
 * pick the target: the selected design first, otherwise the one in the editor.
 * ValidateTargetDesign checks the target's UID, owner and lock state. TryParsePreviewDesignPayload
 * builds a temporary DesignInfo from the payload, and ApplySourceToTarget copies it into the
 * target. The target is then saved locally and marked unsynced. Validation and parse problems
 * return false with a readable message instead of throwing, while invalid optional fields are
 * logged and ignored.
 */
using System;
using System.Collections.Generic;
using DataModel;
using CyneRa.Helper;
using Newtonsoft.Json;
using UnityEngine;

namespace CyneRa.Legacy
{
    // Imports design JSON (for example from the clipboard) into the selected
    // or currently edited design.
    public static class PreviewDesignPayloadImporter
    {
        /// <summary>
        /// Deserialized with Newtonsoft.Json. Almost every value is a string, so numbers go through
        /// ParseInt and flags through IsServerTrue. result, DesignUID, Type and Data are required.
        /// </summary>
        [Serializable]
        private class PreviewDesignPayload
        {
            public int result;
            public string DesignUID;
            public string ParentUID;
            public string BaseParentUID;
            public string Type;
            public string PictureUrl;
            public string ThumbnailUrl;
            public string DisplayName;
            public string bg_color;
            public string Description;
            public string Likes;
            public string Comments;
            public string IsShared;
            public string IsCustomisable;
            public string CreationDate;
            public string ModificationDate;
            public string OwnerUID;
            public string OwnerName;
            public string OwnerPictureUrl;
            public string language_code;
            public string mesh_uid;
            public string AppVersion;
            public string HasReplayData;
            public string Data;
            public string OtherData;
            public string CameraData;
            /// <summary>
            /// design_import_data is itself a JSON string inside the payload and is deserialized
            /// separately.
            /// </summary>
            public string design_import_data;
            public PreviewDesignTagPayload[] DesignTags;
        }

        [Serializable]
        private class PreviewDesignTagPayload
        {
            public string user_id;
            public string TagText;
            public string language_code;
        }

        public static bool TryImportIntoSelectedDesignFromClipboard(out string message)
        {
            return TryImportIntoSelectedDesign(GUIUtility.systemCopyBuffer, out message);
        }

        /// <summary>
        /// A selected design takes priority; the editor's current design is used only when nothing
        /// is selected and the shape editor is enabled.
        /// </summary>
        public static bool TryImportIntoSelectedDesign(string previewDesignJson, out string message)
        {
            if (DesignManager.Instance == null)
            {
                message = "PreviewDesign import failed: DesignManager.Instance is null.";
                return false;
            }

            DesignInfo targetDesign = DesignManager.Instance.selectedDesign;
            if (targetDesign == null && ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
            {
                targetDesign = ShapeManager.Instance.GetDesign();
            }

            return TryImportIntoDesign(previewDesignJson, targetDesign, out message);
        }

        /// <summary>
        /// Checks run in order (target, payload, type compatibility), and the target is changed
        /// only after all of them pass. The target keeps its own globalUID and author, so only
        /// content and descriptive metadata are replaced.
        /// </summary>
        public static bool TryImportIntoDesign(string previewDesignJson, DesignInfo targetDesign, out string message)
        {
            if (!ValidateTargetDesign(targetDesign, out message))
            {
                return false;
            }

            DesignInfo sourceDesign;
            PreviewDesignPayload payload;
            if (!TryParsePreviewDesignPayload(previewDesignJson, out payload, out sourceDesign, out message))
            {
                return false;
            }

            if (!AreCompatibleDesignTypes(targetDesign.designType, sourceDesign.designType))
            {
                message = "PreviewDesign import failed: source type " + sourceDesign.designType +
                          " is not compatible with target type " + targetDesign.designType + ".";
                return false;
            }

            string sourceUID = sourceDesign.globalUID;
            string targetUID = targetDesign.globalUID;

            ApplySourceToTarget(sourceDesign, targetDesign);
            // The target is stamped as freshly modified and left unsynced; the success message
            // tells the user to reopen and save to upload it.
            targetDesign.modificationDate = DateTime.Now;
            targetDesign.lastChange = DateTime.Now.Ticks;
            targetDesign.isDataLoaded = true;
            targetDesign.isSynced = false;
            targetDesign.waitingForResponse = false;

            targetDesign.SaveMetadata(true);
            targetDesign.OnDesignChanged();

            message = "PreviewDesign import succeeded: source " + sourceUID +
                      " applied to target " + targetUID + " (" + targetDesign.shapeList.Count +
                      " shapes). Reopen the design and save to upload.";
            return true;
        }

        /// <summary>
        /// Checks in order: a design exists, it has a UID, SocialManager is available, the current
        /// user is its author, and it is neither locked nor read-only. The message is empty on
        /// success.
        /// </summary>
        private static bool ValidateTargetDesign(DesignInfo targetDesign, out string message)
        {
            if (targetDesign == null)
            {
                message = "PreviewDesign import failed: no selected/current design.";
                return false;
            }

            if (string.IsNullOrEmpty(targetDesign.globalUID))
            {
                message = "PreviewDesign import failed: target design has no UID. Save it once before importing.";
                return false;
            }

            if (SocialManager.Instance == null)
            {
                message = "PreviewDesign import failed: SocialManager.Instance is null.";
                return false;
            }

            if (targetDesign.authorID != SocialManager.Instance.m_nUserID)
            {
                message = "PreviewDesign import failed: target design " + targetDesign.globalUID +
                          " is not owned by the current user.";
                return false;
            }

            if (targetDesign.locked || targetDesign.readOnly)
            {
                message = "PreviewDesign import failed: target design " + targetDesign.globalUID +
                          " is locked or read-only.";
                return false;
            }

            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Isolates the JSON object, deserializes it, checks the required fields, decodes Data from
        /// base64 and reads the design body with the reader for its type. Metadata is applied only
        /// after the body has been read successfully.
        /// </summary>
        private static bool TryParsePreviewDesignPayload(string previewDesignJson, out PreviewDesignPayload payload, out DesignInfo design, out string message)
        {
            payload = null;
            design = null;

            string jsonObject = ExtractJsonObject(previewDesignJson);
            if (string.IsNullOrEmpty(jsonObject))
            {
                message = "PreviewDesign import failed: clipboard/input JSON is empty.";
                return false;
            }

            try
            {
                payload = JsonConvert.DeserializeObject<PreviewDesignPayload>(jsonObject);
            }
            catch (Exception e)
            {
                message = "PreviewDesign import failed: JSON could not be parsed. " + e.Message;
                return false;
            }

            if (payload == null)
            {
                message = "PreviewDesign import failed: parsed payload is null.";
                return false;
            }

            // result is an int field, so an absent "result" key also leaves 0 and is rejected.
            if (payload.result == 0)
            {
                message = "PreviewDesign import failed: payload result is 0.";
                return false;
            }

            if (string.IsNullOrEmpty(payload.DesignUID))
            {
                message = "PreviewDesign import failed: payload has no DesignUID.";
                return false;
            }

            if (string.IsNullOrEmpty(payload.Type))
            {
                message = "PreviewDesign import failed: payload has no Type.";
                return false;
            }

            if (string.IsNullOrEmpty(payload.Data))
            {
                message = "PreviewDesign import failed: payload has no Data.";
                return false;
            }

            byte[] designData;
            try
            {
                designData = Convert.FromBase64String(payload.Data);
            }
            catch (Exception e)
            {
                message = "PreviewDesign import failed: Data is not valid base64. " + e.Message;
                return false;
            }

            design = new DesignInfo();
            // A non-numeric Type becomes -1 through ParseInt before the cast; the resulting value
            // is rejected when it equals NoModule.
            design.designType = (EnuDesignType)ParseInt(payload.Type, -1);
            if (design.designType == EnuDesignType.NoModule)
            {
                message = "PreviewDesign import failed: payload Type is invalid.";
                return false;
            }

            try
            {
                if (design.designType == EnuDesignType.Hero || design.designType == EnuDesignType.HeroLook)
                {
                    design.HeroDataFromByteArray(designData);
                }
                else if (design.designType == EnuDesignType.Voxel)
                {
                    design.ItemsFromGameData(designData);
                }
                else
                {
                    design.ReadShapesFromByteArray(designData);
                }
            }
            catch (Exception e)
            {
                message = "PreviewDesign import failed: design Data could not be deserialized. " + e.Message;
                return false;
            }

            ApplyPayloadMetadata(payload, design);
            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Fills the temporary design's metadata. Null strings become empty strings, dates use
        /// ParseServerDate, and flags and bgColor are overwritten only when the payload supplies
        /// them, so DesignInfo's defaults stay otherwise.
        /// </summary>
        private static void ApplyPayloadMetadata(PreviewDesignPayload payload, DesignInfo design)
        {
            design.isDataLoaded = true;
            design.otherData = payload.OtherData ?? string.Empty;

            design.globalUID = payload.DesignUID;
            design.waitingForResponse = false;
            design.parentUID = payload.ParentUID ?? string.Empty;
            design.baseParentUID = payload.BaseParentUID ?? string.Empty;
            design.title = payload.DisplayName ?? string.Empty;
            design.description = payload.Description ?? string.Empty;
            design.languageCode = payload.language_code ?? string.Empty;
            design.snapshotUrl = NormalizeImageUrl(payload.PictureUrl);
            design.thumbnailUrl = NormalizeImageUrl(payload.ThumbnailUrl);
            design.meshUid = payload.mesh_uid ?? string.Empty;
            if (!string.IsNullOrEmpty(payload.CameraData))
            {
                try
                {
                    design.SetCameraData(Convert.FromBase64String(payload.CameraData));
                }
                catch (Exception e)
                {
                    Debug.LogWarning("PreviewDesign import: ignoring invalid CameraData. " + e.Message);
                }
            }
            design.appVersion = payload.AppVersion ?? string.Empty;
            if (!string.IsNullOrEmpty(payload.HasReplayData))
            {
                design.hasReplayData = IsServerTrue(payload.HasReplayData);
            }

            if (!string.IsNullOrEmpty(payload.bg_color))
            {
                design.bgColor = payload.bg_color;
            }

            // Non-numeric or missing numbers fall back to 0 here.
            design.authorID = ParseInt(payload.OwnerUID, 0);
            design.authorName = payload.OwnerName ?? string.Empty;
            design.authorPictureUrl = payload.OwnerPictureUrl ?? string.Empty;

            design.likes = ParseInt(payload.Likes, 0);
            // The payload has no view count, so views is always 0.
            design.views = 0;
            design.comments = ParseInt(payload.Comments, 0);

            ParseServerDate(payload.CreationDate, out design.creationDate);
            ParseServerDate(payload.ModificationDate, out design.modificationDate);

            if (!string.IsNullOrEmpty(payload.IsShared))
            {
                design.isShared = IsServerTrue(payload.IsShared);
            }

            if (!string.IsNullOrEmpty(payload.IsCustomisable))
            {
                design.isCustomisable = IsServerTrue(payload.IsCustomisable);
            }

            if (!string.IsNullOrEmpty(payload.design_import_data))
            {
                try
                {
                    design.designImportData = JsonConvert.DeserializeObject<List<DataModel.DesignImportData>>(payload.design_import_data);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("PreviewDesign import: ignoring invalid design_import_data. " + e.Message);
                }
            }

            // Tags are added last because a tag without its own language code takes the design's
            // languageCode, which is set above.
            AddTags(payload, design);
        }

        /// <summary>
        /// Resets the target's animations, sketch meshes, doodle and bone data, and editing and
        /// presentation items, then loads the source body by serializing it and reading the bytes
        /// back. The target therefore gets its own decoded copy rather than the source's objects.
        /// Hero and Voxel loads first clear shapes, undo and mesh UID lists and the other body
        /// field.
        /// </summary>
        private static void ApplySourceToTarget(DesignInfo source, DesignInfo target)
        {
            target.animations.Clear();
            target.SketchSurfaceMeshes = new Dictionary<string, DataModelMesh>();
            target.doodleData = null;
            target.characterBoneData = null;
            target.editingItems.Clear();
            target.presentationItems.Clear();

            if (source.designType == EnuDesignType.Hero || source.designType == EnuDesignType.HeroLook)
            {
                target.shapeList.Clear();
                target.undoList.Clear();
                target.meshUIDList.Clear();
                target.gameData = null;
                target.HeroDataFromByteArray(source.HeroDataToByteArray());
            }
            else if (source.designType == EnuDesignType.Voxel)
            {
                target.shapeList.Clear();
                target.undoList.Clear();
                target.meshUIDList.Clear();
                target.heroData = null;
                target.ItemsFromGameData(source.ItemsToGameData());
            }
            else
            {
                target.heroData = null;
                target.gameData = null;
                target.ReadShapesFromByteArray(source.ShapesToByteArray());
            }

            target.otherData = source.otherData;
            target.cameraPosition = source.cameraPosition;
            target.cameraRotation = source.cameraRotation;
            target.cameraFOV = source.cameraFOV;
            target.bgColor = source.bgColor;
            target.appVersion = source.appVersion;
            target.meshUid = source.meshUid;
            // Replay data is flagged when the source had it or when the load left entries in the
            // target's undo list.
            target.hasReplayData = source.hasReplayData || target.undoList.Count > 0;
            target.meshUIDListContainsUndo = source.meshUIDListContainsUndo;

            target.title = source.title;
            target.description = source.description;
            target.languageCode = source.languageCode;
            target.isShared = source.isShared;
            target.isCustomisable = source.isCustomisable;
            // New lists are made so the target does not share list instances with the temporary
            // source; a null source list becomes an empty one.
            target.designImportData = source.designImportData != null
                ? new List<DataModel.DesignImportData>(source.designImportData)
                : new List<DataModel.DesignImportData>();
            target.hasImportedData = target.designImportData.Count > 0 || source.hasImportedData;
            target.tagDatas = source.tagDatas != null ? new List<DataModel.DataModelTag>(source.tagDatas) : new List<DataModel.DataModelTag>();
        }

        /// <summary>
        /// Replaces the design's tags with those in the payload. Entries that are null or have no
        /// text are skipped. A non-numeric user_id becomes -1. Duplicates, as judged by
        /// DesignActionHelper.TagExists, are added only once.
        /// </summary>
        private static void AddTags(PreviewDesignPayload payload, DesignInfo design)
        {
            design.tagDatas.Clear();
            if (payload.DesignTags == null)
            {
                return;
            }

            for (int i = 0; i < payload.DesignTags.Length; i++)
            {
                PreviewDesignTagPayload tag = payload.DesignTags[i];
                if (tag == null || string.IsNullOrEmpty(tag.TagText))
                {
                    continue;
                }

                DataModelTag dataModelTag = new DataModelTag();
                dataModelTag.text = tag.TagText;
                dataModelTag.userID = ParseInt(tag.user_id, -1);
                dataModelTag.languageCode = !string.IsNullOrEmpty(tag.language_code) ? tag.language_code : design.languageCode;

                if (!DesignActionHelper.TagExists(in design.tagDatas, in dataModelTag))
                {
                    design.tagDatas.Add(dataModelTag);
                }
            }
        }

        /// <summary>
        /// Types match when they are equal, or when both are plain shape types (the enum default or
        /// Shaper). For example, Shaper with the default type is allowed, but Hero with HeroLook is
        /// refused.
        /// </summary>
        private static bool AreCompatibleDesignTypes(EnuDesignType targetType, EnuDesignType sourceType)
        {
            if (targetType == sourceType)
            {
                return true;
            }

            bool targetIsPlainShape = targetType == default(EnuDesignType) || targetType == EnuDesignType.Shaper;
            bool sourceIsPlainShape = sourceType == default(EnuDesignType) || sourceType == EnuDesignType.Shaper;
            return targetIsPlainShape && sourceIsPlainShape;
        }

        /// <summary>
        /// Returns defaultValue for null, empty or non-numeric text, e.g. "12" gives 12 and "12a"
        /// gives defaultValue.
        /// </summary>
        private static int ParseInt(string value, int defaultValue)
        {
            int parsed;
            return int.TryParse(value, out parsed) ? parsed : defaultValue;
        }

        /// <summary>
        /// "t", "1" and "true" in any case count as true; anything else, such as "f" or "yes", is
        /// false.
        /// </summary>
        private static bool IsServerTrue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            return value == "t" || value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A parsed date is taken as UTC and converted to local time. On failure it falls back to
        /// the current time and returns false; the callers here ignore the result and rely on that
        /// fallback.
        /// </summary>
        private static bool ParseServerDate(string value, out DateTime date)
        {
            if (DateTime.TryParse(value, out date))
            {
                date = DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();
                return true;
            }

            date = DateTime.Now;
            return false;
        }

        /// <summary>
        /// Null or empty becomes an empty string; otherwise ".png" is replaced with ".jpg" wherever
        /// it appears.
        /// </summary>
        private static string NormalizeImageUrl(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            return value.Replace(".png", ".jpg");
        }

        /// <summary>
        /// Trims the text and returns it as is when it already starts with "{" and ends with "}".
        /// Otherwise it cuts from the first "{" to the last "}", e.g. "x {\"a\":1} y" gives
        /// "{\"a\":1}". Text with no such pair comes back trimmed, and the deserializer then
        /// reports the error.
        /// </summary>
        private static string ExtractJsonObject(string raw)
        {
            if (string.IsNullOrEmpty(raw))
            {
                return string.Empty;
            }

            string trimmed = raw.Trim();
            if (trimmed.StartsWith("{") && trimmed.EndsWith("}"))
            {
                return trimmed;
            }

            int firstBrace = trimmed.IndexOf('{');
            int lastBrace = trimmed.LastIndexOf('}');
            if (firstBrace >= 0 && lastBrace > firstBrace)
            {
                return trimmed.Substring(firstBrace, lastBrace - firstBrace + 1);
            }

            return trimmed;
        }
    }
}
