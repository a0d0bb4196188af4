namespace MantisLODNativeRuntime
{
    /// <summary>
    /// A half-edge starting at the welded vertex `vertex` (original index `index`), on face `face`,
    /// followed by `next` around the face. cost is its collapse cost and pqIndex its heap slot
    /// (-1 when not queued); dirty is 1 while its cost waits to be recomputed.
    /// </summary>
    internal struct HalfEdge
    {
        public byte alive;
        public int pqIndex;
        public int vertex;
        public int index;
        public int face;
        public int next;
        public float cost;
        public byte dirty;
    }
}
