/// <summary>
/// Rendering method, numbered in order from ForwardLow (0) to Deferred (3).
/// </summary>
public enum RenderingMethod
{
	ForwardLow,
	ForwardHigh,
	ForwardForced,
	Deferred
}
