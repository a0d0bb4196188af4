using System;
using UnityEngine;

namespace CyneRa.Common.CameraEffect
{
    /// <summary>
    /// Camera effect type to the prefab spawned for it.
    /// </summary>
    [Serializable]
    public class CameraEffectToGameObjectDictionary : Custom.SerializableDictionary.SerializableDictionaryGeneric<CameraEffectType, GameObject> { }
}
