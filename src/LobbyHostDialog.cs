using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Host dialog fields; ValidateMaxPlayers forces the player count into the range 1 to 12.
/// </summary>
public class LobbyHostDialog : MonoBehaviour {
	public InputField roomName;
	public InputField comment;
	public InputField maxPlayers;
    public Toggle hiddenRoom;

    public void ValidateMaxPlayers()
	{
		int val = 0;
		int.TryParse(maxPlayers.text, out val);
		// Unparsable text yields 0 and becomes 1; "20" becomes 12.
		val = Mathf.Clamp(val, 1, 12);
		maxPlayers.text = val.ToString();
	}
}
