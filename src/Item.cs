/*
 * Runs one inventory item or placed trap as a networked Unity component that switches between two
 * states. Carried, it sits disabled under the shared "Items" object with no rigidbody or transform
 * sync; dropped, DropRPC gives it a world pose, physics on the master client, and line-of-sight
 * and roof-popping registration, and PickedUp undoes that. A float amount holds whole units plus a
 * fraction of the current unit's uses, and changes reach other clients through NetUpdateItem.
 * ActivateTrap arms the item, and timer, proximity and shot triggers all go through TrapExplosion
 * to the master, which runs TrapAttack once and then destroys the object. SaveState and
 * LoadSavedState pair up through reused EntitySaveData fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// this is the base class of all weapons and consumables - includes deimenter
[Serializable]
[RequireComponent(typeof(PhotonView))]
public class Item : DestructibleEntity, ICloneable, IEquatable<Item>
{
    /// <summary>
    /// The spawned model for the current state (dropped, equipped or holstered), created by the
    /// Instantiate overloads and cleared by DestroyInstance; visibility, indicator and save code
    /// read its transform.
    /// </summary>
    protected ItemModel instance;
    public ItemData itemData;
    /// <summary>
    /// The integer part counts whole units and the fraction is what is left of the current unit's
    /// uses: with numberOfUses 4, an amount of 2.25 is two full units plus a unit with one use
    /// left.
    /// </summary>
    protected float amount = 1; // number of uses left - can really be either shots for weapon or uses for supplies

    /// <summary>
    /// Only added by InitItem for weapon, melee, grenade and trap types, so it stays null for other
    /// items; OnDestroy, SaveState and LoadSavedState check for that.
    /// </summary>
    public WeaponController weaponController;

    private Texture2D image;
    private Texture2D armorImage;

    /// <summary>
    /// The inventory holding this item; DropRPC sets it to null, and TrapAttack aims at its
    /// position when the trap is neither dropped nor booby-trapping an entity.
    /// </summary>
    public Inventory container;
    /// <summary>
    /// -1 means no owning player; the ownership overrides and DropRPC treat it that way, and
    /// DisarmTrap resets it to -1.
    /// </summary>
    public int ownerPlayerID = -1;

    /// <summary>
    /// True between DropRPC and PickedUp; Update only does sneak and roof work while it is set, and
    /// SaveState stores it as data.state.
    /// </summary>
    private bool dropped = false;
    /// <summary>
    /// Set by ActivateTrap and cleared by DisarmTrap or by the first TrapExplosion on the master;
    /// it gates trigger handling, destructibility, HP and the trap indicators.
    /// </summary>
    private bool trapActive = false;

    // Used by traps and KO spray - the player controller of the unit planting the trap
    internal UnitController planterUnit;
    /// <summary>
    /// Added to the "TrapTrigger" child only for armed proximity traps when dropped, so
    /// OnTriggerEnter and OnTriggerExit only fire for those.
    /// </summary>
    private BoxCollider trapTriggerCollider;
    private GameObject trapTrigger;

    //used by traps planted by AI to calculate what AI can disarm 
    private int planterTrapSkillLevel = 0;

    public Entity boobyTrappedEntity;
    /// <summary>
    /// Where the explosion is aimed when boobyTrappedEntity is set and the item isn't dropped;
    /// SaveState writes it to data.position.
    /// </summary>
    public Vector3 boobyTrapLocation;
    /// <summary>
    /// Counts shots fired by TrapAttack; ActivateTrap resets it to 0.
    /// </summary>
    private int attackCounter = 0;
    /// <summary>
    /// Copied from DropRPC's argument; SetRendererVisiblility shows trap indicators only when both
    /// this and the requested visibility are true.
    /// </summary>
    internal bool showIndicator = false;

    //For RoofFadingManagement
    private Vector3 lastDroppedPos;

    /// <summary>
    /// Requires a child named "TrapTrigger" and a scene object named "Items": Transform.Find and
    /// GameObject.Find return null otherwise, and the member access that follows throws.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        trapTrigger =  transform.Find("TrapTrigger").gameObject;
        trapTrigger.SetActive(false);
        if (indicator != null)
        {
            indicator.SetActive(false);
        }
        if (minimapIndicator != null)
        {
            minimapIndicator.SetActive(false);
        }
        if (targetIndicator != null)
        {
            targetIndicator.SetActive(false);
        }
        entityType = EntityType.Item;
        // Photon serializes only this component; sync stays off here until DropRPC switches it to
        // ReliableDeltaCompressed with the transform, and PickedUp turns it off again.
        photonView.ObservedComponents = new List<Component> { this };
        GameObject itemContainer = GameObject.Find("Items");
        transform.parent = itemContainer.transform;

        InitSynchronization(null);
        photonView.synchronization = ViewSynchronization.Off;
    }

    public override void Update()
    {
        base.Update();

       //RoofPopping
       if (dropped && instance != null)
       {
            // Only the master client runs the detection check, and not while the map editor is
            // open; it runs on every frame that the dropped item is sneaking.
            if (sneaking && !GUIManager.isEditingMap && PhotonNetwork.isMasterClient && GameManager.GetInstance() != null)
            {
                GameManager.GetInstance().gameMechanics.DoSneakDetectionCheck(this);
            }

            Vector3 currentPos = instance.transform.position;
            if (lastDroppedPos != currentPos)
            {
                // The threshold is on squared distance, 0.1, which is about 0.32 units. A 0.2 move
                // (0.04) is ignored, but because lastDroppedPos is kept, repeated small moves
                // still report once their total drift passes it.
                if ((lastDroppedPos - currentPos).sqrMagnitude > 0.1f)
                {
                    RoofPoppingManager.GetInstance().UpdateMovingEntity(this, currentPos);
                    lastDroppedPos = currentPos;
                }
            }
        }
    }

    /// <summary>
    /// Toggles collision between every enabled collider under this item and the active terrain.
    /// Collision is ignored when the terrain height at the item's position is more than
    /// FADE_OUT_TIME above its y, and restored otherwise, because the flag is passed either way.
    /// </summary>
    private void HandleTerrainCollision()
    {
        Collider terrainCollider = Terrain.activeTerrain.gameObject.GetComponent<Collider>();
        Collider[] itemModelColliders = gameObject.GetComponentsInChildren<Collider>();
        bool ignoreCollision = TerrainSurface.GetInstance().GetHeightAtLocation(transform.position) > transform.position.y + FADE_OUT_TIME;
        foreach (Collider c in itemModelColliders)
        {
            if (c.enabled)
            {
                Physics.IgnoreCollision(c, terrainCollider, ignoreCollision);
            }
        }
    }

    /// <summary>
    /// Looks up the item data by asset ID, names the GameObject after it and loads icons only for
    /// non-empty refs. Weapon, melee, grenade and trap types get a MecanimControl linked to a new
    /// WeaponController, and traps also switch entityType. The component is disabled at the end,
    /// even when no data is found, so Update stays off until DropRPC. LoadSavedState also calls
    /// this directly.
    /// </summary>
    [PunRPC]
    public void InitItem(int assetID)
    {
        itemData = AssetDB.GetInstance().FindItemData(assetID);
        if (itemData != null)
        {
            gameObject.name = itemData.GetDisplayName();

            if ((itemData.displayProps.imageRef != null) && (itemData.displayProps.imageRef.Length > 0))
            {
                image = AssetDB.GetInstance().GetPrefab<Texture2D>(itemData.displayProps.imageRef);
            }
            if ((itemData.displayProps.armorLargeImageRef != null) && (itemData.displayProps.armorLargeImageRef.Length > 0))
            {
                armorImage = AssetDB.GetInstance().GetPrefab<Texture2D>(itemData.displayProps.armorLargeImageRef);
            }

            //handling animation for weapons
            if (itemData.itemType == ItemType.Weapon || itemData.itemType == ItemType.MeleeAttack || itemData.itemType == ItemType.Grenade || itemData.itemType == ItemType.Trap)
            {
                MecanimControl mecanimCntrl = gameObject.AddComponent<MecanimControl>();
                gameObject.AddComponent<WeaponController>();
                weaponController = GetComponent<WeaponController>();
                weaponController.animControl = mecanimCntrl;
                mecanimCntrl.baseController = AssetDB.GetInstance().GetPrefab<RuntimeAnimatorController>("Entities/EmptyController");
            }
            if (itemData.itemType == ItemType.Trap)
            {
                entityType = EntityType.Trap;
            }
        }

        enabled = false;
    }


    public bool IsDropped()
    {
        return dropped;
    }

    /// <summary>
    /// Broadcasts DropRPC to all clients including this one, so every peer runs the same placement;
    /// team -1 and showIndicator false are the defaults.
    /// </summary>
    public void Drop(Vector3 position, Quaternion rotation, bool enablePhysics, Vector3 force, int lastOwner, int team = -1, bool showIndicator = false)
    {
        photonView.RPC("DropRPC", PhotonTargets.All, position, rotation, enablePhysics, force, lastOwner, team, showIndicator);
    }

    /// <summary>
    /// Places the item in the world on each client. Order matters: the entity ID is registered and
    /// the model spawned before visibility, roof popping and trap setup read instance. trapActive,
    /// set earlier by ActivateTrap, decides team, line-of-sight registration, the proximity trigger
    /// and the indicators.
    /// </summary>
    [PunRPC]
    public void DropRPC(Vector3 position, Quaternion rotation, bool enablePhysics, Vector3 spawnVelocity, int lastOwner, int team, bool showIndicator)
    {
        enabled = true;

        RegisterEntityID();
        transform.parent = null;

        this.showIndicator = showIndicator;
        transform.position = position;
        transform.rotation = rotation;

        // Transform sync starts here so the master's physics result reaches other clients.
        InitSynchronization(new Transform[] { transform});
        photonView.synchronization = ViewSynchronization.ReliableDeltaCompressed;
        Rigidbody rbody = gameObject.GetComponent<Rigidbody>();
        if (rbody == null)
        {
            rbody = gameObject.AddComponent<Rigidbody>();
        }
        // Only the master simulates: the body is dynamic there when physics is requested and
        // kinematic everywhere else, and the model colliders below use the same test to become
        // triggers on non-simulating clients.
        rbody.isKinematic = !(enablePhysics && (PhotonNetwork.isMasterClient));
        // Mass never drops below 5: a weight of 2 gives mass 5, and a weight of 8 gives 8.
        rbody.mass = Mathf.Max(5, itemData.collectibleProps.weight);
        rbody.angularDrag = 0.05f;
        rbody.drag = FADE_IN_TIME;
        rbody.velocity = spawnVelocity;
        rbody.interpolation = RigidbodyInterpolation.Extrapolate;
        rbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        Instantiate(false, false, transform, LayerMask.NameToLayer("Item"));
        CloneMaterials();

        if (instance != null)
        {
            visibility_source = instance.GetVisibilitySources();
        }

        if (instance != null)
        {
            foreach (Collider c in instance.GetComponentsInChildren<Collider>())
            {
                c.isTrigger = !(enablePhysics && (PhotonNetwork.isMasterClient));
            }
        }

        HandleTerrainCollision();

        // An armed trap with a known owner takes that player's team and role. If the owner's
        // PlayerInfo is gone, or the item isn't an armed trap, the passed team is used with role
        // -1.
        if (trapActive && ownerPlayerID != -1)
        {
            PlayerInfo playerInfo = GameManager.GetInstance().FindPlayerInfo(ownerPlayerID);
            if (playerInfo != null)
            {
                this.team = playerInfo.team;
                this.role = playerInfo.role;
            }
            else
            {
                this.team = team;
                this.role = -1;
            }
            alwaysVisible = false;
        }
        else
        {
            this.team = team;
            this.role = -1;
            alwaysVisible = false;
        }
        // Armed traps are hidden until line of sight says otherwise and are re-evaluated on the
        // next frame; every other dropped item is always visible.
        if (trapActive)
        {
            LOSManager.GetInstance().RegisterVisibleEntity(this);
            LOSManager.GetInstance().ForceRevalNextFrame(photonView.viewID);
        }
        else
        {
            alwaysVisible = true;
        }

        // lastOwner 0 means no carrier; otherwise the item copies the carrier's current seen,
        // heard and sneaking state.
        if (lastOwner != 0)
        {
            VisibleEntity lastOwnerEntity = (VisibleEntity)Utilities.FindEntityById(lastOwner);
            if (lastOwnerEntity != null)
            {
                this.UpdateVisibility(lastOwnerEntity.IsSeen(), lastOwnerEntity.IsHeard(), lastOwnerEntity.IsSneaking(), false);
            }
        }

        //For RoofPopping
        RoofPoppingManager.GetInstance().RegisterDynamicObject(gameObject);
        RoofPoppingManager.GetInstance().ProcessObject(RoofPoppingManager.GetInstance().roofPoppingY, gameObject);

        ScriptEngine.GetInstance().RegisterTaggedEntity(this.tagName, this);

        // Cleared before the trap setup; TrapAttack uses container only when the item isn't
        // dropped.
        this.container = null;
        dropped = true;
        if (trapActive && itemData.trapProperties.activation == TrapActivation.Proximity)
        {
            AddTrapTriggerCollider();
        }
        if (trapActive)
        {            
            trapTrigger.SetActive(true);
            indicator.SetActive(showIndicator);
            if (minimapIndicator != null)
            {
                minimapIndicator.SetActive(showIndicator);
            }
            // Indicator sizes come from the dropped model's properties, so an armed trap needs a
            // model at this point.
            indicator.transform.localScale = new Vector3(instance.armorModelProperties.indicatorSize, 1.0f, instance.armorModelProperties.indicatorSize);
            if (minimapIndicator != null)
            {
                minimapIndicator.transform.localScale = new Vector3(instance.armorModelProperties.minimapIndicatorSize, 1.0f, instance.armorModelProperties.minimapIndicatorSize);
            }
            targetIndicator.transform.localScale = new Vector3(instance.armorModelProperties.indicatorSize, 1.0f, instance.armorModelProperties.indicatorSize);
            UpdateIndicatorColor();
            // Proximity and detonator traps go into sneak mode, which feeds Update's detection
            // check; timer traps don't.
            if (itemData.trapProperties.activation == TrapActivation.Proximity || itemData.trapProperties.activation == TrapActivation.Detonator)
            {
                SetSneakRPC(true);
            }
            // The weapon controller is equipped on the model's first visibility source, else the
            // model root, else the item's own transform.
            Transform weaponEquipTransform = transform;
            if (GetActiveInstance() != null)
            {
                if (GetActiveInstance().visibility_source.Length > 0)
                {
                    weaponEquipTransform = GetActiveInstance().visibility_source[0];
                }else
                {
                    weaponEquipTransform = GetActiveInstance().transform;
                }
            }
            weaponController.WeaponEquiped(this, weaponEquipTransform);
        }else
        {           
            // Non-trap drops switch off every trap visual and leave sneak mode.
            trapTrigger.SetActive(false);
            indicator.SetActive(false);
            if (minimapIndicator != null)
            {
                minimapIndicator.SetActive(false);
            }
            targetIndicator.SetActive(false);
            SetSneakRPC(false);
        }
    }

    public void ParentInstanceTo(Transform parent)
    {
        if (instance != null)
        {
            instance.transform.parent = parent;
        }
    }

    //including used up bananas
    [PunRPC]
    public void PickedUp()
    {
        // Reverses DropRPC: stops Update, leaves line-of-sight, roof-popping and script tag
        // registration, drops the model, returns under "Items" at its origin and turns off sync.
        enabled = false;

        // Sweeps a radius-1 sphere up to 2 units upward and wakes each rigidbody it hits, so
        // sleeping bodies nearby resume simulation; hits land in a shared buffer and are capped at
        // its length.
        int hitCount = Physics.SphereCastNonAlloc(transform.position, 1, Vector3.up, Utilities.rayCastHitBuffer, 2);

        for (int i = 0; i < hitCount; i++)
        {
            RaycastHit hit = Utilities.rayCastHitBuffer[i];
            if (hit.rigidbody != null)
            {
                hit.rigidbody.WakeUp();
            }
        }
        
        //Disable VisibilityChecking
        LOSManager.GetInstance().UnRegisterVisibleEntity(this);

        //Disable Roofpopping
        RoofPoppingManager.GetInstance().UnRegisterDynamicObject(this.gameObject);

        //Unregister
        if (tagName != null && tagName.Length > 0)
        {
            ScriptEngine.GetInstance().UnRegisterTaggedEntity(tagName, this);
        }
        DestroyInstance();
        GameObject itemContainer = GameObject.Find("Items");
        transform.parent = itemContainer.transform;
        transform.localPosition = Vector3.zero;

        //remove the rigidbody as it iterferes with the parenting of equipped weapons
        InitSynchronization(null);
        photonView.synchronization = ViewSynchronization.Off;

        Destroy(GetComponent<Rigidbody>());

        dropped = false;
        sneaking = false;
        RemoveTrapTriggerCollider();
        GameManager.GetInstance().RemoveOverHeadMessages(this.photonView.viewID);
    }

    /// <summary>
    /// Creates a second item of the same type from an ItemRef of this one, sets its amount to
    /// amountDropped and sends that to peers. This item's own amount is not reduced here, and
    /// isLiveGame follows whether this client is master.
    /// </summary>
    public Item Split(int amountDropped)
    {
        // set up new amount onm dropped item

        ItemRef itemRef = ItemRef.FromItem(this);

        Item newItem = LoadItemRef(itemRef, PhotonNetwork.isMasterClient);
        newItem.amount = amountDropped;
        newItem.SynchItem();

        return newItem;
    }

    /// <summary>
    /// Shallow copy: references such as itemData, instance and container are shared with the
    /// original.
    /// </summary>
    public object Clone()
    {
        return this.MemberwiseClone();
    }


    /// <summary>
    /// Items of the same asset compare equal, so stacks match by type, but an armed trap on either
    /// side only equals itself. GetHashCode hashes the same asset ID.
    /// </summary>
    public bool Equals(Item item)
    {
        if (this==null || item == null)
        {
            return false;
        }
        if (trapActive || item.trapActive)
        {
            return this == item;
        }
        return itemData.assetID.Equals(item.itemData.assetID);
    }

    /// <summary>
    /// Compares network identity instead: both must share a nonzero view ID, so an item without a
    /// view (ID 0) never matches.
    /// </summary>
    public bool InstanceEquals(Item other)
    {
        return other != null && this.photonView.viewID != 0 && this.photonView.viewID == other.photonView.viewID;
    }


   public override int GetHashCode()
    {
        return itemData.assetID.GetHashCode();
    }

    public int GetAmount()
    {
        // Rounds up, so a partly used unit counts as whole: 2.25 reports 3.
        return Mathf.CeilToInt(amount);
    }

    public float GetAmountFloat()
    {
        return amount;
    }

    public void AddAmount(float amount)
    {
        this.amount += amount;
        if(this.amount < 0)
        {
            this.amount = 0;
        }

        SynchItem();
    }

    /// <summary>
    /// Uses left in the current unit, found as the fractional part times numberOfUses, with
    /// fractions under 0.0001 read as a full unit. With numberOfUses 4, amount 2.5 gives 0.5 × 4 =
    /// 2 uses, and amount 3.0 gives 1 × 4 = 4.
    /// </summary>
    public float GetRemainingUses()
    {
        float remainingUses = (float) (amount - Math.Truncate(amount));

        return (remainingUses < 0.0001f ? 1 : remainingUses) * itemData.skillItemProperties.numberOfUses;
    }

    /// <summary>
    /// Converts uses into units: with numberOfUses 4, removing 1 use subtracts 0.25, so 3.0 becomes
    /// 2.75. Unlike AddAmount, it neither clamps at zero nor calls SynchItem.
    /// </summary>
    public void RemoveUse(float amountOfUses) // amountOfUses is a float, either a fraction or less than one
    {
        this.amount = this.amount - amountOfUses / itemData.skillItemProperties.numberOfUses;
    }

    /// <summary>
    /// Cost and weight both use the rounded-up count, so a partly used unit is charged and weighed
    /// in full: 2.25 units at 10 each costs 30.
    /// </summary>
    public float GetTotalCost()
    {
        float costPerUnit = itemData.collectibleProps.costPerUnit;
        return GetAmount() * (costPerUnit);
    }

    public float GetTotalWeight()
    {
        float weight = itemData.collectibleProps.weight;
        return GetAmount() * weight;
    }

    /// <summary>
    /// Sends the exact float amount, fraction included, to every other client through
    /// NetUpdateItem.
    /// </summary>
    public void SynchItem()
    {
        if(photonView.viewID != 0) //don't call if you are not connected to a network
        {
            photonView.RPC("NetUpdateItem", PhotonTargets.Others, amount);
        }
    }

    [PunRPC]
    public void NetUpdateItem(float amount)
    {
        this.amount = amount;
    }

    /// <summary>
    /// Local only; unlike AddAmount it neither clamps nor syncs.
    /// </summary>
    public void SetAmount(float amount)
    {
        this.amount = amount;
    }

    public override string ToString()
    {
        return itemData.GetDisplayName() + " x" + GetAmount();
    }

    public Texture2D GetArmorImage()
    {
        return armorImage;
    }

    public Texture2D GetImage()
    {
        return image;
    }

    /// <summary>
    /// Returns the same icon as GetImage.
    /// </summary>
    public Texture2D GetAmmoImage()
    {
        return image;
    }

    /// <summary>
    /// Replaces any current model with the equipped or dropped prefab, placed at the parent's pose
    /// and parented to it. The prefab's scale is reapplied after parenting, then the model's own
    /// equipped, holstered or dropped offset is added; equipped wins if both flags are set. When
    /// the prefab is missing, the old model is already gone and null is returned.
    /// </summary>
    public virtual ItemModel Instantiate(bool equiped, bool holstered, Transform parent, int layer)
    {
        DestroyInstance();
        GameObject prefabObj = AssetDB.GetInstance().GetPrefab<GameObject>(equiped ? itemData.displayProps.equippedModelID : itemData.displayProps.droppedModelID);
        if (prefabObj != null)
        {
            Transform modelTransform = (Transform)Instantiate(prefabObj.transform, parent.position, parent.rotation);
            modelTransform.transform.parent = parent;
            modelTransform.transform.localScale = prefabObj.transform.localScale;
            instance = modelTransform.gameObject.GetComponent<ItemModel>();
            if (equiped)
            {
                instance.transform.localPosition = instance.transform.localPosition + instance.adjustedPosition;
                instance.transform.localRotation = instance.transform.localRotation * Quaternion.Euler(instance.adjustedRotation);
            }else if(holstered)
            {
                instance.transform.localPosition = instance.transform.localPosition + instance.holsterPosition;
                instance.transform.localRotation = instance.transform.localRotation * Quaternion.Euler(instance.holsterRotation);
            } else
            {
                instance.transform.localRotation = instance.transform.localRotation * Quaternion.Euler(instance.droppedRotation);
            }
            Utilities.SetLayerRecursively(instance.gameObject, layer);
        }
        return instance;
    }

    /// <summary>
    /// Same flow for any asset ID, but without reapplying scale or adding pose offsets.
    /// </summary>
    public virtual ItemModel Instantiate(int assetID, Transform parent, int layer)
    {
        DestroyInstance();
        GameObject prefabObj = AssetDB.GetInstance().GetPrefab<GameObject>(assetID);
        if (prefabObj != null)
        {
            Transform modelTransform = (Transform)Instantiate(prefabObj.transform, parent.position, parent.rotation);
            modelTransform.transform.parent = parent;
            instance = modelTransform.gameObject.GetComponent<ItemModel>();
            Utilities.SetLayerRecursively(instance.gameObject, layer);
        }
        return instance;
    }

    //KOSpray uses this
    public ItemModel Instantiate(CharacterData.Gender gender, Transform parent, int layer)
    {
        GameObject prefabObj = null;
        switch (gender)
        {
            case CharacterData.Gender.Male:
                prefabObj = AssetDB.GetInstance().GetPrefab<GameObject>(itemData.displayProps.equippedMaleModelID);
                break;
            case CharacterData.Gender.Female:
                prefabObj = AssetDB.GetInstance().GetPrefab<GameObject>(itemData.displayProps.equippedFemaleModelID);
                break;
            case CharacterData.Gender.Other:
                prefabObj = AssetDB.GetInstance().GetPrefab<GameObject>(itemData.displayProps.equippedModelID);
                break;
        }
        if (prefabObj != null)
        {
            Transform modelTransform = (Transform)Instantiate(prefabObj.transform, parent.position, parent.rotation);
            modelTransform.transform.parent = parent;
            instance = modelTransform.gameObject.GetComponent<ItemModel>();
            instance.transform.localPosition = instance.transform.localPosition + instance.adjustedPosition;
            instance.transform.localRotation = instance.transform.localRotation * Quaternion.Euler(instance.adjustedRotation);
            Utilities.SetLayerRecursively(instance.gameObject, layer);
            
            SendMessage("ItemInstantiated", SendMessageOptions.DontRequireReceiver);
        }
        return instance;
    }

    public ItemModel GetActiveInstance()
    {
        return instance;
    }

    /// <summary>
    /// Swaps the model reference without destroying the old one or touching the visibility sources.
    /// </summary>
    internal void SetActiveInstance(ItemModel newInstance)
    {
        instance = newInstance;
    }

    /// <summary>
    /// Unparents before Destroy because Unity removes the object only at the end of the frame, so
    /// detaching now keeps the dying model out of the parent's hierarchy meanwhile. Visibility then
    /// falls back to the item's own transform.
    /// </summary>
    [PunRPC]
    public void DestroyInstance()
    {
        if (instance != null)
        {
            instance.transform.parent = null;
            Destroy(instance.gameObject);
            instance = null;
            visibility_source = new Transform[]{transform}; //If we don't have an instance, the the item itself is our source
        }
    }

    /// <summary>
    /// On the master, the loaded ammo item is destroyed over the network along with the weapon;
    /// then the model is removed and any pooled trap effect goes back to the pool.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        if (PhotonNetwork.isMasterClient && weaponController != null && weaponController.ammo != null && GameManager.GetInstance() != null)
        {
            GameManager.GetInstance().NetDestroy(weaponController.ammo.gameObject);
        }
        DestroyInstance();
        if (activeAttackFX != null)
        {
            AssetDB.GetInstance().ReturnPooledInstance(activeAttackFX);
        }
    }

    /// <summary>
    /// Builds an item from an ItemRef and returns null when its asset ID has no item data. The
    /// amount is applied as a difference through AddAmount, which clamps and syncs: if the new item
    /// reports 1 and the ref holds 2.5, then 1.5 is added, giving 2.5.
    /// </summary>
    public static Item LoadItemRef(ItemRef itemRef, bool isLiveGame = true)
    {
        if (AssetDB.GetInstance().FindItemData(itemRef.itemID) != null) // This should prevent items which didn't load correctly from coming across (causing  huge number of errors)
        {
            Item a = Utilities.LoadItem(itemRef.itemID, isLiveGame);
            a.AddAmount(itemRef.amount - a.GetAmount());
            return a;
        }
        return null;
    }

    //This & the two functions that follow deal with when team play traps/mines 
    // if <0 there is no owner to give xp to

    [PunRPC]
    public void ActivateTrap(int ownerPlayerID, int planterUnitID, int skillLevel)
    {
        this.ownerPlayerID = ownerPlayerID;
        this.planterUnit = (planterUnitID != 0 ? (UnitController)Utilities.FindEntityById(planterUnitID) : null);
        
        trapActive = true;
        attackCounter = 0;
        planterTrapSkillLevel = skillLevel;
        if (PhotonNetwork.isMasterClient)
        {
            if(itemData != null)
            {
                if (itemData.trapProperties.activation == TrapActivation.Timer)
                {
                    StartCoroutine(TimerTrigger());
                }
            }
        }
    }

    /// <summary>
    /// Waits the fuse time, then explodes; TrapExplosion's trapActive check turns this into a no-op
    /// if the trap was disarmed or already fired.
    /// </summary>
    IEnumerator TimerTrigger()
    {
       yield return new WaitForSeconds(itemData.trapProperties.fuseTimer);
       TrapExplosion();
    }

    // Net owner is having Traps disarmed, this makes sure we don't owner give any planting XP
    [PunRPC]
    public void DisarmTrap()
    {
        trapActive = false;
        ownerPlayerID = -1;
        team = -1;
        role = -1;
        SetSneakRPC(false);
        indicator.SetActive(false);
        if (minimapIndicator != null)
        {
            minimapIndicator.SetActive(false);
        }
        RemoveTrapTriggerCollider();
        boobyTrappedEntity = null;
    }

    /// <summary>
    /// The trigger box runs from the child's origin up to 0.3 (centre 0.15) and spans twice the
    /// trigger radius in both horizontal directions: a radius of 1.5 gives a 3 × 0.3 × 3 box.
    /// </summary>
    private void AddTrapTriggerCollider()
    {
        trapTriggerCollider = trapTrigger.AddComponent<BoxCollider>();
        BoxCollider trig = trapTriggerCollider;
        trig.center = new Vector3(0, 0.15f, 0);
        trig.size = new Vector3(itemData.trapProperties.triggerRadius * 2, 0.30f, itemData.trapProperties.triggerRadius * 2);
        trig.isTrigger = true;
    }

    private void RemoveTrapTriggerCollider()
    {
        Destroy(trapTriggerCollider);
    }

    // Called by local player if stepped on a trap (they have no authority to call this if not local) or by the master for timers
    [PunRPC]
    public void TrapExplosion()
    {
        if(PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("TrapExplosion", PhotonTargets.MasterClient);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }
        
        if(!trapActive)
        {
            //Sometimes firing a trap would mean it explodes twice
            //We only want to care about the first one
            return;
        }
        
        trapActive = false;
        StartCoroutine(TrapAttack());        
    }

    /// <summary>
    /// Runs on the master. It clears the booby trap on the host entity, builds an attack from the
    /// trap's fire mode and picks a target point. It then plays the effect and hides the model on
    /// every client, fires the shots spread over the effect's duration, takes the item out of any
    /// inventory and destroys it over the network after 0.4 s.
    /// </summary>
    IEnumerator TrapAttack()
    {

        // if this is a booby trap attached to an entity, tell them they are having more "fun"
        if (boobyTrappedEntity != null)
        {
            boobyTrappedEntity.photonView.RPC("SetBoobyTrap", PhotonTargets.All, 0);
        }

        AttackData attackData = new AttackData();
        attackData.fireMode = itemData.trapProperties.trapAttackMode;
        attackData.weaponProps = itemData.trapProperties.trapAttackMode.weaponModifier;
        attackData.trapExplosion = true;
        attackData.weapon = this;

        Limb targetLimb = Limb.none;

        Vector3 targetPos;
        // The target point is the dropped item, else the booby-trap spot, else the carrying
        // inventory, each raised by FADE_IN_TIME. Random.Range with int bounds excludes the upper
        // bound, so each listed limb is picked half the time; a carried trap aims at no limb.
        if (dropped)
        {
            targetPos = transform.position + Vector3.up * FADE_IN_TIME;
            targetLimb = (UnityEngine.Random.Range(0, 2) == 0 ? Limb.head : Limb.leftFoot);
        }
        else if (boobyTrappedEntity != null)
        {
            targetPos = boobyTrapLocation + Vector3.up * FADE_IN_TIME;
            targetLimb = (UnityEngine.Random.Range(0, 2) == 0 ? Limb.torso : Limb.leftHand);
        }
        else
        {
            targetPos = container.transform.position + Vector3.up * FADE_IN_TIME;
        }

        List<int> seenByEntities = new List<int>();

        // For smoke, a line-of-sight re-evaluation first records which entities currently detect
        // the trap, and those are forced to re-evaluate on the next frame.
        if (itemData.trapProperties.smokeGrenade)
        {
            RevalInfo revalInfo = LOSManager.GetInstance().GetRevalInfo(photonView.viewID);
            LOSManager.GetInstance().Reval(revalInfo, true);
            seenByEntities.AddRange(revalInfo.detectedBy);
        }

        photonView.RPC("PlayTrapExplosionEffect", PhotonTargets.All, targetPos, (int)itemData.trapProperties.trapAttackMode.visualDamageType);
        SpecialEffect effect = AssetDB.GetInstance().GetPrefab<SpecialEffect>(itemData.trapProperties.trapAttackMode.attackFxID);

        Debug.Log("Smoke hide " + seenByEntities.Count);
        if (itemData.trapProperties.smokeGrenade)
        {
            foreach (int entity in seenByEntities)
            {
                LOSManager.GetInstance().ForceRevalNextFrame(entity);
            }
        }

        photonView.RPC("HideBody", PhotonTargets.All);

        // The post-increment fires exactly shots times counting from 0: with 3 shots the counter
        // tests 0, 1 and 2. Each wait is the effect duration divided by shots, so 3 shots over a
        // 1.5 s effect are 0.5 s apart; with no effect prefab the wait is zero.
        while (attackCounter++ < attackData.fireMode.shots)
        {
            ShotHolder results = GameManager.GetInstance().gameMechanics.ShootAt(targetPos, null, this, targetLimb, attackData);
            weaponController.CreateProjectile(results, attackData);
            yield return new WaitForSeconds((effect != null ? effect.attackDuration : 0f) / attackData.fireMode.shots);
        }

        // A second re-evaluation after the shots appends the new detectors to the earlier list, so
        // both sets are re-evaluated next frame.
        if (itemData.trapProperties.smokeGrenade)
        {
            RevalInfo revalInfo = LOSManager.GetInstance().GetRevalInfo(photonView.viewID);
            LOSManager.GetInstance().Reval(revalInfo, true);
            seenByEntities.AddRange(revalInfo.detectedBy);
            Debug.Log("Smoke reveal " + seenByEntities.Count);
            foreach (int entity in seenByEntities)
            {
                LOSManager.GetInstance().ForceRevalNextFrame(entity);
            }
        }

        // An exploding carried trap takes its whole stack out of the inventory.
        if (container != null)
        {
            container.Remove(this, GetAmount());
        }

        // The 0.4 s wait outlasts HideBody's 0.2 s delay before the object is destroyed.
        yield return new WaitForSeconds(0.4f);
        GameManager.GetInstance().NetDestroy(gameObject);
    }

    /// <summary>
    /// The pooled effect from this client's last trap explosion; OnDestroy returns it to the pool.
    /// </summary>
    GameObject activeAttackFX = null;
    [PunRPC]
    public void PlayTrapExplosionEffect(Vector3 targetLocation, int visualDamage)
    {
       SetSneakRPC(false);
       SetVisible(true, true);
       if (itemData.trapProperties.trapAttackMode.attackFxID != AssetDB.ASSET_ID_NONE)
       {
            activeAttackFX = AssetDB.GetInstance().GetPooledInstance<SpecialEffect>(itemData.trapProperties.trapAttackMode.attackFxID, targetLocation, Quaternion.identity);
            SpecialEffect effect = activeAttackFX.GetComponent<SpecialEffect>();
            effect.Play(IsOwnedBy(PhotonNetwork.player));
       }
    }

    [PunRPC]
    public IEnumerator HideBody()
    {
        yield return new WaitForSeconds(0.2f);
        Utilities.SetObjectVisibility(instance.gameObject, false);
        Rigidbody rbody = this.gameObject.GetComponent<Rigidbody>();
        rbody.isKinematic = true;
    }

    // Get the item's "stealth value" which is the  planter's trap level * the trap skill booster
    public int GetActiveTrapSkillRequirement()
    {
        // Returns the planter's raw skill level; the multiplied value comes from GetStealthStat.
        return planterTrapSkillLevel;
    }

    /// <summary>
    /// Example: a skill level of 3 with a multiplier of 2 gives 6; a trap with no recorded skill
    /// has stealth 0.
    /// </summary>
    public override float GetStealthStat()
    {
        return planterTrapSkillLevel * AssetDB.GetInstance().balanceData.trapSneakSkillMultiplier;
    }
    
    /// <summary>
    /// Only the master reacts, only for armed proximity traps, and only to enemy visible entities.
    /// A unit with enableAI off gets a disarm roll and on success is stuck on the trap through
    /// StuckOnTrap instead of setting it off. AI units and vehicles set it off at once, and other
    /// entity types are ignored.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (this.gameObject != null && trapActive && PhotonNetwork.isMasterClient && itemData.trapProperties.activation == TrapActivation.Proximity)
        {
            Entity otherEntity =  other.GetComponent<Entity>();
            if (otherEntity != null && otherEntity.gameObject != null && otherEntity is VisibleEntity && GameManager.GetInstance().IsEnemy(this, otherEntity))
            {
                if(otherEntity.entityType == EntityType.Unit)
                {
                    UnitController unit = (UnitController)(otherEntity);
                    if (!unit.enableAI && GameManager.GetInstance().gameMechanics.Roll(GameManager.GetInstance().gameMechanics.GetDisarmChance(this, unit)))
                    {
                        unit.StuckOnTrap(this);
                    }
                    else
                    {
                        this.TrapExplosion();
                    }
                }else if (otherEntity.entityType == EntityType.Vehicle)
                {
                    this.TrapExplosion();
                }
            }
        }
    }

    /// <summary>
    /// Leaving the trigger area also sets the trap off for enemy units. A unit with the Mine_Kicker
    /// perk gets Roll(50.0f) first, and when it passes, the explosion is skipped; vehicles and
    /// other types are ignored on exit.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if (this.gameObject != null && trapActive && PhotonNetwork.isMasterClient && itemData.trapProperties.activation == TrapActivation.Proximity)
        {
            Entity otherEntity = other.GetComponent<Entity>();
            if (otherEntity != null && otherEntity.gameObject != null && otherEntity is VisibleEntity && GameManager.GetInstance().IsEnemy(this, otherEntity))
            {
                if (otherEntity.entityType == EntityType.Unit)
                {
                    UnitController unit = (UnitController)(otherEntity);
                    if (unit.charInfo.HasPerk(PerkID.Mine_Kicker) && GameManager.GetInstance().gameMechanics.Roll(50.0f))
                    {
                        return;
                    }
                    this.TrapExplosion();
                }
            }
        }
    }

    ////////////////////////////////////////////////////////
    //DestructibleEntity

    public override bool IsOwnedBy(PhotonPlayer networkPlayer)
    {
        // Ownership resolves through the player list; an unknown owner ID or a null player means
        // not owned.
        if (ownerPlayerID != -1 && networkPlayer != null)
        {
            PlayerInfo playerInfo = GameManager.GetInstance().FindPlayerInfo(ownerPlayerID);
            if (playerInfo == null)
            {
                return false;
            }
            return networkPlayer.Equals(playerInfo.photonPlayer);
        }
        return false;
    }

    /// <summary>
    /// Plain ID comparison; an owner of -1 is never matched, not even by -1.
    /// </summary>
    public override bool IsOwnedBy(int playerID)
    {
        if (ownerPlayerID != -1)
        {
            return playerID.Equals(ownerPlayerID);
        }
        return false;
    }

    public override PhotonPlayer GetOwner()
    {
        if (ownerPlayerID != -1)
        {
            PlayerInfo playerInfo = GameManager.GetInstance().FindPlayerInfo(ownerPlayerID);
            return playerInfo != null ? playerInfo.photonPlayer : null;
        }
        return null;
    }

    /// <summary>
    /// Fallback for unowned items with a team: if the map's team data has addAIWhenEmpty, the first
    /// player GetPlayersInTeam returns for that team is credited; otherwise the result is -1.
    /// </summary>
    public override int GetOwnerPlayerID()
    {
        if (ownerPlayerID != -1)
        {
            return ownerPlayerID;
        }
        else if (team != -1 && GameManager.GetInstance() != null)
        {
            TeamData teamData = GameManager.GetInstance().currentMapData.teams[team];
            if (teamData.addAIWhenEmpty)
            {
                return GameManager.GetInstance().GetPlayersInTeam(team, false)[0].playerID;
            }
        }
        return -1;
    }

    public override string GetDisplayName()
    {
        return itemData.GetDisplayName();
    }

    /// <summary>
    /// Perk checks on the trap are answered by the planter unit, so its perks apply to the trap;
    /// with no planter, none apply.
    /// </summary>
    public override bool HasPerk(PerkID perkID)
    {
        if (planterUnit != null)
        {
            return planterUnit.HasPerk(perkID);
        }
        return false;
    }

    /// <summary>
    /// An armed trap counts as destructible with 1 of 1 HP, and ApplyShotResult detonates it for
    /// any shot result, whatever the damage.
    /// </summary>
    public override bool IsDestructible()
    {
        return trapActive;
    }

    public bool IsTrapActive()
    {
        return trapActive;
    }

    public override float GetCurrentHP()
    {
        return (trapActive ? 1 : 0);
    }

    public override float GetMaxHP()
    {
        return (trapActive ? 1 : 0);
    }

    public override void ApplyShotResult(ShotResult result, DestructibleEntity shooter)
    {
        TrapExplosion();
    }

    /// <summary>
    /// The model follows the requested visibility. Trap indicators show only on armed traps that
    /// are both visible and flagged showIndicator, while the target indicator tracks isTargeted
    /// alone.
    /// </summary>
    protected override void SetRendererVisiblility(bool visible)
    {
        if (instance != null)
        {
            Utilities.SetObjectVisibility(instance.gameObject, visible);
        }

        if (trapActive)
        {
            indicator.SetActive(visible && showIndicator);
            if (minimapIndicator != null)
            {
                minimapIndicator.SetActive(visible && showIndicator);
            }
            targetIndicator.SetActive(isTargeted);
        }
        else
        {
            indicator.SetActive(false);
            if (minimapIndicator != null)
            {
                minimapIndicator.SetActive(false);
            }
            targetIndicator.SetActive(false);
        }
    }
    
    /// <summary>
    /// Includes inactive child renderers; an item with no model has nothing to fade.
    /// </summary>
    protected override Renderer[] GetFadingRenderers()
    {
        if (instance != null)
        {
            return instance.GetComponentsInChildren<Renderer>(true);
        }
        return new Renderer[0];
    }
    
    //////////////////////////////////////////////////////////////
    /// Serialization

    public override void LoadSavedState(EntitySaveData data)
    {
        base.LoadSavedState(data);
        InitItem(data.itemRef.itemID);
        SetAmount(data.itemRef.amount);
        if (data.locked)
        {
            // The saved planter entity ID is turned into a view ID because ActivateTrap looks the
            // planter up with FindEntityById; 0 stays 0, meaning no planter.
            int ownerTeam = (data.lastCarrierTeam == 0 ? 0 : Entity.usedEntityIDs[data.lastCarrierTeam].photonView.viewID);
            ActivateTrap(data.ownerPlayer, ownerTeam, data.charGMIndex);  

            if (data.targetEntity != 0)
            {
                Entity.usedEntityIDs[data.targetEntity].SetBoobyTrap(photonView.viewID);
                boobyTrappedEntity.SetBoobyTrapHidden(data.crouching);
            }
        }
        if (data.state)
        {
            // Dropped without physics or force and with lastOwner 0, so no visibility state is
            // copied; indicators show only for armed traps.
            Drop(data.position.V3, data.rotation.Q, false, Vector3.zero, 0, data.team, data.locked);
        }
        // Loaded ammo is recreated as its own item and sent to peers through SynchWeapon.
        if (data.loadedAmmoRef != null && weaponController != null)
        {
            this.weaponController.ammo = LoadItemRef(data.loadedAmmoRef, true);           
            weaponController.SynchWeapon();
        }
        // Applied last so the saved sneak state replaces whatever DropRPC set.
        SetSneakRPC(data.sneaking);
    }

    public override void SaveState(EntitySaveData data)
    {
        base.SaveState(data);
        data.state = this.dropped;

        data.locked = trapActive;
        data.charGMIndex = planterTrapSkillLevel;//This is a combination of 2 things, if we are active, this is the planter's skill level, otherwise this is the charGMindex : used for something in baseclass

        data.itemRef = new ItemRef(itemData.assetID, GetAmountFloat());
        
        data.ownerPlayer = ownerPlayerID;
        data.lastCarrierTeam = (planterUnit == null ? 0 : planterUnit.entityID);
        // Booby-trap data goes out first; if the item is also dropped, the block below overwrites
        // data.position with the model's position.
        if (boobyTrappedEntity != null)
        {
            data.targetEntity = boobyTrappedEntity.entityID;
            data.position = new Vector3Serializer(boobyTrapLocation);
            data.crouching = boobyTrappedEntity.GetBoobyTrapHidden();
        }
        // Position and rotation are read from the model, so a dropped item needs one when saved.
        if (dropped)
        {
            data.position = new Vector3Serializer(instance.transform.position);
            data.rotation = new QuaternionSerializer(instance.transform.rotation);
        }
        data.sneaking = sneaking;
        //for weapons
        if (weaponController != null && weaponController.ammo != null && weaponController.ammo.amount > 0)
        {
            data.loadedAmmoRef = ItemRef.FromItem(weaponController.ammo);
        }
    }
}
