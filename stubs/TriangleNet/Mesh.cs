// Stand-in for TriangleNet.Mesh (Triangle.NET): the result of a triangulation.
using System.Collections.Generic;
using TriangleNet.Geometry;
using TriangleNet.Meshing;
using TriangleNet.Topology;

namespace TriangleNet
{
    /// <summary>
    /// This holds only vertices and triangles; Triangle.NET's Mesh also keeps segments, edges and
    /// bounds.
    /// </summary>
    public class Mesh : IMesh
    {
        internal Mesh(List<Vertex> vertices, List<Triangle> triangles)
        {
            Vertices = vertices;
            Triangles = triangles;
        }

        public ICollection<Vertex> Vertices { get; }
        public ICollection<Triangle> Triangles { get; }
    }
}
