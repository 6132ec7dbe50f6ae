/*
 * Fills one server list row from a RoomInfo. It reads the room's custom properties by key and
 * casts each one to the expected type, then shows the selection highlight when the row is
 * selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class ServerListElement : MonoBehaviour, IDynamicListElement<RoomInfo>
{
	public Image status;

	public Text roomName;

	public Text comment;

	public Text playerCount;

	public Text gamemode;

	public Text mapName;

	public Text hostName;

	public Text ping;

	public GameObject selection;

	internal RoomInfo roomInfo;

	public Sprite[] stateIcons;

	public void UpdateUI(RoomInfo info, bool selected)
	{
		roomInfo = info;
		// The unboxing casts here throw if a key is missing or holds another type.
		GameState gameState = (GameState)roomInfo.CustomProperties["state"];
		if (gameState == GameState.Running || gameState == GameState.Starting)
		{
			// Running or starting rooms use icon 1 if late join is allowed and icon 2 if not. Any
			// other state uses icon 0.
			status.sprite = ((!(bool)roomInfo.CustomProperties["lateJoinAllowed"]) ? stateIcons[2] : stateIcons[1]);
		}
		else
		{
			status.sprite = stateIcons[0];
		}
		roomName.text = (string)roomInfo.CustomProperties["name"];
		comment.text = (string)roomInfo.CustomProperties["comment"];
		// An asterisk after the game style marks rooms whose customSettings flag is true.
		gamemode.text = Texts.GetText("UI.Generic.GameStyleID." + (GameStyleID)roomInfo.CustomProperties["gameStyle"]) + (((bool)roomInfo.CustomProperties["customSettings"]) ? "*" : string.Empty);
		// Shows the count as current/maximum, for example "3/8".
		playerCount.text = roomInfo.PlayerCount + "/" + roomInfo.MaxPlayers;
		mapName.text = (string)roomInfo.CustomProperties["mapName"];
		hostName.text = Texts.GetText("UI.Lobby.ServerList.HostLabel") + (string)roomInfo.CustomProperties["hostname"];
		selection.SetActive(selected);
	}
}
