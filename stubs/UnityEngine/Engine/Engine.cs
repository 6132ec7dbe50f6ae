// Stand-in for Unity engine enums shared by several parts (textures, animation, text, rendering). A stand-in,
// not the engine: plain enums with Unity's values.
namespace UnityEngine
{
	public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
	public enum WrapMode { Default = 0, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
