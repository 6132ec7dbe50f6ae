/*
 * Inspector property attribute holding the asset reference type for a field.
 */
using UnityEngine;

public class AssetIDAttribute : PropertyAttribute
{
	public AssetRefType type;

	public AssetIDAttribute(AssetRefType type)
	{
		this.type = type;
	}
}
