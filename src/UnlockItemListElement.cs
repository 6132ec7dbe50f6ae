/*
 * Shows an item's image and upper-case name and treats it as unlocked when the player's Rank stat
 * reaches the item's required rank. The name and status text are coloured by that state.
 */
using UnityEngine;
using UnityEngine.UI;


public class UnlockItemListElement : MonoBehaviour, IDynamicListElement<Item> {
	public RawImage image;
	public Text itemName;
	public Text lockedText;

	public void UpdateUI(Item data, bool selected){
		this.image.texture = data.GetImage();

		int rank = (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.Rank);

		int requiredRank = AssetDB.GetInstance().balanceData.GetRequiredRank(data.itemData.assetID);
		bool unlocked = rank >= requiredRank;

		this.itemName.text = data.GetDisplayName().ToUpper();
		itemName.color = unlocked? Utilities.HexToColor("FFFFFF") : Utilities.HexToColor("909090");

		// {RANK} is replaced by requiredRank + 1, so a required rank of 4 shows as 5.
		lockedText.text = Texts.GetText(unlocked? "UI.Lobby.ItemUnlocked" : "UI.Lobby.ItemLocked").Replace("{RANK}", (requiredRank+1).ToString());

		lockedText.color = unlocked? Utilities.HexToColor("D1FF9BFF") : Utilities.HexToColor("D80606FF");
	}
}
