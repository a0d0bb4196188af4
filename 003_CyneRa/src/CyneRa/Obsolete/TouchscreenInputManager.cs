/*
 * An empty component marked obsolete, with an OnEnable method that does nothing.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace CyneRa.Obsolete
{
    [System.Obsolete]
    public class TouchscreenInputManager : MonoBehaviour
    {
        protected void OnEnable()
        {
        }
    }
}
