/*
 * An empty component whose only member is a parameterless constructor that does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Obsolete
{
    public class MeshEditerGui : MonoBehaviour
    {
        public MeshEditerGui()
        {
        }
    }
}
