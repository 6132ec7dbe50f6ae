/*
 * Each frame clamps currentZoom to minZoom..maxZoom and applies it as this object's Camera
 * orthographic size.
 */
using UnityEngine;

public class Minimap : MonoBehaviour 
{
	public int minZoom = 4;
	public int maxZoom = 16;
	public int currentZoom = 8;

	void Update () 
	{
		currentZoom = Mathf.Clamp(currentZoom, minZoom, maxZoom);
		GetComponent<Camera>().orthographicSize = currentZoom;
	}
}
