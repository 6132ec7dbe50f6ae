/*
 * Spins the object about its own up axis at ten degrees per second.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
		base.transform.RotateAround(base.transform.position, base.transform.up, Time.deltaTime * 10f);
	}
}
