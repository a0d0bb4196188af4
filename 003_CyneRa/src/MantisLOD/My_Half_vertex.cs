/*
 * Vertex record of a half-edge mesh holding liveness, boundary and symmetry flags, a position and
 * its edge list, plus a Vector3 equality comparer with a small tolerance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MantisLOD
{
    class My_Half_vertex
    {
        public My_Half_vertex()
        { 
            alive = true; 
            on_boundary = false;
            on_symmetry = false;
        }

        public bool alive;
        public bool on_boundary;
        public bool on_symmetry;
        
        public Vector3 position;
        public List<My_Half_edge> edges = new List<My_Half_edge>();
    }

    class Vector3Comparer : IEqualityComparer<Vector3>
    {
        /// <summary>
        /// Two vectors match when each pair of components differs by at most 0.0000001. For
        /// example, x values 0 and 0.00000005 match, while 0 and 0.0000002 do not.
        /// </summary>
        public bool Equals(Vector3 vec1, Vector3 vec2)
        {
            return (vec1.x + 0.0000001f >= vec2.x && vec1.x <= vec2.x + 0.0000001f)
                && (vec1.y + 0.0000001f >= vec2.y && vec1.y <= vec2.y + 0.0000001f)
                && (vec1.z + 0.0000001f >= vec2.z && vec1.z <= vec2.z + 0.0000001f);
        }

        /// <summary>
        /// XORs the hashes of the exact component values.
        /// </summary>
        public int GetHashCode(Vector3 vec)
        {
            return vec.x.GetHashCode() ^ vec.y.GetHashCode() ^ vec.z.GetHashCode();
        }
    }
}
