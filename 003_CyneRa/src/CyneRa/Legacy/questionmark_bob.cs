using UnityEngine;

namespace CyneRa.Legacy
{
	public class questionmark_bob : MonoBehaviour
	{
		// Update is called once per frame
		void Update ()
		{
			// Abs folds the sine into repeated hops of up to 0.2 above a base height of 2.
			transform.localPosition = new Vector3(0, 2 + Mathf.Abs(Mathf.Sin(Time.timeSinceLevelLoad) * 0.2f), 0);
		}
	}
}
