/*
 * Every frame, shows onImage or offImage on the target according to this object's Toggle.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleStateChangeImage : MonoBehaviour
{
	private Toggle toggle;
	public Image target;
	public Sprite offImage;
	public Sprite onImage;

	private void Awake ()
	{
		toggle = GetComponent<Toggle>();
	}

	private void Update ()
	{
		target.sprite = toggle.isOn? onImage : offImage;
	}
}
