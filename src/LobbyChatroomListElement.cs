using Steamworks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row in the lobby chat-room list. It redraws only when the shown ID or selection state
/// changes, and it turns the lobby's "name" data into a localized label.
/// </summary>
public class LobbyChatroomListElement : MonoBehaviour, IDynamicListElement<CSteamID>
{
    public CSteamID steamID;
    public string roomName;

    public Text text;
    public ColoredToggle toggle;
    bool wasSelected = false;

    public void UpdateUI(CSteamID data, bool selected)
    {
        if (steamID != data || wasSelected != selected)
        {
            steamID = data;
            wasSelected = selected;

            toggle.isOn = selected;
            toggle.UpdateUI();

            // For a non-lobby ID, roomName and the label keep their previous values.
            if (data.IsLobby())
            {
                roomName = SteamMatchmaking.GetLobbyData(data, "name");
                text.text = Texts.GetText("UI.Lobby.ChatRoomCodes." + roomName);
            }
        }
    }
}
