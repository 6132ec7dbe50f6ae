/// <summary>
/// Light switch action: turn ON, turn OFF or Toggle.
/// </summary>
public enum SwitchLightType
{
	ON,
	OFF,
	Toggle
}
