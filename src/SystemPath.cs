/// <summary>
/// Rendering path: Forward (0) or Deferred.
/// </summary>
public enum SystemPath
{
	Forward,
	Deferred
}
