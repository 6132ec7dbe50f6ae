/*
 * Terrain editing tool: raise or lower, paint or smooth height or texture, or sample texture.
 */
using System;

[Serializable]
public enum TerrainTool
{
	RaiseLower,
	PaintHeight,
	SmoothHeight,
	PaintTexture,
	SmoothTexture,
	SampleTexture
}
