/*
 * Keeps an inspector-edited PlanetCollabConfigSettings template and hands out separate copies of
 * it.
 */
using CyneRa.Common.DataModels;
using Newtonsoft.Json;
using UnityEngine;

namespace CyneRa.Common.DataModels
{
    [CreateAssetMenu(fileName = "PlanetCollab_ConfigSettings", menuName = "CyneRa/PlanetCollab/PlanetCollab_ConfigSettings", order = 1)]
    public class PlanetCollabConfigScriptable : ScriptableObject
    {
        [Header("Inspector Datas")]
        [SerializeField] private PlanetCollabConfigSettings _templateSettings;

        public PlanetCollabConfigSettings GetTemplateSettingsCopy()
        {
            // A JSON round trip gives a deep copy, so edits to the result never reach the asset's
            // template; only members Json.NET serializes are carried over.
            return JsonConvert.DeserializeObject<PlanetCollabConfigSettings>(JsonConvert.SerializeObject(_templateSettings));
        }
    }
}
