/*
 * Every frame, colours the target Text with onColor or offColor to mirror this object's Toggle,
 * which RequireComponent guarantees.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleStateChangeTextColor : MonoBehaviour
{
	private Toggle toggle;
	public Text target;
	public Color offColor;
	public Color onColor;

	private void Awake ()
	{
		toggle = GetComponent<Toggle>();
	}

	private void Update ()
	{
		if(toggle.isOn)
		{
			target.color = onColor;
		}
		else
		{
			target.color = offColor;
		}
	}
}
