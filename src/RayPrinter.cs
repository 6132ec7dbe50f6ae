/*
 * Casts a ray against the selected layers and, on a hit, calls the inherited Print at the hit
 * point, rotated to face into the surface.
 */
using UnityEngine;

public class RayPrinter : Printer {
	public LayerMask layers;
	
	public void PrintOnRay(Ray Ray, float RayLength, Vector3 DecalUp = default(Vector3)) {
		// A zero up vector, including the default, becomes world up.
		if (DecalUp == Vector3.zero) DecalUp = Vector3.up;
		
		RaycastHit hit;
		if (Physics.Raycast(Ray, out hit, RayLength, layers.value)) {
			this.Print(hit.point, Quaternion.LookRotation(-hit.normal, DecalUp), hit.transform, hit.collider.gameObject.layer);
		}
	}
}
