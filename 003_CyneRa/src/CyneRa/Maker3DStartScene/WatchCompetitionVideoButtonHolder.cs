using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.Maker3DStartScene
{
    /// <summary>
    /// Button that plays the competition video via ReferenceManagerStart.
    /// </summary>
    public class WatchCompetitionVideoButtonHolder : MonoBehaviour
    {
        private void OnClick()
        {
            // Does nothing when the start scene's reference manager is absent, such as outside
            // that scene.
            if (ReferenceManagerStart.Instance != null)
            {
                ReferenceManagerStart.Instance.WatchCompetitionVideoButtonPressed();
            }
        }
    }
}
