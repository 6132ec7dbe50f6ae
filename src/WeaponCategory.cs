/*
 * Weapon class: Melee, Light, Heavy or Titan; Melee is 0.
 */
using System;

[Serializable]
public enum WeaponCategory
{
	Melee,
	Light,
	Heavy,
	Titan
}
