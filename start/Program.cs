// Start: plays Unity's part at launch. It hands in the data files and prefabs that Unity would find under
// Resources, registers the scenes of the build (built from the game's own classes), loads scene 0 and runs
// the frame loop until the game quits or the frame limit (first argument, default 36000) is reached.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Start
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int frames = args.Length > 0 ? int.Parse(args[0]) : 36000;
			ShipData(Path.Combine(AppContext.BaseDirectory, "Resources"));
			Resources.Register("AudioMixer", Builder.Placeholder(typeof(UnityEngine.Audio.AudioMixer), "AudioMixer"));

			// The Steam stats, the missions and the dev console are singletons that the menu and the matches both reach, so they
			// live on the manager that outlives the scenes.
			GameObject gui = Builder.Prefab("Prefabs/GUIManager", "GUIManager", true,
				typeof(GUIManager), typeof(AudioSource), typeof(FaceCache), typeof(MapCache), typeof(MapEditorGUI), typeof(Inventory),
				typeof(SteamAchievements), typeof(MissionManager), typeof(HUDFPS), typeof(DevConsole));
			GUIManager manager = gui.GetComponent<GUIManager>();
			int cursors = Enum.GetValues(typeof(GameCursor)).Length;
			manager.cursorTextures = Builder.Placeholders<Texture2D>(cursors, "cursor");
			manager.cursorHotSpots = new Vector2[cursors];
			manager.rankImagesSmall = Builder.Placeholders<Sprite>(20, "rank");
			foreach (Component resting in new Component[] { manager.videoPlayer, manager.playerPopupMenu, manager.playerDetails_Popup })
				resting.gameObject.SetActive(false);
			// The frame's region picker offers every Photon cloud region.
			FrameUI frame = manager.lobby.frameUI;
			// One frame, shared by the screens that show it, beside them rather than inside the in-game screen.
			frame.transform.SetParent(gui.transform, false);
			frame.availableRegions = Array.FindAll((CloudRegionCode[])Enum.GetValues(typeof(CloudRegionCode)), r => r != CloudRegionCode.none);
			// It stays closed until ToggleRegionSelector opens it.
			frame.regionSelector.SetActive(false);
			Menu.Fill(manager);
			foreach (GameObject row in new[] { manager.settings.resolutionListItemPrefab, manager.settings.languageListItemPrefab })
				new GameObject("Text", typeof(RectTransform), typeof(UnityEngine.UI.Text)).transform.SetParent(row.transform, false);
			// The map cache wakes first: the game manager's Awake picks the default map from its official maps. Its view
			// observes it, before the singletons that its Start adds.
			GameObject gameManager = Builder.Prefab("GameManager", "GameManager", false,
				typeof(MapCache), typeof(GameManager), typeof(GameMechanics), typeof(LOSManager));
			gameManager.GetComponent<PhotonView>().ObservedComponents.Add(gameManager.GetComponent<GameManager>());
			// Its game mechanics read the same balance data as the menu scene's AssetDB (crits, aim and damage fall-off).
			Balance.Fill(gameManager.GetComponent<GameMechanics>().balanceData);
			Builder.Prefab("Tutorial", "Tutorial", false, typeof(Tutorial));
			Level.Prefabs();
			Level.Editor(gui.GetComponent<MapEditorGUI>());
			ShippedItems();
			// An item's live object: Item.Awake finds its trap trigger by name; weapons animate on the empty controller.
			// Built by hand: the item's other fields are set while the game runs.
			GameObject item = new GameObject("Item");
			Resources.Register("Entities/Item", item);
			item.AddComponent<PhotonView>();
			Item itemEntity = item.AddComponent<Item>();
			new GameObject("TrapTrigger").transform.SetParent(item.transform, false);
			// Its ground ring and target mark, which dropping and planting switch, coloured by side as the unit's are.
			itemEntity.indicator = Builder.Row(item, "indicator");
			itemEntity.targetIndicator = Builder.Row(item, "targetIndicator");
			Resources.Register("Entities/EmptyController", new RuntimeAnimatorController { name = "EmptyController" });
			// A unit: it wears the default body, whose animator drives its animations.
			UnitController unit = Builder.Prefab("Entities/Actor_Entity", "Actor_Entity", false, typeof(PhotonView), typeof(Rigidbody), typeof(CapsuleCollider),
				typeof(Inventory), typeof(MecanimControl), typeof(RagdollHelper), typeof(AIBehavior), typeof(UnitController)).GetComponent<UnitController>();
			Builder.Add(Builder.Row(unit.heightLevelIndicator, "Ring"), typeof(MeshRenderer));
			// Unity's prefab data never leaves a serializable field null: a new unit holds a blank character until its init
			// (a late joiner's unit gets its status from the master first), and a unit that a save restores starts from the
			// blank character that its prefab holds as the one it started with.
			unit.charInfo = new CharacterData();
			unit.originalCharData = new CharacterData();
			InGame.Fill(manager, unit, itemEntity);

			SceneManager.RegisterScene("Splash", delegate
			{
				new GameObject("MenuAmbientSound", typeof(AudioSource));
				Builder.SceneObject("SplashScene", typeof(SplashScene));
			});
			SceneManager.RegisterScene("Menu", delegate
			{
				new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
				// The character editor's preview stand and its camera.
				new GameObject("CharPreviewCamera", typeof(Camera));
				new GameObject("CharPreviewCharPos");
				// The barracks' portrait stand and its camera.
				new GameObject("BarracksPreview");
				new GameObject("BarracksCamera", typeof(Camera));
				new GameObject("EventSystem", typeof(EventSystem));
				GameObject db = Builder.SceneObject("AssetDB", typeof(AssetDB));
				Balance.Fill(db.GetComponent<AssetDB>().balanceData);
				new GameObject("PooledInstances").transform.SetParent(db.transform, false);
				new GameObject("GUIBootstrap", typeof(GUIBootstrap)).GetComponent<GUIBootstrap>().guiManagetPrefab = gui;
			});
			SceneManager.RegisterScene("EmptyScene", Level.Scene);
			DevScenes.Register();

			SceneManager.LoadScene(0);
			EngineLoop.Run(frames);
			Debug.Log("Start: " + (EngineLoop.IsQuitting ? "the game quit" : "frame limit reached") + " after " + Time.frameCount + " frames");
			return 0;
		}

		// The items that ship, in both item sets, each with a blank model: the default body that every race wears, whose animator holds
		// a clip for each animation state name, the passenger body, and the unarmed attack (both melee attacks) and the push kick that every race names,
		// which fire the blank blow.
		private static void ShippedItems()
		{
			ShipItem("DefaultBody", Balance.DefaultBodyID, 0x00020001, ItemType.DefaultBody, "Default body", typeof(Animator));
			HashSet<string> states = new HashSet<string>();
			foreach (Stance stance in Enum.GetValues(typeof(Stance)))
				foreach (AnimationSlot slot in Enum.GetValues(typeof(AnimationSlot)))
					foreach (WeaponType weapon in Enum.GetValues(typeof(WeaponType)))
						foreach (AttackType attack in Enum.GetValues(typeof(AttackType)))
							states.Add(AnimationData.GetCachedStateName(stance, slot, weapon, attack) ?? "");
			states.Remove("");
			List<AnimationClip> clips = new List<AnimationClip>();
			foreach (string state in states) clips.Add(new AnimationClip { name = state, length = 1f });
			Resources.Load<GameObject>("ItemModels/DefaultBody").GetComponent<Animator>().runtimeAnimatorController
				= new RuntimeAnimatorController { name = "Units", animationClips = clips.ToArray() };

			// The armour that a unit in a vehicle wears, by its fixed id (UnitController.SetPassengerBody).
			ShipItem("PassengerBody", Balance.PassengerBodyID, 0x00020004, ItemType.Armor, "Passenger body", typeof(Animator));

			// A melee hit harms when its projectile arrives: the blank blow, listed in the Projectiles listing, that both
			// melee attacks fire; at arm's length it arrives within a few frames.
			Projectile blow = Builder.Prefab("Projectiles/Blow", "Blow", false, typeof(Projectile)).GetComponent<Projectile>();
			blow.assetID = 0x00060001;
			blow.speed = 20f;
			// A weapon starts in its first fire mode: here a blow at arm's length that uses no ammo.
			foreach (ItemData melee in new[] { ShipItem("Unarmed", Balance.UnarmedID, 0x00020002, ItemType.MeleeAttack, "Unarmed"),
				ShipItem("PushKick", Balance.PushKickID, 0x00020003, ItemType.MeleeAttack, "Push kick") })
			{
				bool kick = melee.assetID == Balance.PushKickID;
				melee.weaponDefinition.usedSkill = Skill.Melee;
				melee.weaponDefinition.baseProperties = new WeaponProperties();
				melee.weaponDefinition.fireModes = new List<FireMode> { new FireMode { displayName = melee.displayProps.displayName, attackAnimation = kick ? AttackType.Kick : AttackType.Punch,
					legAttack = kick, projectileID = blow.assetID, ammoConsumptionPerShot = 0, maxRange = 1.5f, baseDamage = 5f, usedSkill = Skill.Melee, weaponModifier = new WeaponProperties() } };
			}
		}

		// A shipped item, as a holder prefab under Items_MP and Items_SP (which campaign missions load), wearing its blank model;
		// the game's own, not goods, so the armory doesn't offer it.
		private static ItemData ShipItem(string name, int assetID, int modelID, ItemType type, string displayName, params Type[] model)
		{
			Builder.Prefab("ItemModels/" + name, name, false, new[] { typeof(ItemModel) }.Concat(model).ToArray()).GetComponent<ItemModel>().assetID = modelID;
			GameObject holder = Builder.Prefab("Items_MP/" + name, name, false, typeof(ItemHolder));
			Resources.Register("Items_SP/" + name, holder);
			ItemData item = holder.GetComponent<ItemHolder>().itemData;
			item.assetID = assetID;
			item.itemType = type;
			item.displayProps.displayName = displayName;
			item.collectibleProps.showInArmory = false;
			item.displayProps.droppedModelID = item.displayProps.equippedModelID = item.displayProps.equippedMaleModelID
				= item.displayProps.equippedFemaleModelID = item.displayProps.deadBodyID = modelID;
			return item;
		}

		private static void ShipData(string root)
		{
			if (!Directory.Exists(root)) return;
			foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
			{
				string rel = Path.GetRelativePath(root, file).Replace('\\', '/');
				// The text tables and the faces (one blank face per race, and gender where the race has one) are read from the data folder.
				if (rel.StartsWith("Languages/", StringComparison.Ordinal) || rel.StartsWith("Faces/", StringComparison.Ordinal))
				{
					string dest = Path.Combine(Application.dataPath, rel);
					Directory.CreateDirectory(Path.GetDirectoryName(dest));
					File.Copy(file, dest, true);
				}
				else Resources.Register(rel.Substring(0, rel.Length - Path.GetExtension(rel).Length), new TextAsset(File.ReadAllBytes(file)));
			}
		}
	}
}
