/// <summary>
/// Holds three int indices, one for each corner, into a point array.
/// </summary>
public struct Triangle
{
	public int pointAIndex;

	public int pointBIndex;

	public int pointCIndex;
}
