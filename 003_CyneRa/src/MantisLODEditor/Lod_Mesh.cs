/*
 * Plain data holders that pair a mesh with its triangle count and group such levels under an
 * origin mesh and its containers.
 */
using UnityEngine;

namespace MantisLODEditor
{

    public class Lod_Mesh
    {
        public Mesh mesh;
        public int triangle_count;
  
    };

    public class Lod_Mesh_Table
    {
        public Mesh origin_mesh;
        public System.Collections.Generic.List<Component> containers;
        public Lod_Mesh[] lod_meshes;


    }


}
