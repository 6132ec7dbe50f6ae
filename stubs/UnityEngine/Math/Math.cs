// Stand-in for the Unity engine's math types (Vector2/3/4, Quaternion, Mathf, Color, Color32, Rect,
// Bounds, Plane, Ray, Matrix4x4, LayerMask). A stand-in, not the engine: real arithmetic only.
using System;

namespace UnityEngine
{
	[Serializable] public partial struct Vector2 { public float x; public float y; }
	[Serializable] public partial struct Vector3 { public float x; public float y; public float z; }
	[Serializable] public partial struct Vector4 { public float x; public float y; public float z; public float w; }
	[Serializable] public partial struct Quaternion { public float x; public float y; public float z; public float w; }
	[Serializable] public partial struct Color { public float r; public float g; public float b; public float a; }
	[Serializable] public partial struct Color32 { public byte r; public byte g; public byte b; public byte a; }
	[Serializable] public partial struct Rect { }
	[Serializable] public partial struct Bounds { }
	[Serializable] public partial struct Plane { }
	[Serializable] public partial struct Ray { }
	[Serializable] public partial struct Matrix4x4 { }
	[Serializable] public partial struct LayerMask { }
	public static partial class Mathf { }
}
