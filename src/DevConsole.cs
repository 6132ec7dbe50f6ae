/*
 * Developer overlay for a networked Unity game, drawn with immediate-mode OnGUI and toggled with
 * F3. Start reads the Steam beta branch once. That name, the editor or a play-test flag decides
 * whether the control panel appears. Update samples Photon traffic counters once per unscaled
 * second and resets them, so OnGUI can show per-second message counts and running averages. The
 * panel edits shared game state directly: day cycle, weather, static cheat flags, time scale, unit
 * positions, tutorial and rank. The debugWaves, debugLOS and debugAI flags draw their own overlays
 * whether or not the panel is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Steamworks;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// HUDFPS must sit on this object, yet Start finds one with FindObjectOfType, which searches the
/// whole scene.
/// </summary>
[RequireComponent(typeof (HUDFPS))]
public class DevConsole : MonoBehaviour
{
    /// <summary>
    /// Flipped by F3 in OnGUI. It hides only the top-right labels and panel, not the three overlays
    /// driven by the flags below.
    /// </summary>
    public bool debugUI;
    public bool debugLOS;
    public bool debugAI;
    public bool debugWaves;

    /// <summary>
    /// Cached in Start. tutorial stays null in scenes without one, and then the skip buttons are
    /// not drawn.
    /// </summary>
    private HUDFPS hudfps;
    private DayLightCycle daylight;
    private Tutorial tutorial;

    public GUISkin skin;
    /// <summary>
    /// Records whether navMeshObject should exist. OnGUI builds or destroys the object only when
    /// the toggle changes.
    /// </summary>
    private bool showNavmesh = false;
    private GameObject navMeshObject;
    public Material navMeshMaterial;

    /// <summary>
    /// Set in Start. Outside the editor, only "bleeding" unlocks the debug panel.
    /// </summary>
    private string branchName = string.Empty;

    /// <summary>
    /// Running totals that are never reset. avgMsgSum divided by avgMsgCount gives the mean
    /// messages per one-second sample, maxMsgCount is the highest sample and msgPeakCount counts
    /// samples above 500.
    /// </summary>
    public int avgMsgSum;
    public int avgMsgCount;
    public int maxMsgCount;
    public int msgPeakCount;
    /// <summary>
    /// Last sampled traffic counters. It is null until the first sample, and OnGUI checks for that
    /// before printing network stats.
    /// </summary>
    ExitGames.Client.Photon.TrafficStatsGameLevel stats;

    private void Start()
    {
        hudfps = FindObjectOfType<HUDFPS>();
        daylight = FindObjectOfType<DayLightCycle>();
        tutorial = FindObjectOfType<Tutorial>();
        branchName = string.Empty;
        // Returns false when no beta branch is active, so the default build reads as "stable". 256
        // is the buffer size for the name.
        if (!SteamApps.GetCurrentBetaName(out branchName, 256))
        {
            branchName = "stable";
        }

        // Editor runs always count as the bleeding branch, overriding whatever Steam reported.
        if (Application.isEditor)
        {
            branchName = "bleeding";
        }
        Debug.Log("branch: " + branchName);
    }

    private void Update()
    {
        // Looked up again each frame because the day cycle may not exist when Start runs. While it
        // is null, the panel skips its time and weather rows.
        if (daylight == null)
        {
            daylight = FindObjectOfType<DayLightCycle>();
        }
        // Throttled to once per unscaled second, so slow motion does not stretch the sampling
        // window.
        if (PhotonNetwork.connected && !PhotonNetwork.offlineMode && Utilities.EveryUnscaledXSeconds("NetStats", 1.0f)) {
            stats = PhotonNetwork.networkingPeer.TrafficStatsGameLevel;
            avgMsgSum = avgMsgSum + stats.TotalMessageCount;
            avgMsgCount++;
            if (stats.TotalMessageCount > maxMsgCount){
                maxMsgCount = stats.TotalMessageCount;
            }
            // A sample above 500 counts as a peak. For example, samples of 620, 480 and 510 give
            // msgPeakCount 2 and maxMsgCount 620.
            if (stats.TotalMessageCount > 500)
            {
                msgPeakCount++;
            }
            // Clearing the counters after each read makes the next TotalMessageCount cover only
            // the following second, which is why OnGUI labels it msg/s.
            PhotonNetwork.networkingPeer.TrafficStatsReset();
            PhotonNetwork.networkingPeer.TrafficStatsEnabled = true;
        }
    }

    private string NetStatus() {
        // Checked before connected so that a connection still in progress reports as Connecting.
        if (PhotonNetwork.connecting) {
            return "Connecting";
        } else if (PhotonNetwork.connected) {
            return "Connected";
        } else {
            return "Disconnected";
        }
    }

    public void OnGUI()
    {
        // Requiring KeyDown makes one press toggle once. OnGUI receives several events per frame,
        // and the key code is also set on KeyUp.
        if (Event.current.keyCode == KeyCode.F3 && Event.current.type == EventType.KeyDown)
        {
            debugUI = !debugUI;
        }

        if (debugUI)
        {
            // The frame rate is truncated toward zero, so 59.9 shows as 59.
            GUI.Label(new Rect(Screen.width - 50, 0, 50, 20), "Fps:" + (int)(hudfps.fps));
            GUI.Label(new Rect(Screen.width - 150, 0, 150, 20), "Ping: " + PhotonNetwork.GetPing() + " ms");

            // Everything in this block appears only in the editor, during an editor play test, or
            // on the bleeding branch.
            if (Application.isEditor || GameManager.editorPlayTest || "bleeding".Equals(branchName, StringComparison.Ordinal))
            {
                if (stats != null) {
                    // stats is assigned in the same Update block that increments avgMsgCount, so
                    // this average never divides by zero. It uses integer division: 1250 messages
                    // over 3 samples shows 416.
                    GUI.Label(new Rect(Screen.width - 600, 0, 500, 20), "Net: " + NetStatus() + " " + stats.TotalMessageCount + " msg/s, avg "+ avgMsgSum/avgMsgCount + " msg/s, peaks:" + msgPeakCount + ", max:" + maxMsgCount + " msg/s");
                }
                if (IsoCameraMovement.GetInstance() != null && RoofPoppingManager.GetInstance() != null) {
                    GUI.Label(new Rect(Screen.width - 350, 20, 400, 20), "OnGUI: " + GUIManager.GetInstance().IsMouseOverGUI() + " Cam Y pos: " + IsoCameraMovement.GetInstance().transform.position.y + " roof pop Y:" + RoofPoppingManager.GetInstance().roofPoppingY);
                }

                // Fixed 300-pixel column on the right, below the two status rows.
                GUILayout.BeginArea(new Rect(Screen.width - 300, 40, 300, 800));
                GUILayout.BeginVertical();

                if (daylight != null)
                {
                GUILayout.BeginHorizontal();
                GUILayout.Label("Time of day:");
                GUILayout.FlexibleSpace();
                // The slider value is written back on every OnGUI call, so the day cycle sees the
                // edited hour at once. The range is 0 to 24.
                daylight.hourOfDay = GUILayout.HorizontalSlider(daylight.hourOfDay, 0f, 24f, GUILayout.Width(150));
                // The "#.#" format drops leading and trailing zeros, so 13.46 shows "13.5" and 0.5
                // shows ".5".
                GUILayout.Label("" + daylight.hourOfDay.ToString("#.#"), GUILayout.Width(50));
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();
                GUILayout.Label("Time speed:");
                GUILayout.FlexibleSpace();
                daylight.timeMultiplier = GUILayout.HorizontalSlider(daylight.timeMultiplier, 0f, 5000f, GUILayout.Width(150));
                GUILayout.Label("" + daylight.timeMultiplier.ToString("0"), GUILayout.Width(50));
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();
                GUILayout.Label("Weather:");
                // Steps back through WeatherEffects, wrapping from index 0 to the last value. The
                // int casts assume the enum values run contiguously from 0 to Length - 1.
                if (GUILayout.Button("<"))
                {
                    // The currently active effect is stopped first, so that only the newly
                    // selected effect is started afterwards.
                    daylight.StopWeatherEffect(daylight.activeWeatherType);
                    int type = (int) daylight.selectedWeatherSetting;
                    type--;
                    if (type < 0)
                    {
                        type = Utilities.GetEnumValues<WeatherEffects>().Length - 1;
                    }
                    daylight.selectedWeatherSetting = (WeatherEffects) type;
                    daylight.PlayWeatherEffect(daylight.selectedWeatherSetting);
                }
                GUILayout.Label("" + daylight.selectedWeatherSetting);
                if (GUILayout.Button(">"))
                {
                    daylight.StopWeatherEffect(daylight.activeWeatherType);
                    int type = (int) daylight.selectedWeatherSetting;
                    type++;
                    // Stepping past the last value wraps back to 0.
                    if (type >= Utilities.GetEnumValues<WeatherEffects>().Length)
                    {
                        type = 0;
                    }
                    daylight.selectedWeatherSetting = (WeatherEffects) type;
                    daylight.PlayWeatherEffect(daylight.selectedWeatherSetting);
                }
                GUILayout.EndHorizontal();
                }

                // These toggles write static GameMechanics fields, so the change applies to all
                // code reading them, not just this console.
                GameMechanics.overKillMode = GUILayout.Toggle(GameMechanics.overKillMode, "Overkill mode");
                GameMechanics.godMode = GUILayout.Toggle(GameMechanics.godMode, "GodMode");
                debugLOS = GUILayout.Toggle(debugLOS, "Debug LOS");
                debugAI = GUILayout.Toggle(debugAI, "Debug AI");
                debugWaves = GUILayout.Toggle(debugWaves, "Debug Waves");

                // GUILayout.Toggle returns the new state. Acting only when it differs stops the
                // navmesh mesh from being rebuilt on every GUI event.
                bool show = GUILayout.Toggle(showNavmesh, "Show Navmesh");

                if (show != showNavmesh)
                {
                    showNavmesh = show;

                    if (show)
                    {
                        BuildNavMeshIndicator();
                    } else
                    {
                        Destroy(navMeshObject);
                    }
                }

                // Slow motion is read from the time scale. Any value below 1, even one set
                // elsewhere such as 0.5, shows as checked. Unchecking restores 1, and checking
                // sets 0.05.
                bool slowmontion = (Time.timeScale < 1f);
                bool newValue = GUILayout.Toggle(slowmontion, "Slowmotion");
                if (slowmontion != newValue)
                {
                    Time.timeScale = newValue ? 0.05f : 1f;
                }

                GUILayout.Space(20);
                // Each selected unit moves to the camera position raised by the input handler's
                // roofPopOffset and keeps its rotation. A unit in a vehicle moves the vehicle
                // instead.
                if (GUILayout.Button("Teleport selected units here"))
                {
                    foreach (UnitController unit in GUIManager.GetInstance().GetInputHandler().GetSelectedUnits())
                    {
                        if (unit.currentVehicle == null)
                        {
                            unit.Teleport(IsoCameraMovement.GetInstance().transform.position + Vector3.up * GUIManager.GetInstance().GetInputHandler().roofPopOffset, unit.transform.rotation);
                        } else {
                            unit.currentVehicle.Teleport(IsoCameraMovement.GetInstance().transform.position + Vector3.up * GUIManager.GetInstance().GetInputHandler().roofPopOffset, unit.transform.rotation);
                        }
                    }
                }

                GUILayout.Space(20);
                if (tutorial != null)
                {
                    if (GUILayout.Button("Skip tutorial to garage"))
                    {
                        tutorial.SkipToGarage();
                    }

                    if (GUILayout.Button("Skip tutorial to outpost"))
                    {
                        tutorial.SkipToOutpost();
                    }
                }

                GUILayout.Space(20);
                // Each rank button stores one less than its label, matching the LEVEL comments in
                // the SetRank methods.
                if (GUILayout.Button("Set rank 1"))
                {
                    SetRank1();
                }
                if (GUILayout.Button("Set rank 5"))
                {
                    SetRank5();
                }
                if (GUILayout.Button("Set rank 10"))
                {
                    SetRank10();
                }
                if (GUILayout.Button("Set rank 15"))
                {
                    SetRank15();
                }
                if (GUILayout.Button("Set rank 20"))
                {
                    SetRank20();
                }

                GUILayout.EndVertical();
                GUILayout.EndArea();
            }
        }

        // The wave overlay sits on the left and draws whenever debugWaves is set, even when the
        // panel is hidden.
        if (debugWaves)
        {
            GUILayout.BeginArea(new Rect(0, 40, 300, 800));
            GUILayout.BeginVertical();
            for (int i = 0; i < GameManager.GetInstance().currentMapData.wavesystems.Count; i++)
            {
                WaveSystem wavesystem = GameManager.GetInstance().currentMapData.wavesystems[i];
                GUILayout.Label("Wave system: " + wavesystem.name);
                GUILayout.Label("Active: " + wavesystem.active);
                GUILayout.Label("Auto start: " + wavesystem.autoStart);
                GUILayout.Label("Current wave index: " + wavesystem.currentWave);
                // Guards the index. Once currentWave reaches waves.Count, only the system-level
                // labels are shown.
                if (wavesystem.waves.Count > wavesystem.currentWave)
                {
                    Wave wave = wavesystem.waves[wavesystem.currentWave];
                    GUILayout.Label("Current wave timer: " + wave.timer);
                    GUILayout.Label("Current wave started spawning: " + wave.startedSpawning);
                    GUILayout.Label("Current wave wait for all dead: " + wave.waitForAllSpawnedUnitsToDie);
                    for (int j = 0; j < wave.entities.Count; j++)
                    {
                        WaveEntityRef entity = wave.entities[j];
                        // Entity IDs are resolved through the current map's character definitions
                        // to show a name beside the remaining count.
                        GUILayout.Label("wave entity: " + GameManager.GetInstance().currentMapData.GetCharacterDefinition(entity.entityID).name + " : " + entity.remaining);
                    }
                }
            }
            GUILayout.EndVertical();
            GUILayout.EndArea();
        }

        // Writes "HOT" over each entity that can see or hear and that is moving now or was moving
        // in its reveal record.
        if (debugLOS)
        {
            for (int i = 0; i < LOSManager.GetInstance().allEntities.Count; i++)
            {
                VisibleEntity e = LOSManager.GetInstance().allEntities[i] as VisibleEntity;
                if (!e.CanSee() && !e.CanHear())
                {
                    continue;
                }
                RevalInfo revalInfo = LOSManager.GetInstance().GetRevalInfo(e.photonView.viewID);
                if ((revalInfo.wasMoving || revalInfo.entity.IsMoving()))
                {
                    Vector3 screenPos = Camera.main.WorldToScreenPoint(e.transform.position);
                    // WorldToScreenPoint measures y from the bottom and GUI measures it from the
                    // top, hence Screen.height - screenPos.y. The 50-wide rect is shifted 25 left
                    // to centre on the entity.
                    AbstractGUIScreen.DrawTextWithOutline(new Rect(screenPos.x - 25, Screen.height - screenPos.y, 50, 30), "HOT", skin.label, Color.black, 1);
                }
            }
        }

        if (debugAI)
        {
            for (int i = 0; i < LOSManager.GetInstance().allEntities.Count; i++)
            {
                VisibleEntity e = LOSManager.GetInstance().allEntities[i] as VisibleEntity;
                // Entities that are not VisibleEntity, or that lack an AIBehavior, are skipped.
                if (e == null)
                {
                    continue;
                }
                AIBehavior ai = e.gameObject.GetCachedComponent<AIBehavior>();
                UnitController unit = e.gameObject.GetCachedComponent<UnitController>();
                if (ai == null)
                {
                    continue;
                }
                Vector3 screenPos = Camera.main.WorldToScreenPoint(e.transform.position);
                string text = string.Empty;
                // Shows "Getting healed" in place of the behaviour while healing, followed by the
                // active action on a second line.
                text += ai.beingHealed ? "Getting healed": ai.currentBehavior.ToString();

                // Only the first set flag of activeActionMask is named, even when several actions
                // are active.
                Action activeAction = (Action) Utilities.GetFirstEnumValueFromMask<Action>(unit.activeActionMask);
                text += "\n" + activeAction;
                AbstractGUIScreen.DrawTextWithOutline(new Rect(screenPos.x - 25, Screen.height - screenPos.y, 50, 30), text, skin.label, Color.black, 1);
            }
        }
    }

    /// <summary>
    /// Copies the current navigation mesh triangulation into a new renderable mesh, replacing any
    /// earlier indicator object.
    /// </summary>
    private void BuildNavMeshIndicator()
    {
        List<Vector3> verts = new List<Vector3>();
        List<int> indices = new List<int>();

        NavMeshTriangulation navMeshData = NavMesh.CalculateTriangulation();
        verts.AddRange(navMeshData.vertices);
        indices.AddRange(navMeshData.indices);

        if (navMeshObject != null)
        {
            Destroy(navMeshObject);
        }
        navMeshObject = new GameObject("NavMeshIndicator");
        // Lifted 0.2 units so the overlay lies above the walkable surface rather than exactly on
        // it.
        navMeshObject.transform.position += Vector3.up * 0.2f;
        MeshFilter navMeshFilter = navMeshObject.AddComponent<MeshFilter>();
        MeshRenderer navMeshRenderer = navMeshObject.AddComponent<MeshRenderer>();

        Mesh navMesh = new Mesh();
        navMesh.vertices = verts.ToArray();
        // Vertices are assigned before triangles because Unity rejects triangle indices that point
        // past the current vertex array.
        navMesh.triangles = indices.ToArray();
        navMeshFilter.mesh = navMesh;

        // Shadow casting is off, so the overlay casts no shadows onto the scene beneath it.
        navMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        navMeshRenderer.sharedMaterial = navMeshMaterial;
    }

    /// <summary>
    /// Writes the rank to Steam stats and to the Photon player custom property "Rank", which other
    /// clients in the room receive. Progression is reset to 0.
    /// </summary>
    private static void SetRank1()
    {
        // LEVEL 0 RANK
        SteamAchievements.GetInstance().SetSteamStatValue(SteamStatID.Rank, 0);
        SteamAchievements.GetInstance().SetSteamStatValue(SteamStatID.Progression, 0);
        ExitGames.Client.Photon.Hashtable playerProperties = new ExitGames.Client.Photon.Hashtable();
        playerProperties.Add("Rank", 0);
        PhotonNetwork.player.SetCustomProperties(playerProperties);
    }

    /// <summary>
    /// Same three steps as SetRank1, with rank value 4.
    /// </summary>
    private static void SetRank5()
    {
        // LEVEL 4 RANK
        SteamAchievements.GetInstance().SetSteamStatValue(SteamStatID.Rank, 4);
        SteamAchievements.GetInstance().SetSteamStatValue(SteamStatID.Progression, 0);
        ExitGames.Client.Photon.Hashtable playerProperties = new ExitGames.Client.Photon.Hashtable();
        playerProperties.Add("Rank", 4);
        PhotonNetwork.player.SetCustomProperties(playerProperties);
    }

    /// <summary>
    /// Same three steps as SetRank1, with rank value 9.
    /// </summary>
    private static void SetRank10()
    {
        // LEVEL 9 RANK
        SteamAchievements.GetInstance().SetSteamStatValue(SteamStatID.Rank, 9);
        SteamAchievements.GetInstance().SetSteamStatValue(SteamStatID.Progression, 0);
        ExitGames.Client.Photon.Hashtable playerProperties = new ExitGames.Client.Photon.Hashtable();
        playerProperties.Add("Rank", 9);
        PhotonNetwork.player.SetCustomProperties(playerProperties);
    }

    /// <summary>
    /// Same three steps as SetRank1, with rank value 14.
    /// </summary>
    private static void SetRank15()
    {
        // LEVEL 14 RANK
        SteamAchievements.GetInstance().SetSteamStatValue(SteamStatID.Rank, 14);
        SteamAchievements.GetInstance().SetSteamStatValue(SteamStatID.Progression, 0);
        ExitGames.Client.Photon.Hashtable playerProperties = new ExitGames.Client.Photon.Hashtable();
        playerProperties.Add("Rank", 14);
        PhotonNetwork.player.SetCustomProperties(playerProperties);
    }

    /// <summary>
    /// Same three steps as SetRank1, with rank value 19.
    /// </summary>
    private static void SetRank20()
    {
        // LEVEL 19 RANK
        SteamAchievements.GetInstance().SetSteamStatValue(SteamStatID.Rank, 19);
        SteamAchievements.GetInstance().SetSteamStatValue(SteamStatID.Progression, 0);
        ExitGames.Client.Photon.Hashtable playerProperties = new ExitGames.Client.Photon.Hashtable();
        playerProperties.Add("Rank", 19);
        PhotonNetwork.player.SetCustomProperties(playerProperties);
    }
}
