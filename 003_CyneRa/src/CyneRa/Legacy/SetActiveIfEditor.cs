/*
 * Deactivates its game object at Start unless running inside the editor.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class SetActiveIfEditor : MonoBehaviour
    {
        void Start()
        {
            gameObject.SetActive(Application.isEditor);
        }
    }
}
