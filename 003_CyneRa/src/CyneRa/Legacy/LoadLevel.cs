/*
 * Additively loads the scene named in levelName when PerformAction is called: asynchronously,
 * waiting frame by frame until it is done, when Application.HasProLicense is true, and otherwise
 * synchronously.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CyneRa.Legacy
{
	public class LoadLevel : MonoBehaviour
	{
		public string levelName;
		
		public void PerformAction()
		{
			StartCoroutine(LoadLevelNow());
		}

		private IEnumerator LoadLevelNow()
		{
			if (Application.HasProLicense())
			{
				var ao = SceneManager.LoadSceneAsync(levelName, LoadSceneMode.Additive);
				while (!ao.isDone)
				{
					yield return null;
				}
			}
			else
				SceneManager.LoadScene(levelName, LoadSceneMode.Additive);
		}
	}
}
