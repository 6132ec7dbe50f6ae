/*
 * Builds cached thumbnail textures for tile sets, single tiles, entities and units, and checks the
 * edited map for problems. Each preview spawns temporary objects at the "TilePicPos" anchor,
 * photographs them with the "TileCamera" at a fixed daylight hour through TakeSnapshot, then
 * destroys them at once. The preview getters share the canMakeNewPreview flag: each new snapshot
 * clears it, and while it is false they return an uncached black placeholder, so callers must ask
 * again after it is set true. FindMapWarnings rebuilds mapWarnings from the map data and from
 * objects found in the scene. The filter helpers narrow lists for the editor's search boxes.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 0162,0219

public partial class MapEditorGUI: AbstractGUIScreen {

    /// <summary>
    /// Spawns the shared actor prefab at the given pose and binds it to srcUnitBeingPlaced.
    /// charInfo and originalCharData come from two separate LazyClone calls, and the definition
    /// guid and a full 100 HP percentage are set before InitEntity so initialization sees them.
    /// </summary>
    private GameObject InstantiateUnit(Vector3 pos, Quaternion rot) {
        GameObject prefab = Resources.Load<GameObject>("Entities/Actor_Entity");
        GameObject prefabObj = Instantiate(prefab, pos, rot);
        UnitController currChar = prefabObj.GetComponent<UnitController>();
        currChar.charInfo = srcUnitBeingPlaced.LazyClone();
        currChar.originalCharData = srcUnitBeingPlaced.LazyClone();
        currChar.mapEntityDefinitionRef = srcUnitBeingPlaced.guid;
        currChar.mapEntityCurentHPPercent = 100;
        currChar.InitEntity();
        return prefabObj;
    }

    /// <summary>
    /// An empty search returns a new list holding every entity. Otherwise the match is a
    /// case-sensitive substring test on the display name, so "crate" does not match "Crate".
    /// </summary>
    private List<Entity> FilterEntities(Entity[] entities) {
        if(entitySearchText.Length == 0) { return new List<Entity>(entities); }
        var filtered = new List<Entity>();
        foreach(Entity ent in entities) {
            if(ent.GetDisplayName().Contains(entitySearchText)) { filtered.Add(ent); }
        }
        return filtered;
    }

    /// <summary>
    /// An empty filter returns the caller's own list instance, not a copy, so changing the result
    /// changes the source. Otherwise matching is a case-insensitive substring search of
    /// displayProps.displayName.
    /// </summary>
    private List<ItemData> FilterItems(List<ItemData> list, string filterText) {
        if(filterText.Length == 0) { return list; }
        var filtered = new List<ItemData>();
        foreach(ItemData item in list) {
            if(item.displayProps.displayName.IndexOf(filterText, 0, item.GetDisplayName().Length, StringComparison.OrdinalIgnoreCase) != -1) { filtered.Add(item); }
        }
        return filtered;
    }

    /// <summary>
    /// Same pattern as FilterItems: an empty search returns the input list itself. The name match
    /// is case-sensitive.
    /// </summary>
    private List<CharacterData> FilterCharacters(List<CharacterData> list) {
        if(entitySearchText.Length == 0) { return list; }
        var filtered = new List<CharacterData>();
        foreach(CharacterData character in list) {
            if(character.name.Contains(entitySearchText)) { filtered.Add(character); }
        }
        return filtered;
    }

    /// <summary>
    /// Flattens the tiles of every given tile set and keeps those whose name contains
    /// tileFilterText, ignoring case. An empty filter text keeps every tile because IndexOf of an
    /// empty string returns 0, not -1.
    /// </summary>
    List<TileData> FilterTiles(List<TileSet> tileSets) {
        List<TileData> filteredTiles = new List<TileData>();
        foreach(TileSet tileSet in tileSets) {
            List<TileData> tilesInSet = GetTilesInTileSet(tileSet);
            foreach(TileData tile in tilesInSet) {
                if(tile.name.IndexOf(tileFilterText, StringComparison.OrdinalIgnoreCase) != -1) { filteredTiles.Add(tile); }
            }
        }
        return filteredTiles;
    }

    /// <summary>
    /// Keeps the tile sets whose tileSetName contains tileFilterText, ignoring case. An empty
    /// filter keeps them all.
    /// </summary>
    List<TileSet> FilterTileSets(List<TileSet> tileSets) {
        List<TileSet> filteredTileSets = new List<TileSet>();
        foreach(TileSet tileSet in tileSets) {
            if(tileSet.tileSetName.IndexOf(tileFilterText, StringComparison.OrdinalIgnoreCase) != -1) { filteredTileSets.Add(tileSet); }
        }
        return filteredTileSets;
    }

    /// <summary>
    /// Returns the cached thumbnail for the set if it has one. Otherwise it builds a small building
    /// corner from whichever piece types the set has, on a 2-unit grid around the anchor. Walls and
    /// floor pieces sit at height -1 and roof pieces at +2. Each piece is raised by its own
    /// previewHeightModifier.
    /// </summary>
    public Texture2D GetTileSetImage(TileSet tileSet) {

        if(tileSetImages.ContainsKey(tileSet)) {
            return tileSetImages[tileSet];
        }

        // Only one new preview is made while the flag is true. Clearing it first stops other
        // getters from spawning objects before this snapshot is done.
        if(canMakeNewPreview) {
            canMakeNewPreview = false;

            Transform previewPosition = GameObject.Find("TilePicPos").transform;
            List<GameObject> spawnedTemps = new List<GameObject>();

            TileMetadata tile = tileSet.FindTileOfType(TileType.Wall_Corner);
            if(tile != null) {
                float offset = tile.previewHeightModifier;
                spawnedTemps.Add(Instantiate(tile.gameObject, previewPosition.position + new Vector3(0, -1 + offset, 0), Quaternion.Euler(new Vector3(0, 180, 0))));
            }

            // Uses a door wall on the left side if the set has one, else a plain straight wall.
            // The window slot below falls back the same way.
            tile = tileSet.FindTileOfType(TileType.Wall_Door_Single);
            if(tile == null) { tile = tileSet.FindTileOfType(TileType.Wall_Straight); }
            if(tile != null) {
                float offset = tile.previewHeightModifier;
                spawnedTemps.Add(Instantiate(tile.gameObject, previewPosition.position + new Vector3(-2, -1 + offset, 0), Quaternion.Euler(new Vector3(0, 90, 0))));
            }

            tile = tileSet.FindTileOfType(TileType.Wall_Window_Single);
            if(tile == null) { tile = tileSet.FindTileOfType(TileType.Wall_Straight); }
            if(tile != null) {
                float offset = tile.previewHeightModifier;
                spawnedTemps.Add(Instantiate(tile.gameObject, previewPosition.position + new Vector3(0, -1 + offset, -2), Quaternion.Euler(new Vector3(0, 180, 0))));
            }

            // The half wall is placed twice, on the -x side and on the -z side. On the -z side the
            // z position also includes the height offset.
            tile = tileSet.FindTileOfType(TileType.Wall_Straight_Half);
            if(tile != null) {
                float offset = tile.previewHeightModifier;
                spawnedTemps.Add(Instantiate(tile.gameObject, previewPosition.position + new Vector3(-4, -1 + offset, 0), Quaternion.Euler(new Vector3(0, 90, 0))));
                spawnedTemps.Add(Instantiate(tile.gameObject, previewPosition.position + new Vector3(0, -1 + offset, offset - 4), Quaternion.Euler(new Vector3(0, 0, 0))));
            }

            tile = tileSet.FindTileOfType(TileType.Roof_Corner_Outside);
            if(tile != null) {
                float offset = tile.previewHeightModifier;
                spawnedTemps.Add(Instantiate(tile.gameObject, previewPosition.position + new Vector3(0, 2 + offset, 0), Quaternion.Euler(new Vector3(0, 180, 0))));
            }

            // Two straight roof edges are placed beside the corner roof, along -x and -z. The
            // middle roof then fills the diagonal cell at (-2, -2).
            tile = tileSet.FindTileOfType(TileType.Roof_StraightEdge);
            if(tile != null) {
                float offset = tile.previewHeightModifier;
                spawnedTemps.Add(Instantiate(tile.gameObject, previewPosition.position + new Vector3(-2, 2 + offset, 0), Quaternion.Euler(new Vector3(0, 90, 0))));
                spawnedTemps.Add(Instantiate(tile.gameObject, previewPosition.position + new Vector3(0, 2 + offset, -2), Quaternion.Euler(new Vector3(0, 180, 0))));
            }

            tile = tileSet.FindTileOfType(TileType.Roof_Middle);
            if(tile != null) {
                float offset = tile.previewHeightModifier;
                spawnedTemps.Add(Instantiate(tile.gameObject, previewPosition.position + new Vector3(-2, 2 + offset, -2), Quaternion.Euler(new Vector3(0, 180, 0))));
            }

            tile = tileSet.FindTileOfType(TileType.Floor_Corner_Outside);
            if(tile != null) {
                float offset = tile.previewHeightModifier;
                spawnedTemps.Add(Instantiate(tile.gameObject, previewPosition.position + new Vector3(0, -1 + offset, 0), Quaternion.Euler(new Vector3(0, 180, 0))));
            }

            tile = tileSet.FindTileOfType(TileType.Floor_StraightEdge);
            if(tile != null) {
                float offset = tile.previewHeightModifier;
                spawnedTemps.Add(Instantiate(tile.gameObject, previewPosition.position + new Vector3(-2, -1 + offset, 0), Quaternion.Euler(new Vector3(0, 90, 0))));
                spawnedTemps.Add(Instantiate(tile.gameObject, previewPosition.position + new Vector3(0, -1 + offset, -2), Quaternion.Euler(new Vector3(0, 180, 0))));
            }

            // With both a corner and an edge floor present, one middle tile fills the remaining
            // (-2, -2) cell. Otherwise four middle tiles at odd coordinates (-1 and -3) cover the
            // square on their own.
            tile = tileSet.FindTileOfType(TileType.Floor_Middle);
            if(tile != null) {
                float offset = tile.previewHeightModifier;
                // These lookups repeat the earlier floor searches, so the choice depends only on
                // whether the set holds both types.
                TileMetadata floorCorner = tileSet.FindTileOfType(TileType.Floor_Corner_Outside);
                TileMetadata floorStraightEdge = tileSet.FindTileOfType(TileType.Floor_StraightEdge);
                if(floorCorner != null && floorStraightEdge != null) {
                    spawnedTemps.Add(Instantiate(tile.gameObject, previewPosition.position + new Vector3(-2, -1 + offset, -2), Quaternion.Euler(new Vector3(0, 180, 0))));
                } else {
                    spawnedTemps.Add(Instantiate(tile.gameObject, previewPosition.position + new Vector3(-1, -1 + offset, -1), Quaternion.Euler(new Vector3(0, 180, 0))));
                    spawnedTemps.Add(Instantiate(tile.gameObject, previewPosition.position + new Vector3(-3, -1 + offset, -1), Quaternion.Euler(new Vector3(0, 90, 0))));
                    spawnedTemps.Add(Instantiate(tile.gameObject, previewPosition.position + new Vector3(-1, -1 + offset, -3), Quaternion.Euler(new Vector3(0, 180, 0))));
                    spawnedTemps.Add(Instantiate(tile.gameObject, previewPosition.position + new Vector3(-3, -1 + offset, -3), Quaternion.Euler(new Vector3(0, 180, 0))));
                }
            }

            // Runs only when none of the typed lookups found anything.
            if(spawnedTemps.Count == 0) { //below is fallback code if the tileset is missing a lot of things, we take the first item and make a preview from it
                if(tileSet.tiles.Length > 0) {
                    // Uses the first variation of the first tile. Its own previewRotation is
                    // applied on top of the base 90° turn.
                    spawnedTemps.Add(Instantiate(tileSet.tiles[0].variations[0].gameObject, previewPosition.position + (Vector3.up * tileSet.tiles[0].variations[0].previewHeightModifier), Quaternion.Euler(new Vector3(0, 90, 0)) * Quaternion.Euler(tileSet.tiles[0].variations[0].previewRotation)));
                }else if(tileSet.entities.Length > 0) {
                    // An entity-only set is previewed through its first entity. InitEntity is
                    // called so it is photographed in its initialized form.
                    GameObject newEntity = Instantiate(tileSet.entities[0].gameObject, previewPosition.position, Quaternion.Euler(new Vector3(0, 180, 0)));
                    spawnedTemps.Add(newEntity);
                    Entity ent = newEntity.GetComponent<Entity>();
                    ent.InitEntity();
                }
            }

            // The orthographic size is 2 plus the set's zoom modifier, so a modifier of 0.5 frames
            // a 2.5 half-height. The snapshot is 380×340 at hour 11.5.
            Camera tileCamera = GameObject.Find("TileCamera").GetComponent<Camera>();
            tileCamera.orthographicSize = 2f + tileSet.previewZoomModifier;
            Texture2D thumbnail = TakeSnapshot(tileCamera, 380, 340, 11.5f);

            // DestroyImmediate removes the temporary pieces now rather than at the end of the
            // frame. Otherwise they could still be in the scene for another snapshot taken in the
            // same frame.
            foreach(GameObject obj in spawnedTemps) {
                DestroyImmediate(obj);
            }

            // Only a real thumbnail is cached. The black placeholder returned below never is, so a
            // later call retries.
            tileSetImages.Add(tileSet, thumbnail);
            return thumbnail;
        } else {
            return Texture2D.blackTexture;
        }
    }

    /// <summary>
    /// A null tile yields null, not the placeholder. The cache is keyed by tile alone, so a later
    /// call with a different modifiedRotation still gets the image made with the first rotation.
    /// </summary>
    public Texture2D GetTileImage(TileMetadata tile, Vector3 modifiedRotation) {
        if(tile == null) { return null; }
        if(tileImages.ContainsKey(tile)) {
            return tileImages[tile];
        }

        if(canMakeNewPreview) {
            canMakeNewPreview = false;

            Transform previewPosition = GameObject.Find("TilePicPos").transform;
            // The final rotation is the sum of the base 90° yaw, the caller's rotation and the
            // tile's own previewRotation, as Euler angles.
            GameObject newTile = Instantiate(tile.gameObject, previewPosition.position + (Vector3.up * tile.previewHeightModifier), Quaternion.Euler(new Vector3(0, 90, 0) + modifiedRotation + tile.previewRotation));
            // Floor and roof pieces get an extra -45° yaw about their own position, so they are
            // seen corner-on.
            if(newTile.layer == LayerMask.NameToLayer("Floor") || newTile.layer == LayerMask.NameToLayer("Roof")) { //floor and ceiling need some adjustment to fit in better
                newTile.transform.RotateAround(newTile.transform.position, Vector3.up, -45f);
            }

            Camera tileCamera = GameObject.Find("TileCamera").GetComponent<Camera>();
            tileCamera.orthographicSize = 2f + tile.previewZoomModifier;
            // Single tiles use a narrower 190×350 texture than tile sets, at the same hour of
            // 11.5.
            Texture2D thumbnail = TakeSnapshot(tileCamera, 190, 350, 11.5f);
            DestroyImmediate(newTile);

            tileImages.Add(tile, thumbnail);
            return thumbnail;
        } else {
            return Texture2D.blackTexture;
        }
    }


    /// <summary>
    /// The cache is keyed by entity only, so the size and zoom of the first successful call decide
    /// the image for all later calls. The try/finally removes the temporary copy even if InitEntity
    /// or the snapshot throws. In that case the exception propagates, nothing is cached and the
    /// flag stays cleared.
    /// </summary>
    public Texture2D GetEntityImage(Entity entity, int texWidth, int texHeight, float cameraZoom) {

        if(entityImages.ContainsKey(entity)) {
            return entityImages[entity];
        }

        if(canMakeNewPreview) {
            canMakeNewPreview = false;

            Transform previewPosition = GameObject.Find("TilePicPos").transform;
            GameObject newObj = Instantiate(entity.gameObject, previewPosition.position + (Vector3.up * entity.previewHeightModifier), Quaternion.Euler(new Vector3(0, 90, 0)));
            Entity ent = newObj.GetComponent<Entity>();

            try {
                ent.InitEntity();

                Camera tileCamera = GameObject.Find("TileCamera").GetComponent<Camera>();
                // The zoom here adds the entity's previewZoomModifier to the caller's cameraZoom.
                // For example, 1.5 plus 0.3 gives an orthographic size of 1.8.
                tileCamera.orthographicSize = cameraZoom + entity.previewZoomModifier;
                Texture2D thumbnail = TakeSnapshot(tileCamera, texWidth, texHeight, 11.5f);
                entityImages.Add(entity, thumbnail);
                return thumbnail;
            } finally {
                DestroyImmediate(newObj);
            }
        } else {
            return Texture2D.blackTexture;
        }
    }

    /// <summary>
    /// The cache is keyed by the character's guid. The camera zoom is used as given, with no
    /// per-entity modifier.
    /// </summary>
    public Texture2D GetUnitImage(CharacterData charData, int texWidth, int texHeight, float cameraZoom = 1.1f) {

        if(unitImages.ContainsKey(charData.guid)) {
            return unitImages[charData.guid];
        }

        if(canMakeNewPreview) {
            canMakeNewPreview = false;

            Transform previewPosition = GameObject.Find("TilePicPos").transform;
            GameObject prefab = Resources.Load<GameObject>("Entities/Actor_Entity");
            // The shared actor prefab is reused. Its inventory is filled from charData before
            // InitCharPreview so the preview shows the character's equipment in the standing
            // stance.
            GameObject newObj = Instantiate(prefab, previewPosition.position, Quaternion.Euler(new Vector3(0, 90, 0)));
            Texture2D thumbnail = null;

            try {
                UnitController unitController = newObj.GetComponent<UnitController>();
                charData.LoadInventory(unitController.inventory, false);
                unitController.InitCharPreview(charData, unitController.inventory, Stance.Stand);

                Camera tileCamera = GameObject.Find("TileCamera").GetComponent<Camera>();
                tileCamera.orthographicSize = cameraZoom;
                // Any exception from loading, initializing or snapshotting is swallowed and leaves
                // thumbnail null.
                thumbnail = TakeSnapshot(tileCamera, texWidth, texHeight, 11.5f);
            }catch(Exception e) {
                // ignored
            }finally {
                DestroyImmediate(newObj);

                // This runs in finally, so a failed preview is cached as null for that guid. Later
                // calls then return null straight from the cache instead of retrying.
                unitImages.Add(charData.guid, thumbnail);
            }

            return thumbnail;
        } else {
            return Texture2D.blackTexture;
        }
    }



    /// <summary>
    /// Lighting is fixed at the given hour for the capture and then put back. For example, a scene
    /// at hour 20 is set to 11.5, recalculated, captured in sRGB, then set back to 20 and
    /// recalculated again.
    /// </summary>
    Texture2D TakeSnapshot(Camera camera, int texWidth, int texHeight, float hourOfDay) {
        DayLightCycle daylight = UnityEngine.Object.FindObjectOfType<DayLightCycle>();
        float oldTimeOfDay = daylight.hourOfDay;
        daylight.hourOfDay = hourOfDay;
        daylight.Recalculate();
        Texture2D image = Utilities.TakeSnapshot(camera, texWidth, texHeight, RenderTextureReadWrite.sRGB);
        daylight.hourOfDay = oldTimeOfDay;
        daylight.Recalculate();
        return image;
    }

    /// <summary>
    /// Rebuilds mapWarnings from scratch on each call. The per-team counters below are arrays sized
    /// by editedMap.teams.Count and indexed by team number. They are filled first and checked after
    /// all spawns, units and wave systems are counted.
    /// </summary>
    void FindMapWarnings() {
        mapWarnings.Clear();

        // A preview image is required for every game style except campaign missions.
        if(editedMap.image == null && editedMap.recommendedSettings.gameStyle != GameStyleID.CampaignMission) { mapWarnings.Add(new MapWarning(MapWarningType.NoPreviewImage)); }
        // Non-free-for-all maps need at least two teams. Free-for-all maps should define none, so
        // even a single team there triggers FFATooManyTeams.
        if(editedMap.teams.Count < 2 && editedMap.recommendedSettings.freeForAllMode == false) { mapWarnings.Add(new MapWarning(MapWarningType.MissingTeams)); }
        if(editedMap.teams.Count > 0 && editedMap.recommendedSettings.freeForAllMode == true) { mapWarnings.Add(new MapWarning(MapWarningType.FFATooManyTeams)); }
        if(editedMap.description == null || editedMap.description.Length == 0) { mapWarnings.Add(new MapWarning(MapWarningType.MissingDescription)); }

        List<int> indexesOfAITeams = new List<int>();
        bool atLeastOnePlayerTeam = false;
        for(int i = 0; i < editedMap.teams.Count; i++) {
            // Checks each team in turn: required roles with none defined, and teams that have no
            // player slots and do not add AI when empty.
            if(editedMap.teams[i].roleRequired == true && editedMap.teams[i].roles.Count == 0) { mapWarnings.Add(new MapWarning(MapWarningType.MissingRequiredRoles).SetTextVariable("{TEAM}", editedMap.teams[i].teamName)); }
            if(editedMap.teams[i].playerLimit == 0 && editedMap.teams[i].addAIWhenEmpty == false) { mapWarnings.Add(new MapWarning(MapWarningType.MissingAIOnEmptyTeam).SetTextVariable("{TEAM}", editedMap.teams[i].teamName)); }
            if(editedMap.teams[i].addAIWhenEmpty) { indexesOfAITeams.Add(i); }
            if(editedMap.teams[i].playerLimit != 0) { atLeastOnePlayerTeam = true; }
        }
        // With zero teams the flag also stays false, so a non-FFA map with no teams gets this
        // warning as well.
        if(atLeastOnePlayerTeam == false && editedMap.recommendedSettings.freeForAllMode == false) { mapWarnings.Add(new MapWarning(MapWarningType.NoSlotForPlayers)); }


        // Spawn points are counted per team, with wave spawns kept apart from normal spawns. A
        // spawn with team -1 is flagged only outside free-for-all; in FFA it is simply not
        // counted.
        SpawnPoint[] spawnPoints = (SpawnPoint[])Transform.FindObjectsOfType(typeof(SpawnPoint));
        int[] teamSpawnPointCount = new int[editedMap.teams.Count];
        int[] waveSystemSpawnPointCount = new int[editedMap.teams.Count];
        for(int i = 0; i < spawnPoints.Length; i++) {
            if(spawnPoints[i].team == -1 && editedMap.recommendedSettings.freeForAllMode == false) {
                mapWarnings.Add(new MapWarning(MapWarningType.MissingTeamOnSpawn, spawnPoints[i].gameObject));
            } else {
                if(spawnPoints[i].team >= 0 && spawnPoints[i].type != SpawnPoint.SpawnType.Wave) {
                    teamSpawnPointCount[spawnPoints[i].team]++;
                } else if(spawnPoints[i].team >= 0 && spawnPoints[i].type == SpawnPoint.SpawnType.Wave) {
                    waveSystemSpawnPointCount[spawnPoints[i].team]++;
                }
            }

            UnityEngine.AI.NavMeshHit closestNavMeshHit;
            // A spawn point is off the navmesh when no navmesh point lies within 0.5 units of it.
            if(!UnityEngine.AI.NavMesh.SamplePosition(spawnPoints[i].transform.position, out closestNavMeshHit, 0.5f, UnityEngine.AI.NavMesh.AllAreas)) {
                mapWarnings.Add(new MapWarning(MapWarningType.SpawnOffNavMesh, spawnPoints[i].gameObject));
            }
        }
        for(int i = 0; i < editedMap.teams.Count; i++) {
            // Only non-wave spawns count here. Teams that add AI when empty are exempt, as are all
            // teams in FFA.
            if(teamSpawnPointCount[i] == 0 && editedMap.teams[i].addAIWhenEmpty == false && editedMap.recommendedSettings.freeForAllMode == false) {
                mapWarnings.Add(new MapWarning(MapWarningType.NoSpawnForTeam).SetTextVariable("{TEAM}", editedMap.teams[i].teamName));
            }
        }


        int[] waveSystemsForTeamCount = new int[editedMap.teams.Count];
        //WaveSystems:
        for(int i = 0; i < editedMap.wavesystems.Count; i++) {
            WaveSystem ws = editedMap.wavesystems[i];
            if(ws.waves.Count == 0) {
                mapWarnings.Add(new MapWarning(MapWarningType.EmptyWaveSystem).SetTextVariable("{WAVESYS}", ws.name));
            } else {
                for(int j = 0; j < ws.waves.Count; j++) {
                    if(ws.waves[j].entities.Count == 0) {
                        mapWarnings.Add(new MapWarning(MapWarningType.EmptyWave).SetTextVariable("{WAVESYS}", ws.name).SetTextVariable("{WAVE}", "" + (j + 1)));
                    }

                    // Caps the possible spawn rate per minute by the wave's total entity count.
                    // For example, burstCount 3 and spawnRate 2 give 90 per minute. A total of 40
                    // entities then gives min 40, with no warning, while 120 entities give min 90
                    // and the warning, since it is over 50.
                    float maxSpawnPerMinute = ws.waves[j].burstCount * (60f / ws.waves[j].spawnRate);
                    int sumOfEntities = 0;
                    for(int k = 0; k < ws.waves[j].entities.Count; k++) {
                        sumOfEntities += ws.waves[j].entities[k].count;
                    }
                    if(Mathf.Min(sumOfEntities, maxSpawnPerMinute) > 50f) {
                        mapWarnings.Add(new MapWarning(MapWarningType.TooHighWaveSpawnRate).SetTextVariable("{WAVESYS}", ws.name).SetTextVariable("{WAVE}", "" + (j + 1)));
                    }
                }
            }

            // Valid team indexes run from 0 to teams.Count - 1. Anything else gets a warning and
            // is not counted for any team.
            if(ws.team == -1 || ws.team > editedMap.teams.Count - 1) {
                mapWarnings.Add(new MapWarning(MapWarningType.MissingWaveSystemTeam).SetTextVariable("{WAVESYS}", ws.name));
            } else {
                // A wave system's team index is within the team list here.
                waveSystemsForTeamCount[ws.team]++;
                // A wave system needs at least one wave-type spawn point for its team. Normal
                // spawns do not satisfy it.
                if(waveSystemSpawnPointCount[ws.team] == 0) {
                    mapWarnings.Add(new MapWarning(MapWarningType.NoSpawnForWaveSystem).SetTextVariable("{WAVESYS}", ws.name));
                }
            }
        }


        // Flags each defined AI behavior that has no behaviors in it.
        for(int i = 0; i < editedMap.definedAIBehaviors.Count; i++) {
            if(editedMap.definedAIBehaviors[i].behaviors.Count == 0) {
                mapWarnings.Add(new MapWarning(MapWarningType.EmptyAIBehavior).SetTextVariable("{AI}", editedMap.definedAIBehaviors[i].name));
            }
        }


        // Units in the scene are counted per team for the AIHasNoUnits check below. Units outside
        // the valid team range are flagged instead.
        UnitController[] allUnits = (UnitController[])Transform.FindObjectsOfType(typeof(UnitController));
        int[] teamUnitCount = new int[editedMap.teams.Count];
        for(int i = 0; i < allUnits.Length; i++) {
            if(allUnits[i].team == -1 || allUnits[i].team > editedMap.teams.Count - 1) {
                mapWarnings.Add(new MapWarning(MapWarningType.MissingTeamOnUnit, allUnits[i].gameObject));
            } else {
                teamUnitCount[allUnits[i].team]++;
            }

            // A null behavior name means no link and is skipped. Any other name, including an
            // empty one, must resolve through GetAIBehaviorByName.
            if(allUnits[i].namedAIBehavior != null && editedMap.GetAIBehaviorByName(allUnits[i].namedAIBehavior) == null) {
                mapWarnings.Add(new MapWarning(MapWarningType.BrokenAILink, allUnits[i].gameObject));
            }

            UnityEngine.AI.NavMeshHit closestNavMeshHit;
            // Units use the same 0.5-unit navmesh search radius as spawn points.
            if(!UnityEngine.AI.NavMesh.SamplePosition(allUnits[i].transform.position, out closestNavMeshHit, 0.5f, UnityEngine.AI.NavMesh.AllAreas)) {
                mapWarnings.Add(new MapWarning(MapWarningType.UnitOffNavMesh, allUnits[i].gameObject));
            }
        }
        //warning to say team has no units at all (might be intentional if wave system included, however):
        for(int i = 0; i < editedMap.teams.Count; i++) {
            // Only AI-filled teams are checked. A team counts as having units if it has placed
            // units or at least one wave system.
            if(teamUnitCount[i] == 0 && waveSystemsForTeamCount[i] == 0 && editedMap.teams[i].addAIWhenEmpty) {
                mapWarnings.Add(new MapWarning(MapWarningType.AIHasNoUnits).SetTextVariable("{TEAM}", editedMap.teams[i].teamName));
            }
        }

        // The limit is strict: 50 decals pass and 51 warn.
        if(FindObjectsOfType<StaticDecal>().Length > 50) {
            mapWarnings.Add(new MapWarning(MapWarningType.TooManyDecals));
        }

        // Territory maps group each team's kill-switch levers and sort them by territoryIndex. A
        // jump of more than 1 between neighbors adds one MissingTerritory warning for that team,
        // because of the break. For example, indexes 1, 2, 4 warn, while 1, 2, 2, 3 do not.
        if(editedMap.recommendedSettings.gameStyle == GameStyleID.Territory) {
            List<List<Switch>> territoryLevers = new List<List<Switch>>();
            for(int i = 0; i < editedMap.teams.Count; i++) {
                territoryLevers.Add(new List<Switch>());
            }
            Switch[] allSwitches = (Switch[])Transform.FindObjectsOfType(typeof(Switch));
            foreach(Switch sw in allSwitches) {
                if(sw.territoryKillSwitch && sw.team != -1) {
                    territoryLevers[sw.team].Add(sw);
                }
            }
            //arrange by index, for sanity sake:
            for(int i = 0; i < territoryLevers.Count; i++) {
                territoryLevers[i] = territoryLevers[i].OrderBy(x => x.territoryIndex).ToList();
            }
            for(int i = 0; i < territoryLevers.Count; i++) {
                for(int j = 1; j < territoryLevers[i].Count; j++) {
                    if(territoryLevers[i][j].territoryIndex - territoryLevers[i][j - 1].territoryIndex > 1) {
                        mapWarnings.Add(new MapWarning(MapWarningType.MissingTerritory));
                        break;
                    }
                }
            }
        }

        // The first marker with a tag name claims it. Every later marker with the same name is
        // flagged with its own object.
        Marker[] allMarkers = (Marker[])Transform.FindObjectsOfType(typeof(Marker));
        HashSet<string> markerTagNames = new HashSet<string>();
        for(int i = 0; i < allMarkers.Length; i++) {
            if(markerTagNames.Contains(allMarkers[i].tagName)) {
                mapWarnings.Add(new MapWarning(MapWarningType.DuplicateMarkerTagname, allMarkers[i].gameObject).SetTextVariable("{TAGNAME}", allMarkers[i].tagName));
            } else {
                markerTagNames.Add(allMarkers[i].tagName);
            }
        }

        for(int i = 0; i < editedMap.objectives.Count; i++) {
            Objective obj = editedMap.objectives[i];
            // A visible objective marker needs at least one of a target tag, position or zone. All
            // three empty is flagged.
            if(obj.showObjectiveMarker && obj.targetEntityTagName.Length == 0 && obj.targetPosition.Length == 0 && obj.targetZone.Length == 0) {
                mapWarnings.Add(new MapWarning(MapWarningType.ObjectiveMarkerNoTarget).SetTextVariable("{OBJECTIVEID}", obj.objectiveID));
            }
        }

        // Campaign missions are checked against files on disk, all inside the campaign's folder
        // under MAPDATAFOLDER. Each location's missionName must exist there as a ".map" file, and
        // Preview.jpg and WorldMap.jpg must be present.
        if(editedMap.recommendedSettings.gameStyle == GameStyleID.CampaignMission) {
            if(editedMap.campaignData.locations.Count == 0) { mapWarnings.Add(new MapWarning(MapWarningType.CampaignNoLocations)); }

            for(int i = 0; i < editedMap.campaignData.locations.Count; i++) {
                if(System.IO.File.Exists(MapCache.MAPDATAFOLDER + editedMap.campaignData.campaignName + System.IO.Path.DirectorySeparatorChar + editedMap.campaignData.locations[i].missionName + ".map") == false) {
                    mapWarnings.Add(new MapWarning(MapWarningType.CampaignInvalidLocationMapName).SetTextVariable("{LOCATIONNAME}", editedMap.campaignData.locations[i].locationName));
                }
            }

            bool previewFileExists = System.IO.File.Exists(MapCache.MAPDATAFOLDER + editedMap.campaignData.campaignName + System.IO.Path.DirectorySeparatorChar + "Preview.jpg");
            if(previewFileExists == false) { mapWarnings.Add(new MapWarning(MapWarningType.CampaignAssetMissing).SetTextVariable("{ASSETNAME}", "Preview.jpg")); }

            bool worldMapFileExists = System.IO.File.Exists(MapCache.MAPDATAFOLDER + editedMap.campaignData.campaignName + System.IO.Path.DirectorySeparatorChar + "WorldMap.jpg");
            if(worldMapFileExists == false) { mapWarnings.Add(new MapWarning(MapWarningType.CampaignAssetMissing).SetTextVariable("{ASSETNAME}", "WorldMap.jpg")); }
        }

        // For campaign and solo missions, each dialogue response that opens a campaign sub-map or
        // location must name an existing ".map" file in the campaign folder. Each bad response
        // adds its own warning, without naming the target.
        if(editedMap.recommendedSettings.gameStyle == GameStyleID.CampaignMission || editedMap.recommendedSettings.gameStyle == GameStyleID.SoloMission) {
            //ensure names in topic responses are valid for campaign map names:
            for(int i = 0; i < editedMap.dialogues.Count; i++) {
                for(int j = 0; j < editedMap.dialogues[i].topics.Count; j++) {
                    DialogueTopic topic = editedMap.dialogues[i].topics[j];
                    for(int k = 0; k < topic.responses.Count; k++) {
                        if(topic.responses[k].responseType == ScriptResponseType.OpenCampaignSubMap || topic.responses[k].responseType == ScriptResponseType.OpenCampaignLocation) {
                            if(System.IO.File.Exists(MapCache.MAPDATAFOLDER + editedMap.campaignData.campaignName + System.IO.Path.DirectorySeparatorChar + topic.responses[k].responseTargetID + ".map") == false) {
                                mapWarnings.Add(new MapWarning(MapWarningType.ScriptMapLoadNameInvalid));
                            }
                        }
                    }
                }
            }

            //..and script events as well:
            ScriptEvent[] allScriptEvents = UnityEngine.Object.FindObjectsOfType<ScriptEvent>();
            // Scene script events get the same map-file check as dialogue responses.
            for(int i = 0; i < allScriptEvents.Length; i++) {
                for(int j = 0; j < allScriptEvents[i].responses.Count; j++) {
                    if(allScriptEvents[i].responses[j].responseType == ScriptResponseType.OpenCampaignSubMap || allScriptEvents[i].responses[j].responseType == ScriptResponseType.OpenCampaignLocation) {
                        if(System.IO.File.Exists(MapCache.MAPDATAFOLDER + editedMap.campaignData.campaignName + System.IO.Path.DirectorySeparatorChar + allScriptEvents[i].responses[j].responseTargetID + ".map") == false) {
                            mapWarnings.Add(new MapWarning(MapWarningType.ScriptMapLoadNameInvalid));
                        }
                    }
                }
            }

        }


        // Doors are compared by exact position through the HashSet's equality. The first door at a
        // position is accepted and each later door at that position is flagged.
        DoorEntity[] allDoors = (DoorEntity[])Transform.FindObjectsOfType(typeof(DoorEntity));
        HashSet<Vector3> doorPositions = new HashSet<Vector3>();
        foreach(DoorEntity door in allDoors) {
            if(doorPositions.Contains(door.transform.position) == false) {
                doorPositions.Add(door.transform.position);
            } else {
                mapWarnings.Add(new MapWarning(MapWarningType.DoubleDoors, door.gameObject));
            }
        }
    }

    /// <summary>
    /// Keeps only the dominant axis when one clearly leads. An axis under 80% of the other is
    /// zeroed: (1.0, 0.7) becomes (1.0, 0), while (1.0, 0.9) is left alone. If axis1 is zeroed
    /// first, the second test compares against 0 and keeps axis2.
    /// </summary>
    public static void FilterInput(ref float axis1, ref float axis2) {
        if(Mathf.Abs(axis1) < Mathf.Abs(axis2) * 0.8f) { axis1 = 0; }
        if(Mathf.Abs(axis2) < Mathf.Abs(axis1) * 0.8f) { axis2 = 0; }
    }

    /// <summary>
    /// Clears only the single-tile cache. Cached tile set, entity and unit images stay.
    /// </summary>
    public void ClearTileImageCache() {
        tileImages.Clear();
    }

}


#pragma warning restore
