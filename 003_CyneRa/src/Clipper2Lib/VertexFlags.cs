/*
 * Vertex bit flags; each named value except None is one distinct bit.
 */
using System;

namespace Clipper2Lib
{
    [Flags]
    internal enum VertexFlags
    {
        None = 0,
        OpenStart = 1,
        OpenEnd = 2,
        LocalMax = 4,
        LocalMin = 8
    }
}
