/*
 * Picks one of three fixed quality levels or Custom, numbered 0 to 3.
 */
using System;

[Serializable]
public enum QualityPreset
{
	Low,
	Medium,
	High,
	Custom
}
