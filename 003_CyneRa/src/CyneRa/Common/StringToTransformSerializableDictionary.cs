using System;
using UnityEngine;

namespace CyneRa.Common
{
    /// <summary>
    /// Transform name to scene transform.
    /// </summary>
    [Serializable]
    public class StringToTransformSerializableDictionary : Custom.SerializableDictionary.SerializableDictionaryGeneric<string, Transform> { }
}
