/*
 * Each time it is enabled, shows either the desktop panel or the mobile panel, picking mobile only
 * when PerfManager exists and reports a small screen.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class PanelByDevice : MonoBehaviour
	{
		public GameObject desktopPanel;
		public GameObject mobilePanel;

		void OnEnable()
		{
			Set();
		}

		public void Set()
		{
			bool isMobile = (PerfManager.Instance != null && PerfManager.Instance.isSmallScreen);
			desktopPanel.SetActive(!isMobile);
			mobilePanel.SetActive(isMobile);
		}
	}
}
