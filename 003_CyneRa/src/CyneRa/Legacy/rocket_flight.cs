/*
 * Floats its object around local position (2.4, 1, 0) with small sine offsets, tilting x between
 * 75 and 105 degrees and z by up to 15, while y rotation grows one degree per second.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class rocket_flight : MonoBehaviour
	{
		private Vector3 pos = new Vector3(0, 0, 0);
		private Vector3 rot = new Vector3(0, 0, 0);
		float t = 0.0f;
		
		void Start ()
		{
		
		}
		// Update is called once per frame
		void Update ()
		{
			t += Time.deltaTime;
			
			pos.x = 2.4f + 0.1f * Mathf.Sin(t * 0.2f);
			pos.y = 1 + 0.2f * Mathf.Sin(t * 0.5f);
			pos.z = 0.1f * Mathf.Sin(t * 0.08f);

			rot.y += Time.deltaTime;
			rot.x = 90 + 15f * Mathf.Sin(t * 0.5f);
			rot.z = 15f * Mathf.Sin(t * 0.3f);

			
			transform.localPosition = pos;
			transform.localEulerAngles = rot;
		}
	}
}
