/*
 * Each time the panel is enabled, it shows the mission description from the external data
 * blackboard. The entry under PlanetCollab_Mission_ChallengeCourseDescription must be a (name,
 * description) string tuple. If the entry is missing or of another type, the text keeps its
 * previous value.
 */
using TMPro;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    using Custom.PriorityEventService;

    public class PlanetCollab_MissionUI : MonoBehaviour
    {
        [SerializeField]
        protected DataBlackboard _externalDataBlackboard;

        [SerializeField]
        private TextMeshProUGUI _missionText;

        private void OnEnable()
        {
            RefreshMissionUI();
        }

        private void RefreshMissionUI()
        {
            if (_externalDataBlackboard.TryGetData("PlanetCollab_Mission_ChallengeCourseDescription", out var missionData))
            {
                var resultTuple = missionData as (string missionName, string missionDescription)?;
                if (resultTuple.HasValue)
                {
                    _missionText.text = resultTuple.Value.missionDescription;
                }
            }
        }
    }
}
