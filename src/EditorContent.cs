/// <summary>
/// Names the map editor's content panels, from terrain and units through play testing, followed by
/// campaign and barracks editors.
/// </summary>
public enum EditorContent {terrain, tiles, blueprint, objects, detailBrush, units, vehicles, Armory, details, gameStyles, teams, objectives, zones, scripts, navigation, spawn, wave, AI, PlayTest, charEditor, itemEditor,
	campaignLocationsEditor,
    campaignCharacterEditor,
    campaignDialogueEditor,
    campaignObjectives,
    campaignTransmissionEditor,
    campaignBarracksRoster,
    campaignBarracksCharEditor}
