/*
 * Holds a scene reference to curves, reached through the static Instance set in Awake; the last
 * one to wake wins.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

namespace CyneRa.Legacy
{
    public class Home3DSceneManager : MonoBehaviour
    {
        public GameObject curves;
        public static Home3DSceneManager Instance;

        void Awake()
        {
            Instance = this;
        }
    }
}
