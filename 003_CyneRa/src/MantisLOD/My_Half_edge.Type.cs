namespace MantisLOD
{
    /// <summary>
    /// A corner of a face: the half-edge leaving vertex v on face, followed by next around the face.
    /// index is the original mesh vertex index that the corner writes into the triangle list.
    /// </summary>
    class My_Half_edge
    {
        public My_Half_edge(){}

        public My_Half_vertex v;
        public My_Half_face face;
        public My_Half_edge next;
        public int index;
    }
}
