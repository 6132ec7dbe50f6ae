/// <summary>
/// Car sound states: On is 0, and Off, RevUp and RevDown follow.
/// </summary>
public enum CarSound
{
	On = 0,
	Off = 1,
	RevUp = 2,
	RevDown = 3
}
