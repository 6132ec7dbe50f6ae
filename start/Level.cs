// Start: the level scene ("EmptyScene") that map loading and the map editor use, the fixed-path prefabs
// that the level's code loads by name, and the map editor's scene fields, built from the game's classes.
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityStandardAssets.ImageEffects;

namespace Start
{
	public static class Level
	{
		public static void Scene()
		{
			GameObject terrain = Builder.SceneObject("Terrain", typeof(Terrain), typeof(TerrainCollider));
			TerrainData data = new TerrainData { name = "TerrainData" };
			// Layer 0 is the transparent layer, layer 1 the default ground that new maps are painted with.
			data.splatPrototypes = new[] { new SplatPrototype { texture = new Texture2D(4, 4) }, new SplatPrototype { texture = new Texture2D(4, 4) } };
			terrain.GetComponent<Terrain>().terrainData = data;
			terrain.GetComponent<Terrain>().materialTemplate = new Material(Shader.Find("Standard")) { name = "Terrain" };
			terrain.GetComponent<TerrainCollider>().terrainData = data;
			terrain.layer = LayerMask.NameToLayer("Terrain");

			GameObject level = Builder.SceneObject("Level", typeof(TerrainSurface), typeof(OcclusionData), typeof(SideCover),
				typeof(AmbientSounds), typeof(DecalManager), typeof(ScriptEngine), typeof(NavMeshSurface));
			level.GetComponent<TerrainSurface>().splatSoundMaterials = new SurfaceType[2];
			level.GetComponent<AmbientSounds>().ambientSoundSets = new AmbientSoundSet[Enum.GetValues(typeof(AmbientSoundSetID)).Length - 1];
			Builder.SceneObject("Minimap", typeof(Camera), typeof(Minimap));

			GameObject sun = Builder.SceneObject("DayLightCycle", typeof(DayLightCycle));
			sun.GetComponent<DayLightCycle>().weatherEffectRefs = new[] { 0x00050001, 0x00050002, 0x00050003 };

			GameObject iso = Builder.SceneObject("IsoCamera", typeof(IsoCameraMovement), typeof(InputHandler));
			Camera camera = iso.GetComponent<IsoCameraMovement>().isoCamera;
			camera.tag = "MainCamera";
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
					.GetComponent<SpecialEffect>().assetID = 0x00050001 + i;
		}

		public static void Editor(MapEditorGUI editor)
		{
			editor.menuButtons = Builder.Placeholders<Texture2D>(39, "menuButton");
			editor.terrainToolIcons = Builder.Placeholders<Texture2D>(Enum.GetValues(typeof(TerrainTool)).Length, "terrainTool");
			editor.blueprintToolIcons = Builder.Placeholders<Texture2D>(10, "blueprintTool");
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
	}
}
