/*
 * Holds one character's saved build and derives its live combat numbers from it. The saved build
 * covers race, gender, spent stat points, perks and vices, appearance and item references. Init
 * binds a unit and an inventory, then calls CalculateCurrentProperties, which rebuilds
 * currentProperties from base stats, equipped items, the carried flag, active effects and injury
 * penalties, and recomputes point costs. AddEffect and UpdateEffects call it again whenever the
 * effect list changes, and the movement, attack, vision, hearing and resistance getters read
 * whatever it last produced. Validate and RecalculateCostWithoutLoading work from serialized item
 * refs only, and the static methods load, save and delete .chr files in the Barracks folders.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

[Serializable]
public class CharacterData : System.ICloneable
{
    public const float visionDistanceMultiplier = 4f;
    public const float hearingDistanceMultiplier = 0.5f;

	/// <summary>
	/// Other is forced for races without gender, and is replaced by Male for races with gender, in
	/// SetNewCharDefaults.
	/// </summary>
	public enum Gender
	{
		Male,
		Female,
		Other
	}

	public RaceID race;
	public Gender gender;

	public string faceFileName;

	public bool customCharacter;

	/// <summary>
	/// Runtime links, not saved. They are set by Init, and stay null on data that has only been
	/// loaded, validated or edited.
	/// </summary>
	[NonSerialized]
	internal UnitController unit;
	[NonSerialized]
	internal Inventory inventory;

	/// <summary>
	/// Saved references to the equipped items. SetInventoryContents writes them from a live
	/// inventory, and LoadInventory hands them back to one.
	/// </summary>
	public ItemRef hand1Ref;
	public ItemRef hand2Ref;
	public ItemRef armorRef;

	public ItemRef hand1AmmoRef;
	public ItemRef hand2AmmoRef;

	/// <summary>
	/// Stat, race, perk and item cost together. It is not saved and is rebuilt on every
	/// recalculation. RecalculateCostWithoutLoading sets it to -1 when the sum overflows or throws.
	/// </summary>
	[NonSerialized]
	public int pointCost_total;
	/// <summary>
	/// Cost of stats, race and perks only. Item cost is left out.
	/// </summary>
	public int pointCost_stats;

	public int gainedExperience;
	/// <summary>
	/// -1 means "not yet set". Init then derives the reward from the character's cost, so a saved
	/// non-negative value is kept as is.
	/// </summary>
	public int killReward_XP = -1;
	public int killReward_Cash;

	/// <summary>
	/// Only the coroutine loader sets this, for files found in the premade folder.
	/// </summary>
	[NonSerialized]
	public bool premade;

    /// <summary>
    /// Must run before the getters and combat calls are used in play. It binds the runtime links
    /// and computes currentProperties and the costs that the reward below depends on.
    /// </summary>
    public void Init(UnitController unit, Inventory inventory)
    {
        this.unit = unit;
        this.inventory = inventory;
        // Replaces any effect list that came with the loaded data, so a character always enters
        // play with no effects.
        currentEffects = new List<Effect>();
        CalculateCurrentProperties();
        // Health is reset to the freshly computed maximum each time Init runs.
        status.currentHealth = currentProperties.maxHP;
       
		// Example: pointCost_total 200 with a multiplier of 0.5 gives RoundToInt(100) = 100 XP.
		// Campaign missions use the SP multiplier and every other game style uses the MP one.
		if (killReward_XP == -1 && GameManager.GetInstance() != null)
		{
			killReward_XP = Mathf.RoundToInt(pointCost_total * (GameManager.GetInstance().serverConfig.gameStyle != GameStyleID.CampaignMission ? AssetDB.GetInstance().balanceData.defaultXPRewardCharCostMultiplierMP : AssetDB.GetInstance().balanceData.defaultXPRewardCharCostMultiplierSP));
	    }
        // Outside campaign missions, a character with no recorded experience starts with
        // experience equal to its stat, race and perk cost.
        if (gainedExperience == 0 && GameManager.GetInstance() != null && GameManager.GetInstance().serverConfig.gameStyle != GameStyleID.CampaignMission)
		{
		    gainedExperience = this.pointCost_stats;
		}
	}

	public string fileName = string.Empty;

	public string name = string.Empty;
	/// <summary>
	/// A fresh GUID is made for every new instance. SaveCharacterToDisk replaces it when the file
	/// name changes.
	/// </summary>
	[PrefabId]
	public string guid = Guid.NewGuid().ToString();

	public List<PerkID> perks = new List<PerkID>();
	public Stats spentStatPoints = new Stats();

	/// <summary>
	/// Not saved. After loading it can be null, and CalculateCurrentProperties and
	/// GetCurrentProperties rebuild it on demand.
	/// </summary>
	[NonSerialized]
	private Stats baseProperties = new Stats();
	[NonSerialized]
	private Stats currentProperties = new Stats();

	#region Effects
	public List<Effect> currentEffects = new List<Effect>();
	#endregion

	public CharacterStatus status = new CharacterStatus();

	public ColorWrapper skinColor = new ColorWrapper(Color.black);
	public ColorWrapper hairColor = new ColorWrapper(Color.black);
	public ColorWrapper playerColor = new ColorWrapper(Color.black);
	public List<string> decorations = new List<string>();

	public List<ItemRef> itemRefs = new List<ItemRef>();

    /// <summary>
    /// Returns the live object, not a copy, so changes made by a caller alter this character's base
    /// stats until the next recalculation.
    /// </summary>
    public Stats GetBaseProperties()
    {
        return baseProperties;
    }

	public Stats GetCurrentProperties()
	{
		if (currentProperties == null)
		{
			CalculateCurrentProperties();
		}
		return currentProperties;
	}

	/// <summary>
	/// Order matters. Items and the flag are applied first, then vision and hearing are captured,
	/// then effects, then the vice and injury penalties. Running this again starts from a fresh
	/// clone, so modifiers never pile up across calls.
	/// </summary>
	public void CalculateCurrentProperties()
	{
		if (baseProperties == null)
		{
			baseProperties = new Stats();
		}

		baseProperties.CalculateBaseStats(this, inventory);
       
		// Cloning keeps every modifier below off baseProperties, which is recomputed from scratch
		// on the line above.
		currentProperties = (Stats)baseProperties.Clone();

		// Equipped Item modifications
		if (inventory != null)
		{
            // Each slot is looked up again inside its branch. An empty slot or no carried flag
            // adds nothing.
            if (inventory.GetEquipedItem(InventorySlot.Armor) != null)
            {
                currentProperties.ApplyModifiers(inventory.GetEquipedItem(InventorySlot.Armor).itemData.equippedEffect);
            }
            if (inventory.GetEquipedItem(InventorySlot.Hand1) != null)
            {
                currentProperties.ApplyModifiers(inventory.GetEquipedItem(InventorySlot.Hand1).itemData.equippedEffect);
            }
            if (inventory.GetEquipedItem(InventorySlot.Hand2) != null)
            {
                currentProperties.ApplyModifiers(inventory.GetEquipedItem(InventorySlot.Hand2).itemData.equippedEffect);
            }
            if (inventory.carriedFlag != null)
            {
                currentProperties.ApplyModifiers(inventory.carriedFlag.carriedEffect);
            }
        }

		// Spotting
		if (unit != null)
		{
			// These reads of currentProperties.detection happen before effects and the concussion
			// or blinded penalties are applied below, so those later changes do not reach vision
			// or hearing until they are folded in before this point.
			unit.visionDistance = GetVisionDistance();
			unit.hearingDistance = GetHearingDistance();
		}

		// Effects
        foreach (var effect in currentEffects ?? Enumerable.Empty<Effect>())
        {
            currentProperties.ApplyModifiers(effect.effect);
        }

		// Load
		this.status.loadCarried = (inventory != null) ? inventory.GetTotalWeight() : 0;

		// Points
		pointCost_total = spentStatPoints.GetPointCostTotal();
		// The race cost and each perk's cost come from balance data. Vices are in the same perks
		// list, so their costs are summed here too.
		pointCost_total += AssetDB.GetInstance().balanceData.GetRaceData(race).cost;
        foreach (PerkID perk in perks)
        {
            pointCost_total += AssetDB.GetInstance().balanceData.GetPerkCost(perk);
        }
        // Captured before item cost is added, so pointCost_stats holds the build cost alone.
        pointCost_stats = pointCost_total;
        pointCost_total += inventory != null ? inventory.GetTotalCost() : 0;

        // Vice related modifications
        if (HasVice(PerkID.Stinky))
			currentProperties.stealth -= 50f;

        // Concussion effects
        if(status.concussion)
        {
            // Concussion lowers all three accuracy values by one aim penalty, detection by its own
            // penalty, and the three skills by a skill penalty.
            currentProperties.meleeAccuracy -= AssetDB.GetInstance().balanceData.critTable.concussionAimPenalty;
            currentProperties.lightWeaponAccuracy -= AssetDB.GetInstance().balanceData.critTable.concussionAimPenalty;
            currentProperties.heavyWeaponAccuracy -= AssetDB.GetInstance().balanceData.critTable.concussionAimPenalty;
            currentProperties.detection -= AssetDB.GetInstance().balanceData.critTable.concussionDetectionPenalty;
            currentProperties.medicineSkill -= AssetDB.GetInstance().balanceData.critTable.concussionSkillPenalty;
            currentProperties.mechanicsSkill -= AssetDB.GetInstance().balanceData.critTable.concussionSkillPenalty;
            currentProperties.trapsSkill -= AssetDB.GetInstance().balanceData.critTable.concussionSkillPenalty;
        }

        if(status.blinded)
        {
            currentProperties.meleeAccuracy -= AssetDB.GetInstance().balanceData.critTable.blindedAimPenalty;
            currentProperties.lightWeaponAccuracy -= AssetDB.GetInstance().balanceData.critTable.blindedAimPenalty;
            currentProperties.heavyWeaponAccuracy -= AssetDB.GetInstance().balanceData.critTable.blindedAimPenalty;
            currentProperties.detection -= AssetDB.GetInstance().balanceData.critTable.blindedDetectionPenalty;
            currentProperties.detection -= AssetDB.GetInstance().balanceData.critTable.blindedSkillPenalty;
            currentProperties.medicineSkill -= AssetDB.GetInstance().balanceData.critTable.blindedSkillPenalty;
            currentProperties.mechanicsSkill -= AssetDB.GetInstance().balanceData.critTable.blindedSkillPenalty;
            currentProperties.trapsSkill -= AssetDB.GetInstance().balanceData.critTable.blindedSkillPenalty;
        }
    }	//end CalculateCurrentProperties

    #region Current Calculations

    /// <summary>
    /// Merges on equal itemID and secondary flag. The matching effect's duration is extended, and
    /// the passed-in effect object is dropped. Either path recalculates properties.
    /// </summary>
    public void AddEffect(Effect effect)
    {
        if (currentEffects == null)
            currentEffects = new List<Effect>();

        // Example: an existing effect with 3 left plus a new one of 2 becomes a single effect with
        // 5.
        for (int i = 0; i < currentEffects.Count; i++)
        {
            if (currentEffects[i].itemID == effect.itemID && currentEffects[i].isSecondaryEffect == effect.isSecondaryEffect)
            {
                currentEffects[i].duration += effect.duration;
                this.CalculateCurrentProperties();
                return;
            }
        }

        currentEffects.Add(effect);
        this.CalculateCurrentProperties();
    }

    /// <summary>
    /// Fills a caller-supplied Stats with the summed modifiers of active effects only. It is
    /// cleared first, so the result excludes base stats and items.
    /// </summary>
    public void CalculateEffectSum(Stats tmp)
    {
        tmp.Clear();
        foreach (var effect in currentEffects ?? Enumerable.Empty<Effect>())
        {
            tmp.ApplyModifiers(effect.effect);
        }
    }

	/// <summary>
	/// Each call subtracts 0.1 from every non-permanent effect. It returns true, after
	/// recalculating, only when at least one effect expired.
	/// </summary>
	public bool  UpdateEffects()
	{
		bool changed = false;

		for (int i = 0; i < currentEffects.Count; i++)
		{
			Effect effect = currentEffects[i];

			if (!effect.permanent)
			{
				// An effect at 0.25 expires on its third call: 0.15, then 0.05, then -0.05.
				effect.duration -= 0.1f;

				if (effect.duration <= 0f)
				{
					if (effect.secondaryEffect != null)
					{
						// The secondary effect goes through AddEffect, which may merge it into an
						// existing entry or append it. An appended entry sits at the end of the
						// list, so this same loop reaches it and ticks it once.
						Effect effectCopy = effect.secondaryEffect;
						currentEffects.RemoveAt(i);
						// Stepping back keeps the element that shifted into slot i from being
						// skipped.
						i--;
						AddEffect(effectCopy);
						changed = true;
					}
					else
					{
						currentEffects.RemoveAt(i);
						i--;
						changed = true;
					}
				}
			}
		}

		if (changed)
		{
			CalculateCurrentProperties();
			return true;
		}

		return false;
	}


	#endregion

    /// <summary>
    /// Rebuilds the saved refs from a live inventory. itemRefs is cleared and refilled from
    /// inventory.items.
    /// </summary>
    public void  SetInventoryContents(Inventory inventory)
	{
        itemRefs.Clear();
        foreach (var item in inventory.items)
        {
            itemRefs.Add(ItemRef.FromItem(item));
        }

        // Hand and armor refs are cleared first, so an empty slot stays null. Ammo refs are not
        // cleared, and change only when the matching hand holds a non-melee item.
        hand1Ref = null;
		hand2Ref = null;
		armorRef = null;

        // Melee attack items are never stored as hand refs.
        if (inventory.GetEquipedItem(InventorySlot.Hand1) != null &&
		    inventory.GetEquipedItem(InventorySlot.Hand1).itemData.itemType != ItemType.MeleeAttack)
		{
			hand1Ref = ItemRef.FromItem(inventory.GetEquipedItem(InventorySlot.Hand1));
			// Without loaded ammo, the ammo ref becomes a placeholder of ASSET_ID_NONE with amount
			// 0 rather than null.
			hand1AmmoRef = inventory.GetEquipedItem(InventorySlot.Hand1).weaponController.ammo != null ? ItemRef.FromItem(inventory.GetEquipedItem(InventorySlot.Hand1).weaponController.ammo) : new ItemRef(AssetDB.ASSET_ID_NONE, 0);
		}
		if (inventory.GetEquipedItem(InventorySlot.Hand2) != null &&
		    inventory.GetEquipedItem(InventorySlot.Hand2).itemData.itemType != ItemType.MeleeAttack)
		{
			hand2Ref = ItemRef.FromItem(inventory.GetEquipedItem(InventorySlot.Hand2));
			hand2AmmoRef = inventory.GetEquipedItem(InventorySlot.Hand2).weaponController.ammo != null ? ItemRef.FromItem(inventory.GetEquipedItem(InventorySlot.Hand2).weaponController.ammo) : new ItemRef(AssetDB.ASSET_ID_NONE, 0);

        }
		if (inventory.GetEquipedItem(InventorySlot.Armor) != null)
		{
			armorRef = ItemRef.FromItem(inventory.GetEquipedItem(InventorySlot.Armor));
        }
	}

    /// <summary>
    /// The saved refs are passed along with the race's built-in melee attacks and push kick, so the
    /// inventory gets both what was saved and what the race always has.
    /// </summary>
    public void LoadInventory(Inventory inventory, bool isLiveGame = false)
    {
        Race race = AssetDB.GetInstance().balanceData.GetRaceData(this.race);
        inventory.LoadInventory(itemRefs, hand1Ref, hand2Ref, hand1AmmoRef, hand2AmmoRef, armorRef, race.meleeAttack1Ref, race.meleeAttack2Ref, race.pushKickRef, isLiveGame);
    }
        #region Modificators

    /// <summary>
    /// Maps detection onto the balance vision range. Example: default 10, 5 plus points and 2 per
    /// plus give a 10..20 band, and detection 15 yields the midpoint of min and max. InverseLerp
    /// clamps, so values outside the band give the min or the max.
    /// </summary>
    public float GetVisionDistance()
	{
		StatBounds bounds = AssetDB.GetInstance().balanceData.GetRaceData(this.race).statBounds.GetStatBounds(StatID.detection);
		return Mathf.Lerp(
			AssetDB.GetInstance().balanceData.unitVisionRangeMin,
			AssetDB.GetInstance().balanceData.unitVisionRangeMax,
			Mathf.InverseLerp(bounds.defaultValue, bounds.defaultValue + bounds.plusPoints * bounds.bonusValuePerPlus, currentProperties.detection)
		);
	}

	/// <summary>
	/// Same mapping as vision, but onto the hearing range.
	/// </summary>
	public float GetHearingDistance()
	{
		StatBounds bounds = AssetDB.GetInstance().balanceData.GetRaceData(this.race).statBounds.GetStatBounds(StatID.detection);
		return Mathf.Lerp(
			AssetDB.GetInstance().balanceData.unitHearingRangeMin,
			AssetDB.GetInstance().balanceData.unitHearingRangeMax,
			Mathf.InverseLerp(bounds.defaultValue, bounds.defaultValue + bounds.plusPoints * bounds.bonusValuePerPlus, currentProperties.detection)
		);
	}

	/// <summary>
	/// Running is ruled out by crouching, either broken leg, being winded or being encumbered.
	/// </summary>
	public bool CanRun(Stance currentStance)
	{
		bool canRun = true;
		if (currentStance == Stance.Crouch)
		{
			canRun = false;
		}
		if (status.leftLegBroken || status.rightLegBroken)
		{
			canRun = false;
		}
		if (status.winded)
		{
			canRun = false;
		}
        if(status.encumbered)
        {
            canRun = false;
        }
        return canRun;
	}

	/// <summary>
	/// Run speed applies only when standing and able to run, and moveSlow forces walking.
	/// movementSpeed 0..100 picks a point between the race's min and max.
	/// </summary>
	public void CalculateMove(Stance currentStance, bool moveSlow, out AnimationSlot anim, out float  blend, out float  animSpeed, ref float moveSpeed)
	{
		bool canRun = CanRun(currentStance) && !moveSlow;
		float percentSpeed = Mathf.InverseLerp(.0f, 100.0f, currentProperties.movementSpeed);

		if (currentStance == Stance.Stand && canRun)
		{
			moveSpeed = Mathf.Lerp(AssetDB.GetInstance().balanceData.GetRaceData(this.race).runSpeedMin, AssetDB.GetInstance().balanceData.GetRaceData(this.race).runSpeedMax, percentSpeed);
		}
		else
		{
			moveSpeed = Mathf.Lerp(AssetDB.GetInstance().balanceData.GetRaceData(this.race).walkSpeedMin, AssetDB.GetInstance().balanceData.GetRaceData(this.race).walkSpeedMax, percentSpeed);
		}

		// Above 100 the clamped Lerp has already reached max, so the excess scales the result.
		// Example: 150 gives max times 1.5.
		if (currentProperties.movementSpeed > 100.0f)
			moveSpeed = moveSpeed * (currentProperties.movementSpeed / 100.0f);

		// Animate
		anim = AnimationSlot.Walk;
		animSpeed = 1f;
		if (currentStance == Stance.Stand && canRun)
		{
			anim = AnimationSlot.Run;
			// Example: moveSpeed 5 gives InverseLerp(2, 8, 5) = 0.5, which is then scaled by the
			// race's blend multiplier. The walk blend below maps 1.5..3 to 0..1.
			blend = Mathf.InverseLerp(2.000f, 8.000f, moveSpeed) * AssetDB.GetInstance().balanceData.GetRaceData(this.race).animBlendMultiplier;
		}
		else
		{
			blend = Mathf.InverseLerp(1.500f, 3.000f, moveSpeed);
		}
	}

	/// <summary>
	/// Turns a speed stat into a multiplier. Example: 25 gives 1.25 and -50 gives 0.5. Skills other
	/// than the three weapon ones always return 1.
	/// </summary>
	public float  GetAttackSpeed(Skill usedSkill)
	{
		if (usedSkill == Skill.Melee)
		{
			return (currentProperties.meleeSpeed + 100.0f) / 100.0f;
		}
		else if (usedSkill == Skill.LightWeapon)
		{
			return (currentProperties.lightWeaponSpeed + 100.0f) / 100.0f;
		}
		else if (usedSkill == Skill.HeavyWeapon)
		{
			return (currentProperties.heavyWeaponSpeed + 100.0f) / 100.0f;
		}
		else
		{
			return 1.0f;
		}
	}

	/// <summary>
	/// Maps movementSpeed 0..100 onto 8..15. Example: 50 gives 11.5, and values outside that range
	/// clamp to 8 or 15.
	/// </summary>
	public float  GetTurnSpeed()
	{
		return Mathf.Lerp(8, 15, Mathf.InverseLerp(0, 100, currentProperties.movementSpeed));
	}

	public float  GetDodgeChance()
	{
		return this.currentProperties.dodgeChance;
    }

	/// <summary>
	/// With Hard_to_Kill and health under 20% of max, the result is a flat 70 for every damage
	/// type, even where the computed value is higher. Example: maxHP 100 and health 19 give 70.
	/// </summary>
	public float GetResistance(GameDamageType damageType)
	{
		float result = currentProperties.GetResistance(damageType);

		if (HasPerk(PerkID.Hard_to_Kill) && status.currentHealth < currentProperties.maxHP * 0.2f)
		{
			return 70.0f;
		}

		return result;
	}


	#endregion

	#region Validation & Calcs CostCalcForCharacterData

	/// <summary>
	/// Checks run in a fixed order, and the first failure sets the localized message and returns
	/// its code. None means every check passed.
	/// </summary>
	public CharacterValidationError Validate(out string message)
	{
		message = null;

		foreach (StatID statID in Utilities.GetEnumValues<StatID>())
		{
			float val = spentStatPoints.GetStatValue(statID);

			StatBounds bounds = AssetDB.GetInstance().balanceData.GetRaceData(this.race).statBounds.GetStatBounds(statID);

			// Each stat's spent points must lie in 0..plusPoints for the race. A stat with no
			// bounds is checked only for being negative.
			if (val < 0.0f)
			{
				message = Texts.GetText("UI.CharacterEditor.Validation.InvalidStatPoints").Replace("{STATNAME}", Texts.GetText("UI.CharacterEditor.Stat." + statID + ".displayname"));

				return CharacterValidationError.StatPointNegative; 
			}
            else if (bounds != null)
			{
				if (val > bounds.plusPoints)
				{
					message = Texts.GetText("UI.CharacterEditor.Validation.InvalidStatPoints").Replace("{STATNAME}", Texts.GetText("UI.CharacterEditor.Stat." + statID + ".displayname"));

					return CharacterValidationError.StatPointTooHigh;
				}
			}
		}

		int maxViceCount = AssetDB.GetInstance().balanceData.maxViceLimit;
        if(GetViceCount() > maxViceCount)
        {
			message = Texts.GetText("UI.CharacterEditor.Validation.TooManyVices");
			return CharacterValidationError.TooManyVices;
		}

		// Cost is computed from saved refs, not a live inventory. The limit is enforced only in
		// non-editor, non-debug builds.
		RecalculateCostWithoutLoading();
		if (!Application.isEditor && !Debug.isDebugBuild && (pointCost_total > AssetDB.GetInstance().balanceData.charCostLimit))
		{
			message = Texts.GetText("UI.CharacterEditor.Validation.PointLimitReached");

			return CharacterValidationError.CostTooHigh;
		}

		// -1 marks a failed or overflowing cost calculation and is rejected in every build.
		if(pointCost_total == -1)
		{
			message = Texts.GetText("UI.CharacterEditor.Validation.PointLimitReached");
			return CharacterValidationError.CostTooHigh;
		}

		// Name Validation
		if (name.Length == 0 || name.Equals(Texts.GetText("UI.CharacterEditor.EnterName")))
		{
			message = Texts.GetText("UI.CharacterEditor.Validation.MissingName");

			return CharacterValidationError.MissingName;
		}


		// Inventory Validation
		ItemData hand1ItemData = (hand1Ref != null) ? AssetDB.GetInstance().FindItemData(this.hand1Ref.itemID) : null;
		if(hand1ItemData != null)
		{
			if (CanUseItem(hand1ItemData) != ItemUseValidation.CanUse)
			{
				message = Texts.GetText("UI.CharacterEditor.Validation.InvalidItemsEquiped").Replace("{ITEMNAME}", hand1ItemData.GetDisplayName());

				return CharacterValidationError.InvalidItemsEquiped;
			}
		}

		ItemData hand2ItemData = (hand2Ref != null) ? AssetDB.GetInstance().FindItemData(this.hand2Ref.itemID) : null;
		if (hand2ItemData != null)
		{
			if (CanUseItem(hand2ItemData) != ItemUseValidation.CanUse)
			{
				message = Texts.GetText("UI.CharacterEditor.Validation.InvalidItemsEquiped").Replace("{ITEMNAME}", hand2ItemData.GetDisplayName());

				return CharacterValidationError.InvalidItemsEquiped;
			}
		}

		ItemData armorItemData = (armorRef != null) ? AssetDB.GetInstance().FindItemData(this.armorRef.itemID) : null;
		if (armorItemData != null)
		{
			if (CanUseItem(armorItemData) != ItemUseValidation.CanUse)
			{
				message = Texts.GetText("UI.CharacterEditor.Validation.InvalidItemsEquiped").Replace("{ITEMNAME}", armorItemData.GetDisplayName());

				return CharacterValidationError.InvalidItemsEquiped;
			}
		}

		// Item Unlockable / Rank Validation
		int maxItemRank = -1;
		if (hand1ItemData != null)
			ValidateItem(hand1ItemData, ref maxItemRank);
		if (hand2ItemData != null)
			ValidateItem(hand2ItemData, ref maxItemRank);
		if (armorItemData != null)
			ValidateItem(armorItemData, ref maxItemRank);

        foreach (var item in itemRefs)
        {
            ItemData itemData = AssetDB.GetInstance().FindItemData(item.itemID);
            if (itemData != null)
            {
                ValidateItem(itemData, ref maxItemRank);
            }
        }

		// The message shows the rank plus one. Example: a required rank of 4 is shown as 5.
		if (maxItemRank != -1)
		{
			message = Texts.GetText("UI.CharacterEditor.Validation.RankLocked").Replace("{RANK}", (maxItemRank + 1).ToString());

			return CharacterValidationError.RankLocked;
		}

		// Race Validation
		if (GameManager.GetInstance() != null && GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.Territory)
		{
			if (race == RaceID.Dog || race == RaceID.Valkyrie)
			{
				message = Texts.GetText("UI.CharacterEditor.Validation.RaceBannedForTerri");
				return CharacterValidationError.RaceBannedForTerri;
			}
		}

		return CharacterValidationError.None;
	}

	/// <summary>
	/// Reads the local player's Steam rank stat on each call. maxRank rises only for items above
	/// that rank.
	/// </summary>
	private void ValidateItem(ItemData item, ref int maxRank)
	{
		int localPlayerRank = (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.Rank);
		int itemRank = AssetDB.GetInstance().balanceData.GetRequiredRank(item.assetID);

		if (localPlayerRank < itemRank)
		{
			maxRank = Mathf.Max(maxRank, itemRank);
		}
    }

	/// <summary>
	/// Clamps each spent stat into 0..plusPoints and reports whether anything changed. Both checks
	/// test the original value.
	/// </summary>
	public bool FixOutOfBoundsStats()
	{
		bool somethingWasFixed = false;

		foreach (StatID statID in Utilities.GetEnumValues<StatID>())
		{
			float val = spentStatPoints.GetStatValue(statID);

			StatBounds bounds = AssetDB.GetInstance().balanceData.GetRaceData(this.race).statBounds.GetStatBounds(statID);

			if (val < 0.0f)
			{
				spentStatPoints.SetStatValue(statID, 0);
				somethingWasFixed = true;
			}
			if (bounds != null)
			{
				if(val > bounds.plusPoints)
				{
					spentStatPoints.SetStatValue(statID, bounds.plusPoints);
					somethingWasFixed = true;
				}
			}
		}

		return somethingWasFixed;
	}

	#endregion

	/// <summary>
	/// Works from the saved refs, so it needs no live inventory. Refs that are null, ASSET_ID_NONE,
	/// or not found in AssetDB add nothing.
	/// </summary>
	internal void RecalculateCostWithoutLoading()
	{
		try
		{
            pointCost_total = spentStatPoints.GetPointCostTotal();
            // checked makes integer overflow throw, which the catch below turns into -1.
            pointCost_total = checked(pointCost_total + AssetDB.GetInstance().balanceData.GetRaceData(race).cost);
            foreach (PerkID perk in perks)
            {
                pointCost_total = checked(pointCost_total + AssetDB.GetInstance().balanceData.GetPerkCost(perk));
            }
            pointCost_stats = pointCost_total;

            float itemCost = 0f;
            foreach (var item in itemRefs)
            {
                if (AssetDB.GetInstance().FindItemData(item.itemID) != null)
                {
                    // Costs add up as floats. The final cast truncates, so a total of 12.7 adds
                    // 12.
                    itemCost += AssetDB.GetInstance().FindItemData(item.itemID).collectibleProps.costPerUnit * item.amount;
                }
            }

            if (hand1Ref != null && hand1Ref.itemID != AssetDB.ASSET_ID_NONE && AssetDB.GetInstance().FindItemData(hand1Ref.itemID) != null)
            {
                itemCost += AssetDB.GetInstance().FindItemData(hand1Ref.itemID).collectibleProps.costPerUnit * hand1Ref.amount;
            }
            if (hand2Ref != null && hand2Ref.itemID != AssetDB.ASSET_ID_NONE && AssetDB.GetInstance().FindItemData(hand2Ref.itemID) != null)
            {
                itemCost += AssetDB.GetInstance().FindItemData(hand2Ref.itemID).collectibleProps.costPerUnit * hand2Ref.amount;
            }
            if (armorRef != null && armorRef.itemID != AssetDB.ASSET_ID_NONE && AssetDB.GetInstance().FindItemData(armorRef.itemID) != null)
            {
                itemCost += AssetDB.GetInstance().FindItemData(armorRef.itemID).collectibleProps.costPerUnit * armorRef.amount;
            }
            // In a checked context, a float too large for int also throws.
            pointCost_total = checked(pointCost_total + (int)itemCost);
		}
		catch(Exception exc)
		{
			Debug.LogException(exc);
			this.pointCost_total = -1;
		}
	}

	/// <summary>
	/// Takes the other object's stat and perk references rather than copies. Later changes to
	/// either character's lists then show in both.
	/// </summary>
	public void UpdateCharData(CharacterData charData)
	{
		this.spentStatPoints = charData.spentStatPoints;
        this.perks = charData.perks;
		this.CalculateCurrentProperties();
	}

	/// <summary>
	/// Takes the network copy's objects as they are. The next CalculateCurrentProperties overwrites
	/// currentProperties again.
	/// </summary>
	public void UpdateStatus(StatusNetUpdate newStatus)
	{
		this.currentProperties = newStatus.currentProperties;
		this.status = newStatus.status;
	}

    #region Perks

    /// <summary>
    /// Perks and vices share one list, and Perks.IsVice tells them apart in the counts below.
    /// </summary>
    public bool HasPerk(PerkID perk)
    {
        return perks.Contains(perk);
    }

    /// <summary>
    /// Adding is skipped when the ID is already present, so each ID appears at most once.
    /// </summary>
    public void GainPerk(PerkID perk)
    {
        if (!perks.Contains(perk))
            perks.Add(perk);
    }

    public void RemovePerk(PerkID perk)
    {
        perks.Remove(perk);
    }

    public int GetPerkCount()
    {
        int perkCount = 0;

        for (int i = 0; i < perks.Count; ++i)
        {
            if (!Perks.IsVice(perks[i]))
            {
                ++perkCount;
            }
        }

        return perkCount;
    }

    public bool HasVice(PerkID vice)
    {
        return perks.Contains(vice);
    }

    public void GainVice(PerkID vice)
    {
        if (!perks.Contains(vice))
            perks.Add(vice);
    }

    public void RemoveVice(PerkID vice)
    {
        perks.Remove(vice);
    }

    public int GetViceCount()
    {
        int viceCount = 0;

        for (int i = 0; i < perks.Count; ++i)
        {
            if (Perks.IsVice(perks[i]))
            {
                ++viceCount;
            }
        }

        return viceCount;
    }

    /// <summary>
    /// Returns a sorted copy, so callers cannot change the stored order or contents through it.
    /// </summary>
    public List<PerkID> GetPerks()
    {
        List<PerkID> result = new List<PerkID>(perks);
        result.Sort();
        return result;
    }

    public void ClearPerks()
    {
        perks.Clear();
    }

    /// <summary>
    /// Removes IDs that are not defined in PerkID, such as values read from older files, and any
    /// perk balance data disallows for the race. The index steps back after each removal.
    /// </summary>
    public void ValidatePerks()
    {
        for (int i = 0; i < perks.Count; ++i)
        {
            if (!Enum.IsDefined(typeof(PerkID), perks[i]))
            {
                perks.RemoveAt(i);
                --i;
                continue;
            }

            if (AssetDB.GetInstance().balanceData.ValidatePerkForRace(race, perks[i]) == false)
            {
                perks.RemoveAt(i);
                --i;
                continue;
            }
        }
    }


    #endregion

    #region Item usability

    /// <summary>
    /// Later checks overwrite earlier ones, so the last failing rule wins. An empty restrictedRaces
    /// list allows every race.
    /// </summary>
    public ItemUseValidation CanUseItem(ItemData itemData)
    {
        ItemUseValidation result = ItemUseValidation.CanUse;

        if (itemData.collectibleProps.restrictedRaces.Count > 0 && !itemData.collectibleProps.restrictedRaces.Contains(race))
            result = ItemUseValidation.CantUse_RaceRestricted;

        if (itemData.itemType == ItemType.Weapon && AssetDB.GetInstance().balanceData.GetRaceData(race).hasHands == false)
            result = ItemUseValidation.CantUse_NoHands;

        if (itemData.itemType == ItemType.Armor && HasVice(PerkID.Massive_Chest))
            result = ItemUseValidation.CantUse_MassiveChest;

        return result;
    }

    #endregion

    /// <summary>
    /// MemberwiseClone copies every field. Status, stats, perks, properties, colors and the
    /// decoration list are then replaced with copies, and itemRefs gets a new list holding the same
    /// ItemRef objects. Hand refs, effects, unit and inventory stay shared with the original.
    /// </summary>
    public object Clone()
    {
        CharacterData result = (CharacterData)this.MemberwiseClone();
        result.status = (CharacterStatus)status.Clone();
        result.spentStatPoints = (Stats)spentStatPoints.Clone();
        result.perks = new List<PerkID>(perks);
       
        if (baseProperties != null)
            result.baseProperties = (Stats)baseProperties.Clone();

        if (currentProperties != null)
            result.currentProperties = (Stats)currentProperties.Clone();

        result.itemRefs = new List<ItemRef>(this.itemRefs);
        result.skinColor = (ColorWrapper)skinColor.Clone();
        result.hairColor = (ColorWrapper)hairColor.Clone();
        result.playerColor = (ColorWrapper)playerColor.Clone();
        result.decorations = new List<string>(this.decorations);

        return result;
    }

    /// <summary>
    /// Fixes gender for the race, resets spent stat points, and overwrites the three color wrappers
    /// in place with the race's defaults.
    /// </summary>
    public void SetNewCharDefaults()
    {
        if (AssetDB.GetInstance().balanceData.GetRaceData(this.race).hasGender)
        {
            if (this.gender == Gender.Other)
                this.gender = Gender.Male;
        }
        else
        {
            this.gender = Gender.Other;
        }

        this.spentStatPoints = new Stats();
        this.skinColor.FillColor(AssetDB.GetInstance().balanceData.GetRaceData(race).defaultSkinColor);
        this.hairColor.FillColor(AssetDB.GetInstance().balanceData.GetRaceData(race).defaultHairColor);
        this.playerColor.FillColor(AssetDB.GetInstance().balanceData.GetRaceData(race).defaultPlayerColor);
    }

    #region Loading and Saving Player Info
    /// <summary>
    /// Loads every file with the exact extension ".chr" in the premade folder. Substring strips
    /// those four characters, and files that fail to load are skipped.
    /// </summary>
    public static List<CharacterData> GetAllPremades()
	{
		List<CharacterData> tmpLoadedChars = new List<CharacterData>();
		DirectoryInfo tmpCharFolder = new DirectoryInfo(GetPremadeFolder());
		if (tmpCharFolder.Exists)
		{
			FileInfo[] cFiles = tmpCharFolder.GetFiles();
			foreach (FileInfo file in cFiles)
			{
				if (file.Extension.Equals(".chr"))
				{
					CharacterData chr = CharacterData.LoadCharacterFromDisk(
						CharacterData.GetPremadeFolder(), file.Name.Substring(0, file.Name.Length - 4));
					if (chr != null)
						tmpLoadedChars.Add(chr);
				}
			}
		}
		return tmpLoadedChars;
	}
	/// <summary>
	/// Player characters are loaded first, then premades in builds only. In the editor the premade
	/// folder is the same as the character folder, so loading it as well would list each file
	/// twice.
	/// </summary>
	public static List<CharacterData> GetAllCharactersOnDisk(bool loadPremades)
	{
		List<CharacterData> tmpLoadedChars = new List<CharacterData>();

		// Look for player created chars
		DirectoryInfo tmpCharFolder = new DirectoryInfo(GetCharDataFolder());
		if (tmpCharFolder.Exists)
		{
			FileInfo[] cFiles = tmpCharFolder.GetFiles();
			foreach (FileInfo file in cFiles)
			{
				if (file.Extension.Equals(".chr"))
				{
					CharacterData chr = CharacterData.LoadCharacterFromDisk(
						CharacterData.GetCharDataFolder(), file.Name.Substring(0, file.Name.Length - 4));
					if (chr != null)
						tmpLoadedChars.Add(chr);
				}
			}
		}

		// In Build Version, load premades
		if (!Application.isEditor && loadPremades)
		{
			// Look for premade chars
			DirectoryInfo tmpPremadeFolder = new DirectoryInfo(GetPremadeFolder());
			if (tmpPremadeFolder.Exists)
			{
				FileInfo[] cFiles = tmpPremadeFolder.GetFiles();
				foreach (FileInfo file in cFiles)
				{
					if (file.Extension.Equals(".chr"))
					{
						CharacterData chr = CharacterData.LoadCharacterFromDisk(
							CharacterData.GetPremadeFolder(), file.Name.Substring(0, file.Name.Length - 4));
						if (chr != null)
							tmpLoadedChars.Add(chr);
					}
				}
			}
		}
		return tmpLoadedChars;
	}

    /// <summary>
    /// Coroutine version that loads premades first and flags them premade. It waits a frame before
    /// starting and after each .chr file, failed loads included, and hands each loaded character to
    /// the callback.
    /// </summary>
    public static System.Collections.IEnumerator GetAllCharactersOnDiskAsynch(bool loadPremades, Action<CharacterData> sendLoadedChar)
    {
        yield return null;
        // In Build Version, load premades
        if (!Application.isEditor && loadPremades)
        {
            // Look for premade chars
            DirectoryInfo tmpPremadeFolder = new DirectoryInfo(GetPremadeFolder());
            if (tmpPremadeFolder.Exists)
            {
                FileInfo[] cFiles = tmpPremadeFolder.GetFiles();
                foreach (FileInfo file in cFiles)
                {
                    if (file.Extension.Equals(".chr"))
                    {
                        CharacterData chr = CharacterData.LoadCharacterFromDisk(
                            CharacterData.GetPremadeFolder(), file.Name.Substring(0, file.Name.Length - 4));
                        if (chr != null)
                        {
                            chr.premade = true;
                            sendLoadedChar.Invoke(chr);
                        }
                        yield return null;
                    }
                }
            }
        }
        // Look for player created chars
        DirectoryInfo tmpCharFolder = new DirectoryInfo(GetCharDataFolder());
        if (tmpCharFolder.Exists)
        {
            FileInfo[] cFiles = tmpCharFolder.GetFiles();
            foreach (FileInfo file in cFiles)
            {
                if (file.Extension.Equals(".chr"))
                {
                    CharacterData chr = CharacterData.LoadCharacterFromDisk(
                        CharacterData.GetCharDataFolder(), file.Name.Substring(0, file.Name.Length - 4));
                    if (chr != null)
                        sendLoadedChar.Invoke(chr);
                    yield return null;
                }
            }
        }
    }

	/// <summary>
	/// The file name is rebuilt from the character name on every save. A changed result also gets a
	/// new GUID, which covers the first save and renames.
	/// </summary>
	public static void SaveCharacterToDisk(CharacterData character)
	{
		string oldFilename = character.fileName;
		character.fileName = Utilities.StripIvalidFilenameCharacters(character.name);

		// Create a new GUID if we have destroyed the fileName by stripping invalid characters (so chars with same name won't share GUIDs)
		if (oldFilename != character.fileName)
		{
			character.guid = Guid.NewGuid().ToString();
		}

		if(character.fileName.Length == 0)
		{
			// A name with no valid file characters falls back to a timestamped name.
			character.fileName = "InvalidName_" + DateTime.Now.ToString("MM-dd-yy-H-mm-ss");
		}

		DirectoryInfo charDir = new DirectoryInfo(GetCharDataFolder());
		if (!charDir.Exists)
		{
			charDir.Create();
		}
				
		Serialization.SerializeCharDataToFile(character, GetCharDataFolder() + character.fileName + ".chr");
	}

	/// <summary>
	/// Reads with the Serialization format first. If that gives null, the raw bytes go to
	/// Utilities.DeSerialize, and a successful result is written back in the Serialization format.
	/// Any exception is logged and yields null.
	/// </summary>
	public static CharacterData LoadCharacterFromDisk(string folder, string fileName)
	{
		try
		{
            CharacterData charData = Serialization.DeSerializeCharDataFromFile(folder + fileName + ".chr");

            if (charData == null)
            {
                var charBytes = File.ReadAllBytes(folder + fileName + ".chr");
                charData = Utilities.DeSerialize<CharacterData>(charBytes);
                if (charData != null)
                {
                    Serialization.SerializeCharDataToFile(charData, folder + fileName + ".chr");
                }
            }

            if (charData == null)
			    return null;

            // The file name passed in overrides whatever was stored, and unknown or race-invalid
            // perks are dropped.
            charData.fileName = fileName;
            charData.ValidatePerks();

            return charData;
        }
		catch(Exception exc)
        {
            Debug.LogError(exc);
			return null;
        }
	}

    /// <summary>
    /// Builds the path from fileName, so it expects a character that was saved or loaded from the
    /// player folder.
    /// </summary>
    public static void DeleteCharFromDisk(CharacterData character)
    {
        File.Delete(GetCharDataFolder() + character.fileName + ".chr");
    }

	/// <summary>
	/// The trailing slash is needed because callers append file names directly.
	/// </summary>
	public static string GetCharDataFolder()
	{
		return UnityEngine.Application.dataPath + "/Barracks/";
	}

	public static string GetPremadeFolder()
	{
		if(Application.isEditor)
		{
            return UnityEngine.Application.dataPath + "/Barracks/";
        }
		else
		{
		    return UnityEngine.Application.dataPath + "/Barracks/Premades/";
		}
	}
    #endregion
}
