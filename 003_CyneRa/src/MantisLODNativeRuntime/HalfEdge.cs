namespace MantisLODNativeRuntime
{
    /// <summary>
    /// A half-edge starting at the welded vertex `vertex` (original index `index`), on face `face`,
    /// followed by `next` around the face. cost is its collapse cost and pqIndex its heap slot
    /// (-1 when not queued).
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
    }
}
