/*
 * Shows one chat message in a text field, white for WhiteText messages and the chat colour
 * otherwise, and keeps the message in data.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnScreenChatMessage : MonoBehaviour, IDynamicListElement<ChatMessage>
{
	public Text text;

	public Color chatMessage = Color.yellow;
	public Color whiteText = Color.white;

	internal ChatMessage data;

	public void UpdateUI(ChatMessage data, bool selected)
	{
		this.data = data;
		text.text = data.message;
		text.color = (data.type == OverHeadMessageType.WhiteText) ? whiteText : chatMessage;
	}
}
