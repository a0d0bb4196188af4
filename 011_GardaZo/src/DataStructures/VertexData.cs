/*
 * Holds one vertex's position, normal, HalfEdgeHandle to an outgoing half-edge, bevel weight and
 * deleted flag.
 */
using UnityEngine;

namespace GardaZo.DataStructures
{
    public struct VertexData
    {
        public Vector3 Position;
        public Vector3 Normal;
        public HalfEdgeHandle OutgoingHalfEdge;
        public float BevelWeight;
        public bool IsDeleted;
    }
}
