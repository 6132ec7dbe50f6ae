/*
 * Saves a new character to disk, then reads every saved character back and checks that its guid
 * and experience survived the round trip.
 */
using System;
using System.Linq;
using Xunit;

public class CharacterFileTests
{
	[Fact]
	public void SavedCharacterIsListedFromDisk()
	{
		CharacterData recruit = new CharacterData();
		// The random suffix keeps the name unique, so Single finds exactly one match even when
		// other saved characters are already on disk.
		recruit.name = "Recruit " + Guid.NewGuid().ToString("N").Substring(0, 8);
		recruit.gainedExperience = 120;

		CharacterData.SaveCharacterToDisk(recruit);

		CharacterData loaded = CharacterData.GetAllCharactersOnDisk(false).Single(c => c.name == recruit.name);
		Assert.Equal((recruit.guid, 120), (loaded.guid, loaded.gainedExperience));
	}
}
