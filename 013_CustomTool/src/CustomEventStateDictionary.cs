/*
 * Serializable dictionary mapping string keys to CustomEventStateGeneric components.
 */
using Custom.SerializableDictionary;
using System;

namespace Custom.Tool
{
    [Serializable]
    public class CustomEventStateDictionary : SerializableDictionaryGeneric<string, CustomEventStateGeneric>
    {
    }
}
