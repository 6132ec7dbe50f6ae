/*
 * Carries one surface hit: position, orientation, the hit Transform and its layer, all set through
 * the constructor.
 */
using UnityEngine;

internal struct CollisionData {
	public CollisionData(Vector3 Position, Quaternion Rotation, Transform Surface, int Layer) {
		this.position = Position;
		this.rotation = Rotation;
		this.surface = Surface;
		this.layer = Layer;
	}

	public Vector3 position;
	public Quaternion rotation;
	public Transform surface;
	public int layer;
}
