/*
 * Counts frames over one-second windows of time since level load and shows the last window's count
 * in the UILabel on the object named "FPSLabel", which Awake looks up.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class FpsCounter : MonoBehaviour
    {
        float timeA;
        /// <summary>
        /// The fps rate
        /// </summary>
        public int fps;
        /// <summary>
        /// The last performed fps
        /// </summary>
        public int lastFPS;
        /// <summary>
        /// The text style
        /// </summary>
        public GUIStyle textStyle;

        public UILabel Label;
        public GameObject tempGameObject;
        void Awake()
        {
            tempGameObject = GameObject.Find("FPSLabel");
            Label = tempGameObject.GetComponent<UILabel>();
            timeA = Time.timeSinceLevelLoad;
        }
        void Update()
        {
            if (Time.timeSinceLevelLoad - timeA <= 1)
            {
                fps++;
            }
            else
            {
                // The frame that ends a window takes this branch instead of fps++, so the +1
                // counts it.
                lastFPS = fps + 1;
                timeA = Time.timeSinceLevelLoad;
                fps = 0;
            }

            Label.text = "FPS : " + lastFPS;
        }
    }
}
