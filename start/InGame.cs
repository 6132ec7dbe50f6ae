// Start: the scene data of a running match that Builder can't tell from a field alone: the in-game screen's
// minimap render target, raycaster, outcome text, inventory rows, closed amount dialog, seat icons and tooltip window, hand slots, skill
// buttons, character sheet and the tactical pause's gadgets; the unit prefab's id in the Entities listing, its marks, incapacitation
// bars and loot sound, and the item prefab's marks; the default body's effects, bones and animation events; the level's ambient sound sets.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Start
{
	public static class InGame
	{
		public static void Fill(GUIManager manager, UnitController unit, Item item)
		{
			GameUI game = manager.gameGUI;
			game.minimapImage.texture = new RenderTexture(256, 256, 24, RenderTextureFormat.ARGB32);
			// The screen's raycaster, which the input handler switches off while input is ignored.
			game.gameObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();
			game.outcomeReasonText = Builder.Parts<TMPro.TextMeshProUGUI>(game.gameObject, "outcomeReasonText", 1)[0];
			// The inventory window's rows are dragged from the inventory (to the floor, to drop).
			game.inventoryPrefab.draggable = true;
			game.inventoryPrefab.dragSource = DragLocation.Inventory;
			// The amount dialog, which dropping or moving a stack opens, is closed until then.
			game.amountDialog.gameObject.SetActive(false);
			// The seat buttons' icons: the driver's, the passengers' and one that the gunners share.
			game.seatButtonPrefab.seatIcons = Builder.Placeholders<Sprite>(3, "seat");
			// The tactical pause draws a move's path as a curve line, its renderer coloured by the unit's selection.
			game.movementLinePrefab.AddComponent<CurveLineRenderer>();
			Show(game.movementLinePrefab);
			// The character sheet: its perk row template and its stat widgets, built as the menu's character editor's are.
			Menu.CharacterSheet(game.charEditorRect.gameObject, game.perkPrefab, game.SetStatValue, game.SetTempCostValue);
			// A driver's track is a curve line too; an attack or a throw's arc is a line, coloured by the unit's selection, and a
			// throw's bounce a line of its own; an order's icon (a skill, a use, a stance change) is textured by the order.
			game.carTrackLinePrefab.AddComponent<CurveLineRenderer>();
			Show(game.carTrackLinePrefab);
			foreach (GameObject line in new[] { game.attackLinePrefab, game.grenadeBouncePrefab })
				line.AddComponent<LineRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = line.name };
			Show(game.genericUseIconPrefab);
			// The screen's one tooltip window, which the seat buttons' tooltips share: it holds their text, and is closed until a
			// tooltip opens it.
			GameObject tooltipWindow = Builder.Row(game.gameObject, "tooltipWindow");
			tooltipWindow.AddComponent<TooltipWindow>();
			game.seatButtonPrefab.tooltip.tooltipText.transform.SetParent(tooltipWindow.transform, false);
			tooltipWindow.SetActive(false);
			// The hand slots: each its inventory slot, and the two hands the drag location of their drops and drags.
			game.hand1.slot = InventorySlot.Hand1;
			game.hand2.slot = InventorySlot.Hand2;
			game.carGun.slot = InventorySlot.VehicleItem;
			game.hand1.dragLocation = DragLocation.Hand1Slot;
			game.hand2.dragLocation = DragLocation.Hand2Slot;
			// The HUD's skill buttons, each its skill.
			game.usedMedicineItem.skillSlotSkill = Skill.Medicine;
			game.usedThrownItem.skillSlotSkill = Skill.ThrownWeapons;
			game.usedTrapsItem.skillSlotSkill = Skill.Traps;
			game.usedRepairItem.skillSlotSkill = Skill.Repair;
			game.usedLockpickItem.skillSlotSkill = Skill.Lockpick;

			// Units that a map places are saved under the unit prefab's id in the shipped Entities listing.
			unit.entityType = EntityType.Unit;
			unit.assetID = 0x00030009;
			// A looting unit plays one of its loot sounds.
			unit.lootSounds = Builder.Placeholders<AudioClip>(1, "loot");
			// The unit's ground ring, textured by its selection state, its minimap and target marks, coloured by side, and its sneak mark;
			// the item's ring and target mark.
			foreach (GameObject part in new[] { unit.indicator, unit.minimapIndicator, unit.targetIndicator, unit.sneakIndicator, item.indicator, item.targetIndicator })
				Show(part);
			// The height level ring is coloured by side too.
			Show(unit.heightLevelIndicator.transform.Find("Ring").gameObject);
			// A downed unit's incapacitation bars: the revive fill (the first child), and the bleed-out fill, coloured by side, in
			// its frame (the second child's child's child).
			Builder.Add(Builder.Row(unit.incapacitationUIPrefab, "ReviveFill"), typeof(UnityEngine.UI.Image));
			Builder.Add(Builder.Row(Builder.Row(Builder.Row(unit.incapacitationUIPrefab, "BleedOut"), "Frame"), "Fill"), typeof(UnityEngine.UI.Image));
			// The unit's marks keep their own material when what carries the unit (a vehicle) fades.
			foreach (MeshRenderer mark in unit.GetComponentsInChildren<MeshRenderer>(true)) mark.tag = "Not Fading";

			// The default body's effects: no blood, gibs or death effects of its own.
			GameObject body = Resources.Load<GameObject>("ItemModels/DefaultBody");
			body.AddComponent<ArmorFXHolder>().deathEffectHolder = body.AddComponent<DeathFXHolder>();
			body.GetComponent<DeathFXHolder>().deathEffects = new DeathFX[0];
			// The default body's bones, which hits aim at, and their ragdoll bodies, which a fallen unit follows.
			ArmorModelProperties armor = body.GetComponent<ItemModel>().armorModelProperties;
			Transform hips = Bone("Hips", body.transform, new Vector3(0f, 1f, 0f)), chest = Bone("Chest", hips, new Vector3(0f, 0.3f, 0f));
			armor.limbBones = new LimbBones
			{
				hipBone = hips, chestBone = chest, headBone = Bone("Head", chest, new Vector3(0f, 0.4f, 0f)),
				leftUpperArmBone = Bone("LeftUpperArm", chest, new Vector3(-0.2f, 0.2f, 0f)), rightUpperArmBone = Bone("RightUpperArm", chest, new Vector3(0.2f, 0.2f, 0f)),
				leftUpperLegBone = Bone("LeftUpperLeg", hips, new Vector3(-0.1f, -0.1f, 0f)), rightUpperLegBone = Bone("RightUpperLeg", hips, new Vector3(0.1f, -0.1f, 0f)),
			};
			armor.limbBones.leftLowerArmBone = Bone("LeftLowerArm", armor.limbBones.leftUpperArmBone, new Vector3(0f, -0.3f, 0f));
			armor.limbBones.rightLowerArmBone = Bone("RightLowerArm", armor.limbBones.rightUpperArmBone, new Vector3(0f, -0.3f, 0f));
			armor.limbBones.rightHandBone = Bone("RightHand", armor.limbBones.rightLowerArmBone, new Vector3(0f, -0.25f, 0f));
			armor.limbBones.leftLowerLegBone = Bone("LeftLowerLeg", armor.limbBones.leftUpperLegBone, new Vector3(0f, -0.45f, 0f));
			armor.limbBones.rightLowerLegBone = Bone("RightLowerLeg", armor.limbBones.rightUpperLegBone, new Vector3(0f, -0.45f, 0f));
			armor.rootBone = hips;
			// A fallen unit sees from its head.
			body.GetComponent<ItemModel>().visibility_source = new[] { armor.limbBones.headBone };

			// The default body's clips carry the events that a unit's actions wait for, half-way through: the shot, the
			// reload, picking up, dropping, opening and the stance change.
			Dictionary<AnimationSlot, string> events = new Dictionary<AnimationSlot, string>
			{
				{ AnimationSlot.Attack_Release, "DoShoot" }, { AnimationSlot.Reload, "ReloadNow" }, { AnimationSlot.Pick_Up_Item, "PickUpItem" },
				{ AnimationSlot.Drop_Item, "DropItem" }, { AnimationSlot.Open_Entity, "OpenEntity" },
				{ AnimationSlot.to_stand, "StanceChangeStarted" }, { AnimationSlot.to_crouch, "StanceChangeStarted" },
			};
			Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
			foreach (AnimationClip clip in body.GetComponent<Animator>().runtimeAnimatorController.animationClips)
				clips[clip.name] = clip;
			foreach (Stance stance in Enum.GetValues(typeof(Stance)))
				foreach (KeyValuePair<AnimationSlot, string> e in events)
					foreach (WeaponType weapon in Enum.GetValues(typeof(WeaponType)))
						foreach (AttackType attack in Enum.GetValues(typeof(AttackType)))
						{
							AnimationClip clip;
							if (clips.TryGetValue(AnimationData.GetCachedStateName(stance, e.Key, weapon, attack) ?? "", out clip))
								clip.events = new[] { new AnimationEvent { functionName = "ProcessAnimationEvent", stringParameter = e.Value, time = clip.length / 2f } };
						}
		}

		private static Transform Bone(string name, Transform parent, Vector3 at)
		{
			Transform bone = new GameObject(name, typeof(Rigidbody), typeof(CapsuleCollider)).transform;
			bone.SetParent(parent, false);
			bone.localPosition = at;
			return bone;
		}

		private static void Show(GameObject part)
		{
			(part.GetComponent<MeshRenderer>() ?? part.AddComponent<MeshRenderer>()).sharedMaterial = new Material(Shader.Find("Standard")) { name = part.name };
		}

		// The level's ambient sound sets, one per kind but None, each with a clip outside and one underground.
		public static AmbientSoundSet[] AmbientSoundSets()
		{
			AmbientSoundSet[] sets = new AmbientSoundSet[Enum.GetValues(typeof(AmbientSoundSetID)).Length - 1];
			for (int i = 0; i < sets.Length; i++)
				sets[i] = new AmbientSoundSet { ID = (AmbientSoundSetID)(i + 1), ambientSoundsOutside = new List<AudioClip> { new AudioClip { name = "outside" + i } },
					ambientSoundsUnderground = new List<AudioClip> { new AudioClip { name = "underground" + i } } };
			return sets;
		}
	}
}
