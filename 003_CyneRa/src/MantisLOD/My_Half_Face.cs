/*
 * Face record of a half-edge mesh: liveness flag, material ID, one edge and a normal.
 */
using UnityEngine;

namespace MantisLOD
{
    class My_Half_face
    {
        public My_Half_face(){
            alive = true;
        }
        
        public bool alive;
        public int mat; // material ID
        
        public My_Half_edge edge;
        
        public Vector3 n; // normal
    }
}
