/*
 * Defines the serialized description of an item: an ItemData record keyed by an asset ID that
 * groups its settings into one sub-object per concern (display, collection, equip stats, ammo,
 * consumable, skill use, weapon, trap, construction), plus an ItemHolder component that carries
 * one such record on a GameObject. ItemData's getters resolve the item's image through AssetDB by
 * its image reference. They also look up its texts in Texts, using keys built from the asset ID in
 * hexadecimal. The remaining classes hold only serialized fields and default values, with no
 * behavior of their own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class ItemData
{
	[AssetID(AssetRefType.Item)]
	public int assetID;
	public ItemType itemType;

	public DisplayProperties displayProps;
	public CollectibleProperties collectibleProps;
	public Stats equippedEffect;
	public AmmoProperties ammoProps;
	public ConsumableProperties consumableProps;
	public SkillItemProperties skillItemProperties;
	public WeaponDefinition weaponDefinition;
	public TrapProperties trapProperties;
	public ConstructibleProperties constructibleProperties;

	/// <summary>
	/// Creates the display, collectible, stats, ammo, consumable, skill, weapon and trap
	/// sub-objects, so code reading a freshly constructed item does not meet nulls in those
	/// members.
	/// </summary>
	public ItemData ()
	{
		displayProps = new DisplayProperties ();
		collectibleProps = new CollectibleProperties ();
		equippedEffect = new Stats ();
		ammoProps = new AmmoProperties ();
		consumableProps = new ConsumableProperties ();
		skillItemProperties = new SkillItemProperties ();
		weaponDefinition = new WeaponDefinition ();
		trapProperties = new TrapProperties ();
	}

	public Texture2D GetImage()
	{
		// Looks the texture up in the AssetDB singleton using the string reference stored in
		// displayProps.imageRef.
		return AssetDB.GetInstance().GetPrefab<Texture2D>(displayProps.imageRef);
	}

	public string GetDisplayName()
	{
		// The key embeds the asset ID as eight uppercase hex digits, so ID 255 gives
		// "Items.000000FF.Name" and a negative ID such as -1 gives "Items.FFFFFFFF.Name"; the
		// serialized displayName is passed to Texts.GetText as the second argument.
		return Texts.GetText("Items." + assetID.ToString("X8") + ".Name", displayProps.displayName);
	}

	public string GetDescription()
	{
		// Same key scheme as GetDisplayName with the Description suffix, passing the serialized
		// description.
		return Texts.GetText("Items." + assetID.ToString("X8") + ".Description", displayProps.description);
	}

	public string GetAmmoTypeName()
	{
		// Same key scheme with the AmmoTypeName suffix, passing the serialized ammoTypeName.
		return Texts.GetText("Items." + assetID.ToString("X8") + ".AmmoTypeName", displayProps.ammoTypeName);
	}

	public string GetAmmoShortName()
	{
		// Same key scheme with the AmmoShortName suffix, passing the serialized ammoShortName.
		return Texts.GetText("Items." + assetID.ToString("X8") + ".AmmoShortName", displayProps.ammoShortName);
	}
}

[Serializable]
public class DisplayProperties
{
	public string displayName;
	public string description;
	[AssetRef(AssetRefType.ItemModel)] public int droppedModelID;
	[AssetRef(AssetRefType.ItemModel)] public int equippedModelID;
	[AssetRef(AssetRefType.ItemModel)] public int equippedMaleModelID;
	[AssetRef(AssetRefType.ItemModel)] public int equippedFemaleModelID;
	[AssetRef(AssetRefType.ItemModel)] public int deadBodyID;
	[AssetRef(AssetRefType.Image)] public string imageRef;
	[AssetRef(AssetRefType.Image)] public string armorLargeImageRef;
	[Tooltip("Displayed in the in-game hand slot, next to the ammo change button")] public string ammoTypeName;
	[Tooltip("Displayed in the ammo picker, under the ammo images. Must be very short, max 5 characters")] public string ammoShortName;
}

[Serializable]
public class CollectibleProperties
{
	public float costPerUnit;
	public float weight;
	public bool bowAmmo;
	public bool showInArmory = true;
	public bool showInInventory = true;
	[Tooltip("If set, only the listed races can use this item.")]
	public List<RaceID> restrictedRaces = new List<RaceID>();
}

[Serializable]
public class AmmoProperties
{
	public Caliber caliber;
	public bool overrideBaseDamage;
	public GameDamageType baseDamageTypeOverride;
	public bool overrideVisualDamage;
	public VisualDamageType visualDamageTypeOverride;
	public SpecialDamageType specialDamageTypeOverride;
	public float specialDamageOverride;
	public WeaponProperties weaponModifier;
	public BooleanOverride penetrationOverride;
	public bool isTrap;
	public SpreadType spreadOverride;
	public float spreadRangeOverride;
	[AssetRef(AssetRefType.Projectile)] public int projectileOverrideID;
}

[Serializable]
public class ConsumableProperties
{
	public bool healLimbs;

	[FormerlySerializedAs("consumedEffect")] [Tooltip("The effect applied immediately after consumption")] 
	public Stats primaryEffect;
	public float effectDuration;
	[FormerlySerializedAs("permanentEffect")] public bool permanentPrimaryEffect;
	[Tooltip("The effect applied after the immediate effect wears off")]
	public Stats secondaryEffect;
	public float secondaryEffectDuration;
	[FormerlySerializedAs("permanentEffect")] public bool permanentSecondaryEffect;
}

[Serializable]
public class SkillItemProperties
{
	public float numberOfUses;
	public Skill requiredSkill;
	public int skillModifier;
	public float HPperUsePoint;
	[Tooltip ("Limb healing rate." +
	          "How fast the limb timer is ticked down during healing(on top of regular 1x natural healing):\n" +
	          "0-None\n" +
	          "1-Normal Time flow\n" +
	          "2-Double speed ...etc")]
	public int limbHealRate;
}

[Serializable]
public class WeaponDefinition
{
	public WeaponCategory category;
	public Skill usedSkill;
	public Caliber caliber;
	public IdealRange idealRange;
	[AssetRef(AssetRefType.Item)] public int defaultAmmoID;

	public WeaponProperties baseProperties;
	public List<FireMode> fireModes;
}

[Serializable]
public class TrapProperties
{
	public TrapActivation activation;
	public float triggerRadius;
	public float fuseTimer;
	public bool smokeGrenade;
	public FireMode trapAttackMode;
}

[Serializable]
public class ConstructibleProperties
{
	public ConstructibleType constructibleType;
	[AssetRef(AssetRefType.Entity)] public int builtEntityID;
	public float buildTime = 10;
	public float rotateArrowScale = 1;
}

/// <summary>
/// Component that attaches one ItemData to a scene object; it has no behavior, so everything is
/// read straight from itemData.
/// </summary>
public class ItemHolder : MonoBehaviour
{
	public ItemData itemData;
}
