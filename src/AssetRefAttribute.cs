/*
 * Attribute carrying an AssetRefType, for tagging serialized fields by asset category.
 */
using UnityEngine;

public class AssetRefAttribute : PropertyAttribute
{
    public AssetRefType type;

    public AssetRefAttribute(AssetRefType type)
    {
        this.type = type;
    }
}
