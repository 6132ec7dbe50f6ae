using UnityEngine;
using Xunit;

public class MapEditorTests
{
	// Opens the map editor from the menu and runs frames until its new empty map is loaded.
	static MapEditorGUI OpenEditor()
	{
		GUIManager gui = StartTests.StartGame();
		gui.SetCurrentScreen(GUIManager.GUIScreen.mapEditor);
		// The editor shows the loading screen while it loads the level scene, then comes back.
		for (int i = 0; i < 120 && (i == 0 || gui.currentScreen != (AbstractUIScreen)gui.mapEditor); i++)
			EngineLoop.Step();
		return gui.mapEditor;
	}

	[Fact]
	public void ANewMapOpensInTheEditor()
	{
		MapEditorGUI editor = OpenEditor();

		Assert.Same(editor, GUIManager.GetInstance().currentScreen);
		// The level's terrain is cloned and sized for the new 50 x 24 x 50 map: 2 x 50 height samples, rounded up to 128, plus one.
		Assert.Equal(129, Terrain.activeTerrain.terrainData.heightmapResolution);
		Assert.Equal(new Vector3(50f, 24f, 50f), Terrain.activeTerrain.terrainData.size);
	}
}
