using System;
using System.Collections.Generic;
using UnityEngine;

namespace Custom.SerializableDictionary
{
    /// <summary>
    /// Index to a scene object or prefab, as set in the scene.
    /// </summary>
    [Serializable]
    public class IntToGameobjectSerializableDictionary : SerializableDictionaryGeneric<int, GameObject> { }
}
