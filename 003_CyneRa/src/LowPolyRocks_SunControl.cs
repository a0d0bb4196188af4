/*
 * Spins its object continuously about its X and Y axes at per-second speeds in degrees.
 */
using UnityEngine;

public class LowPolyRocks_SunControl : MonoBehaviour
{
	[Range(-10, 10)]
	public float sunRotationSpeed_x; 
	
	[Range(-10, 10)]
	public float sunRotationSpeed_y; 



	void Update ()
	{
		gameObject.transform.Rotate (sunRotationSpeed_x * Time.deltaTime, sunRotationSpeed_y * Time.deltaTime, 0);
	}
}
