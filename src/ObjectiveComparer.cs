/*
 * Sorts Enabled objectives ahead of all others, and objectives within the same group compare
 * equal.
 */
using System.Collections.Generic;

public class ObjectiveComparer : IComparer<Objective>
{
	public int Compare(Objective o1, Objective o2)
	{
		if (o1.state == ObjectiveState.Enabled)
		{
			return o2.state == ObjectiveState.Enabled ? 0 : -1;
		}
		return o2.state == ObjectiveState.Enabled ? 1 : 0;
	}
}
