/*
 * Lists four gizmo shapes: a sphere and a cube, each in wire and solid form.
 */
namespace ExitGames.Client.GUI
{
	public enum GizmoType
	{
		WireSphere,
		Sphere,
		WireCube,
		Cube
	}
}
