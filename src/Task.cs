using UnityEngine;

/// <summary>
/// Parameters for one unit action. The same fields take different meanings per action, so the
/// constructor used decides which fields count.
/// </summary>
[System.Serializable]
//Action related to inventory items.
public class Task
{
	public Action action;
	/// <summary>
	/// netId, netId2 and netId3 are read by the action handler; their meaning is set by the Action
	/// value.
	/// </summary>
	public int netId;				//Either item instance id or entity/unit according to action type
	public int netId2;				//Either the destination inventory / amount according to action type
	public int netId3;				// amount according to action type
	public InventorySlot slot;		//Slot rererence.
	public int itemAmount;			//For SPLIT action: How many items to split up
	public bool walk;				//If true then the unit walks (not implemented)
	public bool transferTake;		//If true then take action will be initiated right after an item has been moved to local storage
    public bool knockedOut;         //only used when causeDamage and propability of being knocked out is != 0
    public Skill skill;             //reference for causeDamage to SkillDefinition. Also skill.position = force vector (this vector)
	public Vector3 location;		//Item position on global terrain for DROP / TOSS
	public Quaternion rotation;		//Destination rotation
	public DestructibleEntity targetEntity;
	public Stance stance;
	public Vector3 force;
    /// <summary>
    /// used for action types:
    /// KnockedOutStart,
    /// KnockedOutEnd
    /// </summary>
    public float time;
    
    /// <summary>
    /// used for action types:
    /// KnockedOutStart,
    /// IsAlive
    /// </summary>
    public Limb limb;
    
    public Task(Action action)
	{
		this.action = action;
	}

	public Task(Action action, int netId)
	{
		this.action = action;
		this.netId = netId;
	}

	public Task(Action action, Stance stance)
	{
		this.action = action;
		this.stance = stance;
	}

	public Task(Action action, int netId, int netId2)
	{
		this.action = action;
		this.netId = netId;
		this.netId2 = netId2;
	}

	public Task(Action action, int netId, int netId2, bool transferTake, float amount)
	{
		this.action = action;
		this.netId = netId;
		this.netId2 = netId2;
		this.transferTake = transferTake;
		// The float amount is cut to an int toward zero, e.g. 2.9 becomes 2.
		this.itemAmount = (int)amount;
	}

	public Task(Action action, int netId, int netId2, int netId3, bool transferTake)
	{
		this.action = action;
		this.netId = netId;
		this.netId2 = netId2;
		this.netId3 = netId3;
		this.transferTake = transferTake;
	}

	public Task(Action action, int netId, float itemAmount)
	{
		this.action = action;
		this.netId = netId;
		// Same truncation toward zero as above.
		this.itemAmount = (int)itemAmount;
	}

	public Task(Action action, Vector3 location)
	{
		this.action = action;
		this.location = location;
		this.targetEntity = null;
	}

	public Task(Action action, DestructibleEntity entity)
	{
		this.action = action;
		this.targetEntity = entity;
	}

	public Task(Action action, Vector3 location, bool walk)
	{
		this.action = action;
		this.location = location;
		this.walk = walk;
	}

	/// <summary>
	/// drop action
	/// </summary>
	public Task(Action action, int netId, bool walk)
	{
		this.action = action;
		this.netId = netId;
		this.walk = walk;
	}
    
    public Task(Action action, int netId, int netId2, Skill skill, Vector3 location)
    {
        this.action = action;
        this.netId = netId;
        this.netId2 = netId2;
        this.skill = skill;
        this.location = location;
    }

	public Task(Action action, InventorySlot slot)
	{
		this.action = action;
		this.slot = slot;
	}

	/// <summary>
	/// mandatory is kept in the walk field, so handlers for this action read walk.
	/// </summary>
	public Task(Action action, InventorySlot slot, bool mandatory)
	{
		this.action = action;
		this.slot = slot;
		this.walk = mandatory;
	}

	public Task(Action action, int netId, InventorySlot slot)
	{
		this.action = action;
		this.netId = netId;
		this.slot = slot;
	}

	public Task(Action action, int netId, int netId2, InventorySlot slot)
	{
		this.action = action;
		this.netId = netId;
		this.netId2 = netId2;
		this.slot = slot;
	}
    
    public Task(Action action, int itemId, Vector3 targetLocation, Quaternion rotation)
    {
        this.action = action;
        this.netId = itemId;
        this.location = targetLocation;
        this.rotation = rotation;
    }
    
    /// <summary>
    /// cleatTasks is kept in transferTake; handlers for these actions read it from there.
    /// </summary>
    public Task (Action action, bool knockedOut, Vector3 force, float time, bool cleatTasks)
        : this (action)
    {
        this.action = action;
        this.knockedOut = knockedOut;
        this.force = force;
        this.time = time;
        this.transferTake = cleatTasks;
    }
    
    public Task (Action action, Vector3 location, DestructibleEntity targetEntity, bool walk)
    {
        this.action = action;
        this.location = location;
        this.targetEntity = targetEntity;
        this.walk = walk;
    }
    
    public Task(Action action, int itemId, Vector3 targetLocation, Quaternion rotation, Vector3 force)
    {
        this.action = action;
        this.netId = itemId;
        this.location = targetLocation;
        this.rotation = rotation;
        this.force = force;
    }

    public Task(Action action, Limb limb)
    {
        this.action = action;
        this.limb = limb;
    }
}
