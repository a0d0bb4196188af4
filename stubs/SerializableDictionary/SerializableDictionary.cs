// Stand-in for SerializableDictionary (Serializable Dictionary asset): the holder of Storage<T>, the wrapper that lets array values be serialized.
using System;

public static class SerializableDictionary
{
    [Serializable]
    public class Storage<T>
    {
        public T data;
    }
}
