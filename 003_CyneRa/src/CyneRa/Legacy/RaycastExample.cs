/*
 * Each frame casts a ray from this object toward the target and sets a terrain grid block to 1
 * next to the surface it hits.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class RaycastExample : MonoBehaviour
	{
		public GameObject terrain;
		PolygonGenerator tScript;
		public GameObject target;
		LayerMask layerMask = 1 << 0; //Layer Mask is used so we only affect certain objects with a raycast
		
		void Start ()
		{
			tScript = terrain.GetComponent<PolygonGenerator>();
		}
		
		void Update ()
		{
			RaycastHit hit;
			
			float distance = Vector3.Distance (transform.position, target.transform.position);
			
			// The ray length is the distance to the target, so surfaces behind the target are
			// ignored.
			if (Physics.Raycast(transform.position, (target.transform.position - transform.position).normalized, out hit, distance, layerMask))
			{
				Debug.DrawLine(transform.position, hit.point, Color.red);
				
				
				Vector2 temporaryHit = new Vector2(hit.point.x, hit.point.y);
				// Stepping half a unit along the hit normal moves the point out of the hit block
				// into the cell in front of it.
				temporaryHit += new Vector2(hit.normal.x, hit.normal.y) * .5f;
				Debug.DrawLine(hit.point, new Vector3(temporaryHit.x, temporaryHit.y, hit.point.z), Color.magenta);
				 
				// For a hit at (3.2, 5.0) with normal (0, 1), the point becomes (3.2, 5.5) and the
				// cell set is [3, 6].
				tScript.blocks[Mathf.RoundToInt(temporaryHit.x - 0.5f), Mathf.RoundToInt(temporaryHit.y + .5f)] = 1;
				tScript.update = true;
			}
			else
			{
				Debug.DrawLine(transform.position, target.transform.position, Color.blue); 
			}
		}
    }

}
