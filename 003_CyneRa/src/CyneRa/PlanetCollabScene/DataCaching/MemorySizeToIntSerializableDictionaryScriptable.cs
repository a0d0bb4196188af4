/*
 * An asset made from the editor menu that holds a debug flag and a memory-type-to-int table, which
 * are the same inputs GetDeviceMemoryScore takes.
 */
using UnityEngine;
using CyneRa.Common;

namespace CyneRa.PlanetCollabScene.DataCaching
{
    [CreateAssetMenu(fileName = "MemorySizeToIntSerializableDictionaryScriptable", menuName = "PlanetCollab/MemorySizeToIntSerializableDictionaryScriptable")]
    public class MemorySizeToIntSerializableDictionaryScriptable : ScriptableObject
    {
        [Header("Settings")]
        public bool isDebugMode;
        public MemorySizeToIntSerializableDictionary MemorySizeToIntSerializableDictionary;
    }
}
