/*
 * Pairs a face with a second face handle, AttachedFrep.
 */
using GardaZo.DataStructures;

namespace GardaZo.Bevel.UVSystem
{
    public struct UVFace
    {
        public FaceHandle Face;
        public FaceHandle AttachedFrep;
    }
}
