/*
 * Top-level save record: name, a Texture2D image, timestamp, mission, campaign and map
 * identifiers, server state, each entity's EntitySaveData, and camera pose, whose rotation
 * defaults to identity and zoom to 80.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SaveData
{
	public string name;

	public Texture2D image;

	public long saveDate;

	public string missionName;

	public string campaignName;

	public ulong mapSteamID;

	public SavedServerData serverData;

	public List<EntitySaveData> entityData;

	public int selectedCharacterMask;

	public Vector3 cameraPosition;

	public Quaternion cameraRotation = Quaternion.identity;

	public float cameraZoom = 80f;
}
