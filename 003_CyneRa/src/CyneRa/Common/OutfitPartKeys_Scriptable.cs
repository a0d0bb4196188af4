/*
 * Asset holding lists of outfit part transform names and name-to-transform dictionaries for them,
 * with a helper that flattens lists of transforms.
 */
using System.Collections.Generic;
using UnityEngine;
using Custom;
using Custom.Editor;
using Custom.SerializableDictionary;

namespace CyneRa.Common
{
    [CreateAssetMenu(fileName = "OutfitPartKeys" , menuName = "CyneRa/Outfit/OutfitPartKeys", order = 1)]
    public class OutfitPartKeys_Scriptable : ScriptableObject
    {
        [Header("Transfrom Names")]
        public List<string> partTransfromNames = new List<string>();
        public List<string> partLoadingTransfromNames = new List<string>();
        
        [Header("Runtime")]
        [InspectorReadOnly]public StringToTransformSerializableDictionary partNamesToTransformDict = new StringToTransformSerializableDictionary();
        [InspectorReadOnly]public StringToTransformSerializableDictionary partLoadingNamesToTransformDict = new StringToTransformSerializableDictionary();
        
        
        /// <summary>
        /// Concatenates the inner lists in order and keeps duplicates; an empty outer list gives an
        /// empty list, a null inner list makes AddRange throw, and a null outer list throws in the
        /// foreach.
        /// </summary>
        public List<Transform> GetCombinedFromDictionaryValues(List<List<Transform>> values)
        {
            List<Transform> combined = new List<Transform>();

            foreach (var item in values)
            {
                combined.AddRange(item);
            }

            return combined;
        }
    }
}
