/*
 * A map entity that stands in for an item lying in the level. While the map is being edited, it
 * builds a display model from the item's dropped-model prefab and can load its ammo. In play, only
 * the master client spawns the real item, copies team, role and tag onto it, arms its trap when
 * set, drops it here and, for weapons, loads ammo. CleanUpEntity later destroys that spawned item.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DroppedItemHolder : Entity
{
	public ItemRef itemRef;
	public int trapSkillLevel = 100;
	public bool trapActive = false;
	// Level Editor only
	public bool enablePhysics = true;
	public ItemRef loadedAmmoRef;
	/// <summary>
	/// Filled only during map editing, from loadedAmmoRef.
	/// </summary>
	[NonSerialized]
	public Item tmpLoadedAmmo;

	/// <summary>
	/// Set only on the master client in play; CleanUpEntity destroys it.
	/// </summary>
	[NonSerialized]
	public Item currentItemInstance = null;

	public override void DeserializeEntity(Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
	{
		base.DeserializeEntity(serializedState, mapData, isLiveGame);

		if( serializedState.ContainsKey( "DroppedItem" ) )
		{
			itemRef = (ItemRef)serializedState[ "DroppedItem" ];
		}

		if( serializedState.ContainsKey( "DroppedItemPhysics" ) )
		{
			enablePhysics = (bool)serializedState[ "DroppedItemPhysics" ];
		}

		if( serializedState.ContainsKey( "DroppedItemTrapActive" ) )
		{
			trapActive = (bool)serializedState[ "DroppedItemTrapActive" ];
			// The skill is read only inside the trap flag's branch, so both keys must be present
			// together.
			trapSkillLevel = (int)serializedState [ "DroppedItemTrapSkill" ];
		}

		if( serializedState.ContainsKey( "DroppedItemLoadedAmmo" ) )
		{
			loadedAmmoRef = (ItemRef)serializedState[ "DroppedItemLoadedAmmo" ];
		}
		if( serializedState.ContainsKey( "DroppedItemTeamValue" ) )
		{
			// The value also becomes the original team.
			team = (int)serializedState["DroppedItemTeamValue"];
			originalTeam = team;
		}
	}

	public override void SerializeEntity(Dictionary<string, object> serializedState)
	{
		base.SerializeEntity(serializedState);

		serializedState.Add("DroppedItem", itemRef);
		serializedState.Add("DroppedItemTrapActive", trapActive);
		serializedState.Add("DroppedItemTrapSkill", trapSkillLevel);
		serializedState.Add("DroppedItemPhysics", enablePhysics);
		// Ammo is written only when a reference exists, matching its optional read.
		if( loadedAmmoRef != null )
		{
			serializedState.Add("DroppedItemLoadedAmmo", loadedAmmoRef);
		}
	}

	public override void InitEntity()
	{
		base.InitEntity();

		if (ScriptEngine.GetInstance () != null)
			ScriptEngine.GetInstance ().UnRegisterTaggedEntity (tagName, this);

		if (GUIManager.isEditingMap)
		{
			// Removes earlier display models so repeated initialisation does not stack copies.
			foreach (Transform child in transform)
				GameObject.Destroy (child.gameObject);

			var itemData = AssetDB.GetInstance().FindItemData(itemRef.itemID);
			// An unknown item removes the holder and aborts initialisation with an exception.
			if (itemData == null) {
				Destroy(gameObject);
				throw new Exception("Missing item " + itemRef.itemID);
			}

			var drop = AssetDB.GetInstance().GetPrefab<GameObject>(itemData.displayProps.droppedModelID);
			if (drop != null)
			{
				ItemModel model = drop.GetComponent<ItemModel>();
				Transform droppedModel = 
					(Transform)GameObject.Instantiate (drop.transform, this.transform.position, this.transform.rotation);
				droppedModel.transform.parent = this.transform;
				// The prefab must carry an ItemModel; its droppedRotation is applied on top of the
				// instance's local rotation.
				droppedModel.transform.localRotation = droppedModel.transform.localRotation * UnityEngine.Quaternion.Euler(model.droppedRotation);
			}

			if (loadedAmmoRef != null && loadedAmmoRef.itemID != AssetDB.ASSET_ID_NONE)
				tmpLoadedAmmo = Item.LoadItemRef (loadedAmmoRef, false);
		} else if (PhotonNetwork.isMasterClient)
		{			
			currentItemInstance = Item.LoadItemRef (itemRef, true);
			if (currentItemInstance != null)
			{
				currentItemInstance.team = this.team;
				currentItemInstance.role = this.role;
				currentItemInstance.tagName = this.tagName;

				if(trapActive)
					currentItemInstance.photonView.RPC("ActivateTrap", PhotonTargets.All, -1, 0, trapSkillLevel);

				currentItemInstance.Drop (transform.position, transform.rotation, enablePhysics, Vector3.zero, 0, team, trapActive);

				// Only weapons with a positive ammo amount get a second item loaded as their ammo,
				// then SynchWeapon is called.
				if (currentItemInstance.itemData.itemType == ItemType.Weapon &&
				    loadedAmmoRef != null &&
				    loadedAmmoRef.amount > 0)
				{
					Item ammoItem = Item.LoadItemRef(loadedAmmoRef, true);
					currentItemInstance.weaponController.ammo = ammoItem;
					currentItemInstance.weaponController.SynchWeapon ();
				}
			}
			else
			{
				Debug.LogError("Missing item " + itemRef.itemID);
			}
		}
	}

	public override void CleanUpEntity()
	{
		base.CleanUpEntity();

		// Only the master client spawned the item, so only it destroys it; clearing the field
		// prevents a second destroy.
		if(PhotonNetwork.isMasterClient && currentItemInstance != null)
		{
			currentItemInstance.DestroyInstance();
			GameManager.GetInstance().NetDestroy(currentItemInstance.gameObject);
			currentItemInstance = null;
		}
	}
}
