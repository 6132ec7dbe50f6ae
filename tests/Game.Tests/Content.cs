using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

// Game content that Unity's asset files would hold, handed in by the tests where the game looks for it.
internal static class Content
{
	// One official co-op map with the map editor's new-map teams, in the official map listing and in Resources as the
	// game reads them. Map caches made after this call list it.
	internal static MapData OfficialCoopMap()
	{
		MapData map = new MapData();
		map.SetDefaultMapConfigs();
		map.name = "Outpost";
		map.publishedFileID = 7;
		map.supportedGameStyle = GameStyleID.Cooperative;
		map.recommendedSettings = ServerConfig.GetDefaultSettingsForMode(GameStyleID.Cooperative);
		map.tilesAndEntities = new MapObjects { tiles = new List<TileInstances>(), entities = new List<EntityInstances>() };
		map.terrainData = new TerrainDataHolder();
		map.terrainData.SaveData(new TerrainData());
		string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".map");
		Serialization.SerializeMapDataToFile(map, path);
		Resources.Register("OfficialMaps/" + map.name, new TextAsset(File.ReadAllBytes(path)));
		File.Delete(path);

		// The listing's record, in the field order that MapCache reads.
		MemoryStream listing = new MemoryStream();
		using (BinaryWriter writer = new BinaryWriter(listing, Encoding.UTF8))
		{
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
		return map;
	}
}
