/*
 * Asset storing flat triangle indices, uuids, and LOD mesh tables keyed by string.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MantisLODEditor
{
    [System.Serializable]
    public class ProgressiveMesh : ScriptableObject
    {

        public int[] triangles;
        public string[] uuids;
        public Dictionary<string, Lod_Mesh_Table> lod_meshes_dic;


    }
}
