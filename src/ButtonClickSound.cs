/*
 * Plays the assigned clip as a UI sound at full volume whenever the pointer is pressed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonClickSound : MonoBehaviour, IPointerDownHandler
{
	public AudioClip sound;

	void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
	{
		GUIManager.GetInstance().PlayUISound(this.sound, 1f);
	}
}
