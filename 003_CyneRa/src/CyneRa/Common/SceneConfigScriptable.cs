/*
 * Asset that holds a scene's load settings and is created from a project menu entry; sceneName
 * follows the assigned scene reference.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CyneRa.Common
{
	[CreateAssetMenu(fileName = "SceneConfigScriptable", menuName = "CyneRa/SceneConfig/SceneConfigScriptable", order = 1)]
	public class SceneConfigScriptable : ScriptableObject
	{
		[Header("Settings")]
        [Tooltip("The unity scene name, will be automatically set when new local scene field is assigned.")]
		public string sceneName;
		[Tooltip("If it set to be the active scene when the target scene is loaded.")]
		public bool setToActiveScene;
        [Tooltip("If the scene loading screen is visible or not.")]
		public bool showLoadingProgress;
        [Tooltip("Indicates the scene loading mode.")]
		public LoadSceneMode sceneLoadMode;
        [Tooltip("The unity scene reference.")]
		public UnityEngine.Object localScene;

		/// <summary>
		/// Unity calls this in the editor when a value changes. With a scene assigned, it
		/// overwrites sceneName with that object's name; with none assigned, sceneName keeps
		/// whatever was typed.
		/// </summary>
		private void OnValidate()
		{
			if (localScene == null)
			{
				return;
			}

			sceneName = localScene.name;
		}
    }
}
