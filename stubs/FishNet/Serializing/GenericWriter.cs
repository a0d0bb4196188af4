// Stand-in for FishNet.Serializing.GenericWriter<T> (FishNet, asset store): the writer registered for a type, used by
// Writer.Write<T> and by the list and dictionary writers.
using System;

namespace FishNet.Serializing
{
    public static class GenericWriter<T>
    {
        public static Action<Writer, T> Write { get; private set; }

        public static void SetWrite(Action<Writer, T> value) { Write = value; }
    }
}
