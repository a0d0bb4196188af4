/*
 * Moves its object every frame along its own local axes at per-axis speeds in units per second,
 * scaled by frame time.
 */
using UnityEngine;

public class LowPolyRocks_CameraControl : MonoBehaviour
{

	[Range(-10, 10)]
	public float cameraMoveSpeed_x; 

	[Range(-10, 10)]
	public float cameraMoveSpeed_y; 
	
	[Range(-10, 10)]
	public float cameraMoveSpeed_z;




	void Update ()
	{
		gameObject.transform.Translate (cameraMoveSpeed_x * Time.deltaTime, cameraMoveSpeed_y * Time.deltaTime, cameraMoveSpeed_z * Time.deltaTime);
	}
}
