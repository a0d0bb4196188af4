namespace MinimumSpanningTree
{
    /// <summary>
    /// An undirected edge between two dense vertex ids (v1, v2) that also keeps the ids' source keys.
    /// </summary>
    class MST_Edge
    {
        public string Vertex1_UniqueId;
        public string Vertex2_UniqueId;
        public int v1;
        public int v2;
        public int weight;
    }
}
