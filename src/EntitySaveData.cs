/*
 * Field container for one entity's saved state: identifiers, owner, character info, transform,
 * item references, flags, hand modes and aim limbs, team and role, health, vehicle and seat,
 * target, AI behaviour name, loaded ammo and topic lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntitySaveData
{
	public int entityID;

	public int assetID;

	public bool isEnabled;

	public EntityType type;

	public int ownerPlayer;

	/// <summary>
	/// Starts at -1, like team, role and lastCarrierTeam, until something assigns it.
	/// </summary>
	public int charGMIndex = -1;

	public CharacterData charInfo;

	public Vector3Serializer position;

	public QuaternionSerializer rotation;

	public bool sceneEntity;

	public List<ItemRef> itemRefs = new List<ItemRef>();

	public ItemRef itemRef;

	public bool state;

	public bool locked;

	public bool sneaking;

	public bool crouching;

	public InventorySlot activeHand;

	public int currentModeHand1;

	public int currentModeHand2;

	public int team = -1;

	public int role = -1;

	public int lastCarrierTeam = -1;

	public Limb aimTargetHand1;

	public Limb aimTargetHand2;

	public float currentHP;

	public int currentVehicle;

	public int currentSeat;

	public int targetEntity;

	public string namedAIBehavior;

	public ItemRef loadedAmmoRef;

	public List<ItemRef> loadedVehicleAmmo = new List<ItemRef>();

	public List<string> activeTopics = new List<string>();

	public List<string> discussedTopics = new List<string>();

	/// <summary>
	/// Defaults to 60, not 0, when a record never sets it.
	/// </summary>
	public float incapacitationTimer = 60f;
}
