/*
 * At start, when PerfManager reports a small screen, enables the replacement object and disables
 * this one.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class SubstituteOnSmallScreens : MonoBehaviour
	{
		public GameObject replacement;

		private void Start()
		{
			if(PerfManager.Instance.isSmallScreen)
			{
				replacement.SetActive(true);
				gameObject.SetActive(false);
			}
		}
	}
}
