using UnityEngine;

namespace CyneRa.Obsolete
{
    /// <summary>
    /// Empty component kept only so existing scene references still resolve.
    /// </summary>
    [System.Obsolete]
    public class ComposeScene : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
