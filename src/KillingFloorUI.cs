/*
 * Offline test bench for one character. Start makes a local Photon room with a GameManager, spawns
 * a unit at the origin with default character data, and lists every armor and default-body item.
 * OnGUI draws controls for gender, stance, armor, decorations, limb and hit flags. It also fires a
 * projectile of a chosen visual damage type at the unit, killing it first when Kill is on. Every
 * appearance change goes through ResetUnit, which clears temporary objects and decals and rebuilds
 * the unit from the shared character data and armor item.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public class KillingFloorUI : Photon.MonoBehaviour
{
	private UnitController unitInstance;

	private Item armorInstance;

	private List<ItemData> availableArmor = new List<ItemData>();

	private Limb selectedLimb = Limb.none;

	private CharacterData character;

	private Stance selectedStance = Stance.Stand;

	private Vector2 armorScrollPos;

	private Vector2 decorScrollPos;

	/// <summary>
	/// Index into availableArmor and armorLabels, which share one order; -1 when the armor item's
	/// data is not in the list.
	/// </summary>
	private int armorSelection = 0;

	private string[] armorLabels;

	/// <summary>
	/// Length of the push applied on kill, because the direction is normalised before scaling.
	/// </summary>
	public int pushForce = 5000;

	private bool critSelection = false;

	private bool killSelection = false;

	private bool deflectSelection = false;

	private DayLightCycle daylight;

	public Projectile projectile;

	public Transform projectileSource;

	public void Awake()
	{
		SettingsHolder.currentSettings = SettingsHolder.GetDefaultSettings();
		FindObjectOfType<InputHandler>().ApplyControlSettings();
	}

	public void Start()
	{
		GUIManager.isEditingMap = false;
		string steamState = string.Empty + SteamManager.Initialized;
		// Going offline before CreateRoom makes the room local, so the PhotonNetwork.Instantiate
		// calls below run without a server.
		PhotonNetwork.Disconnect();
		PhotonNetwork.offlineMode = true;
		PhotonNetwork.CreateRoom(string.Empty);
		Hashtable hashtable = new Hashtable();
		hashtable.Add("SteamID", 0L);
		PhotonNetwork.player.SetCustomProperties(hashtable, null, false);
		PhotonNetwork.Instantiate("GameManager", Vector3.zero, Quaternion.identity, 0);
		GameManager gameManager = (GameManager)FindObjectOfType(typeof(GameManager));
		FindObjectOfType<LOSManager>().enabled = false;
		gameManager.currentMapData = new MapData();
		gameManager.currentMapData.SetDefaultMapConfigs();
		gameManager.SetTeam(0, PhotonNetwork.player);
		daylight = FindObjectOfType<DayLightCycle>();
		unitInstance = PhotonNetwork.Instantiate("Entities/Actor_Entity", new Vector3(0f, 0.1f, 0f), Quaternion.identity, 0).GetComponent<UnitController>();
		character = new CharacterData();
		character.SetNewCharDefaults();
		// Preview init, the initialised flag and health 1 are the same three steps ResetUnit
		// repeats after every rebuild.
		unitInstance.InitCharPreview(character, unitInstance.inventory, selectedStance);
		unitInstance.originalCharData = character;
		unitInstance.initialised = true;
		unitInstance.charInfo.status.currentHealth = 1f;
		GameObject prefab = AssetDB.GetInstance().GetPrefab<GameObject>("Entities/Item");
		// One Item instance fills the armor slot for every rebuild; choosing armor only swaps its
		// itemData.
		armorInstance = Instantiate(prefab).GetComponent<Item>();
		List<ItemData> allItems = AssetDB.GetInstance().GetAllItems();
		foreach (ItemData item in allItems)
		{
			if (item.itemType == ItemType.Armor || item.itemType == ItemType.DefaultBody)
			{
				availableArmor.Add(item);
			}
		}
		armorLabels = new string[availableArmor.Count];
		for (int i = 0; i < armorLabels.Length; i++)
		{
			armorLabels[i] = availableArmor[i].GetDisplayName();
		}
		// If the new item's data is not in the list, the index is -1 and no row is highlighted.
		armorSelection = availableArmor.IndexOf(armorInstance.itemData);
	}

	public void Update()
	{
		if (Input.GetKeyUp(KeyCode.Space))
		{
			// Swaps a scale of 1 and 0, so Space pauses and resumes.
			Time.timeScale = 1f - Time.timeScale;
		}
		// Converts seconds to hours: with timeMultiplier 60, one second adds 60/3600 ≈ 0.0167 h,
		// one game minute; while paused deltaTime is 0, so the clock stops too.
		daylight.hourOfDay += Time.deltaTime * daylight.timeMultiplier / 3600f;
	}

	public void OnGUI()
	{
		GUILayout.BeginHorizontal();
		GUILayout.BeginVertical();
		GUILayout.BeginHorizontal();
		GUILayout.BeginVertical();
		bool isMale = character.gender == CharacterData.Gender.Male;
		// The toggle returns its new state, so a mismatch means a click; clicking the option
		// already set just sets the same gender again and rebuilds.
		if (GUILayout.Toggle(isMale, "Male") != isMale)
		{
			Debug.Log("Change gender");
			character.gender = CharacterData.Gender.Male;
			ResetUnit();
		}
		bool isFemale = character.gender == CharacterData.Gender.Female;
		if (GUILayout.Toggle(isFemale, "Female") != isFemale)
		{
			Debug.Log("Change gender");
			character.gender = CharacterData.Gender.Female;
			ResetUnit();
		}
		bool isOther = character.gender == CharacterData.Gender.Other;
		if (GUILayout.Toggle(isOther, "Other") != isOther)
		{
			Debug.Log("Change gender");
			character.gender = CharacterData.Gender.Other;
			ResetUnit();
		}
		GUILayout.EndVertical();
		GUILayout.BeginVertical();
		bool isStanding = selectedStance == Stance.Stand;
		if (GUILayout.Toggle(isStanding, "Stand") != isStanding)
		{
			selectedStance = Stance.Stand;
			ResetUnit();
		}
		bool isCrouching = selectedStance == Stance.Crouch;
		if (GUILayout.Toggle(isCrouching, "Crouch") != isCrouching)
		{
			selectedStance = Stance.Crouch;
			ResetUnit();
		}
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
		// Both scroll views are half the screen height.
		armorScrollPos = GUILayout.BeginScrollView(armorScrollPos, GUILayout.Height((float)(Screen.height / 2)));
		int newSelection = GUILayout.SelectionGrid(armorSelection, armorLabels, 1);
		if (armorSelection != newSelection)
		{
			Debug.Log("Change armor");
			armorSelection = newSelection;
			// ResetUnit puts the shared item, now holding this data, back in slot 0.
			armorInstance.itemData = availableArmor[armorSelection];
			ResetUnit();
		}
		GUILayout.EndScrollView();
		if (GUILayout.Button("Clear decorations"))
		{
			character.decorations.Clear();
			ResetUnit();
		}
		if (GUILayout.Button("Randomize"))
		{
			string text = string.Empty;
			// The string passed by ref is discarded; colours and decorations are written straight
			// into character.
			CharacterEditorUI.RandomizeCharacter(ref text, character.gender, ref character.skinColor, ref character.hairColor, ref character.playerColor, ref character.decorations);
			ResetUnit();
		}
		decorScrollPos = GUILayout.BeginScrollView(decorScrollPos, GUILayout.Height((float)(Screen.height / 2)));
		foreach (DecorationID decoration in Utilities.GetEnumValues<DecorationID>())
		{
			// Decorations are stored as enum names, so membership is tested by ToString.
			bool hasDecoration = character.decorations.Contains(decoration.ToString());
			if (GUILayout.Toggle(hasDecoration, string.Empty + decoration) != hasDecoration)
			{
				if (hasDecoration)
				{
					character.decorations.Remove(decoration.ToString());
				}
				else
				{
					character.decorations.Add(decoration.ToString());
				}
				ResetUnit();
			}
		}
		GUILayout.EndScrollView();
		GUILayout.EndVertical();
		GUILayout.BeginVertical();
		if (GUILayout.Toggle(killSelection, "Kill") != killSelection)
		{
			killSelection = !killSelection;
		}
		if (GUILayout.Toggle(deflectSelection, "Deflected") != deflectSelection)
		{
			deflectSelection = !deflectSelection;
		}
		if (GUILayout.Toggle(critSelection, "Critical") != critSelection)
		{
			critSelection = !critSelection;
		}
		foreach (VisualDamageType damageType in Utilities.GetEnumValues<VisualDamageType>())
		{
			// A button is true only on the frame it is clicked, so one click fires one projectile
			// of that damage type.
			if (!GUILayout.Button(string.Empty + damageType))
			{
				continue;
			}
			if (killSelection)
			{
				// An existing ragdoll is rebuilt first so Die acts on a fresh unit.
				if (unitInstance.isRagdoll)
				{
					ResetUnit();
				}
				Vector3 forward = projectileSource.forward;
				// Mostly along the source's forward: forward×2 plus a random point in the unit
				// sphere, normalised and then scaled, so the length equals pushForce (5000 by
				// default).
				Vector3 force = (forward * 2f + UnityEngine.Random.insideUnitSphere).normalized * pushForce;
				unitInstance.Die(force, true, (int)selectedLimb, critSelection, (int)damageType);
			}
			// The projectile fires whether or not Kill is on.
			Projectile projectileInstance = Instantiate(projectile.gameObject, projectileSource.position, projectileSource.rotation).GetComponent<Projectile>();
			projectileInstance.visualDamageType = damageType;
			projectileInstance.shooter = unitInstance;
			projectileInstance.relevant = true;
			// The shot holder gets one result aimed at the unit, and the attack data is empty, so
			// no real weapon is needed.
			projectileInstance.shotHolder = new ShotHolder { shooter = unitInstance };
			projectileInstance.attackData = default(AttackData);
			projectileInstance.attackData.fireMode = new FireMode();
			projectileInstance.attackData.weaponProps = new WeaponProperties();
			projectileInstance.sourceLocation = projectileSource.transform.position;
			projectileInstance.shotHolder.shotResults = new ShotResult[1];
			projectileInstance.shotHolder.shotResults[0] = new ShotResult();
			projectileInstance.shotHolder.shotResults[0].target = unitInstance;
			HitType hitType = HitType.Normal;
			if (deflectSelection)
			{
				hitType = HitType.Deflected;
			}
			// Checked last, so Critical wins when Deflected is also set.
			if (critSelection)
			{
				hitType = HitType.Hard;
			}
			projectileInstance.AddShotTarget(unitInstance, selectedLimb, hitType);
			projectileInstance.StartProjectile();
		}
		GUILayout.EndVertical();
		GUILayout.BeginVertical();
		foreach (Limb limb in Utilities.GetEnumValues<Limb>())
		{
			// Acts as a radio group: the selected limb is drawn on, so clicking it leaves it
			// selected, and any newly clicked limb replaces it.
			if (GUILayout.Toggle(selectedLimb == limb, string.Empty + limb))
			{
				selectedLimb = limb;
			}
		}
		GUILayout.EndVertical();
		GUILayout.BeginVertical();
		if (GUILayout.Button("Toggle Game Camera"))
		{
			// Flips both cameras and moves the MainCamera tag to whichever is enabled, so
			// Camera.main finds it.
			Camera gameCamera = GameObject.Find("MainCamera").GetComponentInChildren<Camera>();
			gameCamera.enabled = !gameCamera.enabled;
			gameCamera.transform.tag = ((!gameCamera.enabled) ? "Untagged" : "MainCamera");
			Camera previewCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
			previewCamera.enabled = !previewCamera.enabled;
			previewCamera.transform.tag = ((!previewCamera.enabled) ? "Untagged" : "MainCamera");
		}
		if (GUILayout.Button("Revive"))
		{
			ResetUnit();
		}
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Clears spawned objects and decals, then rebuilds the unit from character, selectedStance and
	/// the shared armor item.
	/// </summary>
	private void ResetUnit()
	{
		Debug.Log("Reset");
		GameObject temporaryObjects = GameObject.Find("TemporaryObjects");
		List<GameObject> children = new List<GameObject>();
		// Children are copied out first so the hierarchy is not changed while it is being
		// enumerated.
		foreach (Transform child in temporaryObjects.transform)
		{
			children.Add(child.gameObject);
		}
		foreach (GameObject childObject in children)
		{
			DestroyImmediate(childObject.gameObject);
		}
		DecalManager.GetInstance().CleanAll();
		// Slot 0 is empty only while CleanUpEntity runs and holds the armor item again before the
		// preview is rebuilt.
		unitInstance.inventory.slots[0] = null;
		unitInstance.CleanUpEntity();
		unitInstance.inventory.slots[0] = armorInstance;
		armorInstance.DestroyInstance();
		unitInstance.InitCharPreview(character, unitInstance.inventory, selectedStance);
		unitInstance.initialised = true;
		unitInstance.charInfo.status.currentHealth = 1f;
	}
}
