/*
 * Reads and rewrites a JSON object of named sections, each mapping a shape ID string to a value,
 * kept in a design's otherData string. Every setter parses the whole string, edits one section,
 * drops that section once it is empty and serializes the result, so callers must store the
 * returned string. A shape's display name is its saved name if one exists; otherwise it is a
 * caller-supplied default, such as one built from the shape ID and the mesh name or the generated
 * type.
 */
using System;
using System.Collections.Generic;
using DataModel;
using CyneRa.Legacy;
using Newtonsoft.Json;
using Sketch.Components;
using Sketch.Core;
using UnityEngine;

namespace Sketch.UI.Hierarchy
{
    /// <summary>
    /// Handles saving and loading sketch-specific metadata into the legacy DesignInfo.otherData string.
    /// Uses JSON format.
    /// </summary>
    public static class SketchOtherDataHelper
    {
        /// <summary>
        /// Top-level section keys in the JSON; shape IDs inside each section are stored as strings
        /// produced by int.ToString.
        /// </summary>
        public const string ShapeDisplayNamesKey = "shapeDisplayNames";
        public const string HiddenShapesKey = "hiddenShapes";

        /// <summary>
        /// Parses the existing otherData string into a dictionary.
        /// </summary>
        public static Dictionary<string, Dictionary<string, object>> ParseOtherData(string otherData)
        {
            // Null, empty or unparsable input all give an empty dictionary, so malformed data is
            // treated as no data and the next setter call overwrites it.
            if (string.IsNullOrEmpty(otherData))
                return new Dictionary<string, Dictionary<string, object>>();

            try
            {
                var dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(otherData);
                // A JSON null literal deserializes to null, hence the fallback.
                return dict ?? new Dictionary<string, Dictionary<string, object>>();
            }
            catch
            {
                return new Dictionary<string, Dictionary<string, object>>();
            }
        }

        /// <summary>
        /// Serializes the dictionary back to the JSON string format.
        /// </summary>
        public static string SerializeOtherData(Dictionary<string, Dictionary<string, object>> data)
        {
            // Empty data becomes an empty string rather than "{}", so removing the last name or
            // hidden flag clears otherData entirely.
            if (data == null || data.Count == 0)
                return "";
            return JsonConvert.SerializeObject(data);
        }

        /// <summary>
        /// Sets a custom display name for a specific shape ID.
        /// </summary>
        public static string SetShapeDisplayName(string otherData, int shapeID, string name)
        {
            var data = ParseOtherData(otherData);
            
            // A blank or whitespace name removes the shape's entry instead of saving it; for
            // example, shape 12 with name " " deletes key "12".
            if (string.IsNullOrWhiteSpace(name))
            {
                if (data.TryGetValue(ShapeDisplayNamesKey, out var shapeNames))
                {
                    shapeNames.Remove(shapeID.ToString());
                    if (shapeNames.Count == 0)
                        data.Remove(ShapeDisplayNamesKey);
                }
            }
            else
            {
                if (!data.TryGetValue(ShapeDisplayNamesKey, out var shapeNames))
                {
                    shapeNames = new Dictionary<string, object>();
                    data[ShapeDisplayNamesKey] = shapeNames;
                }
                // Names are saved exactly as given, without trimming.
                shapeNames[shapeID.ToString()] = name;
            }

            return SerializeOtherData(data);
        }

        /// <summary>
        /// Checks if a shape is currently hidden from the scene.
        /// </summary>
        public static bool IsShapeHidden(string otherData, int shapeID)
        {
            var data = ParseOtherData(otherData);
            if (data.TryGetValue(HiddenShapesKey, out var hiddenShapes))
            {
                // Only the presence of the ID key marks a shape hidden; the stored true value is
                // never read.
                return hiddenShapes.ContainsKey(shapeID.ToString());
            }
            return false;
        }

        /// <summary>
        /// Sets whether a shape is hidden from the scene.
        /// </summary>
        public static string SetShapeHidden(string otherData, int shapeID, bool isHidden)
        {
            var data = ParseOtherData(otherData);

            // Unhiding a shape that was never hidden changes nothing but still reserializes the
            // data.
            if (!isHidden)
            {
                if (data.TryGetValue(HiddenShapesKey, out var hiddenShapes))
                {
                    hiddenShapes.Remove(shapeID.ToString());
                    if (hiddenShapes.Count == 0)
                        data.Remove(HiddenShapesKey);
                }
            }
            else
            {
                if (!data.TryGetValue(HiddenShapesKey, out var hiddenShapes))
                {
                    hiddenShapes = new Dictionary<string, object>();
                    data[HiddenShapesKey] = hiddenShapes;
                }
                hiddenShapes[shapeID.ToString()] = true;
            }

            return SerializeOtherData(data);
        }

        /// <summary>
        /// Builds the default display name (ShapeID-MeshName, or ShapeID-Type for generated meshes).
        /// </summary>
        public static string GetDefaultSolidShapeDisplayName(ViewShape tempTargetViewShape)
        {
            if (tempTargetViewShape == null)
                return string.Empty;

            // Callers must pass a view shape whose dataModelShape, modelBase and dataModelMesh are
            // all set; only the view shape itself is null-checked.
            DataModelShapeBase dataModelShape = tempTargetViewShape.dataModelShape.modelBase;

            // Non-generated meshes keep this ShapeID-MeshName form; for example, shape 7 with mesh
            // "Gear" gives "7-Gear".
            string defaultName = string.Format(
                "{0}-{1}", dataModelShape.shapeID, tempTargetViewShape.dataModelMesh.meshName
            );

            // Generated meshes are labelled by origin in this order: text first, then one source
            // shape as Bevel, several as Boolean, any source nodes as Extrude, and anything else
            // as Shape.
            if (tempTargetViewShape.dataModelMesh.isGenerated)
            {
                if (dataModelShape.isText)
                {
                    defaultName = string.Format(
                        "{0}-{1}", dataModelShape.shapeID, "Text"
                    );
                }
                else if (dataModelShape.createdByShapes != null && dataModelShape.createdByShapes.Count == 1)
                {
                    defaultName = string.Format(
                        "{0}-{1}", dataModelShape.shapeID, "Bevel"
                    );
                }
                else if (dataModelShape.createdByShapes != null && dataModelShape.createdByShapes.Count > 1)
                {
                    defaultName = string.Format(
                        "{0}-{1}", dataModelShape.shapeID, "Boolean"
                    );
                }
                else if (dataModelShape.createdByNodeIds != null &&
                         dataModelShape.createdByNodeIds.Count > 0)
                {
                    defaultName = string.Format(
                        "{0}-{1}", dataModelShape.shapeID, "Extrude"
                    );
                }
                else
                {
                    defaultName = string.Format(
                        "{0}-{1}", dataModelShape.shapeID, "Shape"
                    );
                }
            }

            return defaultName;
        }

        /// <summary>
        /// Retrieves the user-defined name for a specific shape, or returns null if none exists.
        /// </summary>
        public static string GetShapeDisplayName(string otherData, int shapeID)
        {
            var data = ParseOtherData(otherData);
            if (data.TryGetValue(ShapeDisplayNamesKey, out var shapeNames))
            {
                if (shapeNames.TryGetValue(shapeID.ToString(), out var storedName))
                {
                    // A stored null or empty value counts as no name, so the caller falls back to
                    // its default.
                    string name = storedName?.ToString();
                    if (!string.IsNullOrEmpty(name))
                        return name;
                }
            }
            return null;
        }

        /// <summary>
        /// Helper to quickly resolve the final name to display.
        /// </summary>
        public static string ResolveDisplayName(DesignInfo targetDesign, int shapeID, string defaultName)
        {
            if (targetDesign == null)
                return defaultName;

            var savedName = GetShapeDisplayName(targetDesign.otherData, shapeID);
            // Example: if otherData maps "5" to "Lid", shape 5 shows Lid, and any other ID falls
            // back to defaultName.
            return savedName ?? defaultName;
        }
    }
}
