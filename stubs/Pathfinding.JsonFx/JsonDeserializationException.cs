// Stand-in for Pathfinding.Serialization.JsonFx.JsonDeserializationException (A* Pathfinding's bundled JsonFx): thrown for text that is not JSON.
using System;

namespace Pathfinding.Serialization.JsonFx
{
    public class JsonDeserializationException : Exception
    {
        public JsonDeserializationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
