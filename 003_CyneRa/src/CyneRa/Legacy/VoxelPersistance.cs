/*
 * Holds static, process-wide voxel editing state: the selected colour and value, brush anchors,
 * brush voxel data and size, the selection box, brush transform values and an animation frame
 * clipboard. These fields are not tied to any instance, so any code can read or write them.
 * GetSelectedColor checks the block buttons on ReferenceManagerStart and returns a fixed colour
 * index for the first selected one, falling back to SelectedColor.
 */
using UnityEngine;
using PicaVoxel;
using CyneRa.Legacy;
using CyneRa.Drawing;

namespace CyneRa.Legacy
{
	public class VoxelPersistance : MonoBehaviour
	{
		public static int SelectedColor = 0;
		public static byte SelectedValue = 0x80;
		
		public enum AnchorX { Left, Center, Right };
		public static AnchorX BrushAnchorX = AnchorX.Center;
		public enum AnchorY { Bottom, Center, Top };
		public static AnchorY BrushAnchorY = AnchorY.Center;
		public enum AnchorZ { Front, Center, Back };
		public static AnchorZ BrushAnchorZ = AnchorZ.Back;
		
		public static bool BrushReplace = false;
		
		/// <summary>
		/// Brush holds the copied voxels and BrushSize gives their dimensions, so the two must be
		/// set together.
		/// </summary>
		public static Voxel[] Brush;
		public static PicaVoxelPoint BrushSize;
		/// <summary>
		/// The selection box starts from (0,0,0) to (31,31,31).
		/// </summary>
		public static PicaVoxelBox SelectBox = new PicaVoxelBox(0, 0, 0, 31, 31, 31);
		public static PicaVoxelBox BrushSourceBounds;
		public static Vector3 BrushRotationCentre;

		public static Vector3 BrushDragOffset;
		public static Vector3 BrushRotation;
		public static Vector3 BrushRotationQuantised;
		public static Vector3 BrushScale;
		public static GameObject BrushTransformObject;

		/// <summary>
		/// The clipboard voxels are paired with AnimFrameClipboardSize in the same way as Brush and
		/// BrushSize.
		/// </summary>
		public static Voxel[] AnimFrameClipboard;
		public static PicaVoxelPoint AnimFrameClipboardSize;

        public static int GetSelectedColor()
        {
            // The buttons are checked in a fixed order, so if both ice and lava are selected, ice
            // wins and 253 is returned.
            if (ReferenceManagerStart.Instance.addIceBlockButton.isSelected)
            {
                return 253;
            }
            else if (ReferenceManagerStart.Instance.addLavaBlockButton.isSelected)
            {
                return 252;
            }
            else if (ReferenceManagerStart.Instance.addGrassBlockButton.isSelected)
            {
                return 246;
            }
            else if (ReferenceManagerStart.Instance.addBrickBlockButton.isSelected)
            {
                return 245;
            }
            else if (ReferenceManagerStart.Instance.addStoneBlockButton.isSelected)
            {
                return 244;
            }
            else if (ReferenceManagerStart.Instance.addWoodBlockButton.isSelected)
            {
                return 243;
            }

            // When no block button is selected, the colour set in SelectedColor is used.
            return SelectedColor;
        }
	}
}
