using UnityEngine;

namespace MantisLODEditor
{

    public class Mantis_Mesh
    {

        public Mesh mesh;
        public int index;
        public string uuid;

        /// <summary>
        /// The origin triangle indices.
        /// Each sub mesh has one element.
        /// </summary>
        public int[][] origin_triangles;

        public int[] out_triangles;
        public int out_count;

        /// <summary>
        /// index -1, null uuid and out_count 0 mark an instance not yet assigned.
        /// </summary>
        public Mantis_Mesh()
        {
            this.index = -1;
            this.uuid = null;
            this.out_count = 0;
        }
    }

}
