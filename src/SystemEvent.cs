/// <summary>
/// Identifies outcome and feedback events for actions: targeting problems, movement and path
/// failures, lock, trap and disarm results, healing and repair results, vehicle entry problems and
/// status changes. Values are implicit and run in declaration order from TargetTooFar at 0, so
/// inserting a member renumbers every one after it. Some names also appear in other enums, such as
/// OutOfAmmo in StatusMask and VehicleFull in VehicleEnterValidation, but their numbers differ, so
/// casting between them does not keep meaning.
/// </summary>
public enum SystemEvent
{
	TargetTooFar,
	TargetTooClose,
	TargetInvalid,
	NoHitChance,
	TargetLost,
	OutOfAmmo,
	ActiveTrap,
	CannotSneak_Seen,
	CannotSneak_Heard,
	Detected,
	CrippledLimb,
	KnockedOut,
	KnockedDown,
	DroppedWeapon,
	NoPath,
	Failed,
	CannotUseWeapon,
	Impossible,
	DoesNothing,
	TargetMovedAway,
	WrongItem,
	RequiresItem,
	BeyondRepair,
	DoorLocked,
	ContainerLocked,
	LockDestroyed,
	SuccessfullyUnlocked,
	SuccessfullyLocked,
	LooksDifficult,
	DisarmImpossibleNoChance,
	DisarmImpossibleNoTrap,
	DisarmSuccess,
	DisarmFailed,
	DisarmFailedCritical,
	PlantFailNotBoobyTrap,
	PlantFailNotTrappable,
	PlantFailAlreadyTrapped,
	SuccessfullyPlantedBoobytrap,
	FoundBoobytrap,
	TriggeredBoobytrap,
	ItemRanOut,
	LimbHealed,
	HealDamage,
	OutOfReach,
	SteppedOnTrap,
	Immobile,
	Overburdened,
	AlreadyHealed,
	CallForHelp,
	MissingAnim,
	SeatChanged,
	BehaviorChanged,
	Building,
	Healing,
	Repairing,
	AimTargetSet,
	OnlyOneFireMode,
	WeaponAlreadyFull,
	CantKickLegBroken,
	ParanoidTriggered,
	ClumsyTriggered,
	NoSkill,
	LowSkill,
	CantHealDeadUnits,
	CantHealObjects,
	WrongSkillForHeal,
	CannotLockpickTarget,
	CannotRepairTarget,
	SwitchAlreadyUsed,
	AlreadyRepaired,
	ItemCantHealLimbs,
	VehicleFull,
	EnemyVehicle,
	CannotDoThatFromVehicle,
	Missed,
	Incapacitated,
	TargetIndestructible,
	NotEnoughCash
}
