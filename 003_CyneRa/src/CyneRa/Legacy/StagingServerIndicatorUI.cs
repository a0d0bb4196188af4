/*
 * Labels the screen with the active server environment, anchoring the label root to the given
 * camera. The Staging and UAEStaging regions get fixed names. A development build or the
 * dev-server flag overrides that text and also shows the dev server address.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class StagingServerIndicatorUI : MonoBehaviour
	{
		public void InitUI(EnuRegion activeRegion, Camera anchorCamera, bool isDevelopmentBuild, bool useDevServer, string devServerAddess)
		{
			rootAnchor.uiCamera = anchorCamera;
			rootAnchor.container = anchorCamera.gameObject;
			rootAnchor.enabled = true;
			switch (activeRegion)
			{
			case EnuRegion.Staging:
				stagingLabel.text = "Staging Server";
				stagingLabel.gameObject.SetActive(true);
				break;
			case EnuRegion.UAEStaging:
				stagingLabel.text = "UAEStaging Server";
				stagingLabel.gameObject.SetActive(true);
				break;
			default:
				stagingLabel.gameObject.SetActive(false);
				break;
			}
			// The address label is hidden first so it appears only in the development case. Region
			// Staging with both flags false shows just "Staging Server".
			devServerLabel.gameObject.SetActive(false);
			if (isDevelopmentBuild || useDevServer)
			{
				stagingLabel.text = "Development Build";
				stagingLabel.gameObject.SetActive(true);
				devServerLabel.text = devServerAddess;
				devServerLabel.gameObject.SetActive(true);
			}
		}

		public UIAnchor rootAnchor;

		public UILabel stagingLabel;

		public UILabel devServerLabel;
	}
}
