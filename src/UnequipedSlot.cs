/*
 * Unequipped slot: None, Back or Leg; None is 0.
 */
using System;

[Serializable]
public enum UnequipedSlot
{
	None,
	Back,
	Leg
}
