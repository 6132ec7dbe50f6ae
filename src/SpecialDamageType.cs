/*
 * Extra damage effect: none, KnockDown or KnockOut; none is 0.
 */
using System;

[Serializable]
public enum SpecialDamageType
{
	none,
	KnockDown,
	KnockOut
}
