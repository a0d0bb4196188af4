/*
 * A serializable holder that pairs a shader name with one color and has no methods.
 */
using CyneRa.Common;
using UnityEngine.Serialization;

namespace CyneRa.PlanetCollabScene.DataCaching
{
    [System.Serializable]
    public class PlanetMaterialCachingData
    {
        public string shaderName;
        public SerializableColor color;
    }
}
