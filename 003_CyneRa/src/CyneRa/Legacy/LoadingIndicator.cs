/*
 * A loading overlay whose spinner rotates endlessly, starting on enable when spinAtStart is set or
 * whenever SetSize fits the overlay to a parent size.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class LoadingIndicator : MonoBehaviour
	{
		public UISprite background;
		public UISprite spinner;
		public UIForwardEvents forwardEvents;
		public bool spinAtStart;

		private void OnEnable()
		{
			if (spinAtStart)
			{
				iTween.RotateBy(spinner.gameObject, iTween.Hash("z", -1, "time", 3f, "easetype", "easeInOutQuad", "looptype", "loop"));
			}
		}

		private void OnDisable()
		{
			CancelInvoke();
		}

		public void DeleteMe()
		{
			transform.parent = transform.parent.parent;
			DestroyImmediate(gameObject);
		}

		public void SetSize(Vector3 vParentSize)
		{
			if (background == null)
				return;
			background.SetDimensions((int)vParentSize.x, (int)vParentSize.y);

			// Uses the smaller side minus a 20-unit margin and only ever shrinks the spinner.
			// Example: 200×120 gives 100, so a 128-wide spinner becomes 100×100.
			var fDim = vParentSize.x < vParentSize.y ? vParentSize.x : vParentSize.y;
			fDim = fDim - 20;

			if (fDim < spinner.width)
				spinner.SetDimensions((int)fDim, (int)fDim);

			// Starts a looping spin whatever spinAtStart is set to.
			iTween.RotateBy(spinner.gameObject, iTween.Hash("z", -1, "time", 3f, "easetype", "easeInOutQuad", "looptype", "loop"));
		}
	}
}
