/*
 * Checks that every text key the game's source asks for resolves to a non-empty English text. Keys
 * come from two places: a regex scan of literal arguments to Texts.GetText and Texts.HasText in
 * every .cs file under src, and keys composed the way the code builds them from enum names, fixed
 * sections and numbered ranges. The English table is loaded first, because both the tips counts
 * and the final lookup read it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class TextTableTests
{
	// Key families that src composes from an enum's names: prefix, enum, suffix, names the code never composes.
	static readonly (string, Type, string, string[])[] Families = {
		("UI.Generic.GameStyleID.", typeof(GameStyleID), "", null),
		("UI.MapPicker.GameModeDescriptions.", typeof(GameStyleID), "", null),
		("UI.Generic.Difficulty.", typeof(MapDifficulty), "", null),
		("UI.Generic.BotDifficultyModifier.", typeof(ServerConfig.BotDifficultyModifier), "", null),
		("UI.Generic.BotDifficultyModifier.", typeof(ServerConfig.DifficultyModifier), "", null),
		("UI.Generic.XPSetting.", typeof(ServerConfig.XPSetting), "", null),
		("UI.Generic.LateJoinSetting.", typeof(ServerConfig.LateJoinSetting), "", null),
		("UI.Generic.SeatType.", typeof(SeatType), "", null),
		("UI.InGame.SystemEvent.SeatChanged.", typeof(SeatType), "", null),
		("UI.InGame.CarWidget.SeatButton_", typeof(SeatType), ".Tooltip", null),
		("UI.InGame.SystemEvent.BehaviorChanged.", typeof(Behavior), "", null),
		("UI.InGame.SystemEvent.", typeof(SystemEvent), "", null),
		("UI.InGame.SystemEvent.CannotUseWeapon_", typeof(WeaponUseValidation), "", new[] { "CanUse" }),
		("UI.CharacterEditor.Validation.", typeof(ItemUseValidation), "", new[] { "CanUse" }),
		("UI.Generic.Limb.", typeof(Limb), "", null),
		("UI.InGame.Skilldex.", typeof(Skill), "_UseModeLabel", new[] { "ThrownWeapons", "Traps" }),
		("UI.Generic.QualityPreset.", typeof(QualityPreset), "", null),
		("UI.Generic.Quality_Setting.", typeof(SSAOQuality), "", null),
		("UI.Generic.Quality_Setting.", typeof(AnimationQuality), "", null),
		("UI.Generic.Quality_Setting.", typeof(TextureQuality), "", null),
		("UI.Generic.Quality_Setting.", typeof(ShadowQuality), "", null),
		("UI.Generic.Quality_Setting.", typeof(DecalQuality), "", null),
		("UI.Generic.HiddenUnitSettings.", typeof(HiddenUnitSettings), "", null),
		("UI.Generic.EdgeScrollMode.", typeof(EdgeScrollMode), "", null),
		("UI.Settings.Controls.", typeof(Controls), "", null),
		("UI.CharacterEditor.Race.", typeof(RaceID), ".displayname", null),
		("UI.CharacterEditor.Perk.", typeof(PerkID), ".displayname", null),
		("UI.CharacterEditor.Stat.", typeof(StatID), ".displayname", null),
		("UI.CharacterEditor.Decorations.", typeof(DecorationID), "", null),
		("UI.Lobby.Missions.", typeof(MissionType), "", null),
		("UI.Lobby.PhotonRegionCodes.", typeof(CloudRegionCode), "", new[] { "none" }),
		("UI.Armory.category.", typeof(WeaponCategory), "", null),
		("UI.Armory.category.", typeof(ItemType), "", new[] { "Weapon", "MeleeAttack" }),
		("Tutorial.", typeof(TutorialPageID), ".Explanation", null),
	};

	[Fact]
	public void EveryKeyTheCodeReadsHasAnEnglishText()
	{
		// The start ships EN.txt to the data folder, where the game's ReadTexts reads it.
		EngineLoop.Reset();
		Start.Program.Main(new[] { "1" });
		Texts.ReadTexts("EN");

		string root = AppContext.BaseDirectory;
		// The loop climbs from the test binary's folder and has no other stop, so src/Game.csproj
		// must sit in one of its ancestors.
		while (!File.Exists(Path.Combine(root, "src", "Game.csproj")))
			root = Path.GetDirectoryName(root);
		// Literal keys: Texts.GetText("key"...), Texts.HasText("key"), and GetText(condition ? "a" : "b").
		Regex literal = new Regex(@"Texts\s*\.\s*(?:GetText|HasText)\s*\(\s*(?:[^"";]*?\?\s*""([^""]+)""\s*:\s*)?""([^""]+)""\s*[,)]");
		List<string> keys = new List<string>();
		// Group 1 holds a conditional's first branch and is empty without one; group 2 holds the
		// last literal. GetText(won ? "A" : "B") yields A and B, while GetText("C", x) yields only
		// C.
		foreach (string file in Directory.GetFiles(Path.Combine(root, "src"), "*.cs", SearchOption.AllDirectories))
			foreach (Match m in literal.Matches(File.ReadAllText(file)))
				keys.AddRange(new[] { m.Groups[1].Value, m.Groups[2].Value }.Where(k => k.Length > 0));
		// This keeps a regex or root search that finds nothing from letting the final check pass
		// with no keys.
		Assert.True(keys.Count > 150);

		// Each family adds prefix + name + suffix for every enum name not in its exclusion list,
		// and a null list excludes nothing. For example, a Limb name X gives "UI.Generic.Limb.X".
		foreach ((string prefix, Type type, string suffix, string[] never) in Families)
			keys.AddRange(Enum.GetNames(type).Except(never ?? new string[0]).Select(n => prefix + n + suffix));
		foreach (string section in new[] { "None", "Head", "Arms", "Legs" })
			keys.AddRange(new[] { ".Name", ".Penalty", ".Effect" }.Select(p => "UI.InGame.AimBoy." + section + p));
		// Only pages that carry the ChapterStart attribute get a Title key.
		foreach (TutorialPageID page in Enum.GetValues(typeof(TutorialPageID)))
			if (Utilities.GetEnumAttribute<TutorialPageID, ChapterStart>(page) != null)
				keys.Add("Tutorial." + page + ".Title");
		// Range(0, 20) yields ranks 0 through 19, and the next line yields messages 0 through 5.
		keys.AddRange(Enumerable.Range(0, 20).Select(r => "UI.Generic.RankNames.Rank_" + r));
		keys.AddRange(Enumerable.Range(0, 6).Select(r => "UI.InGame.ParanoidMessage_" + r));
		// The count is read from the table itself, and Range(1, n) runs from 1 to n, so a count of
		// 3 adds .1, .2 and .3. int.Parse throws if the count text is empty or not a number.
		foreach (string mode in new[] { "_SP", "_MP" })
			keys.AddRange(Enumerable.Range(1, int.Parse(Texts.GetText("UI.LoadingScreen.Tips" + mode + ".Count"))).Select(i => "UI.LoadingScreen.Tips" + mode + "." + i));
		// This adds every style × outcome × reason key except those for EnemiesEliminated.
		foreach (GameStyleID style in Enum.GetValues(typeof(GameStyleID)))
			foreach (string outcome in new[] { ".Victory.", ".Defeat.", ".Draw." })
				keys.AddRange(Enum.GetNames(typeof(RoundEndReason)).Except(new[] { "EnemiesEliminated" }).Select(r => "UI.InGame.RoundEndReason." + style + outcome + r));

		// Distinct drops keys found by both the scan and the composition. Comparing against an
		// empty array makes a failure print every key that has no text.
		Assert.Equal(new string[0], keys.Distinct().Where(k => string.IsNullOrEmpty(Texts.GetText(k))).ToArray());
	}
}
