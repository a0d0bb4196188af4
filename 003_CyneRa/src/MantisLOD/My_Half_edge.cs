/*
 * Record types: one pairs a half-edge with from/to indices, the other traces an operation between
 * two vertices with its erased faces, updated edge indices and a safe flag that defaults to true.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MantisLOD
{
    class My_Half_edge_index
    {
        public My_Half_edge_index(){}

        public My_Half_edge edge;
        public int index_from;
        public int index_to;
    }

    class My_Half_trace
    {
        public My_Half_trace(){ safe = true; }

        public bool safe;
        public My_Half_vertex v_from;
        public My_Half_vertex v_to;
        public List<My_Half_face> erased_faces = new List<My_Half_face>();
        public List<My_Half_edge_index> updated_edge_indices = new List<My_Half_edge_index>();
    }
}
