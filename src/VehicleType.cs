/// <summary>
/// Vehicle kind: Car, Tank or Biped.
/// </summary>
public enum VehicleType
{
	Car,
	Tank,
	Biped
}
