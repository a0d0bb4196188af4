/*
 * Each frame compares the scaled widths of source and threshold. When source is wider, target
 * tweens to a y offset of threshold's height, positive if horizontal and negative otherwise;
 * otherwise the tween plays back.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class TriggerOnSizeThreshold : MonoBehaviour 
	{
		public UIWidget threshold;
		public UIWidget source;
		public TweenPosition target;
		public bool currentlyTriggered;

		public float sourceSize;
		public float thresholdSize;

		void Update () 
		{
			sourceSize = source.localSize.x * source.transform.localScale.x;
			thresholdSize = threshold.localSize.x * threshold.transform.localScale.x;

			if (sourceSize > thresholdSize)
			{
				target.to = new Vector3(0, horizontal ? threshold.localSize.y : -threshold.localSize.y, 0);
				target.PlayForward();
				currentlyTriggered = true;
			}
			else
			{
				target.PlayReverse();
				currentlyTriggered = false;
			}
		}

		public bool horizontal = true;
	}
}
