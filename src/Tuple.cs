/// <summary>
/// A pair of values, read through First and Second. The unit keeps its reclaimable limb models as
/// (limb, model) pairs.
/// </summary>
public class Tuple<T1, T2>
{
	public T1 First;
	public T2 Second;

	public Tuple(T1 first, T2 second)
	{
		First = first;
		Second = second;
	}
}
