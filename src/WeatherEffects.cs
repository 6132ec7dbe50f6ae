/// <summary>
/// Weather setting: Dynamic (0), Clear, Dust_Storm or Light_rain.
/// </summary>
public enum WeatherEffects
{
	Dynamic,
	Clear,
	Dust_Storm,
	Light_rain
}
