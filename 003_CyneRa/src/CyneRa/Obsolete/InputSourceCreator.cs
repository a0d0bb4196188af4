/*
 * An empty component marked obsolete, with an Awake method that does nothing.
 */
using UnityEngine;

namespace CyneRa.Obsolete
{
    [System.Obsolete]
    public class InputSourceCreator : MonoBehaviour
    {
        private void Awake()
        {
        }
    }
}
