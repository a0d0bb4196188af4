/*
 * Flickers a Light on the same object between a minimum and maximum intensity by sampling Perlin
 * noise over time.
 */
using UnityEngine;

public class LowPolyRocks_FireLightControl : MonoBehaviour
{
	private Light fireLight;
	private float randomValue;

	[Range(0f, 8f)]
	public float minIntensity = 1.5f;


	[Range(0f, 8f)]
	public float maxIntensity = 2.5f;




	void Start()
	{
		fireLight = GetComponent<Light> ();
		// A random noise row per instance, so separate lights follow different curves.
		randomValue = Random.Range (0f, 65000f); 
	}



	void Update()
	{
		float noisePerlinSample = Mathf.PerlinNoise (randomValue, Time.time);
		// The noise sample (about 0 to 1) picks the point between min and max; 0.5 gives 2.0 with
		// the defaults.
		fireLight.intensity = Mathf.Lerp (minIntensity, maxIntensity, noisePerlinSample);
	}
}
