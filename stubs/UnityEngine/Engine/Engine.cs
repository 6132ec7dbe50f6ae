// Stand-in for the parts of the Unity engine that draw, sound, simulate or read a device: the small enums and
// the types whose members live in the other files of this folder. They hold their values and do nothing.
using System;

namespace UnityEngine
{
	public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
