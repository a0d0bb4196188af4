/*
 * Serializable dictionary mapping each busy-indicator type to a GameObject, kept in a
 * ScriptableObject asset that can be created from the PlanetCollab asset menu.
 */
using Custom.SerializableDictionary;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    [System.Serializable]
    public class PlanetCollabBusyIndicatorUIDictionary :
        SerializableDictionaryGeneric<PlanetCollabBusyIndicatorUIType, GameObject > { }

    [CreateAssetMenu(fileName ="PlanetCollabBusyIndicatorUIDictionaryScriptable", menuName = "PlanetCollab/PlanetCollabBusyIndicatorUIDictionaryScriptable")]
    public class PlanetCollabBusyIndicatorUIDictionaryScriptable : ScriptableObject
    {
        public PlanetCollabBusyIndicatorUIDictionary planetCollabBusyIndicatorUIDictionary;
    }
}
