using System;
using UnityEngine;

namespace Custom.SerializableDictionary
{
    /// <summary>
    /// Key to a scene object or prefab, as set in the scene.
    /// </summary>
    [Serializable]
    public class StringToGameobjectSerializableDictionary : SerializableDictionaryGeneric<string, GameObject> { }
}
