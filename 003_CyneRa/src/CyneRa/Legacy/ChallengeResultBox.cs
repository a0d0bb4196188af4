using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>
    /// A challenge's result box; its indices are the assessment's ResultIndex values (0 satisfactory, 2 below: a fail).
    /// </summary>
    public class ChallengeResultBox : MonoBehaviour
    {
        public enum ResultIndices
        {
            NONE = 0,
            FAIL = 2
        }
    }
}
