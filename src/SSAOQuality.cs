/*
 * SSAO quality from Off (0) to High (2), so a higher value means a higher setting.
 */
using System;

[Serializable]
public enum SSAOQuality
{
	Off,
	Low,
	High
}
