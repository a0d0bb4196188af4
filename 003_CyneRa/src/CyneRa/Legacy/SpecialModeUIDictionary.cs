using System;
using Custom.SerializableDictionary;

namespace CyneRa.Legacy
{
    /// <summary>
    /// The special-mode pages by mode, as set in the scene.
    /// </summary>
    [Serializable]
    public class SpecialModeUIDictionary : SerializableDictionaryGeneric<SpecialModeUIType, SpecialModeUIBase> { }
}
