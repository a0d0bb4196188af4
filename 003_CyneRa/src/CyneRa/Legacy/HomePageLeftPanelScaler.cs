/*
 * Once at Start, widens this panel's clip region to the screen width left of rightPanel, measured
 * on a 768-unit-high layout.
 */
using UnityEngine;

namespace CyneRa.Legacy {

public class HomePageLeftPanelScaler : MonoBehaviour
{
	public UIPanel rightPanel;

	private void Start()
	{
		UIPanel panel = base.gameObject.GetComponent<UIPanel>();
		UIRoot root = NGUITools.FindInParents<UIRoot>(base.gameObject);
		// Integer division: a 1920x1080 screen gives 1920*768/1080 = 1365, and a 400-wide right
		// panel leaves 965.
		float width = Screen.width * 768 / Screen.height - rightPanel.baseClipRegion.z;
		if (root.pixelSizeAdjustment != 1f)
		{
			float scale = panel.baseClipRegion.w / 768f;
			width *= scale;
		}
		panel.baseClipRegion = new Vector4(panel.baseClipRegion.x, panel.baseClipRegion.y, width, panel.baseClipRegion.w);
	}
}
}
