using System;
using UnityEngine;

namespace Sketch.UI
{
    /// <summary>
    /// Primitive mesh id to the position, rotation (euler) and uniform scale a placed solid starts with.
    /// </summary>
    [Serializable]
    public class TransformSerializableDictionary : Custom.SerializableDictionary.SerializableDictionaryGeneric<string, TransformSerializableDictionary.TransformOffset>
    {
        [Serializable]
        public class TransformOffset
        {
            public Vector3 Position;
            public Vector3 Rotation;
            public float Scale = 1f;
        }
    }
}
