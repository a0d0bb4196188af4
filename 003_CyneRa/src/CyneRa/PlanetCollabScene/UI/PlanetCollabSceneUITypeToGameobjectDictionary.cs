/*
 * Inspector-serializable dictionary that maps each in-scene UI type to a GameObject through the
 * generic serializable dictionary base.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace CyneRa.PlanetCollabScene.UI
{
    [Serializable]
    public class PlanetCollabSceneUITypeToGameobjectDictionary : Custom.SerializableDictionary.SerializableDictionaryGeneric<PlanetCollabInSceneUIType, GameObject>
    {
        
    }
}
