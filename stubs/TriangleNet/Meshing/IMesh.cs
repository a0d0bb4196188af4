// Stand-in for TriangleNet.Meshing.IMesh (Triangle.NET): a triangulation's vertices and triangles.
using System.Collections.Generic;
using TriangleNet.Geometry;
using TriangleNet.Topology;

namespace TriangleNet.Meshing
{
    public interface IMesh
    {
        ICollection<Vertex> Vertices { get; }
        ICollection<Triangle> Triangles { get; }
    }
}
