// Start: the menu screens' scene data that Builder can't guess from a field alone: arrays as long as the code
// indexes them (one entry per enum value where it indexes by an enum), the components that the code reads from a
// bare prefab field's clones, the preview render target, the stat widgets with their callbacks, the lists that sit in the
// windows showing them, and the slider ranges that the settings assume.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Start
{
	public static class Menu
	{
		public static void Fill(GUIManager manager)
		{
			int stats = Enum.GetValues(typeof(StatID)).Length;
			int modes = Enum.GetValues(typeof(GameStyleID)).Length;
			int difficulties = Enum.GetValues(typeof(MapDifficulty)).Length;
			int sortStates = Enum.GetValues(typeof(SortState)).Length;

			BarracksUI barracks = manager.barracks;
			barracks.SelectedCharStatIcons = Builder.Parts<Image>(barracks.gameObject, "SelectedCharStatIcon", stats);
			barracks.SelectedCharStatLabels = Builder.Parts<Text>(barracks.gameObject, "SelectedCharStatLabel", stats);
			barracks.SelectedCharStatValues = Builder.Parts<Text>(barracks.gameObject, "SelectedCharStatValue", stats);
			barracks.backgroundImages = Builder.Placeholders<Sprite>(1, "background");
			RecruitMasterUI recruit = manager.gameGUI.recruitMasterWindow;
			recruit.SelectedCharStatIcons = Builder.Parts<Image>(recruit.gameObject, "SelectedCharStatIcon", stats);
			recruit.SelectedCharStatLabels = Builder.Parts<Text>(recruit.gameObject, "SelectedCharStatLabel", stats);
			recruit.SelectedCharStatValues = Builder.Parts<Text>(recruit.gameObject, "SelectedCharStatValue", stats);
			recruit.backgroundImages = Builder.Placeholders<Sprite>(1, "background");

			CharacterEditorUI editor = manager.charEditor;
			// An off and an on button for male, then for female.
			editor.genderButtons = Array.ConvertAll(Builder.Parts<Button>(editor.gameObject, "genderButton", 4), b => b.gameObject);
			editor.armoryFilterButtons = Builder.Parts<Toggle>(editor.gameObject, "armoryFilterButton", Enum.GetValues(typeof(ArmoryFilter)).Length);
			editor.decorationCategoryToggles = Builder.Parts<Toggle>(editor.gameObject, "decorationCategoryToggle", Enum.GetValues(typeof(DecorationCategory)).Length);
			editor.previewImage.texture = new RenderTexture(512, 512, 24, RenderTextureFormat.ARGB32);
			Builder.Add(Builder.Row(editor.categorySeparatorPrefab, "Label"), typeof(Text));
			Builder.Add(Builder.Row(editor.firstCategory, "Label"), typeof(Text));
			Builder.Add(editor.availableFacePrefab.gameObject, typeof(RawImage));
			// A list whose rows are cloned beside their template sits inside the window that the screen opens and closes.
			GameUI game = manager.gameGUI;
			foreach (KeyValuePair<Component, Transform> list in new Dictionary<Component, Transform> { { editor.raceListPrefab, editor.racePanel },
				{ manager.playerPopupMenu.teamPrefab, manager.playerPopupMenu.teamListWindow.transform }, { game.skillItemPickerItemPrefab, game.skillItemPickerWindow },
				{ game.seatButtonPrefab, game.carWidget.transform }, { game.hand1.ammoPrefab, game.hand1.ammoPicker }, { game.hand2.ammoPrefab, game.hand2.ammoPicker },
				{ game.carGun.ammoPrefab, game.carGun.ammoPicker } })
				list.Key.transform.parent.SetParent(list.Value, false);
			// The armory's and the inventory's rows pass their clicks to the editor.
			editor.armoryPrefab.dragSource = DragLocation.Armory;
			editor.inventoryPrefab.dragSource = DragLocation.Inventory;
			foreach (InventoryListElement row in new[] { editor.armoryPrefab, editor.inventoryPrefab })
			{
				row.onClick.AddPersistentListener((UnityAction<BaseEventData>)editor.OnItemClick);
				row.onMouseDown.AddPersistentListener((UnityAction<BaseEventData>)editor.OnItemMouseDown);
			}
			CharacterSheet(editor.gameObject, editor.perkPrefab, editor.SetStatValue, editor.SetTempCostValue);

			foreach (MapSelectorUI maps in new[] { manager.mapselection })
			{
				maps.sortingButtons = new List<Image>(Builder.Parts<Image>(maps.gameObject, "sortingButton", 2));
				maps.sortingStateSprites = Builder.Placeholders<Sprite>(sortStates, "sortState");
				maps.modeImages = Builder.Placeholders<Sprite>(modes, "mode");
				maps.difficultyColors = Colors(difficulties);
			}
			manager.solo.sortingButtons = new List<Image>(Builder.Parts<Image>(manager.solo.gameObject, "sortingButton", 2));
			manager.solo.sortingStateSprites = Builder.Placeholders<Sprite>(sortStates, "sortState");
			manager.campaign.sortingButtons = new List<Image>(Builder.Parts<Image>(manager.campaign.gameObject, "sortingButton", 2));
			manager.campaign.sortingStateSprites = Builder.Placeholders<Sprite>(sortStates, "sortState");
			manager.room.difficultyColors = Colors(difficulties);
			foreach (MapListElement row in new[] { manager.mapselection.mapPrefab, manager.solo.mapPrefab, manager.campaign.mapPrefab })
			{
				row.difficultyColors = Colors(difficulties);
				row.yellowStars = Builder.Placeholders<Sprite>(3, "star");
				row.ratingStars = Builder.Parts<Image>(row.gameObject, "ratingStar", 3);
			}
			manager.scoreGUI.yellowStars = Builder.Placeholders<Sprite>(3, "star");
			manager.scoreGUI.ratingStars = Builder.Parts<Image>(manager.scoreGUI.gameObject, "ratingStar", 3);
			manager.scoreGUI.rankImagesLarge = Builder.Placeholders<Sprite>(20, "rank");

			// The room list row's state icons: joinable, running with late join, running without.
			manager.lobby.serverListPrefab.stateIcons = Builder.Placeholders<Sprite>(3, "roomState");
			// The mission row's texts are TextMeshPro texts, which a bare TMP_Text field doesn't name.
			MissionListElement mission = manager.lobby.missionPrefab;
			mission.description = Builder.Parts<TMPro.TextMeshProUGUI>(mission.gameObject, "description", 1)[0];
			mission.expiryText = Builder.Parts<TMPro.TextMeshProUGUI>(mission.gameObject, "expiryText", 1)[0];

			SettingsUI settings = manager.settings;
			foreach (Slider volume in new[] { settings.masterVolume, settings.effectsVolume, settings.musicVolume, settings.ambientVolume, settings.menuMusicVolume, settings.menuAmbientVolume })
			{
				volume.minValue = 0f;
				volume.maxValue = 100f;
			}
			settings.edgeScrollSpeedSlider.minValue = 1f;
			settings.edgeScrollSpeedSlider.maxValue = 10f;
		}

		// A character sheet's widgets, the menu's character editor's and the in-game screen's alike: the perk row template
		// with its temporary-cost callback, and one widget per stat that a character spends points on (not the unused slot,
		// nor the stats that the barracks leaves out as well), each with its plus-button image and its callbacks.
		public static void CharacterSheet(GameObject sheet, GameObject perkPrefab, UnityAction<StatID, int> setStat, UnityAction<int> setTempCost)
		{
			Builder.Add(perkPrefab, typeof(PerkListElement));
			perkPrefab.GetComponent<PerkListElement>().tempChangeCallback.AddPersistentListener(setTempCost);
			foreach (StatID stat in Enum.GetValues(typeof(StatID)))
			{
				if (stat == StatID.unused || stat == StatID.limbRegenRate || stat == StatID.knockDownResistance || stat == StatID.knockOutResistance) continue;
				StatWidget widget = Builder.Parts<StatWidget>(sheet, "Stat" + stat, 1)[0];
				widget.statID = stat;
				widget.interactible = true;
				Builder.Add(Builder.Row(widget.plusButtonPrefab, "Plus"), typeof(Image));
				widget.statSetterCallback.AddPersistentListener(setStat);
				widget.tempChangeCallback.AddPersistentListener(setTempCost);
			}
		}

		private static Color[] Colors(int count)
		{
			Color[] colors = new Color[count];
			for (int i = 0; i < count; i++) colors[i] = Color.Lerp(Color.green, Color.red, count > 1 ? (float)i / (count - 1) : 0f);
			return colors;
		}
	}
}
