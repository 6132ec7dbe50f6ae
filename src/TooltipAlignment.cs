/*
 * Where a tooltip sits relative to its rect: above, below, left or right.
 */
using System;

[Serializable]
public enum TooltipAlignment
{
	Above_Rect,
	Below_Rect,
	Left_of_Rect,
	Right_of_Rect
}
