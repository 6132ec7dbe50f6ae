/*
 * Pair of points marking a line segment's start and end.
 */
using UnityEngine;

public struct Segment
{
	public Segment(Vector3 source, Vector3 end)
	{
		this.source = source;
		this.end = end;
	}

	public Vector3 source;
	public Vector3 end;
}
