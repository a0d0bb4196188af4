// Stand-in for UnityEngine.ProBuilder.Face (ProBuilder package): the triangle indices of one face, its distinct vertices and its edges.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.ProBuilder
{
    public sealed class Face
    {
        readonly List<int> m_Indexes;

        public Face(IEnumerable<int> indexes)
        {
            m_Indexes = new List<int>(indexes);
        }

        public IList<int> indexes => m_Indexes.AsReadOnly();

        public IList<int> distinctIndexes => m_Indexes.Distinct().ToList().AsReadOnly();

        /// <summary>The outer edges of the face: triangle edges not shared with another triangle of it.</summary>
        public IList<Edge> edges
        {
            get
            {
                var all = new List<Edge>();
                for (int t = 0; t + 2 < m_Indexes.Count; t += 3)
                {
                    for (int k = 0; k < 3; k++)
                        all.Add(new Edge(m_Indexes[t + k], m_Indexes[t + (k + 1) % 3]));
                }
                return all.Where(e => !all.Any(o => o.a == e.b && o.b == e.a)).ToList();
            }
        }
    }
}
