/*
 * Static helpers for reading loosely typed query replies. They coerce boxed values to a wanted
 * type, parse a JSON array of objects that may arrive wrapped in quotes with escaped inner quotes,
 * check a reply's result field, and parse a position, rotation and scale string. IsRequestValid
 * relies on GetValueFromObject to read result as a string, and TryParseTransform relies on the two
 * private number parsers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

namespace CyneRa.PlanetCollabScene
{
    public class PlanetCollabSocialReplyHelper
    {
        /// <summary>
        /// An exact type match is returned as it is; otherwise Convert.ChangeType is tried, so a
        /// long 5 read from JSON becomes the int 5. A null input gives true with null for reference
        /// types, and false for value types, where ChangeType raises InvalidCastException, the one
        /// exception caught here.
        /// </summary>
        public static bool GetValueFromObject<T>(object valueObject, out T dataValue)
        {
            dataValue = default;
            if (valueObject is T value)
            {
                dataValue = value;
                return true;
            }
           
            try
            {
                dataValue = (T)Convert.ChangeType(valueObject, typeof(T));
                return true;
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }
        
        public static bool TryParseJsonToDictionaries(string json, out List<Dictionary<string, object>> result)
        {
            result = null;
            try
            {
                // Surrounding whitespace, every leading and trailing double quote, and each \"
                // escape are removed, so the text "[{\"result\":\"1\"}]", outer quotes included,
                // becomes [{"result":"1"}]. A null json throws inside the try and is reported as a
                // failed parse.
                string cleanedJson = json.Trim().TrimStart('"').TrimEnd('"').Replace("\\\"", "\"");
                result = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(cleanedJson);
                return result != null;
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"Failed to parse JSON to dictionaries: {ex.Message}");
                return false;
            }
        }

        public static bool IsRequestValid(Dictionary<string, object> replyDatas)
        {
            if(replyDatas == null)
            {
                Debug.LogError("[PlanetCollabSocialReplyHelper]: failed to get data...");
                return false;
            }
            
            if(!replyDatas.ContainsKey("result"))
            {
                Debug.LogError("[PlanetCollabSocialReplyHelper]: failed to extract data | result key not found |");
                return false;
            }

            if (!GetValueFromObject<string>(replyDatas["result"], out var result))
            {
                Debug.LogError("[PlanetCollabSocialReplyHelper]: failed to extract data | result key cast failed |");
                return false;
            }
            
            // A numeric 0 fails too, because ChangeType turns it into the string "0"; any other
            // value, such as "1" or "false", passes.
            if(result == "0")
            {
                Debug.LogError("[PlanetCollabSocialReplyHelper]: failed to extract data | result key = 0 |");
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Expects three parts split by underscores, each parsed in invariant culture:
        /// "1,2,3_0,0,0,1_1,1,1" gives position (1,2,3), the identity rotation and unit scale. All
        /// three parts are parsed even after one fails, and a failed part can leave partial values;
        /// for example, "1,x,3" leaves (1,0,0). So the outputs mean something only when the result
        /// is true.
        /// </summary>
        public static bool TryParseTransform(string transformObject, out Vector3 pos, out Quaternion rot, out Vector3 scale)
        {
            pos = Vector3.zero;
            rot = Quaternion.identity;
            scale = Vector3.one;

            if (string.IsNullOrEmpty(transformObject))
                return false;

            var parts = transformObject.Split('_');
            if (parts.Length != 3)
                return false;

            var hasInvalidPart = false;
            
            if(!TryParseVector3(parts[0], out pos))
                hasInvalidPart = true;

            if(!TryParseQuaternion(parts[1], out rot))
                hasInvalidPart = true;

            if(!TryParseVector3(parts[2], out scale))
                hasInvalidPart = true;

            return !hasInvalidPart;
        }
        
        private static bool TryParseVector3(string input, out Vector3 vec)
        {
            vec = Vector3.zero;
            var values = input.Split(',');
            if (values.Length != 3)
                return false;

            return float.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out vec.x) &&
                   float.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out vec.y) &&
                   float.TryParse(values[2], NumberStyles.Float, CultureInfo.InvariantCulture, out vec.z);
        }

        /// <summary>
        /// The components are stored in x, y, z, w order, without normalization.
        /// </summary>
        private static bool TryParseQuaternion(string input, out Quaternion quat)
        {
            quat = Quaternion.identity;
            var values = input.Split(',');
            if (values.Length != 4)
                return false;

            return float.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out quat.x) &&
                   float.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out quat.y) &&
                   float.TryParse(values[2], NumberStyles.Float, CultureInfo.InvariantCulture, out quat.z) &&
                   float.TryParse(values[3], NumberStyles.Float, CultureInfo.InvariantCulture, out quat.w);
        }
    }
}
