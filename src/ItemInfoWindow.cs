/*
 * Fills an item details panel with one item's stats and colours each value against a second item
 * of the same type. UpdateUI first hides every optional row through DisableAll, then turns rows
 * back on only for the stats that fit the item's type (weapon, trap or grenade, armor, ammo, skill
 * item, consumable). Each stat row is filled by FillAndCompare, which reads the value by a dotted
 * path string, formats it, and picks the normal, better or worse colour. Because rows are only
 * ever switched on after DisableAll, anything the new item does not set stays hidden rather than
 * showing the previous item's data.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;


/// <summary>
/// Most labels sit inside a parent row object, and visibility is toggled on that parent so the
/// caption hides with the value.
/// </summary>
public class ItemInfoWindow: MonoBehaviour{
	public Text nameLabel;
	public RawImage itemImage;
	public Text costLabel;
	public Text unlockLabel1;
	public Text unlockLabel2;
	public Text skillLabel;
	public Text handsLabel;
	public Text totalUsesLabel;
	public Text remainingUsesLabel;
	public Text healRateLabel;	
	public Text ammoCapacityLabel;
	public Text reloadTimeLabel;
	public Text moveSpeedLabel;
	public Text dodgeLabel;
	public Text regenerationLabel;
	public Text detectionLabel;
	public Text ammoDamageModifierLabel;
	public Text ammoDamageTypeLabel;
	public Text ammoSpecDamageTypeLabel;
	public Text ammoSpecDamageAmtLabel;
	public Text ammoSpreadLabel;
	public Text ammoDRLabel;
	public Text ammoAccuracyLabel;
	public Text ammoCritLabel;
	public Text weightLabel;
	public Text caliberLabel;
	public Text idealRangeLabel;
	public Text limbHealLabel;
	public Text ammoPenetrationLabel;

	/// <summary>
	/// Container for the ammo icon; shown only when a weapon has loaded or default ammo data.
	/// </summary>
	public RectTransform ammoImageHolder;
	public RawImage ammoImage;
	/// <summary>
	/// Group holding the four resistance rows; it is only enabled for armor.
	/// </summary>
	public RectTransform armorGroup;
	public Text kineticResLabel;
	public Text fireResLabel;
	public Text explosionResLabel;
	public Text energyResLabel;	
	//fireMode 1
	public Text firemodesHeader;
	/// <summary>
	/// Whole block for the first fire mode; the fire-mode labels inside it are not hidden one by
	/// one by DisableAll, so hiding this group hides them all.
	/// </summary>
	public RectTransform fireMode1Group;
	public Text firemode1NameLabel;
	public Text firemode1RangeLabel;
	public Text firemode1MinRangeLabel;
	public Text firemode1DamageTypeLabel;
	public Text firemode1DamageAmountLabel;
	public Text firemode1SpecDamageTypeLabel;
	public Text firemode1SpecDamageAmountLabel;
	public Text firemode1AmmoUseLabel;
	public Text firemode1SpreadLabel;
	public Text firemode1AttSpeedLabel;
	public Text firemode1PenetrationLabel;
	public Text firemode1InaccurateCQCLabel;
	//fireMode 2
	public RectTransform fireMode2Group;
	public Text fireMode2NameLabel;
	public Text fireMode2RangeLabel;
	public Text firemode2MinRangeLabel;
	public Text fireMode2DamageTypeLabel;
	public Text fireMode2DamageAmountLabel;
	public Text fireMode2SpecDamageTypeLabel;
	public Text fireMode2SpecDamageAmountLabel;
	public Text fireMode2AmmoUseLabel;
	public Text fireMode2SpreadLabel;
	public Text fireMode2AttSpeedLabel;
	public Text fireMode2PenetrationLabel;
	public Text fireMode2InaccurateCQCLabel;

	public Text descriptionLabel;

	/// <summary>
	/// Colour for values that are not compared, are equal, or give a CompareTo result other than
	/// exactly plus or minus compareBetterValue.
	/// </summary>
	public Color normalValueColor;
	public Color betterValueColor;
	public Color worseValueColor;

	/// <summary>
	/// Root of the visible details; it is turned off when there is no item to show.
	/// </summary>
	public ScrollRect scrollView;

	/// <summary>
	/// Rebuilds the panel for item; comparedItem may be null, in which case every value uses the
	/// normal colour.
	/// </summary>
	public void UpdateUI( Item item, Item comparedItem ){

		// Must run before anything is filled, since every later step only enables rows and never
		// disables leftovers from the last item.
		DisableAll();

		if( item == null ){
			scrollView.gameObject.SetActive( false );
			return;
		}

		scrollView.gameObject.SetActive( true );

		//General: Name, wight, cost, image
		nameLabel.text = item.GetDisplayName();
		// Items without a texture hide the image widget instead of showing an empty frame.
		itemImage.texture = item.GetImage();
		itemImage.gameObject.SetActive( itemImage.texture != null );
		//============================================================
		//IF unlocked
		if( unlockLabel1 != null ){
			// Ranks are stored zero-based and shown one-based, so a required rank of 4 against a
			// current rank of 2 shows rank 5 needed and your rank 3.
			int currentRank = (int)SteamAchievements.GetInstance().GetSteamStatValue( SteamStatID.Rank );
			int itemRank = AssetDB.GetInstance().balanceData.GetRequiredRank( item.itemData.assetID );
			// The unlock row only appears while the player's rank is below the item's required
			// rank; otherwise DisableAll has already hidden it.
			if( currentRank < itemRank ){
				unlockLabel1.text = Texts.GetText("UI.Armory.ItemDetails.UnlockLabel").Replace("{RANK}", (itemRank + 1).ToString() );
				unlockLabel2.text = Texts.GetText("UI.Armory.ItemDetails.YourRankLabel").Replace("{RANK}", ( currentRank + 1 ).ToString() );
				unlockLabel1.transform.parent.gameObject.SetActive( true );
			}
		}		

		descriptionLabel.text = item.itemData.GetDescription();
		//============================================================
		
		//If trader
		if( GUIManager.GetInstance().GetCurrentScreen() == GUIManager.GUIScreen.ingame &&
			GUIManager.GetInstance().gameGUI.container != null &&
			GUIManager.GetInstance().gameGUI.container.isTrader){

			//if player sells
			if( item.container == GUIManager.GetInstance().gameGUI.container ){
				// An item that sits in the trader's own container is priced from its per-unit cost
				// times sellPricePercent; for example a cost of 40 at 75 percent gives 30 and
				// shows "$ 30".
				costLabel.text = "$ " + ( item.itemData.collectibleProps.costPerUnit * GUIManager.GetInstance().gameGUI.container.sellPricePercent / 100f ).ToString("0.#");
			} else {				
				// Any other item is priced from its total cost times buyPricePercent, with at most
				// one decimal place.
				costLabel.text = "$ " + ( item.GetTotalCost() * GUIManager.GetInstance().gameGUI.container.buyPricePercent / 100f ).ToString("0.#");
			}			

		} else {						
			// Outside a trader screen the cost is compared with lower as better; the backslashes
			// in the format make p and t literal suffix characters.
			FillAndCompare( costLabel, "GetTotalCost()", -1, item, comparedItem, "0.##\\p\\t" );
		}

		//============================================================
		FillAndCompare( weightLabel, "GetTotalWeight()", -1, item, comparedItem, "0.##\\k\\g" );
		//============================================================
		//IF weapon

		if( item.itemData.itemType == ItemType.Weapon || item.itemData.itemType == ItemType.MeleeAttack ){

			//Skill, ammo capacity, reloadTime, caliber, ideal range
			FillAndCompare( skillLabel, "itemData.weaponDefinition.fireModes[0].usedSkill", 0, item );
			// A compareBetterValue of 1 marks a larger magazine as better; reload time passes -1
			// so a shorter time is better; 0 means the value is shown but never coloured.
			FillAndCompare( ammoCapacityLabel, "itemData.weaponDefinition.baseProperties.magazineSize", 1, item, comparedItem );
			FillAndCompare( reloadTimeLabel, "itemData.weaponDefinition.baseProperties.reloadTime", -1, item, comparedItem, "0.##\\s" );
			FillAndCompare( caliberLabel, "itemData.weaponDefinition.caliber", 0, item );
			FillAndCompare( idealRangeLabel, "itemData.weaponDefinition.idealRange", 0, item );						

			// Prefers the ammo actually loaded in the weapon; if none is loaded, the weapon's
			// default ammo ID is looked up instead, and no icon is shown when neither exists.
			ItemData ammoData = item.weaponController.ammo == null ? null : item.weaponController.ammo.itemData;	
			ItemData defaultAmmoData = null;

			//Set default ammo image if no item ammo found		
			if( ammoData == null && item.itemData.weaponDefinition.defaultAmmoID != AssetDB.ASSET_ID_NONE) {					
				//Get default ammo data
				defaultAmmoData = AssetDB.GetInstance().FindItemData( item.itemData.weaponDefinition.defaultAmmoID );
				ammoData = defaultAmmoData;
			}

			//Set active ammo and show if ammo found
			if( ammoData != null ) {						
				ammoImageHolder.gameObject.SetActive( true );
				ammoImage.texture = ammoData.GetImage();
			}

			// Fire mode 0 is reached only when the list is non-empty; the first block reads index
			// 0 and the second needs at least two entries for index 1.
			if( item.itemData.weaponDefinition.fireModes.Count >= 1 ){				
				
				//First firemode - always visible
				firemodesHeader.gameObject.SetActive( true );
				fireMode1Group.gameObject.SetActive( true );
				
				firemode1NameLabel.text = item.weaponController.GetFiremodeName(0);				

				FillAndCompare( firemode1RangeLabel, "itemData.weaponDefinition.fireModes[0].maxRange", 1, item, comparedItem, "0.0 \\m" );

				FillAndCompare( firemode1MinRangeLabel, "itemData.weaponDefinition.fireModes[0].minRange", -1, item, comparedItem, "0.0 \\m" );
				// FillAndCompare has just enabled this row, so this check must come after it to
				// hide a zero minimum range again.
				if( item.itemData.weaponDefinition.fireModes[0].minRange == 0f ){
					firemode1MinRangeLabel.transform.parent.gameObject.SetActive( false );
				}

				FillAndCompare( firemode1DamageTypeLabel, "itemData.weaponDefinition.fireModes[0].baseDamageType", 0, item );

				FillAndCompare( firemode1DamageAmountLabel, "itemData.weaponDefinition.fireModes[0].baseDamage", 1, item, comparedItem );

				// The special damage row is enabled here, and the amount label is assumed to share
				// the type label's parent row, so both appear together.
				if( item.itemData.weaponDefinition.fireModes[0].specialDamageType != SpecialDamageType.none ){
					firemode1SpecDamageTypeLabel.transform.parent.gameObject.SetActive( true );
					FillAndCompare( firemode1SpecDamageTypeLabel, "itemData.weaponDefinition.fireModes[0].specialDamageType", 0, item );
					FillAndCompare( firemode1SpecDamageAmountLabel, "itemData.weaponDefinition.fireModes[0].specialDamage", 1, item, comparedItem );
				} else {
					firemode1SpecDamageTypeLabel.transform.parent.gameObject.SetActive( false );
				}

				FillAndCompare( firemode1AmmoUseLabel, "itemData.weaponDefinition.fireModes[0].GetAmmoConsuption()", -1, item, comparedItem );
				FillAndCompare( firemode1SpreadLabel, "itemData.weaponDefinition.fireModes[0].spread", 0, item, comparedItem );
				FillAndCompare( firemode1AttSpeedLabel, "itemData.weaponDefinition.fireModes[0].attackSpeed", -1, item, comparedItem );
				// Penetration and close-range flags toggle the label itself, not its parent, so
				// they act as standalone badges.
				firemode1PenetrationLabel.gameObject.SetActive( item.itemData.weaponDefinition.fireModes[0].canPenetrate );
				firemode1InaccurateCQCLabel.gameObject.SetActive( item.itemData.weaponDefinition.fireModes[0].inaccurateAtCloseRange );

			}

			if( item.itemData.weaponDefinition.fireModes.Count >= 2 ){
				
				//Second firemode - visible if is there
				fireMode2Group.gameObject.SetActive( true );

				fireMode2NameLabel.text = item.weaponController.GetFiremodeName(1);				

				FillAndCompare( fireMode2RangeLabel, "itemData.weaponDefinition.fireModes[1].maxRange", 1, item, comparedItem, "0.0 \\m" );

				FillAndCompare( firemode2MinRangeLabel, "itemData.weaponDefinition.fireModes[1].minRange", -1, item, comparedItem, "0.0 \\m" );
				if( item.itemData.weaponDefinition.fireModes[1].minRange == 0f ){
					firemode2MinRangeLabel.transform.parent.gameObject.SetActive( false );
				}

				FillAndCompare( fireMode2DamageTypeLabel, "itemData.weaponDefinition.fireModes[1].baseDamageType", 0, item );					

				FillAndCompare( fireMode2DamageAmountLabel, "itemData.weaponDefinition.fireModes[1].baseDamage", 1, item, comparedItem );

				if( item.itemData.weaponDefinition.fireModes[1].specialDamageType != SpecialDamageType.none ){
					fireMode2SpecDamageTypeLabel.transform.parent.gameObject.SetActive( true );
					FillAndCompare( fireMode2SpecDamageTypeLabel, "itemData.weaponDefinition.fireModes[1].specialDamageType", 0, item );
					FillAndCompare( fireMode2SpecDamageAmountLabel, "itemData.weaponDefinition.fireModes[1].specialDamage", 1, item, comparedItem );
				} else {
					fireMode2SpecDamageTypeLabel.transform.parent.gameObject.SetActive( false );
				}

				FillAndCompare( fireMode2AmmoUseLabel, "itemData.weaponDefinition.fireModes[1].GetAmmoConsuption()", -1, item, comparedItem );
				FillAndCompare( fireMode2SpreadLabel, "itemData.weaponDefinition.fireModes[1].spread", 0, item, comparedItem );
				// Unlike the first fire mode, attack speed here is shown without colouring because
				// it passes 0.
				FillAndCompare( fireMode2AttSpeedLabel, "itemData.weaponDefinition.fireModes[1].attackSpeed", 0, item, comparedItem );

				fireMode2PenetrationLabel.gameObject.SetActive( item.itemData.weaponDefinition.fireModes[1].canPenetrate );
				fireMode2InaccurateCQCLabel.gameObject.SetActive( item.itemData.weaponDefinition.fireModes[1].inaccurateAtCloseRange );

			}

		} else if( item.itemData.itemType == ItemType.Trap || 
				   item.itemData.itemType == ItemType.Grenade ){
			//First firemode - always visible
			firemodesHeader.gameObject.SetActive( true );
			fireMode1Group.gameObject.SetActive( true );
			
			// Traps and grenades reuse the first fire-mode block, but damage, spread and
			// penetration come from trapProperties.trapAttackMode, while range, ammo use and
			// attack speed still come from the weapon definition.
			firemode1NameLabel.text = item.weaponController.GetFiremodeName(0);

			if( item.itemData.itemType == ItemType.Grenade ){
				FillAndCompare( firemode1RangeLabel, "itemData.weaponDefinition.fireModes[0].maxRange", 1, item, comparedItem, "0.0 \\m" );
			} else {
				// Only grenades show a range; for traps the row is hidden.
				firemode1RangeLabel.transform.parent.gameObject.SetActive( false );
			}

			FillAndCompare( firemode1DamageTypeLabel, "itemData.trapProperties.trapAttackMode.baseDamageType", 0, item );

			FillAndCompare( firemode1DamageAmountLabel, "itemData.trapProperties.trapAttackMode.baseDamage", 1, item, comparedItem );

			if( item.itemData.trapProperties.trapAttackMode.specialDamageType != SpecialDamageType.none ){
				FillAndCompare( firemode1SpecDamageTypeLabel, "itemData.trapProperties.trapAttackMode.specialDamageType", 0, item );
				FillAndCompare( firemode1SpecDamageAmountLabel, "itemData.trapProperties.trapAttackMode.specialDamage", 1, item, comparedItem );
			} else {
				firemode1SpecDamageTypeLabel.transform.parent.gameObject.SetActive( false );
			}

			if( item.itemData.itemType == ItemType.Grenade ){
				FillAndCompare( firemode1AmmoUseLabel, "itemData.weaponDefinition.fireModes[0].GetAmmoConsuption()", -1, item, comparedItem );
			} else {
				firemode1AmmoUseLabel.transform.parent.gameObject.SetActive( false );
			}

			FillAndCompare( firemode1SpreadLabel, "itemData.trapProperties.trapAttackMode.spread", 0, item, comparedItem );
			// Attack speed is filled and then its row is hidden a few lines below, so for traps
			// and grenades it never appears.
			FillAndCompare( firemode1AttSpeedLabel, "itemData.weaponDefinition.fireModes[0].attackSpeed", 0, item, comparedItem );
			firemode1PenetrationLabel.gameObject.SetActive( item.itemData.trapProperties.trapAttackMode.canPenetrate );
			firemode1MinRangeLabel.transform.parent.gameObject.SetActive( false );
			firemode1InaccurateCQCLabel.gameObject.SetActive( false );

			firemode1AttSpeedLabel.transform.parent.gameObject.SetActive( false );

		//IF armor
		
		} else if( item.itemData.itemType == ItemType.Armor ){

			//effects
			if( item.itemData.equippedEffect.movementSpeed != 0.0f ||
				comparedItem != null && comparedItem.itemData.equippedEffect.movementSpeed != 0.0f ){
				// The two-section format forces a sign and escapes the percent sign so the number
				// is not multiplied by 100; 12.5 gives "+12.5%" and -3 gives "-3%".
				FillAndCompare( moveSpeedLabel, "itemData.equippedEffect.movementSpeed", 1, item, comparedItem, "+0.##\\%;-0.##\\%" );
			}
			
			if( item.itemData.equippedEffect.dodgeChance != 0.0f ||
				comparedItem != null && comparedItem.itemData.equippedEffect.dodgeChance != 0.0f ){
				FillAndCompare( dodgeLabel, "itemData.equippedEffect.dodgeChance", 1, item, comparedItem, "+0.##\\%;-0.##\\%" );
			}

			if( item.itemData.equippedEffect.regenHPRate != 0.0f ||
				comparedItem != null && comparedItem.itemData.equippedEffect.regenHPRate != 0.0f ){
				FillAndCompare( regenerationLabel, "itemData.equippedEffect.regenHPRate", 1, item, comparedItem, "+0.##\\%;-0.##\\%" );
			}

			if( item.itemData.equippedEffect.detection != 0.0f ||
				comparedItem != null && comparedItem.itemData.equippedEffect.detection != 0.0f ){
				FillAndCompare( detectionLabel, "itemData.equippedEffect.detection", 1, item, comparedItem, "+0.##\\%;-0.##\\%" );
			}

			armorGroup.gameObject.SetActive( true );

			// Resistances are whole numbers with a literal percent sign, and higher is better.
			FillAndCompare( kineticResLabel, "itemData.equippedEffect.kineticResistance", 1, item, comparedItem, "#0\\%" );
			FillAndCompare( fireResLabel, "itemData.equippedEffect.fireResistance", 1, item, comparedItem, "#0\\%" );
			FillAndCompare( explosionResLabel, "itemData.equippedEffect.explosionResistance", 1, item, comparedItem, "#0\\%" );
			FillAndCompare( energyResLabel, "itemData.equippedEffect.energyResistance", 1, item, comparedItem, "#0\\%" );	
		} else if( item.itemData.itemType == ItemType.Ammo ){			
			FillAndCompare( caliberLabel, "itemData.ammoProps.caliber", 0, item  );

			// Each ammo modifier row appears only when that modifier is non-zero; unlike armor
			// effects, the compared item's value is not checked.
			if( item.itemData.ammoProps.weaponModifier.damageModifier != 0f ){
				FillAndCompare( ammoDamageModifierLabel, "itemData.ammoProps.weaponModifier.damageModifier", 1, item, comparedItem, "+0.##\\%;-0.##\\%"  );				
			}

			if( item.itemData.ammoProps.overrideBaseDamage ){
				FillAndCompare( ammoDamageTypeLabel, "itemData.ammoProps.baseDamageTypeOverride", 0, item  );					
			}

			if( item.itemData.ammoProps.specialDamageTypeOverride != SpecialDamageType.none ){
				FillAndCompare( ammoSpecDamageTypeLabel, "itemData.ammoProps.specialDamageTypeOverride", 0, item  );					
				// The special damage amount passes 0, so it is shown but never coloured.
				FillAndCompare( ammoSpecDamageAmtLabel,  "itemData.ammoProps.specialDamageOverride", 0, item  );						
			}

			if( item.itemData.ammoProps.weaponModifier.accuracyModifier != 0f ){
				FillAndCompare( ammoAccuracyLabel, "itemData.ammoProps.weaponModifier.accuracyModifier", 1, item, comparedItem, "+0.##\\%;-0.##\\%"  );					
			}

			if( item.itemData.ammoProps.weaponModifier.criticalChanceModifier != 0f ){
				FillAndCompare( ammoCritLabel, "itemData.ammoProps.weaponModifier.criticalChanceModifier", 1, item, comparedItem, "+0.##\\%;-0.##\\%"  );					
			}

			if( item.itemData.ammoProps.weaponModifier.armorDRModifier != 0f ){
				// Armor DR uses -1, so a lower modifier is coloured as better.
				FillAndCompare( ammoDRLabel, "itemData.ammoProps.weaponModifier.armorDRModifier", -1, item, comparedItem, "+0.##\\%;-#.##\\%"  );					
			}

		}else if( item.itemData.itemType == ItemType.SkillItem ){

			// No second item is passed, so the required skill is never coloured; if the value is
			// an enum, FillAndCompare replaces it with localized text and ignores the format.
			FillAndCompare( skillLabel, "itemData.skillItemProperties.requiredSkill", 0, item, null, "#0\\%" );
			FillAndCompare( totalUsesLabel, "itemData.skillItemProperties.numberOfUses", 1, item, comparedItem );
			FillAndCompare( remainingUsesLabel, "GetRemainingUses()", 1, item, comparedItem, "0.#" );
			

			// Heal rate is only meaningful for medicine and repair skills, so only those show it.
			if( item.itemData.skillItemProperties.requiredSkill == Skill.Medicine ||
				item.itemData.skillItemProperties.requiredSkill == Skill.Repair ){

				FillAndCompare( healRateLabel, "itemData.skillItemProperties.HPperUsePoint", 1, item, null, "0.##" );
			}
		}else if( item.itemData.itemType == ItemType.Consumable ){
			 // The limb heal badge is switched on the label itself to match how DisableAll hides
			 // it.
			 limbHealLabel.gameObject.SetActive( item.itemData.consumableProps.healLimbs );
		}


	}

	/// <summary>
	/// Overload for callers without a format; it uses "0.##", which keeps up to two decimals and
	/// drops trailing zeros, so 2.50 shows as "2.5".
	/// </summary>
	void FillAndCompare( Text label, string propertyReference, int compareBetterValue, Item item1, Item item2 = null ){
		FillAndCompare( label, propertyReference, compareBetterValue, item1, item2, "0.##" );
	}

	/// <summary>
	/// Reads the value at propertyReference on item1 by reflection, colours it against item2,
	/// formats it, then enables the label's parent row.
	/// </summary>
	void FillAndCompare( Text label, string propertyReference, int compareBetterValue, Item item1, Item item2, string format ){
				
		Color fittingColor = normalValueColor; //normal value by default
		
		Type valueType;
		
		// The value is cast to IComparable, and valueType reports its declared type so float, int
		// and enum values can be formatted below.
		IComparable val1 = (IComparable)Utilities.GetPropertyValue( item1, propertyReference, out valueType );
						
		// Items of different types are never compared, since the same path may mean something else
		// or not exist on the other item.
		if( item2 != null &&
			item1.itemData.itemType == item2.itemData.itemType ){				
		
			Type valueType2;
			
			//just fetch value from second item (no need to get location again)
			IComparable val2 = (IComparable)Utilities.GetPropertyValue( item2, propertyReference, out valueType2 );		
		
			if( val2 != null && compareBetterValue != 0 ){
				
				int compareResult = val1.CompareTo( val2 );			
				// The colour changes only when CompareTo returns exactly compareBetterValue or its
				// negation; for an int magazine of 30 against 20, CompareTo gives 1, which equals
				// 1, so the better colour is used.
				if( compareResult == compareBetterValue ){
					fittingColor = betterValueColor;				 
				} else if( compareResult == -compareBetterValue ){
					fittingColor = worseValueColor;
				}				
			}
		}
		
		// The default text uses plain string concatenation, and it is replaced below for floats,
		// ints and enums.
		string strValue = string.Empty + val1;
		
		//special formatting: floats, ints and enums
		if( valueType == typeof(float) ){			
			strValue = ((float)val1).ToString( format );		
		} 

		if( valueType == typeof(int) ){			
			strValue = ((int)val1).ToString( format );		
		} 

		if( valueType != null && valueType.IsEnum ){
			// Enum values are looked up as text keys built from the enum's type name and member
			// name, with "UI.Generic." in front.
			strValue = Texts.GetText( "UI.Generic." + valueType.Name + "." + val1.ToString() );
		}						
		
		// Enabling the parent here is what makes a row visible; callers that want a row hidden
		// must disable it after this call.
		label.transform.parent.gameObject.SetActive( true );
		label.text = strValue;
		label.color = fittingColor;
	}

	/// <summary>
	/// Hides every optional row. The name, image, cost and description are not hidden here because
	/// UpdateUI always writes them.
	/// </summary>
	void DisableAll(){
		weightLabel.transform.parent.gameObject.SetActive( false );
		skillLabel.transform.parent.gameObject.SetActive( false );
		handsLabel.transform.parent.gameObject.SetActive( false );
	
		totalUsesLabel.transform.parent.gameObject.SetActive( false );		
		remainingUsesLabel.transform.parent.gameObject.SetActive( false );
		healRateLabel.transform.parent.gameObject.SetActive( false );	
		ammoCapacityLabel.transform.parent.gameObject.SetActive( false );
		reloadTimeLabel.transform.parent.gameObject.SetActive( false );
		moveSpeedLabel.transform.parent.gameObject.SetActive( false );
		dodgeLabel.transform.parent.gameObject.SetActive( false );
		regenerationLabel.transform.parent.gameObject.SetActive( false );
		detectionLabel.transform.parent.gameObject.SetActive( false );
		
		ammoDamageModifierLabel.transform.parent.gameObject.SetActive( false );
		ammoDamageTypeLabel.transform.parent.gameObject.SetActive( false );
		ammoSpecDamageTypeLabel.transform.parent.gameObject.SetActive( false );
		ammoSpecDamageAmtLabel.transform.parent.gameObject.SetActive( false );
		ammoDRLabel.transform.parent.gameObject.SetActive( false );
		ammoSpreadLabel.transform.parent.gameObject.SetActive( false );
		ammoAccuracyLabel.transform.parent.gameObject.SetActive( false );
		ammoCritLabel.transform.parent.gameObject.SetActive( false );
		caliberLabel.transform.parent.gameObject.SetActive( false );
		idealRangeLabel.transform.parent.gameObject.SetActive( false );	
		// Ammo icon, armor group and both fire-mode groups are hidden as whole containers, not
		// label by label.
		ammoImageHolder.gameObject.SetActive( false );
		
		armorGroup.gameObject.SetActive( false );
				
		firemodesHeader.gameObject.SetActive( false );				
		fireMode1Group.gameObject.SetActive( false );
		fireMode2Group.gameObject.SetActive( false );

		limbHealLabel.gameObject.SetActive( false );
		// These two are standalone labels, so they are hidden directly rather than through a
		// parent row.
		ammoPenetrationLabel.gameObject.SetActive( false );

		// Some window setups have no unlock row assigned, so it is guarded here just as in
		// UpdateUI.
		if( unlockLabel1 != null ){
			unlockLabel1.transform.parent.gameObject.SetActive( false );
		}
	}
}
