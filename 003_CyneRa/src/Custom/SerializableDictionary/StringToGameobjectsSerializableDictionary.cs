using System;
using System.Collections.Generic;
using UnityEngine;

namespace Custom.SerializableDictionary
{
    /// <summary>
    /// Key to a set of scene objects (filled at run time).
    /// </summary>
    [Serializable]
    public class StringToGameobjectsSerializableDictionary : SerializableDictionaryGeneric<string, HashSet<GameObject>> { }
}
