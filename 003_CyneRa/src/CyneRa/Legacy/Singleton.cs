using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Scene-wide single component of type T (World is one). Instance is the component found in the
    /// loaded scenes, looked up on first use and again once the found one is destroyed.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                }
                return _instance;
            }
        }
    }
}
