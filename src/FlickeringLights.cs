/*
 * Makes the attached Light flicker by sampling Perlin noise each frame and mapping it between
 * MinIntensity and MaxIntensity.
 */
using UnityEngine;

public class FlickeringLights : MonoBehaviour {
	public float MinIntensity = 0.8f;
	public float MaxIntensity = 1.2f;
	public float FlickerRate = 5;

	private float randOffset;
	
	void Start () {
		// A random noise row per light keeps several lights from flickering in step.
		randOffset = Random.Range(0f, 100f);
	}
	
	void Update () {
		float t = Mathf.PerlinNoise(this.randOffset, Time.time * FlickerRate);
		GetComponent<Light>().intensity = Mathf.Lerp(MinIntensity, MaxIntensity, t);
	}
}
