using System.Linq;
using UnityEngine;
using Xunit;

// The in-game character sheet, where a unit spends the experience it has gained, in a solo mission.
public class MatchCharacterSheetTests
{
	[Fact]
	public void TheCharacterSheetSpendsAUnitsGainedPointsOnAStatAndAPerk()
	{
		// A blank human costs its race's 1000 points; Ash has gained 600 more.
		UnitController ash = MatchTriggerTests.PlaySolo(new CharacterData { gainedExperience = 1600 }, null);
		GUIManager gui = GUIManager.GetInstance();
		GameUI game = gui.gameGUI;
		// The first frames select the squad (a new selection closes the open windows).
		EngineLoop.Run(10);
		CharacterData inGameManager = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).characters[ash.charGMIndex];
		string log = StartTests.ErrorsWhile(() =>
		{
			// The sheet's key has no default: the in-game settings screen, reset to the defaults, binds it, its key capture
			// taking the next key.
			game.OpenSettings();
			EngineLoop.Step();
			game.ingameSettings.ResetDefaults();
			game.ingameSettings.StartEditingPrimaryKey(game.ingameSettings.GetComponentsInChildren<ControlsListElement>().Single(r => r.control == Controls.Open_CharacterSheet));
			EditorDriving.Hold(KeyCode.O, 1);
			game.ingameSettings.ApplySettings();
			game.CloseSettings();
			EngineLoop.Step();

			EditorDriving.Hold(KeyCode.O, 1);
			Assert.True(game.charEditorRect.gameObject.activeSelf);
			// A row for every perk and vice, and a widget with the unit's value for every stat that points are spent on.
			PerkListElement[] perks = game.virtueListParent.GetComponentsInChildren<PerkListElement>().Concat(game.viceListParent.GetComponentsInChildren<PerkListElement>()).ToArray();
			Assert.Equal(System.Enum.GetValues(typeof(PerkID)).Cast<PerkID>().OrderBy(p => p), perks.Select(p => p.perkID).OrderBy(p => p));
			StatWidget[] stats = game.charEditorRect.GetComponentsInChildren<StatWidget>();
			Assert.Contains(stats, w => w.statID == StatID.maxHP);
			Assert.All(stats, w => Assert.Equal(ash.charInfo.GetCurrentProperties().GetStatValue(w.statID).ToString(Stats.GetFormatPattern(w.statID)), w.value.text));

			// A point in max HP, its second plus button (the first stands for none), clicked as its pointer handler passes the
			// click on, and a perk, as its row's button takes it: 400 of the 600 points.
			StatWidget hp = stats.Single(w => w.statID == StatID.maxHP);
			hp.StatPlusButtonClick((RectTransform)hp.plusButtonPrefab.transform.parent.GetChild(2));
			game.TogglePerk(perks.Single(p => p.perkID == PerkID.FastReload));
			game.SaveEditedCharacter();
			EngineLoop.Step();

			Assert.False(game.charEditorRect.gameObject.activeSelf);
			foreach (CharacterData saved in new[] { ash.charInfo, inGameManager })
			{
				Assert.Equal(1f, saved.spentStatPoints.GetStatValue(StatID.maxHP));
				Assert.Equal(new[] { PerkID.FastReload }, saved.perks);
			}

			// Max HP raised three more points, to its last plus button, costs 600, more than the 200 left: the sheet says so and saves nothing.
			EditorDriving.Hold(KeyCode.O, 1);
			hp.StatPlusButtonClick((RectTransform)hp.plusButtonPrefab.transform.parent.GetChild(5));
			game.SaveEditedCharacter();
			Assert.Equal(Texts.GetText("UI.InGame.PointCost.InvalidCostPopup"), gui.popupMessageUI.genericTextMessageLabel.text);
			gui.popupMessageUI.Close(true);
			EngineLoop.Step();
			Assert.All(new[] { ash.charInfo, inGameManager }, c => Assert.Equal(1f, c.spentStatPoints.GetStatValue(StatID.maxHP)));
			// The key closes the sheet.
			EditorDriving.Hold(KeyCode.O, 1);
			Assert.False(game.charEditorRect.gameObject.activeSelf);
		});
		Assert.DoesNotMatch("Error|Exception", log);
	}
}
