using UnityEngine;

namespace CyneRa.Legacy.OldPlanet
{
    /// <summary>
    /// What grows on a planet: the prefabs to scatter and how many. Saved planets keep the name and,
    /// for each placed item, its index into prefabs.
    /// </summary>
    [CreateAssetMenu(fileName = "PopulateData", menuName = "IxmeLix/PopulateData")]
    public class PopulateData : ScriptableObject
    {
        public string name;
        public GameObject[] prefabs = new GameObject[0];
        public int count = 20;
    }
}
