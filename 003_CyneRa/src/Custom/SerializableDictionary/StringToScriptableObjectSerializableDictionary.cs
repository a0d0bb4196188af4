using System;
using System.Collections.Generic;
using UnityEngine;

namespace Custom.SerializableDictionary
{
    /// <summary>
    /// Key to a ScriptableObject asset, as set in the scene.
    /// </summary>
    [Serializable]
    public class StringToScriptableObjectSerializableDictionary : SerializableDictionaryGeneric<string, ScriptableObject> { }
}
