// Start: the level scene ("EmptyScene") that map loading and the map editor use, the fixed-path prefabs
// that the level's code loads by name, and the map editor's scene fields, built from the game's classes.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityStandardAssets.ImageEffects;
using Object = UnityEngine.Object;

namespace Start
{
	public static class Level
	{
		// The ids of the three weather effects in the SpecialFX listing, in the order of WeatherEffects after Dynamic.
		private static readonly int[] WeatherIDs = { 0x00050001, 0x00050002, 0x00050003 };

		public static void Scene()
		{
			GameObject terrain = Builder.SceneObject("Terrain", typeof(Terrain), typeof(TerrainCollider));
			TerrainData data = new TerrainData { name = "TerrainData" };
			// Layer 0 is the transparent layer, layer 1 the default ground that new maps are painted with.
			data.splatPrototypes = new[]
			{
				new SplatPrototype { texture = new Texture2D(4, 4) { name = "Transparent" } },
				new SplatPrototype { texture = new Texture2D(4, 4) { name = "Ground" } }
			};
			terrain.GetComponent<Terrain>().terrainData = data;
			terrain.GetComponent<Terrain>().materialTemplate = new Material(Shader.Find("Standard")) { name = "Terrain" };
			terrain.GetComponent<TerrainCollider>().terrainData = data;
			terrain.layer = LayerMask.NameToLayer("Terrain");

			GameObject level = Builder.SceneObject("Level", typeof(TerrainSurface), typeof(OcclusionData), typeof(SideCover),
				typeof(AmbientSounds), typeof(DecalManager), typeof(ScriptEngine), typeof(NavMeshSurface));
			level.GetComponent<TerrainSurface>().splatSoundMaterials = new SurfaceType[2];
			level.GetComponent<AmbientSounds>().ambientSoundSets = InGame.AmbientSoundSets();
			Builder.SceneObject("Minimap", typeof(Camera), typeof(Minimap));

			GameObject sun = Builder.SceneObject("DayLightCycle", typeof(DayLightCycle));
			sun.GetComponent<DayLightCycle>().weatherEffectRefs = (int[])WeatherIDs.Clone();

			GameObject iso = Builder.SceneObject("IsoCamera", typeof(IsoCameraMovement), typeof(InputHandler));
			IsoCameraMovement movement = iso.GetComponent<IsoCameraMovement>();
			Camera camera = movement.isoCamera;
			camera.tag = "MainCamera";
			// The rig turned as by default, its camera looking down on it from the default zoom.
			iso.transform.rotation = movement.defaultRotation;
			camera.transform.localRotation = Quaternion.Euler(45f, 0f, 0f);
			camera.transform.position = iso.transform.position - movement.defaultZoom * camera.transform.forward;
			foreach (Type effect in new[] { typeof(Antialiasing), typeof(CC_Sharpen), typeof(ScreenSpaceAmbientObscurance), typeof(SSAOPro), typeof(SeeThroughSystem) })
				camera.gameObject.AddComponent(effect);

			new GameObject("EventSystem", typeof(EventSystem));
			foreach (string name in new[] { "Environment", "Items", "TemporaryObjects", "GlobeShadow" })
				new GameObject(name);
			foreach (string edge in new[] { "X+", "X-", "Z+", "Z-" })
				new GameObject("MapEdgeProjector" + edge, typeof(Projector), typeof(BoxCollider));
			new GameObject("SkyCollider", typeof(BoxCollider));
			// Where the editor stands tiles and entities for their preview pictures, and the camera that takes them.
			new GameObject("TilePicPos").transform.position = new Vector3(0f, -1000f, 0f);
			new GameObject("TileCamera", typeof(Camera)).transform.position = new Vector3(10f, -990f, 10f);
			new GameObject("BottomKillTrigger", typeof(BoxCollider), typeof(BottomKillTrigger));
		}

		public static void Prefabs()
		{
			string[] weather = { "SpecialFX/Weather/Clear", "SpecialFX/Weather/DustStorm", "SpecialFX/Weather/LightRain" };
			for (int i = 0; i < weather.Length; i++)
				Builder.Prefab(weather[i], weather[i].Substring(weather[i].LastIndexOf('/') + 1), false, typeof(SpecialEffect))
					.GetComponent<SpecialEffect>().assetID = WeatherIDs[i];

			// The editor's own entities, each with its entity type and its id in the shipped Entities listing. The position
			// marker has a collider and a renderer, as the spawn point has, for the editor to select it by.
			Show(Entity("Entities/Misc/PositionMarker", 0x00030001, EntityType.Marker, typeof(Marker), typeof(BoxCollider)).transform);
			GenericZone zone = (GenericZone)Entity("Entities/Misc/GenericZone", 0x00030002, EntityType.Zone, typeof(GenericZone), typeof(BoxCollider));
			// The zone's trigger is the collider on its root, which the zone saves the size of.
			Own(ref zone.triggerBox, zone.GetComponent<BoxCollider>());
			zone.triggerBox.isTrigger = true;
			Show(zone.body);
			Show(((ScriptEvent)Entity("Entities/Misc/ScriptEvent", 0x00030003, EntityType.Script_Event, typeof(ScriptEvent))).body);
			Show(((Timer)Entity("Entities/Misc/Timer", 0x00030004, EntityType.Timer, typeof(Timer))).body);
			Show(Entity("Entities/Misc/SpawnPoint", 0x00030005, EntityType.Spawn, typeof(SpawnPoint), typeof(BoxCollider)).transform);
			Show(((TerrainHole)Entity("Entities/Misc/TerrainHole", 0x00030006, EntityType.Non_Interactive_Misc, typeof(TerrainHole))).body);
			Show(((NavMeshHole)Entity("Entities/Misc/NavmeshHole", 0x00030007, EntityType.Non_Interactive_Misc, typeof(NavMeshHole))).body);
			Entity("Entities/DroppedItemHolder", 0x00030008, EntityType.Non_Interactive_Misc, typeof(DroppedItemHolder));

			// The blueprint tool's brush, build mode's rotate arrows, the objective marker, the unit shaders and the minimap's
			// terrain material.
			foreach (string gadget in new[] { "WallBrush", "RotateArrows", "TurretRotateArrows" })
				Builder.Prefab(gadget, gadget, false);
			Builder.Prefab("ObjectiveMarker", "ObjectiveMarker", false, typeof(ObjectiveMarker));
			foreach (string shader in new[] { "Shaders/CharacterSneak", "Shaders/CharacterOverlayDiffuseSpecular" })
				Resources.Register(shader, Shader.Find(shader.Substring(shader.IndexOf('/') + 1)));
			Resources.Register("Materials/MinimapTerrain", new Material(Shader.Find("Standard")) { name = "MinimapTerrain" });
		}

		public static void Editor(MapEditorGUI editor)
		{
			editor.menuButtons = Builder.Placeholders<Texture2D>(39, "menuButton");
			// The tool icons, one per tool, named after their tool.
			editor.terrainToolIcons = Icons(typeof(TerrainTool));
			editor.blueprintToolIcons = Icons(typeof(BluePrintTools));
			// One square brush at full weight: the editor reads a brush's weights from its red channel.
			Texture2D brush = new Texture2D(32, 32) { name = "brush" };
			Color[] white = new Color[32 * 32];
			for (int i = 0; i < white.Length; i++) white[i] = Color.white;
			brush.SetPixels(white);
			brush.Apply();
			editor.terrainBrushes = new[] { brush };
			editor.terrainBrushProjector.gameObject.AddComponent<Projector>().material = new Material(Shader.Find("Standard"));
			new GameObject("YTextPos").transform.SetParent(editor.translateGadgetPrefab, false);
		}

		private static Texture2D[] Icons(Type tools)
		{
			return Array.ConvertAll(Enum.GetNames(tools), n => (Texture2D)Builder.Placeholder(typeof(Texture2D), n));
		}

		private static Entity Entity(string path, int assetID, EntityType type, params Type[] components)
		{
			Entity entity = Builder.Prefab(path, path.Substring(path.LastIndexOf('/') + 1), false, components).GetComponent<Entity>();
			entity.entityType = type;
			entity.assetID = assetID;
			// None of them shows a ground ring or minimap and target marks by side: the builder's bare children go.
			foreach (GameObject mark in new[] { entity.indicator, entity.minimapIndicator, entity.targetIndicator })
				Object.DestroyImmediate(mark);
			entity.indicator = entity.minimapIndicator = entity.targetIndicator = null;
			return entity;
		}

		// Points a field at a component the prefab already holds, in place of the child that the builder made for it.
		private static void Own<T>(ref T field, T component) where T : Component
		{
			if (field != null && field.gameObject != component.gameObject) Object.DestroyImmediate(field.gameObject);
			field = component;
		}

		// A part that the editor shows and colours.
		private static void Show(Transform part)
		{
			part.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = part.name };
		}
	}
}
