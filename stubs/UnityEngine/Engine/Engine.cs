// Stand-in for the parts of the Unity engine that draw, sound, simulate or read a device: rendering,
// audio, physics, animation, terrain, input, screen and IMGUI. They hold their values and do nothing.
using System;

namespace UnityEngine
{
	public partial class Texture : Object { }
	public partial class Texture2D : Texture { }
	public partial class RenderTexture : Texture { }
	public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
	public sealed partial class Sprite : Object { }
	public partial class Material : Object { }
	public sealed partial class Shader : Object { }
	public sealed partial class Mesh : Object { }
	[Serializable] public partial struct BoneWeight { }
	public partial class Renderer : Component { }
	public partial class MeshRenderer : Renderer { }
	public partial class SkinnedMeshRenderer : Renderer { }
	public partial class LineRenderer : Renderer { }
	public sealed partial class MeshFilter : Component { }
	public sealed partial class Light : Behaviour { }
	public sealed partial class Camera : Behaviour { }
	public sealed partial class Projector : Behaviour { }
	public sealed partial class ParticleSystem : Component { }
	public sealed partial class AudioClip : Object { }
	public sealed partial class AudioSource : Behaviour { }
	public partial class Collider : Component { }
	public sealed partial class BoxCollider : Collider { }
	public sealed partial class SphereCollider : Collider { }
	public sealed partial class CapsuleCollider : Collider { }
	public sealed partial class WheelCollider : Collider { }
	public sealed partial class Rigidbody : Component { }
	public partial class Collision { }
	public partial struct RaycastHit { }
	public static partial class Physics { }
	public partial class Animator : Behaviour { }
	public sealed partial class Animation : Behaviour { }
	public sealed partial class AnimationClip : Object { }
	[Serializable] public partial class AnimationCurve { }
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
	public sealed partial class Terrain : Behaviour { }
	public sealed partial class TerrainData : Object { }
	public partial class GUI { }
	public partial class GUILayout { }
	[Serializable] public sealed partial class GUIStyle { }
	public sealed partial class GUISkin : ScriptableObject { }
	[Serializable] public partial class GUIContent { }
	public sealed partial class GUILayoutOption { }
	public sealed partial class Event { }
	public static partial class Input { }
	public sealed partial class Screen { }
	public partial struct Resolution { }
	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
	public enum KeyCode { None = 0 }
}

namespace UnityEngine.AI
{
	public sealed partial class NavMeshAgent : Behaviour { }
	public sealed partial class NavMeshObstacle : Behaviour { }
	public sealed partial class OffMeshLink : Behaviour { }
	public sealed partial class NavMeshPath { }
	public partial struct NavMeshHit { }
	public static partial class NavMesh { }
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine.Audio
{
	public partial class AudioMixer : Object { }
}

namespace UnityEngine.Video
{
	public sealed partial class VideoPlayer : Behaviour { }
}

namespace UnityEngine.Networking
{
}
