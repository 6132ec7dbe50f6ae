/*
 * Works out the damage, spread, penetration and projectile settings of one attack by combining the
 * weapon's fire mode with the loaded ammo. Each getter returns the ammo's override only when ammo
 * is present, that override is set, and the fire mode uses at least one ammo per shot; otherwise
 * the fire mode's own value stands.
 */
using UnityEngine;

public struct AttackData {
	public Item weapon;
	public WeaponProperties weaponProps;
	public FireMode fireMode;
	public Item ammo;
	public bool trapExplosion;

	public GameDamageType GetBaseDamageType() {
		// A fire mode with ammoConsumptionPerShot of 0 ignores loaded ammo, so ammo never changes
		// shots that do not spend it.
		if (ammo != null && ammo.itemData.itemType == ItemType.Ammo && ammo.itemData.ammoProps.overrideBaseDamage && fireMode.ammoConsumptionPerShot > 0) {
			return ammo.itemData.ammoProps.baseDamageTypeOverride;
		}

		return fireMode.baseDamageType;
	}

	public VisualDamageType GetVisualDamageType() {
		if (ammo != null && ammo.itemData.itemType == ItemType.Ammo && ammo.itemData.ammoProps.overrideVisualDamage && fireMode.ammoConsumptionPerShot > 0) {
			return ammo.itemData.ammoProps.visualDamageTypeOverride;
		}

		return fireMode.visualDamageType;
	}

	public SpecialDamageType GetSpecialDamageType() {
		if (ammo != null && ammo.itemData.itemType == ItemType.Ammo && ammo.itemData.ammoProps.specialDamageTypeOverride != SpecialDamageType.none && fireMode.ammoConsumptionPerShot > 0) {
			return ammo.itemData.ammoProps.specialDamageTypeOverride;
		}

		return fireMode.specialDamageType;
	}

	public float GetSpecialDamageAmount() {
		// An override of exactly 0 counts as unset, so ammo cannot drop special damage to zero; an
		// override of 0 with a fire mode value of 5 yields 5.
		if (ammo != null && ammo.itemData.itemType == ItemType.Ammo && ammo.itemData.ammoProps.specialDamageOverride != 0 && fireMode.ammoConsumptionPerShot > 0) {
			return ammo.itemData.ammoProps.specialDamageOverride;
		}

		return fireMode.specialDamage;
	}

	public SpreadType GetSpreadType() {
		if (ammo != null && ammo.itemData.itemType == ItemType.Ammo && ammo.itemData.ammoProps.spreadOverride != SpreadType.none && fireMode.ammoConsumptionPerShot > 0) {
			return ammo.itemData.ammoProps.spreadOverride;
		}

		return fireMode.spread;
	}

	public float GetSpreadRange() {
		// The range override applies whenever the spread type is overridden, so ammo that
		// overrides the type also supplies its range.
		if (ammo != null && ammo.itemData.itemType == ItemType.Ammo && ammo.itemData.ammoProps.spreadOverride != SpreadType.none && fireMode.ammoConsumptionPerShot > 0) {
			return ammo.itemData.ammoProps.spreadRangeOverride;
		}

		return fireMode.spreadRange;
	}

	public bool CanPenetrate() {
		bool canPenetrate = fireMode.canPenetrate;

        // None keeps the fire mode value; True forces penetration, and any other value turns it
        // off.
        if (ammo != null && ammo.itemData.itemType == ItemType.Ammo && ammo.itemData.ammoProps.penetrationOverride != BooleanOverride.None && fireMode.ammoConsumptionPerShot > 0) {
			canPenetrate = ammo.itemData.ammoProps.penetrationOverride == BooleanOverride.True;
		}

		return canPenetrate;
	}

	public int GetProjectileRef() {
		int projectileRef = fireMode.projectileID;

		if (ammo != null && ammo.itemData.ammoProps.projectileOverrideID != AssetDB.ASSET_ID_NONE && fireMode.ammoConsumptionPerShot > 0) {
			projectileRef = ammo.itemData.ammoProps.projectileOverrideID;
		}

		return projectileRef;
	}
}
