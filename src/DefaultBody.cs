/*
 * Pairs a race with the item id used as its default body.
 */
using UnityEngine;

[System.Serializable]
public struct DefaultBody
{
    public RaceID race;

    [AssetRef(AssetRefType.Item)]
    public int bodyItem;
}
