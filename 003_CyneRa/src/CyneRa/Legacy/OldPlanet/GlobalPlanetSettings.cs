/*
 * Asset holding the pools of layer, ocean and population presets and the star backdrop ranges that
 * planet generation draws from. Each getter picks one element uniformly, and an empty array throws
 * because Random.Range(0, 0) returns index 0.
 */
using UnityEngine;

namespace CyneRa.Legacy.OldPlanet
{
    [CreateAssetMenu(fileName = "GlobalPlanetSettings", menuName = "GlobalPlanetSettings")]
    public class GlobalPlanetSettings : ScriptableObject
    {
        public PopulateData[] populationOptions;
        public LayerData[] layerDatas;
        public OceanData[] oceanDatas;
        public StarOptions starOptions;

        public LayerData GetRandomLayerData()
        {
            return layerDatas[Random.Range(0, layerDatas.Length)];
        }

        public OceanData GetRandomOceanData()
        {
            return oceanDatas[Random.Range(0, oceanDatas.Length)];
        }

        public PopulateData GetRandomPopulateData()
        {
            return populationOptions[Random.Range(0, populationOptions.Length)];
        }
        
        [System.Serializable]
        public struct StarOptions
        {
            public Color[] backgroundColours;
            public Gradient[] starGradients;
            
            /// <summary>
            /// PlanetGenerator uses the int overload of Random.Range with these values, so
            /// maxStarCount itself is never chosen.
            /// </summary>
            public int minStarCount;
            public int maxStarCount;
            
            public float minSquash;
            public float maxSquash;
        }
    }
}
