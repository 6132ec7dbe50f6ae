using System;

/// <summary>
/// Hold state for one repeating button.
/// </summary>
[Serializable]
public class RepeatButtonData {
	//Currently pressed?
	public bool pressed;
	//Time passed
	public float counter;
	//Delayed one-time event fired?
	public bool fired;
}
