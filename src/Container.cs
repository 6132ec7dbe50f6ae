/*
 * Runs a lootable container whose Inventory is filled from a list of item references. Map data
 * supplies originalState, which InitEntity loads again after each reset, while saves store and
 * reload the live inventory.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

[RequireComponent(typeof(Inventory))]
[RequireComponent(typeof(BoxCollider))]
public class Container : DoorEntity
{
    public Inventory inventory;
    /// <summary>
    /// Item references loaded on each init; the list stays empty unless DeserializeEntity finds
    /// ContainerContents.
    /// </summary>
    private List<ItemRef> originalState;
    
    public override void Awake()
    {
        base.Awake();
        entityType = EntityType.Container;
        inventory = GetComponent<Inventory>();
        originalState = new List<ItemRef>(); //store the items it spawns with so we can reset the list
        
    }
    
    public override void OnDestroy()
    {
        base.OnDestroy();
        inventory = null;
        originalState = null;
    }

    public Inventory GetInventory()
    {
        return inventory;
    }

	public override void DeserializeEntity(Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
	{
		base.DeserializeEntity(serializedState, mapData, isLiveGame);
		if (serializedState.ContainsKey("ContainerContents"))
        {
            originalState = (List<ItemRef>)serializedState["ContainerContents"];
        }
	}

    public override void SerializeEntity(Dictionary<string, object> serializedState)
    {
        base.SerializeEntity(serializedState);
        // The map stores the current inventory, so items placed in the editor become the next
        // originalState.
        List<ItemRef> contents = new List<ItemRef>();
        foreach (Item item in inventory.items) {
            contents.Add(ItemRef.FromItem(item));
        }
        serializedState.Add("ContainerContents", contents);
    }
    
    public override void InitEntity()
    {
        base.InitEntity();
        // The reset comes first so that reloading never adds to items left over from an earlier
        // round.
        inventory.Reset();
		if(GUIManager.isEditingMap)
		{
			//in the map editor the items are only loaded for display
			inventory.LoadInventory(originalState);
		}
		else if (PhotonNetwork.isMasterClient)
		{
			// Only the master builds the playable inventory, then synchronizes it over the photon
			// view.
			inventory.LoadInventory(originalState, null, null, null, null, null, 0, 0, 0, true);
            inventory.Synchronize(photonView);
		}
    }
    
    public override void CleanUpEntity()
    {
        base.CleanUpEntity();
        inventory.Reset();
    }
	
    public override void LoadSavedState(EntitySaveData data)
    {
        base.LoadSavedState(data);
        inventory.Reset();
        inventory.LoadInventory(data.itemRefs, null, null, null, null, null, 0, 0, 0, true);
    }

    public override void SaveState(EntitySaveData data)
    {
        base.SaveState(data);
        // Items are appended to the itemRefs list that data already holds.
        for (int i = 0; i < inventory.items.Count; i++) {
            data.itemRefs.Add(ItemRef.FromItem(inventory.items[i]));
        }
    }
}
