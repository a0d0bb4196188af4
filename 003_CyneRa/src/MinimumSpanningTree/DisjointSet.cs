namespace MinimumSpanningTree
{
    /// <summary>
    /// Union-find over the ids 0..size-1 with path compression and union by rank. Every id starts
    /// as its own set; makeset puts one id back into a set of its own.
    /// </summary>
    class DisjointSet
    {
        private readonly int[] parent;
        private readonly int[] rank;

        public DisjointSet(int size)
        {
            parent = new int[size];
            rank = new int[size];
            for (int i = 0; i < size; i++)
            {
                parent[i] = i;
            }
        }

        public void makeset(int x)
        {
            parent[x] = x;
            rank[x] = 0;
        }

        public int findset(int x)
        {
            if (parent[x] != x)
            {
                parent[x] = findset(parent[x]);
            }
            return parent[x];
        }

        public void union(int x, int y)
        {
            int rootX = findset(x);
            int rootY = findset(y);
            if (rootX == rootY) return;
            if (rank[rootX] < rank[rootY])
            {
                parent[rootX] = rootY;
            }
            else if (rank[rootX] > rank[rootY])
            {
                parent[rootY] = rootX;
            }
            else
            {
                parent[rootY] = rootX;
                rank[rootX]++;
            }
        }
    }
}
