using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

// Game content that Unity asset files would hold and the project does not ship (tiles, tile sets, entities,
// items, maps ...): the tests hand it in, built from the game's own classes the way the start builds its
// prefabs, and registered where the game loads it.
public static class Content
{
	// A prefab at a Resources path.
	public static GameObject Prefab(string path, params Type[] components)
	{
		return Start.Builder.Prefab(path, path.Substring(path.LastIndexOf('/') + 1), false, components);
	}

	// Lists an asset under its id in one of the asset listings ("Tiles", "Entities", ...); the asset database
	// reads the listings again.
	public static void List(string listing, int assetID, string path)
	{
		Resources.Register(listing, new TextAsset(Resources.Load<TextAsset>(listing).text + assetID.ToString("X8") + " " + path + "\n"));
		AssetDB.LoadAssetDictionary();
	}

	// A tile with a box collider, listed in the Tiles listing.
	public static TileMetadata Tile(string path, int assetID, TileType type)
	{
		GameObject go = Prefab(path, typeof(TileMetadata), typeof(BoxCollider), typeof(MeshRenderer));
		go.layer = LayerMask.NameToLayer("EnvironmentOpaque");
		TileMetadata tile = go.GetComponent<TileMetadata>();
		tile.tileType = type;
		tile.assetID = assetID;
		List("Tiles", assetID, path);
		return tile;
	}

	// An entity listed in the Entities listing. A marked one has a ground ring and minimap and target marks, each with a
	// renderer that the match colours by side; any other has none (the builder's bare children go).
	public static T Entity<T>(string path, int assetID, EntityType type, bool marked = false) where T : Entity
	{
		T entity = Prefab(path, typeof(T)).GetComponent<T>();
		entity.entityType = type;
		entity.assetID = assetID;
		foreach (GameObject mark in new[] { entity.indicator, entity.minimapIndicator, entity.targetIndicator })
			if (marked) mark.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
			else UnityEngine.Object.DestroyImmediate(mark);
		if (!marked) entity.indicator = entity.minimapIndicator = entity.targetIndicator = null;
		List("Entities", assetID, path);
		return entity;
	}

	// An item in the item listing, as a holder prefab under Items_MP, and in the single player set that campaign missions
	// load; it wears the shipped blank model.
	public static ItemData Item(string name, int assetID, ItemType type)
	{
		GameObject holder = Prefab("Items_MP/" + name, typeof(ItemHolder));
		Resources.Register("Items_SP/" + name, holder);
		ItemData item = holder.GetComponent<ItemHolder>().itemData;
		item.assetID = assetID;
		item.itemType = type;
		item.displayProps.displayName = name;
		item.displayProps.droppedModelID = item.displayProps.equippedModelID = item.displayProps.equippedMaleModelID
			= item.displayProps.equippedFemaleModelID = item.displayProps.deadBodyID = 0x00020001;
		List("Items_MP", assetID, "Items_MP/" + name);
		AssetDB.LoadItemPrefabs();
		return item;
	}

	// A set of the map editor's blueprint brushes: one entry per tile.
	public static BPTileSet BlueprintSet(string path, params TileMetadata[] tiles)
	{
		BPTileSet set = Prefab(path, typeof(BPTileSet)).GetComponent<BPTileSet>();
		set.tiles = Array.ConvertAll(tiles, t => new BPTileData { name = t.name, variations = new[] { t } });
		return set;
	}

	// An official campaign as the game reads it from Resources: its definition, written by the game's campaign writer,
	// with one location per mission, each mission a map in the campaign's folder, and a squad of up to four with two
	// recruits in its barracks; the first mission holds the recruit master, armed as the lead, a unit of the defenders,
	// who are the computer's and neutral. Listed in the official map listing, after what the listing holds. Map caches
	// made after this call list it.
	public static CampaignData OfficialCampaign(string name, ulong fileID, params string[] missions)
	{
		CampaignData campaign = new CampaignData { campaignName = name, publishedFileID = fileID, description = name + " campaign", squadSize = 4 };
		CharacterData lead = campaign.playerCharacter;
		lead.name = "Lead";
		// The lead holds the rifle that Rifle(0x00040101, 0x00040102) hands in; its other hand is empty (the race's unarmed attack).
		lead.hand1Ref = new ItemRef(0x00040101, 1);
		lead.hand1AmmoRef = new ItemRef(0x00040102, 10);
		campaign.barracksRoster.Add(new CharacterData { name = "Fox" });
		campaign.barracksRoster.Add(new CharacterData { name = "Wren" });
		for (int i = 0; i < missions.Length; i++)
		{
			campaign.locations.Add(new CampaignLocation { locationName = missions[i] + " site", missionName = missions[i], worldMapPosition = new Vector2(i, i) });
			MapData mission = Map(missions[i], 0, GameStyleID.CampaignMission);
			// The player's team starts at a spawn point of its own, in an exit zone to the world map.
			Place("Entities/Misc/SpawnPoint", new Vector3(10f, 0f, 10f), 0)(mission);
			Place("Entities/Misc/GenericZone", new Vector3(10f, 0f, 10f), 0, e => ((GenericZone)e).zoneType = ZoneType.ExitZone)(mission);
			if (i == 0)
			{
				mission.teams[1].addAIWhenEmpty = true;
				mission.teams[0].teamRelations[1] = mission.teams[1].teamRelations[0] = 0;
				CharacterData sergeant = new CharacterData { name = "Sergeant", hand1Ref = lead.hand1Ref, hand2Ref = lead.hand2Ref, hand1AmmoRef = lead.hand1AmmoRef, hand2AmmoRef = lead.hand2AmmoRef };
				Unit(sergeant, new Vector3(14f, 0f, 10f), 1, e => ((UnitController)e).isRecruitMaster = true)(mission);
			}
			Register("OfficialMaps/" + name + "/" + mission.name, Written(path => Serialization.SerializeMapDataToFile(mission, path)));
		}
		Register("OfficialMaps/" + name + "/" + name, Written(path => Serialization.SerializeCampaignDataToFile(campaign, path)));

		// The listing's record, in the field order that MapCache reads.
		MemoryStream listing = new MemoryStream();
		byte[] listed = Resources.Load<TextAsset>("OfficialMaps/mapDB").bytes;
		listing.Write(listed, 0, listed.Length);
		using (BinaryWriter writer = new BinaryWriter(listing, Encoding.UTF8))
		{
			writer.Write(fileID);
			writer.Write(name);
			writer.Write((int)GameStyleID.CampaignMission);
			writer.Write(string.Empty);
			writer.Write(campaign.description);
			writer.Write(0);
			writer.Write(0);
			writer.Write((int)MapDifficulty.Easy);
		}
		Register("OfficialMaps/mapDB", listing.ToArray());
		return campaign;
	}

	// The tutorial's map where the game reads it, Tutorial.map in the data folder, written by the game's map writer; with
	// the wave system that the tutorial switches and the unit that its first chapters show ("camera"), a character of the
	// map's.
	public static MapData TutorialMap()
	{
		MapData map = Map("Tutorial", 0, GameStyleID.Cooperative);
		map.wavesystems.Add(new WaveSystem { name = "Outpost" });
		CharacterData character = new CharacterData { name = "Scout" };
		character.SetNewCharDefaults();
		map.characterDefinitions.Add(character);
		Place("Entities/Actor_Entity", new Vector3(20f, 0f, 20f), 0, e => { e.tagName = "camera"; ((UnitController)e).mapEntityDefinitionRef = character.guid; })(map);
		MapCache.WriteOwnedMapFile(map, Path.Combine(Application.dataPath, "Tutorial.map"));
		return map;
	}

	// A map of the player's own, saved in MyMaps by the game's map writer, with the given entities placed.
	public static MapData MyMap(string name, params Action<MapData>[] placed)
	{
		MapData map = Map(name, 0, GameStyleID.LastTeamStanding, placed);
		MapCache.WriteOwnedMapFile(map, MapCache.MAPDATAFOLDER + name + ".map");
		return map;
	}

	private static int placed;

	// Places a copy of a listed entity on a map, its state saved as the map editor saves it.
	public static Action<MapData> Place(string path, Vector3 position, int team, Action<Entity> setup = null)
	{
		return map =>
		{
			// Kept inactive, as in the editor's file: the copy only holds the state that is saved.
			GameObject shelf = new GameObject("Shelf");
			shelf.SetActive(false);
			Entity entity = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(path), shelf.transform).GetComponent<Entity>();
			entity.team = team;
			if (setup != null) setup(entity);
			EntityInstance instance = new EntityInstance { instanceId = ++placed, position = new Vector3Serializer(position),
				rotation = new QuaternionSerializer(Quaternion.identity), serializedState = new Dictionary<string, object>() };
			entity.SerializeEntity(instance.serializedState);
			EntityInstances listed = map.tilesAndEntities.entities.Find(e => e.assetID == entity.assetID);
			if (listed == null) map.tilesAndEntities.entities.Add(listed = new EntityInstances(entity.assetID));
			listed.instances.Add(instance);
			UnityEngine.Object.DestroyImmediate(shelf);
		};
	}

	// A map of a game style with the map editor's new-map teams and the given entities placed.
	public static MapData Map(string name, ulong fileID, GameStyleID style, params Action<MapData>[] placed)
	{
		MapData map = new MapData();
		map.SetDefaultMapConfigs();
		map.name = name;
		map.publishedFileID = fileID;
		map.supportedGameStyle = style;
		map.recommendedSettings = ServerConfig.GetDefaultSettingsForMode(style);
		map.tilesAndEntities = new MapObjects { tiles = new List<TileInstances>(), entities = new List<EntityInstances>() };
		map.terrainData = new TerrainDataHolder();
		map.terrainData.SaveData(new TerrainData());
		foreach (Action<MapData> place in placed) place(map);
		return map;
	}

	// The official maps, in the official map listing and in Resources as the game reads them. Map caches made after
	// this call list them.
	public static MapData[] OfficialMaps(params MapData[] maps)
	{
		MemoryStream listing = new MemoryStream();
		using (BinaryWriter writer = new BinaryWriter(listing, Encoding.UTF8))
			foreach (MapData map in maps)
			{
				string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".map");
				Serialization.SerializeMapDataToFile(map, path);
				Resources.Register("OfficialMaps/" + map.name, new TextAsset(File.ReadAllBytes(path)));
				File.Delete(path);

				// The listing's record, in the field order that MapCache reads.
				writer.Write(map.publishedFileID);
				writer.Write(map.name);
				writer.Write((int)map.supportedGameStyle);
				writer.Write(string.Empty);
				writer.Write(map.description);
				writer.Write(map.recommendedPlayersMin);
				writer.Write(map.recommendedPlayersMax);
				writer.Write((int)map.difficulty);
			}
		Resources.Register("OfficialMaps/mapDB", new TextAsset(listing.ToArray()));
		return maps;
	}

	// The bytes that one of the game's writers leaves in a file.
	static byte[] Written(Action<string> write)
	{
		string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		write(path);
		byte[] bytes = File.ReadAllBytes(path);
		File.Delete(path);
		return bytes;
	}

	static void Register(string path, byte[] bytes)
	{
		Resources.Register(path, new TextAsset(bytes));
	}

	// A set of the map editor's tile lists ("Tiles/...", "Objects/...", "Entities/..."): one entry per tile.
	public static TileSet TileSet(string path, TileMetadata[] tiles, params Entity[] entities)
	{
		TileSet set = Prefab(path, typeof(TileSet)).GetComponent<TileSet>();
		set.tileSetName = set.name;
		set.tiles = Array.ConvertAll(tiles, t => new TileData { name = t.name, variations = new[] { t } });
		set.entities = entities;
		return set;
	}

	// One official co-op map with the map editor's new-map teams, in the official map listing and in Resources as the
	// game reads them. Map caches made after this call list it.
	public static MapData OfficialCoopMap()
	{
		return OfficialMap("Outpost", 7, GameStyleID.Cooperative);
	}

	// One official map of a game style with the map editor's new-map teams and the given entities placed, in the
	// official map listing and in Resources as the game reads them. Map caches made after this call list it.
	public static MapData OfficialMap(string name, ulong fileID, GameStyleID style, params Action<MapData>[] placed)
	{
		return OfficialMaps(Map(name, fileID, style, placed))[0];
	}

	// Places a unit of a character defined in the map, as the map editor's unit panel does.
	public static Action<MapData> Unit(CharacterData character, Vector3 position, int team, Action<Entity> setup = null)
	{
		// It stands, as a unit that the editor places does.
		Action<MapData> place = Place("Entities/Actor_Entity", position, team, e =>
		{
			((UnitController)e).mapEntityDefinitionRef = character.guid;
			((UnitController)e).currentStance = Stance.Stand;
			if (setup != null) setup(e);
		});
		return map =>
		{
			map.characterDefinitions.Add(character);
			place(map);
		};
	}

	// A unit with one of the map's AI behaviours.
	public static Action<MapData> Unit(CharacterData character, Vector3 position, int team, string behavior)
	{
		return Unit(character, position, team, e => ((UnitController)e).namedAIBehavior = behavior);
	}

	// A rifle that fires a listed bullet, and its rounds, in the item listing.
	public static ItemData Rifle(int assetID, int roundsID)
	{
		Projectile bullet = Prefab("Projectiles/Test/Bullet", typeof(Projectile)).GetComponent<Projectile>();
		bullet.assetID = 0x00060101;
		bullet.speed = 100f;
		List("Projectiles", bullet.assetID, "Projectiles/Test/Bullet");
		ItemData rounds = Rounds("Rounds", roundsID);
		ItemData rifle = Item("Rifle", assetID, ItemType.Weapon);
		WeaponDefinition weapon = rifle.weaponDefinition;
		weapon.category = WeaponCategory.Light;
		weapon.usedSkill = Skill.LightWeapon;
		weapon.caliber = Caliber.type_556x45;
		weapon.defaultAmmoID = roundsID;
		// It hits as often as any weapon can.
		weapon.baseProperties = new WeaponProperties { magazineSize = 10, reloadAmount = 10, accuracyModifier = 100 };
		weapon.fireModes = new List<FireMode> { new FireMode { displayName = "Single", attackAnimation = AttackType.Single, projectileID = bullet.assetID, baseDamage = 30f, maxRange = 40f,
			caliber = Caliber.type_556x45, usedSkill = Skill.LightWeapon, canAim = true, weaponModifier = new WeaponProperties() } };
		return rifle;
	}

	// Rounds of the rifle's calibre, its own or another type of them.
	public static ItemData Rounds(string name, int assetID)
	{
		ItemData rounds = Item(name, assetID, ItemType.Ammo);
		rounds.ammoProps.caliber = Caliber.type_556x45;
		rounds.ammoProps.weaponModifier = new WeaponProperties();
		return rounds;
	}

	// The player's barracks holds only these characters, each new and saved.
	public static void Barracks(params CharacterData[] characters)
	{
		if (Directory.Exists(CharacterData.GetCharDataFolder())) Directory.Delete(CharacterData.GetCharDataFolder(), true);
		foreach (CharacterData character in characters)
		{
			character.SetNewCharDefaults();
			CharacterData.SaveCharacterToDisk(character);
		}
	}

	// A new premade character, in the premade folder that bots pick their squads from.
	public static void Premade(CharacterData character)
	{
		character.SetNewCharDefaults();
		Directory.CreateDirectory(CharacterData.GetPremadeFolder());
		Serialization.SerializeCharDataToFile(character, CharacterData.GetPremadeFolder() + character.name + ".chr");
	}

	// A medkit of ten uses, offered by the in-game medicine picker: the picker's slot, which the scene would name, comes with it.
	public static ItemData Medkit(int assetID)
	{
		ItemData medkit = Item("Medkit", assetID, ItemType.SkillItem);
		medkit.skillItemProperties = new SkillItemProperties { numberOfUses = 10, requiredSkill = Skill.Medicine, HPperUsePoint = 20f };
		GUIManager.GetInstance().gameGUI.medicinePickerSlots.Add(Resources.Load<GameObject>("Items_MP/Medkit").GetComponent<ItemHolder>());
		return medkit;
	}

	// A car listed in the Entities listing, placed on a map with no side: a driver's seat and a passenger's, and its
	// ground ring and minimap and target marks, coloured by side.
	public static Action<MapData> Car(int assetID, Vector3 position)
	{
		return map =>
		{
			VehicleEntity car = Entity<VehicleEntity>("Entities/Test/Car", assetID, EntityType.Vehicle, true);
			car.vehicleData = new VehicleData { name = "Car", maxHP = 100f, maxSpeed = 10f,
				seats = new List<Seat> { new Seat { type = SeatType.Driver }, new Seat { type = SeatType.Passenger } } };
			// The copy saves its inventory and full health, which the editor's live car holds from its Awake.
			Place("Entities/Test/Car", position, -1, e => { ((VehicleEntity)e).inventory = e.GetComponent<Inventory>(); ((VehicleEntity)e).currentHP = 100f; })(map);
		};
	}

	// A turret kit, which builds in a second a turret listed in the Entities listing. The turret sees 40 m and holds a gun
	// that needs no ammo and fires the bullets that Rifle hands in, spaced by its listed attack effect.
	public static ItemData TurretKit(int assetID, int turretID, int gunID)
	{
		SpecialEffect burst = Prefab("SpecialFX/Test/Burst", typeof(SpecialEffect)).GetComponent<SpecialEffect>();
		burst.assetID = 0x00050101;
		List("SpecialFX", burst.assetID, "SpecialFX/Test/Burst");
		ItemData gun = Item("TurretGun", gunID, ItemType.Weapon);
		gun.weaponDefinition.usedSkill = Skill.LightWeapon;
		gun.weaponDefinition.baseProperties = new WeaponProperties { accuracyModifier = 100 };
		gun.weaponDefinition.fireModes = new List<FireMode> { new FireMode { displayName = "Burst", attackFxID = burst.assetID, projectileID = 0x00060101, baseDamage = 30f,
			maxRange = 40f, ammoConsumptionPerShot = 0, usedSkill = Skill.LightWeapon, weaponModifier = new WeaponProperties() } };

		// Its ground ring and minimap and target marks are coloured by side.
		Turret turret = Entity<Turret>("Entities/Test/Turret", turretID, EntityType.Turret, true);
		turret.defaultWeapon1 = new ItemRef(gunID, 1);
		turret.currentProperties = new TurretProperties { maxHP = 100f };
		turret.canSee = true;
		turret.visionDistance = 40f;
		ItemData kit = Item("TurretKit", assetID, ItemType.Buildable);
		kit.constructibleProperties = new ConstructibleProperties { constructibleType = ConstructibleType.Turret, builtEntityID = turretID, buildTime = 1f };
		return kit;
	}

	// ---- What the engine's trigger messages and overlap queries reach: traps.

	// A blast of one shot that harms what stands within two metres of where it goes off, flying as a listed shell and
	// shown by a listed effect of a second.
	static FireMode Blast()
	{
		Projectile shell = Prefab("Projectiles/Test/Shell", typeof(Projectile)).GetComponent<Projectile>();
		shell.assetID = 0x00060102;
		shell.speed = 20f;
		List("Projectiles", shell.assetID, "Projectiles/Test/Shell");
		SpecialEffect effect = Prefab("SpecialFX/Test/Blast", typeof(SpecialEffect)).GetComponent<SpecialEffect>();
		effect.assetID = 0x00050102;
		effect.attackDuration = 1f;
		List("SpecialFX", effect.assetID, "SpecialFX/Test/Blast");
		return new FireMode { displayName = "Blast", projectileID = shell.assetID, attackFxID = effect.assetID, baseDamage = 30f, maxRange = 20f,
			spread = SpreadType.radial, spreadRange = 2f, canPenetrate = true, weaponModifier = new WeaponProperties() };
	}

	// A mine that goes off when an enemy steps within a metre of it, which the in-game picker offers among the traps, and a
	// vest for the one who plants it.
	public static ItemData Mine(int assetID)
	{
		ItemData mine = Item("Mine", assetID, ItemType.Trap);
		mine.trapProperties = new TrapProperties { activation = TrapActivation.Proximity, triggerRadius = 1f, trapAttackMode = Blast() };
		mine.weaponDefinition.baseProperties = new WeaponProperties();
		// A vest that raises its wearer's trap skill to 95, the most that a roll allows.
		Item("Vest", assetID + 1, ItemType.Armor).equippedEffect.trapsSkill = 45f;
		GUIManager.GetInstance().gameGUI.trapPickerSlots.Add(Resources.Load<GameObject>("Items_MP/Mine").GetComponent<ItemHolder>());
		return mine;
	}

	// ---- Capture the flag: what the engine's trigger messages reach.

	// A flag of capture the flag in the Entities listing, wearing the shipped blank model; the box where units touch it is
	// a trigger on a child.
	public static CTF_Flag Flag(int assetID)
	{
		CTF_Flag flag = Entity<CTF_Flag>("Entities/Test/Flag", assetID, EntityType.CTF_Flag);
		flag.modelID = 0x00020001;
		GameObject touch = new GameObject("Touch", typeof(BoxCollider), typeof(CTF_Flag_Trigger));
		touch.transform.SetParent(flag.transform, false);
		touch.GetComponent<BoxCollider>().isTrigger = true;
		touch.GetComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
		touch.GetComponent<CTF_Flag_Trigger>().parent = flag;
		return flag;
	}

	// A grenade whose blast harms all within two metres, which the in-game picker offers among the thrown weapons.
	public static ItemData Grenade(int assetID)
	{
		ItemData grenade = Item("Grenade", assetID, ItemType.Grenade);
		FireMode blast = Blast();
		blast.grenadeArc = true;
		blast.attackAnimation = AttackType.Throw;
		blast.usedSkill = Skill.ThrownWeapons;
		grenade.weaponDefinition.usedSkill = Skill.ThrownWeapons;
		grenade.weaponDefinition.baseProperties = new WeaponProperties { magazineSize = 1, accuracyModifier = 100 };
		grenade.weaponDefinition.fireModes = new List<FireMode> { blast };
		GUIManager.GetInstance().gameGUI.thrownPickerSlots.Add(Resources.Load<GameObject>("Items_MP/Grenade").GetComponent<ItemHolder>());
		return grenade;
	}
}
