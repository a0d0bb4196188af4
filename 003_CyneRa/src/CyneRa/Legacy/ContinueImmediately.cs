/*
 * Loads the scene named by levelName one tenth of a second after Start runs.
 */
using System;
using UnityEngine;

namespace CyneRa.Legacy
{
	[Obsolete("Unused.")]
	public class ContinueImmediately : MonoBehaviour
	{
		public string levelName;

		private void Start()
		{
			Invoke("LoadLevel", 0.1f);
		}

		private void LoadLevel()
		{
			Application.LoadLevel(levelName);
		}
	}
}
