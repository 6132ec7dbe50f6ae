/*
 * Seat role in a vehicle: driver, gunner or passenger; Driver is 0.
 */
using System;

[Serializable]
public enum SeatType
{
	Driver,
	Gunner,
	Passenger
}
