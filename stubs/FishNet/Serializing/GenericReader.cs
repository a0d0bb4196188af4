// Stand-in for FishNet.Serializing.GenericReader<T> (FishNet, asset store): the reader registered for a type, used by
// Reader.Read<T> and by the list and dictionary readers.
using System;

namespace FishNet.Serializing
{
    public static class GenericReader<T>
    {
        public static Func<Reader, T> Read { get; private set; }

        public static void SetRead(Func<Reader, T> value) { Read = value; }
    }
}
