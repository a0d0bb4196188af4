using System;

namespace CyneRa.Common
{
    /// <summary>
    /// Sub-module name to its loader, set in the scene.
    /// </summary>
    [Serializable]
    public class SubModuleLoaderDictionary : Custom.SerializableDictionary.SerializableDictionaryGeneric<string, SubModuleLoaderBase> { }
}
