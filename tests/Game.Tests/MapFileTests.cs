/*
 * Checks that a map built in memory comes back unchanged after being written to a temporary file
 * and read again. One test fills a wave system down to a single spawned entity and checks every
 * field it set. The other test checks one pixel of the map's preview image.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class MapFileTests
{
	[Fact]
	public void MapWithWaveSystemSurvivesSaveAndLoad()
	{
		MapData map = Content.Map("Outpost", 0, GameStyleID.Custom_maps);
		WaveSystem waves = new WaveSystem { name = "North", team = 1, role = 2, autoStart = true };
		Wave wave = new Wave { delayBeforeWave = 5, spawnRate = 2.5f, burstCount = 3, spawnTagNameFilter = "gate" };
		wave.entities.Add(new WaveEntityRef { entityID = "grunt", count = 4, extraPerPlayer = 0.5f, AIBehaviorName = "Rush" });
		waves.waves.Add(wave);
		map.wavesystems.Add(waves);
		// A random file name under the temp folder keeps separate runs from reading each other's
		// files.
		string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".map");

		Serialization.SerializeMapDataToFile(map, path);
		MapData loaded = Serialization.DeSerializeMapDataFromFile(path);

		Assert.Equal("Outpost", loaded.name);
		// Assert.Single fails unless exactly one wave system came back, so a dropped or duplicated
		// entry is caught.
		WaveSystem loadedWaves = Assert.Single(loaded.wavesystems);
		Assert.Equal(("North", 1, 2, true), (loadedWaves.name, loadedWaves.team, loadedWaves.role, loadedWaves.autoStart));
		Wave loadedWave = Assert.Single(loadedWaves.waves);
		Assert.Equal((5, 2.5f, 3, "gate"), (loadedWave.delayBeforeWave, loadedWave.spawnRate, loadedWave.burstCount, loadedWave.spawnTagNameFilter));
		WaveEntityRef entity = Assert.Single(loadedWave.entities);
		Assert.Equal(("grunt", 4, 0.5f, "Rush"), (entity.entityID, entity.count, entity.extraPerPlayer, entity.AIBehaviorName));
	}

	[Fact]
	public void MapPreviewImageSurvivesSaveAndLoad()
	{
		MapData map = Content.Map("Preview", 0, GameStyleID.Custom_maps);
		map.image = new Texture2D(2, 2);
		// Apply pushes the red pixel into the texture before it is saved.
		map.image.SetPixel(1, 0, new Color(1f, 0f, 0f, 1f));
		map.image.Apply();
		string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".map");

		Serialization.SerializeMapDataToFile(map, path);
		MapData loaded = Serialization.DeSerializeMapDataFromFile(path);

		// Comparing as Color32 checks whole byte values (255, 0, 0, 255), so small float rounding
		// in the save and load cannot fail the test.
		Assert.Equal(new Color32(255, 0, 0, 255), (Color32)loaded.image.GetPixel(1, 0));
	}
}
