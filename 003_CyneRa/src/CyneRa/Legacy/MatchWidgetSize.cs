using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Scales this object to the widget's width and height every frame, keeping its own z scale.
    /// </summary>
    public class MatchWidgetSize : MonoBehaviour
    {
        public UIWidget target;

        // Update is called once per frame
        void Update()
        {
            transform.localScale = new Vector3(target.width, target.height, transform.localScale.z);
        }
    }
}
