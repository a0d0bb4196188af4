using System;
using System.Collections.Generic;
using UnityEngine;

namespace Custom.SerializableDictionary
{
    /// <summary>
    /// UI button to the object it shows, as set in the scene.
    /// </summary>
    [Serializable]
    public class UIButtonToGameobjectSerializableDictionary : SerializableDictionaryGeneric<UnityEngine.UI.Button, GameObject> { }
}
