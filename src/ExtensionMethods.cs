using UnityEngine;

/// <summary>
/// Extension forms of the Utilities helpers, so they read as members of the value.
/// </summary>
public static class ExtensionMethods
{
	/// <summary>
	/// True for Utilities.INVALID_POSITON, the NaN vector that marks "no position".
	/// </summary>
	public static bool IsInvalid(this Vector3 position)
	{
		return float.IsNaN(position.x) || float.IsNaN(position.y) || float.IsNaN(position.z);
	}

	public static T GetCachedComponent<T>(this GameObject obj) where T : UnityEngine.Object
	{
		return Utilities.GetCachedComponent<T>(obj);
	}

	/// <summary>
	/// A deep copy made by a BinaryFormatter round trip.
	/// </summary>
	public static T LazyClone<T>(this T input)
	{
		return Utilities.LazyClone<T>(input);
	}
}
