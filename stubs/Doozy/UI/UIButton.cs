// Stand-in for Doozy.Engine.UI.UIButton (Doozy UI): a button component over a UnityEngine.UI.Button on the same object.
using UnityEngine;

namespace Doozy.Engine.UI
{
    public class UIButton : MonoBehaviour
    {
        public UnityEngine.UI.Button Button
        {
            get
            {
                var button = GetComponent<UnityEngine.UI.Button>();
                return button != null ? button : gameObject.AddComponent<UnityEngine.UI.Button>();
            }
        }
    }
}
