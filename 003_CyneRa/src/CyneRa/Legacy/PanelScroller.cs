/*
 * Makes a button scroll a clipped NGUI scroll view one visible page per click in its Direction,
 * animated over the frames that follow. OnClick computes a clamped target for the clip centre and
 * sets isScrolling. LateUpdate then lerps toward that target and moves the panel by the remaining
 * gap each frame. A click cancels the paired oppositeDirectionButton's animation, and at the
 * content's end it can send functionName to eventReceiver before the bounds are recomputed and the
 * target is clamped again.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class PanelScroller : MonoBehaviour
	{
		public UIScrollView panelToScroll;
		public PanelScroller oppositeDirectionButton;
		public Direction direction = Direction.Right;
		public int additionalShift = 0;
		/// <summary>
		/// Read and cleared by the opposite button's OnClick.
		/// </summary>
		[HideInInspector]
		public bool isScrolling = false;
		public string functionName = "OnEndReached";

		/// <summary>
		/// Target and starting clip centres of the current animation, along with the time it began.
		/// </summary>
		Vector3 vPanelEndPosition;
		Vector3 vPanelStartPosition;
		float fStartTime;

		public GameObject eventReceiver;

		public enum Direction
		{
			Up,
			Down,
			Left,
			Right
		}

		void LateUpdate()
		{
			if (isScrolling)
			{
				// finalClipRegion holds the clip centre in x and y, and its width and height in z
				// and w.
				Vector4 vPanelClipRegion = panelToScroll.panel.finalClipRegion;
				float fVisibleDistance;
				if (direction == Direction.Left || direction == Direction.Right)
				{
					// Speed factor: t grows by 2 * width / distance per second, so a move takes
					// distance / (2 * width) seconds; a 400 px move in a 400 px wide panel takes
					// 0.5 s. Equal start and end give a factor of 1, which avoids dividing by
					// zero.
					fVisibleDistance = vPanelEndPosition.x == vPanelStartPosition.x ? 1.0f :
						2 * vPanelClipRegion.z / Mathf.Abs(vPanelEndPosition.x - vPanelStartPosition.x);
				}
				else
				{
					fVisibleDistance = vPanelEndPosition.y == vPanelStartPosition.y ? 1.0f :
						2 * vPanelClipRegion.w / Mathf.Abs(vPanelEndPosition.y - vPanelStartPosition.y);
				}
				// Lerp clamps t at 1, so the position lands exactly on the end and the equality
				// check below stops the scroll.
				Vector3 vPanelNewPosition = Vector3.Lerp(vPanelStartPosition, vPanelEndPosition, (Time.time - fStartTime) * fVisibleDistance);
				Vector3 vPanelRelativeMovement;
				if (direction == Direction.Left || direction == Direction.Right)
				{
					vPanelRelativeMovement = new Vector3(vPanelNewPosition.x - vPanelClipRegion.x, 0f, 0f);
				}
				else
				{
					vPanelRelativeMovement = new Vector3(0f, vPanelNewPosition.y - vPanelClipRegion.y, 0f);
				}
				// Moves the panel by the gap between the new position and the current clip centre,
				// negated for MoveRelative.
				panelToScroll.MoveRelative(-vPanelRelativeMovement);
				if (vPanelNewPosition == vPanelEndPosition)
				{
					isScrolling = false;
				}
			}
		}

		void OnClick()
		{
			// Does nothing without a clipped panel, or when the content fits along this button's
			// axis.
			if (!panelToScroll || !panelToScroll.panel || panelToScroll.panel.clipping == UIDrawCall.Clipping.None)
			{
				return;
			}
			if ((direction == Direction.Left || direction == Direction.Right) && !panelToScroll.shouldMoveHorizontally ||
				(direction == Direction.Up || direction == Direction.Down) && !panelToScroll.shouldMoveVertically)
			{
				return;
			}
			Vector4 vPanelClipRegion = panelToScroll.panel.finalClipRegion;
			Bounds boundsPanel = panelToScroll.bounds;
			Vector3 vPanelSize = boundsPanel.size;

			if (oppositeDirectionButton.isScrolling)
			{
				oppositeDirectionButton.isScrolling = false;
			}
			vPanelStartPosition = new Vector3(vPanelClipRegion.x, vPanelClipRegion.y, 0f);
			// While a scroll is still running, the new step is added to the old target, so quick
			// repeated clicks add up.
			if (!isScrolling)
			{
				vPanelEndPosition = vPanelStartPosition;
			}
			fStartTime = Time.time;
			switch (direction)
			{
				case Direction.Down:
					// One page down is the clip height plus additionalShift, clamped so the target
					// stays at or above -size.y + height. With height 300, shift 0 and content
					// 1000, the targets go 0, -300, -600, -700, and the last step is clamped.
					float fCorrectedY = vPanelEndPosition.y - 2 * vPanelClipRegion.w - additionalShift < -vPanelSize.y ?
						-vPanelSize.y + vPanelClipRegion.w : vPanelEndPosition.y - vPanelClipRegion.w - additionalShift;
					// A clamped step shorter than a page counts as reaching the end, as with the
					// 100 px step from -600 to -700. The receiver is messaged with no error if it
					// lacks the method, then the bounds are refreshed and the target is clamped
					// against the new size.
					if (null != eventReceiver && vPanelEndPosition.y - fCorrectedY < vPanelClipRegion.w + additionalShift)
					{
						eventReceiver.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
						panelToScroll.InvalidateBounds();
						vPanelSize = panelToScroll.bounds.size;
						fCorrectedY = vPanelEndPosition.y - 2 * vPanelClipRegion.w - additionalShift < -vPanelSize.y ?
							-vPanelSize.y + vPanelClipRegion.w : vPanelEndPosition.y - vPanelClipRegion.w - additionalShift;
					}
					// No animation starts when the target already equals the current clip centre.
					isScrolling = fCorrectedY != vPanelClipRegion.y;
					vPanelEndPosition += new Vector3(0f, fCorrectedY - vPanelEndPosition.y, 0f);
					break;
				case Direction.Up:
					// Up stops at 0: if a full page plus shift would pass 0, the target is 0.
					float fPanelDownMove = vPanelEndPosition.y + vPanelClipRegion.w + additionalShift > 0f ? 0f :
						vPanelEndPosition.y + vPanelClipRegion.w + additionalShift;
					isScrolling = fPanelDownMove != vPanelClipRegion.y;
					vPanelEndPosition += new Vector3(0f, fPanelDownMove - vPanelEndPosition.y, 0f);
					break;
				case Direction.Left:
					// Left also stops at 0, and takes a full page only when end.x exceeds the page
					// width plus shift.
					float fPanelLeftMove = vPanelEndPosition.x > vPanelClipRegion.z + additionalShift ?
						vPanelEndPosition.x - vPanelClipRegion.z - additionalShift : 0f;
					isScrolling = fPanelLeftMove != vPanelClipRegion.x;
					vPanelEndPosition += new Vector3(fPanelLeftMove - vPanelEndPosition.x, 0f, 0f);
					break;
				case Direction.Right:
					// Right mirrors Down, capping the target at size.x - width.
					float fCorrectedX = vPanelEndPosition.x + 2 * vPanelClipRegion.z + additionalShift < vPanelSize.x ?
						vPanelEndPosition.x + vPanelClipRegion.z + additionalShift : vPanelSize.x - vPanelClipRegion.z;

					if (null != eventReceiver && fCorrectedX - vPanelEndPosition.x < vPanelClipRegion.z + additionalShift)
					{
						eventReceiver.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
						panelToScroll.InvalidateBounds();
						vPanelSize = panelToScroll.bounds.size;
						fCorrectedX = vPanelEndPosition.x + 2 * vPanelClipRegion.z + additionalShift < vPanelSize.x ?
							vPanelEndPosition.x + vPanelClipRegion.z + additionalShift : vPanelSize.x - vPanelClipRegion.z;
					}

					isScrolling = fCorrectedX != vPanelClipRegion.x;
					vPanelEndPosition += new Vector3(fCorrectedX - vPanelEndPosition.x, 0f, 0f);
					break;
			}
		}
	}
}
