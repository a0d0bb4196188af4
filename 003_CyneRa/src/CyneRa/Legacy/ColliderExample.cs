/*
 * Each frame clears blocks in the terrain's PolygonGenerator grid inside a size-by-size square, or
 * a circle, around this object, and flags the generator to update when any block changed.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class ColliderExample : MonoBehaviour
	{
		public GameObject terrain;
		PolygonGenerator tScript;
		public bool circular;
		public int size = (4);
				
		void Start()
		{
			tScript = terrain.GetComponent<PolygonGenerator>();
		}
		
		void Update()
		{
			bool makeEdit = false;
			
			for (int i = 0; i < size; i++)
			{
				for (int j = 0; j < size; j++)
				{
					if (circular)
					{
						// Integer division is used: with size 4, offsets run from -2 to 1 and the
						// circle radius is 4/3 = 1.
						if ((  Vector2.Distance(new Vector2(i - (size / 2), j - (size / 2)), Vector2.zero)) <= (size / 3))
						{
							if (RemoveBlock( i - (size / 2), j - (size / 2) ))
							{
								makeEdit = true;
							}
						}
					}
					else if (RemoveBlock( i - (size / 2), j - (size / 2) ))
					{
						makeEdit = true;
					}
				}
			}
			
			if (makeEdit)
			{
				tScript.update = true;
			}
		}
		
		bool RemoveBlock (float offsetX, float offsetY)
		{
			int x = Mathf.RoundToInt(transform.position.x + offsetX);
			// The row is taken one unit above the object's position.
			int y = Mathf.RoundToInt(transform.position.y + 1 + offsetY);
			
			// Cells outside the grid are skipped, so editing near an edge clears only the part
			// that fits.
			if (x < tScript.blocks.GetLength(0) && y < tScript.blocks.GetLength(1) && x >= 0 && y >= 0)
			{
				if (tScript.blocks[x,y] != 0)
				{
					tScript.blocks[x,y] = 0;
					return true;
				}
			}
			
			return false;
		}
	}
}
