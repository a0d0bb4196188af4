/*
 * Links a scene GameObject with the voxel points it occupies and its item type, so a single point
 * can be matched back to the item by scanning those points.
 */
using DataModel;
using PicaVoxel;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class ItemObject
    {
        public GameObject itemObj;
        public PicaVoxelPoint[] points;
        public ItemType itemType;

        public ItemObject(GameObject itemObj, PicaVoxelPoint[] points, ItemType itemType)
        {
            this.itemObj = itemObj;
            this.points = points;
            this.itemType = itemType;
        }

        /// <summary>
        /// Compares each stored point with the type's == operator and returns on the first match;
        /// an empty array gives false, and a null array throws when the foreach starts.
        /// </summary>
        public bool ContainsPoint(PicaVoxelPoint point)
        {
            foreach (PicaVoxelPoint arrayPoint in points)
            {
                if (arrayPoint == point)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
