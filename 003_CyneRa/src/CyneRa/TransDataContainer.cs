using UnityEngine;

namespace CyneRa
{
    /// <summary>
    /// Where a mesh sits for an STL export: its object's transform and its kind (0 a static prop,
    /// 1 a baked skinned body).
    /// </summary>
    public class TransDataContainer
    {
        public Transform objTransform;
        public int category;
    }
}
