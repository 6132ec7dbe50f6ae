/*
 * Shadow quality; Off is last (3), so ordering by value does not follow quality.
 */
using System;

[Serializable]
public enum ShadowQuality
{
	Low,
	Medium,
	High,
	Off
}
