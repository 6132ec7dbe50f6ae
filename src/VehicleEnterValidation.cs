/// <summary>
/// Result of a vehicle entry check: Valid (0), enemy vehicle, or full.
/// </summary>
public enum VehicleEnterValidation
{
	Valid,
	EnemyVehicle,
	VehicleFull
}
