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

	// An entity listed in the Entities listing.
	public static T Entity<T>(string path, int assetID, EntityType type) where T : Entity
	{
		T entity = Prefab(path, typeof(T)).GetComponent<T>();
		entity.entityType = type;
		entity.assetID = assetID;
		List("Entities", assetID, path);
		return entity;
	}

	// An item in the item listing, as a holder prefab under Items_MP; it wears the shipped blank model.
	public static ItemData Item(string name, int assetID, ItemType type)
	{
		ItemData item = Prefab("Items_MP/" + name, typeof(ItemHolder)).GetComponent<ItemHolder>().itemData;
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
		MapData map = Map("Outpost", GameStyleID.Cooperative);
		map.publishedFileID = 7;
		Register("OfficialMaps/" + map.name, Written(path => Serialization.SerializeMapDataToFile(map, path)));
		Listed(map);
		return map;
	}

	// An official campaign as the game reads it from Resources: its definition, written by the game's campaign writer,
	// with one location per mission, each mission a map of the campaign's folder; listed in the official map listing.
	public static CampaignData OfficialCampaign(string name, ulong publishedFileID, params string[] missions)
	{
		CampaignData campaign = new CampaignData { campaignName = name, publishedFileID = publishedFileID, description = name + " campaign" };
		campaign.playerCharacter.name = "Lead";
		for (int i = 0; i < missions.Length; i++)
		{
			campaign.locations.Add(new CampaignLocation { locationName = missions[i] + " site", missionName = missions[i], worldMapPosition = new Vector2(i, i) });
			MapData mission = Map(missions[i], GameStyleID.CampaignMission);
			Register("OfficialMaps/" + name + "/" + mission.name, Written(path => Serialization.SerializeMapDataToFile(mission, path)));
		}
		Register("OfficialMaps/" + name + "/" + name, Written(path => Serialization.SerializeCampaignDataToFile(campaign, path)));
		MapData listed = new MapData { name = name, publishedFileID = publishedFileID, supportedGameStyle = GameStyleID.CampaignMission, description = campaign.description };
		Listed(listed);
		return campaign;
	}

	// The tutorial's map where the game reads it, Tutorial.map in the data folder, written by the game's map writer; with
	// the wave system that the tutorial switches and the unit that its first chapters show ("camera").
	public static MapData TutorialMap()
	{
		MapData map = Map("Tutorial", GameStyleID.Cooperative);
		map.wavesystems.Add(new WaveSystem { name = "Outpost" });
		map.tilesAndEntities.entities.Add(Unit(map, "camera", 0, new Vector3(20f, 0f, 20f)));
		MapCache.WriteOwnedMapFile(map, Path.Combine(Application.dataPath, "Tutorial.map"));
		return map;
	}

	// A unit of the level's unit prefab as a map holds it: the state that the unit writes, and a character of the map's.
	static EntityInstances Unit(MapData map, string tagName, int team, Vector3 position)
	{
		CharacterData character = new CharacterData { name = tagName };
		character.SetNewCharDefaults();
		map.characterDefinitions.Add(character);
		UnitController unit = UnityEngine.Object.Instantiate(Resources.Load<UnitController>("Entities/Actor_Entity"));
		unit.tagName = tagName;
		unit.team = team;
		unit.mapEntityDefinitionRef = character.guid;
		EntityInstance instance = new EntityInstance { serializedState = new Dictionary<string, object>() };
		instance.position.Fill(position);
		instance.rotation.Fill(Quaternion.identity);
		unit.SerializeEntity(instance.serializedState);
		UnityEngine.Object.DestroyImmediate(unit.gameObject);
		EntityInstances units = new EntityInstances(unit.assetID);
		units.instances.Add(instance);
		return units;
	}

	// A map with the map editor's new-map teams and the mode's recommended settings.
	static MapData Map(string name, GameStyleID style)
	{
		MapData map = new MapData();
		map.SetDefaultMapConfigs();
		map.name = name;
		map.supportedGameStyle = style;
		map.recommendedSettings = ServerConfig.GetDefaultSettingsForMode(style);
		map.tilesAndEntities = new MapObjects { tiles = new List<TileInstances>(), entities = new List<EntityInstances>() };
		map.terrainData = new TerrainDataHolder();
		map.terrainData.SaveData(new TerrainData());
		return map;
	}

	// The bytes that a writer of the game's leaves in a file.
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

	// Adds the map's record to the official map listing, in the field order that MapCache reads.
	static void Listed(MapData map)
	{
		MemoryStream listing = new MemoryStream();
		TextAsset old = Resources.Load<TextAsset>("OfficialMaps/mapDB");
		if (old != null) listing.Write(old.bytes, 0, old.bytes.Length);
		using (BinaryWriter writer = new BinaryWriter(listing, Encoding.UTF8))
		{
			writer.Write(map.publishedFileID);
			writer.Write(map.name);
			writer.Write((int)map.supportedGameStyle);
			writer.Write(string.Empty);
			writer.Write(map.description ?? string.Empty);
			writer.Write(map.recommendedPlayersMin);
			writer.Write(map.recommendedPlayersMax);
			writer.Write((int)map.difficulty);
		}
		Register("OfficialMaps/mapDB", listing.ToArray());
	}
}
