using System;
using UnityEngine;

namespace CyneRa.Common
{
    /// <summary>
    /// Part name to the scene transforms of that name.
    /// </summary>
    [Serializable]
    public class StringToTransformSerializableDictionary : Custom.SerializableDictionary.SerializableDictionaryGeneric<string, System.Collections.Generic.List<Transform>> { }
}
