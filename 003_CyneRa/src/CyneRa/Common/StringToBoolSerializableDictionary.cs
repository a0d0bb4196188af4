using System;

namespace CyneRa.Common
{
    /// <summary>
    /// Object name to a kept on/off state.
    /// </summary>
    [Serializable]
    public class StringToBoolSerializableDictionary : Custom.SerializableDictionary.SerializableDictionaryGeneric<string, bool> { }
}
