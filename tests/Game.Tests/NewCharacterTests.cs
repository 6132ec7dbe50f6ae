/*
 * Makes a fresh character for every RaceID value, gives it a perk, and checks that it validates,
 * keeps the perk, has positive max HP, and takes its skin color and default body from that race's
 * balance data.
 */
using UnityEngine;
using Xunit;

public class NewCharacterTests
{
	[Fact]
	public void EveryRaceMakesAValidNewCharacterThatKeepsItsPerk()
	{
		StartTests.StartGame("Tester");

		foreach (RaceID race in Utilities.GetEnumValues<RaceID>())
		{
			CharacterData character = new CharacterData { name = "Recruit", race = race, gender = CharacterData.Gender.Other };
			character.SetNewCharDefaults();
			character.GainPerk(PerkID.FastReload);
			// The perk is checked after ValidatePerks, so a race whose checks drop it fails.
			character.ValidatePerks();
			character.CalculateCurrentProperties();
			string message;

			Assert.Equal(CharacterValidationError.None, character.Validate(out message));
			Assert.Contains(PerkID.FastReload, character.perks);
			Assert.True(character.GetCurrentProperties().maxHP > 0);
			Race data = AssetDB.GetInstance().balanceData.GetRaceData(race);
			Assert.Equal(data.defaultSkinColor, character.skinColor.ToColor());
			Assert.Equal(ItemType.DefaultBody, AssetDB.GetInstance().FindItemData(data.defaultBodyRef).itemType);
		}
	}
}
