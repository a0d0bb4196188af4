/*
 * On Awake, starts an endless linear iTween rotation about the chosen axis, either on this object
 * or, if any targets are listed, on each target instead.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class RotateOnAwake:MonoBehaviour
    {
        public string axis="y";
        public float time=7;
        
        public GameObject[] targets;
        void Awake()
        {
            if (targets == null || targets.Length == 0)
            {
                // iTween RotateBy counts in full turns, so -1 is one full backward turn about
                // axis, taking time seconds per loop.
                iTween.RotateBy(gameObject, iTween.Hash(axis, -1f, "time", time, "easetype", "linear", "looptype", "loop"));
            }
            else
            {
                foreach (var t in targets)
                {
                    iTween.RotateBy(t, iTween.Hash(axis, -1f, "time", time, "easetype", "linear", "looptype", "loop"));
                }
            }
        }
    }
}
