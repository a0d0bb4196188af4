using System;
using Custom.SerializableDictionary;

namespace CyneRa.Legacy
{
    /// <summary>
    /// The replayer's pages by name, as set in the scene.
    /// </summary>
    [Serializable]
    public class ReplayerUIDictionary : SerializableDictionaryGeneric<ReplayerUIPage, ReplayUIBase> { }
}
