/*
 * Serializable settings for one scene change request: the scene name, load mode, whether progress
 * is shown and whether the scene becomes active.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CyneRa.Common
{
    [System.Serializable]
    public class SceneChangeConfig
    {
        public string sceneName;
        public LoadSceneMode sceneLoadMode;
        public bool showProgress;
        public bool isActiveScene;

        /// <summary>
        /// Both flags default to true when omitted.
        /// </summary>
        public SceneChangeConfig(string name, LoadSceneMode loadMode, bool enableProgress = true, bool setToActive = true)
        {
            sceneName = name;
            sceneLoadMode = loadMode;
            showProgress = enableProgress;
            isActiveScene = setToActive;
        }
    }
}
