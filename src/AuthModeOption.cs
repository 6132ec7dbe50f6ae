/// <summary>
/// Three authentication modes, with Auth at 0 as the default value.
/// </summary>
public enum AuthModeOption
{
	Auth = 0,
	AuthOnce = 1,
	AuthOnceWss = 2
}
