/*
 * Declares closed, Serializable subclasses of SerializableDictionary for fixed key and value
 * types, so those dictionaries can be used as serialized fields.
 */
using System;
using Custom.SerializableDictionary;
using DataModel;
using UnityEngine;

namespace CyneRa.Legacy
{
    [Serializable]
    public class StringStringDictionary : SerializableDictionary<string, string>
    {
    }

    [Serializable]
    public class ObjectColorDictionary : SerializableDictionary<UnityEngine.Object, Color>
    {
    }

    /// <summary>
    /// An array value needs its own storage type, which StringColorArrayDictionary passes as its
    /// third type argument.
    /// </summary>
    [Serializable]
    public class ColorArrayStorage : SerializableDictionary.Storage<Color[]>
    {
    }

    [Serializable]
    public class StringColorArrayDictionary : SerializableDictionary<string, Color[], ColorArrayStorage>
    {
    }

    [Serializable]
    public class MyClass
    {
        public int i;
        public string str;
    }

    [Serializable]
    public class QuaternionMyClassDictionary : SerializableDictionary<Quaternion, MyClass>
    {
    }

    /// <summary>
    /// Maps each ItemType to a GameObject.
    /// </summary>
    [Serializable]
    public class PrefabItemDictionary : SerializableDictionary<ItemType, GameObject>
    {
    }

    /// <summary>
    /// Maps each ItemType to an int count.
    /// </summary>
    [Serializable]
    public class WaveInfoDictioanry : SerializableDictionary<ItemType, int>
    {
    }

    [Serializable]
    public class CommandDictionary : SerializableDictionary<string, MiniGameKit.CommandInvoke>
    {
    }
}
