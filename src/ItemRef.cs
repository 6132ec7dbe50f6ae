/// <summary>
/// Serializable pair of asset ID and amount describing an item, which FromItem copies from an
/// existing item.
/// </summary>
[System.Serializable]
public class ItemRef
{
    [AssetRef(AssetRefType.Item)]
    public int itemID;
    public float amount;

    public ItemRef(int assetID, float amount)
    {
        this.itemID = assetID;
        this.amount = amount;
    }

    public static ItemRef FromItem(Item item)
    {
        ItemRef ir = new ItemRef(item.itemData.assetID, item.GetAmountFloat());
        return ir;
    }
}
