/*
 * Concrete serializable dictionary type that maps MeshType keys to string values.
 */
using Custom.SerializableDictionary;

using DataModel;

using System;


namespace CyneRa.Common
{
    [Serializable]
    public class MeshTypeToStringSerializableDictionary : SerializableDictionaryGeneric<MeshType, string>
    {
    }

}
