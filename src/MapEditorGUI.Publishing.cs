using ICSharpCode.SharpZipLib.Zip;
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Dialogue;


public partial class MapEditorGUI : AbstractGUIScreen
{
    // Copy the precached splatmap before a paintoperation, for undo operations
    private void CopySplatBuffer()
    {
        // BlockCopy counts bytes, so the length in floats is multiplied by sizeof(float).
        // cachedSplatMap must hold at least as many floats as preStrokeSplatMap.
        Buffer.BlockCopy(cachedSplatMap, 0, preStrokeSplatMap, 0, preStrokeSplatMap.Length * sizeof(float));
    }



    // Save the editedmap to file, upload it to steam, and wait for result. Open steamoverlay to the map afterwards
    IEnumerator UploadMapToSteam()
    {
        // Save map on disk
        guiManager.SetCurrentScreen(GUIManager.GUIScreen.loadScreen);
        LoadingScreenUI.message = "Saving map...";
        LoadingScreenUI.progress = 0;
        yield return StartCoroutine(guiManager.mapCache.SaveMapAsynch(editedMap));

        // The screen is set again after saving, because the save coroutine may have changed it.
        guiManager.SetCurrentScreen(GUIManager.GUIScreen.loadScreen);
        LoadingScreenUI.message = "Uploading to steam";
        LoadingScreenUI.progress = 0;
        // Yielding for one frame draws the upload message before the Steam calls start.
        yield return null;

        // Upload map
        SteamUGC_Worker worker = new SteamUGC_Worker(editedMap);



        // A map with no workshop id gets a new item created. Otherwise the existing item is
        // updated, so an id kept after a failed create leads to an update instead.
        if (editedMap.publishedFileID == PublishedFileId_t.Invalid.m_PublishedFileId)
        {
            worker.CreateNewItem();
        }
        else
        {
            worker.UploadItem();
        }

        // Wait for result
        string[] uploadStatus = { "", "Preparing config...", "Preparing content...", "Uploading map file...", "Uploading preview image...", "Finalizing..." };
        while (!worker.done)
        {
            // The worker is polled once per frame until done. Progress is passed straight to the
            // loading screen, so it is expected to be in the same range the screen uses elsewhere,
            // 0 to 100.
            worker.GetUploadProgress(out int progress, out EItemUpdateStatus status);

            LoadingScreenUI.progress = progress;
            // The status value is used directly as an index into uploadStatus, so this table must
            // follow the order of EItemUpdateStatus. Index 0 is the "invalid" state, which shows
            // an empty message.
            LoadingScreenUI.message = uploadStatus[(int)status];

            yield return null;
        }

        // Return to the map editor
        guiManager.SetCurrentScreen(GUIManager.GUIScreen.mapEditor);

        // If an error occured, report it
        if (worker.error != null)
        {
            OpenMessageDialog(ME_UGC_ERROR, "Failed to upload to Steam Workshop!\n Please make sure steam is online and try again!");
        }
        else
        {
            // If the user needs to accept an agreement popup forther instructions
            if (worker.userNeedsToAcceptWorkshopLegalAgreement)
            {
                // worker.error is always null in this branch, so the appended value adds nothing
                // to the text.
                OpenMessageDialog(POPUP, "You need to accept the \nsteam workshop license agreement!\nPress OK to open via steam browser" + worker.error, DialogType.OkMessage, (bool res) =>
                {
                    // Workaround to open steam page.
                    string command = "steam://url/CommunityFilePage/" + editedMap.publishedFileID;

                    if (SteamUtils.IsOverlayEnabled())
                    {
                        SteamFriends.ActivateGameOverlayToWebPage(command);
                    }
                    else
                    {
                        Application.OpenURL(command);
                        OpenMessageDialog(POPUP, "Steam overlay not available, opening the page in the steam app! Please switch to the steam app by pressing alt+tab", DialogType.OkMessage);
                    }

                });
            }
            else
            {
                OpenMessageDialog(POPUP, "Successfully uploaded\nto Steam Workshop!\nIt will take a while (5-30m) for steam to process the update, please be patient!", DialogType.OkMessage, (bool res) =>
                {
                    // Workaround to open steam page.
                    string command = "steam://url/CommunityFilePage/" + editedMap.publishedFileID;

                    if (SteamUtils.IsOverlayEnabled())
                    {
                        SteamFriends.ActivateGameOverlayToWebPage(command);
                    }
                    else
                    {
                        Application.OpenURL(command);
                        OpenMessageDialog(POPUP, "Steam overlay not available, opening the page in the steam app! Please switch to the steam app by pressing alt+tab", DialogType.OkMessage);
                    }

                });
            }
        }

        // This runs after every outcome, including errors, so the editor's workshop info is
        // refreshed.
        RequestUGCInfo();
    }

    /// <summary>
    /// Looks for an objective with the given objective ID. 
    /// </summary>
    /// <returns>Objective if found. Null otherwise</returns>
    public Objective FindObjectiveByID(string objectiveID)
    {
        // Look for normal objective
        for (int i = 0; i < editedMap.objectives.Count; i++)
        {
            // Map objectives are searched before global ones, so a map objective hides a global
            // objective that has the same id.
            if (editedMap.objectives[i].objectiveID == objectiveID)
            {
                return editedMap.objectives[i];
            }
        }

        // Look for global objectives
        if (editedMap.campaignData != null)
        {
            for (int i = 0; i < editedMap.campaignData.globalObjectives.Count; i++)
            {
                if (editedMap.campaignData.globalObjectives[i].objectiveID == objectiveID)
                {
                    return editedMap.campaignData.globalObjectives[i];
                }
            }
        }

        return null;
    }

    public WaveSystem FindWaveSystemByID(string name)
    {
        for (int i = 0; i < editedMap.wavesystems.Count; i++)
        {
            WaveSystem system = editedMap.wavesystems[i];
            // Equals is called on the stored name, so an entry with a null name throws. A null
            // argument just returns no match.
            if (system.name.Equals(name))
            {
                return system;
            }
        }

        return null;
    }

    public Dialogue FindDialogueByID(string name)
    {
        for (int i = 0; i < editedMap.dialogues.Count; i++)
        {
            Dialogue dialogue = editedMap.dialogues[i];
            if (dialogue.dialogueID.Equals(name))
            {
                return dialogue;
            }
        }

        return null;
    }

    public RadioTransmission FindRadioTransmissionByID(string name)
    {
        for (int i = 0; i < editedMap.transmissions.Count; i++)
        {
            RadioTransmission transmission = editedMap.transmissions[i];
            if (transmission.transmissionID.Equals(name))
            {
                return transmission;
            }
        }

        return null;
    }

    /// <summary>
    /// Cast a ray to the ground from the given starting point. (Starting height is 1m above src)
    /// Returns the position of the hit place
    /// </summary>
    public void RayCastGround(Vector3 src, out Vector3 pos, out Vector3 normal, bool ignoreWallTopHits = false)
    {
        // Start the ray 1m above the given point
        src += Vector3.up;

        // Ray from position downwards
        Ray distRay = new Ray(src, -Vector3.up);

        // NOTE: Has to use the slower raycast function, because raycast all does not ignore zero thickness items
        // But since we already use the groundlayer/terrainlayer mask, this should be fast enough!
        int hits = Physics.RaycastNonAlloc(distRay, Utilities.rayCastHitBuffer, 6, (1 << LayerMask.NameToLayer("EnvironmentOpaque")) | (1 << LayerMask.NameToLayer("EnvironmentTransparent")) | (1 << LayerMask.NameToLayer("Terrain")), QueryTriggerInteraction.Ignore);

        // Find the closest hit.
        RaycastHit hit;
        float closestDistance = float.MaxValue;
        // If every hit is skipped or nothing is hit, pos stays INVALID_POSITON and normal stays
        // up, so callers must check pos.
        pos = Utilities.INVALID_POSITON;
        normal = Vector3.up;
        for (int i = 0; i < hits; i++)
        {
            // Ignore hits on the transparent terrain
            if (Utilities.rayCastHitBuffer[i].collider is TerrainCollider && TerrainSurface.GetInstance() != null)
            {
                // Terrain hits are dropped where the terrain surface is transparent, so the ray
                // reaches geometry below, such as a cave floor.
                if(TerrainSurface.GetInstance().IsTransparentAt(Utilities.rayCastHitBuffer[i].point))
                {
                    continue;
                }
            }

            // Ignore if ignoreWallTopHits and this is a positive normal hit on an object labeled as a wall
            if(ignoreWallTopHits && InputHandler.IsWallTopHit(OcclusionData.GetRoot(Utilities.rayCastHitBuffer[i].collider.gameObject),Utilities.rayCastHitBuffer[i]))
            {
                continue;
            }

            // Squared distance is enough to compare hits and avoids a square root. The buffer
            // returned by RaycastNonAlloc is not sorted, so every hit is checked.
            float distance = Vector3.SqrMagnitude(src - Utilities.rayCastHitBuffer[i].point);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                hit = Utilities.rayCastHitBuffer[i];           
                pos = hit.point;
                normal = hit.normal;
            }
        }
    }

    /// <summary>
    /// Load all maps from the campaign of the currently edited campaign mission, extract the texts, and write them into a file called XXXXX_EN.txt
    /// </summary>
    public IEnumerator ExportCampaignTexts()
    {
        guiManager.SetCurrentScreen(GUIManager.GUIScreen.loadScreen);
        LoadingScreenUI.progress = 0;
        LoadingScreenUI.message = "";

        // Collect all maps of this campaign
        List<MapData> campaignMaps = new List<MapData>();
        MapData[] allCampaignMaps = guiManager.mapCache.GetAvailableCampaignMaps();
        for (int i = 0; i < allCampaignMaps.Length; i++)
        {
            // Campaigns are matched by name only. The edited map must have campaignData, and so
            // must every available campaign map, or this line throws.
            if (allCampaignMaps[i].campaignData.campaignName == editedMap.campaignData.campaignName)
            {
                campaignMaps.Add(allCampaignMaps[i]);
            }
        }

        Dictionary<string, string> campaignTexts = new Dictionary<string, string>();

        // Add global objective descriptions
        for (int i = 0; i < editedMap.campaignData.globalObjectives.Count; i++)
        {
            if (!editedMap.campaignData.globalObjectives[i].hiddenObjective)
            {
                // Hidden objectives are skipped, so they get no key. Marker text is exported only
                // when the marker is shown, and a null marker text is written as an empty string.
                campaignTexts.Add("GlobalObjectives." + editedMap.campaignData.globalObjectives[i].objectiveID + ".Description", editedMap.campaignData.globalObjectives[i].objectiveDescription);

                if (editedMap.campaignData.globalObjectives[i].showObjectiveMarker)
                {
                    campaignTexts.Add("GlobalObjectives." + editedMap.campaignData.globalObjectives[i].objectiveID + ".MarkerText", editedMap.campaignData.globalObjectives[i].markerText ?? "");
                }
            }
        }

        // Add locations
        for (int i = 0; i < editedMap.campaignData.locations.Count; i++)
        {
            campaignTexts.Add("Locations." + editedMap.campaignData.locations[i].missionName, editedMap.campaignData.locations[i].locationName);
        }

        // For each map in the campaign, add all the usable texts
        for (int i = 0; i < campaignMaps.Count; i++)
        {
            // Each map is read again through the cache with its own location and id, rather than
            // using the entry from the available list, so its dialogues, transmissions and
            // objectives are filled in.
            MapData data = guiManager.mapCache.ReadMapData(campaignMaps[i].mapDataLocation, campaignMaps[i].publishedFileID, campaignMaps[i].name, campaignMaps[i].campaignData.campaignName);

            // Add Dialogue texts
            foreach (Dialogue dialogue in data.dialogues)
            {
                for (int j = 0; j < dialogue.topics.Count; j++)
                {
                    DialogueTopic topic = dialogue.topics[j];
                    for (int k = 0; k < topic.takes.Count; k++)
                    {
                        // Dictionary.Add throws on a duplicate key, so two dialogues sharing an
                        // id, or two campaign maps with the same name, abort the whole export. The
                        // two-digit topic and take indexes keep keys unique within a topic and
                        // make them sort in order, e.g. "Topics.03_greet.Take_01_…".
                        campaignTexts.Add(data.name + ".Dialogue." + dialogue.dialogueID + ".Topics." + j.ToString("d2") + "_" + topic.topicID + ".Take_" + k.ToString("d2") + "_" + topic.takeTargets[k], topic.takes[k]);
                    }
                }
            }

            // Add RadioTransmission texts
            foreach (RadioTransmission transmission in data.transmissions)
            {
                for (int j = 0; j < transmission.pages.Count; j++)
                {
                    // The same page index goes into both the Name and Message keys, so each page's
                    // sender and text stay paired in the file.
                    campaignTexts.Add(data.name + ".RadioTransmissions." + transmission.transmissionID + ".Page_" + j.ToString("d2") + ".Name", transmission.pages[j].senderName);
                    campaignTexts.Add(data.name + ".RadioTransmissions." + transmission.transmissionID + ".Page_" + j.ToString("d2") + ".Message", transmission.pages[j].pageText);
                }
            }

            // Add Objectives text
            for (int j = 0; j < data.objectives.Count; j++)
            {
                if (!data.objectives[j].hiddenObjective)
                {
                    campaignTexts.Add(data.name + ".Objectives." + data.objectives[j].objectiveID + ".Description", data.objectives[j].objectiveDescription);

                    if (data.objectives[j].showObjectiveMarker)
                    {
                        campaignTexts.Add(data.name + ".Objectives." + data.objectives[j].objectiveID + ".MarkerText", data.objectives[j].markerText ?? "");
                    }
                }
            }

            // Add Briefing text
            if (data.briefingText != null && data.briefingText.Length > 0)
            {
                campaignTexts.Add(data.name + ".Briefing_Name", data.brieferPersonName);
                campaignTexts.Add(data.name + ".Briefing_Text", data.briefingText);
            }

            // Progress is the share of maps finished before this one, so it never reaches 100
            // inside the loop: with 4 maps it shows 0, 25, 50, 75, and the line after the loop
            // sets 100.
            LoadingScreenUI.progress = ((1f * i) / campaignMaps.Count) * 100f;

            yield return null;
        }

        LoadingScreenUI.progress = 100;

        yield return null;

        // Write the texts in file
        Texts.WriteTexts(campaignTexts, MapCache.MAPDATAFOLDER + Path.DirectorySeparatorChar + editedMap.campaignData.campaignName+ Path.DirectorySeparatorChar + editedMap.campaignData.campaignName + "_EN.txt");

        guiManager.SetCurrentScreen(GUIManager.GUIScreen.mapEditor);
    }
}
