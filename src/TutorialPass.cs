/// <summary>
/// Tutorial pass phases Init, Start, Update and Draw, numbered 0 to 3.
/// </summary>
public enum TutorialPass
{
	Init,
	Start,
	Update,
	Draw
}
