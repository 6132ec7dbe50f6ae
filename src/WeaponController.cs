/*
 * Runs the shooting logic for one weapon, trap or grenade item on a Photon-networked Unity object.
 * It tracks the active fire mode, the loaded ammo stack, the shot count within a burst and the
 * cooldown. Shoot is called once per shot of a burst, and each call runs DoAttack. DoAttack gets
 * shot results from the game mechanics, spends ammo from the loaded stack, an inventory stack or
 * the item itself, then spawns a projectile locally and, through RPCs, on the other clients.
 * Effective weapon properties and cooldown depend on the mode, the ammo and the owner;
 * CalculateCurrentProperties rebuilds them and is called by SetCurrentMode and ReloadNow.
 * WeaponEquiped supplies the owner and muzzle that effects, animations and projectiles rely on,
 * and the master client pushes ammo, mode, cooldown and aim state to the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Photon;

using UnityEngine;

/// <summary>
/// WeaponController takes care of all weapon logic. It is attached to any weapon that can shoot.
/// </summary>
[Serializable]
public class WeaponController : Photon.MonoBehaviour
{
    // Weapons it's attached to.
    private Item weaponItem;
    // Current owner.
    private DestructibleEntity ownerEntity;

    /// <summary>
    /// Loaded magazine stack: its amount is the count GetAmmoCount reports, and null means nothing
    /// is loaded. Its ammo modifier is folded into the current properties.
    /// </summary>
    public Item ammo;
    /// <summary>
    /// Shots already taken in the current burst, compared against currentMode.shots and cleared by
    /// Reset.
    /// </summary>
    private float shotsFired;
    private FireMode currentMode;
    /// <summary>
    /// Base properties with the mode modifier and then the ammo modifier applied; built lazily by
    /// GetCurrentProperties when null.
    /// </summary>
    private WeaponProperties currentProperties;
    // Keep track of latest shot for unit to keep track of it to trigger atack set animations
    private ShotHolder shotHolder;

    /// <summary>
    /// Muzzle effects for the current mode. SetCurrentMode destroys and recreates them, and they
    /// stay null when there is no model instance or muzzle.
    /// </summary>
    private SpecialEffect preAttackFXInstance;
    private SpecialEffect attackFXInstance;
    private SpecialEffect postAttackFXInstance;
    /// <summary>
    /// Indexed like weaponModelProperties.reloadFxID; an entry stays null where its ID is
    /// ASSET_ID_NONE, and PlayReloadSFX skips such entries.
    /// </summary>
    private SpecialEffect[] reloadFXInstances;
    private SpecialEffect emptyFXInstance;
    private SpecialEffectSequence loadedFXInstance;

    /// <summary>
    /// Item whose model is currently displayed on the weapon. UpdateLoadedFX compares it with ammo
    /// to detect that the loaded stack changed.
    /// </summary>
    private Item shownAmmo;
    /// <summary>
    /// Limb to aim at, sent to ShootAt only while the current mode allows aiming.
    /// </summary>
    private Limb aimTarget = Limb.none;

    internal int hitChanceThreshold = 33;
    /// <summary>
    /// Time since level load when the last burst ended or a client projectile was spawned; together
    /// with currentCooldown it decides IsCoolingDown.
    /// </summary>
    public float lastShotTime = 0;
    /// <summary>
    /// Cached result of GetCoolDownLength for the owner, overwritten directly by NetUpdateWeapon on
    /// clients.
    /// </summary>
    private float currentCooldown;
    public float trapTimerOrChannel = 2f;
    
    /// <summary>
    /// Most recent client-side projectile; AddProjectileTarget RPCs attach their targets to it.
    /// </summary>
    private Projectile lastProjectile;

    /// <summary>
    /// Set from outside; WeaponEquiped hands it the model's Animator and weapon animations.
    /// </summary>
    internal MecanimControl animControl;
    /// <summary>
    /// Assigned by WeaponEquiped; GetMuzzle returns it and callers fall back to the shooter's first
    /// visibility source when it is null.
    /// </summary>
    internal Transform muzzle;

    private void Awake()
    {
        // Needs an Item component on the same GameObject.
        weaponItem = GetComponent<Item>();
        // Traps take their single attack mode from the trap properties, while other items start on
        // the first entry of fireModes, which must therefore not be empty.
        if (weaponItem.itemData.itemType == ItemType.Trap)
        {
            SetCurrentMode(weaponItem.itemData.trapProperties.trapAttackMode);
        }
        else
        {
            SetCurrentMode(weaponItem.itemData.weaponDefinition.fireModes[0]);
        }
        
        // ownerEntity is still null here, so the cooldown computed now is the mode's unscaled
        // cooldown until WeaponEquiped recomputes it.
        CalculateCurrentProperties();
        // Starts with an empty burst.
        Reset();
    }

    /// <summary>
    /// Returns true when the burst is over and false when more shots remain. With mode.shots = 3,
    /// the first two calls fire and return false, and the third fires, resets, stamps lastShotTime
    /// and returns true.
    /// </summary>
    public bool Shoot(Vector3 target, DestructibleEntity primaryTarget, DestructibleEntity shooter, Inventory inventory, out bool abort)
    {
        abort = false;
        // A shot happens only with usable ammo and while the burst still has shots left.
        if (HasAmmoToShoot(inventory) && shotsFired < currentMode.shots)
        {
            DoAttack(target, primaryTarget, shooter, inventory);
            shotsFired++;

            // The burst ends on its last shot, and stamping lastShotTime here starts the cooldown
            // measured by IsCoolingDown.
            if (shotsFired >= currentMode.shots)
            {
                Reset();
                lastShotTime = Time.timeSinceLevelLoad;
                return true;
            }
            return false;
        }
        // Reached when ammo ran out part-way through a burst: abort is reported and every client
        // stops the attack effect and plays the empty sound.
        if (shotsFired < currentMode.shots)
        {
            abort = true;
            photonView.RPC("AbortShootFX", PhotonTargets.All, true);
        } 
        // Whether the burst finished or was aborted, the counter is cleared and the cooldown
        // starts now.
        Reset();
        lastShotTime = Time.timeSinceLevelLoad;
        return true;
    }

    /// <summary>
    /// Resolves one shot: hit results first, then ammo accounting, then projectile spawning, and
    /// finally removal of a spent self-consuming item.
    /// </summary>
    void DoAttack(Vector3 target, DestructibleEntity primaryTarget, DestructibleEntity shooter, Inventory inventory)
    {
        GameMechanics gm = GameManager.GetInstance().gameMechanics;
        AttackData attackData = GetAttackData();

        // The returned holder's shotResults drive both whether ammo is spent and whether a
        // projectile is spawned.
        shotHolder = gm.ShootAt(target, primaryTarget, shooter, GetAimTarget(), attackData);

        bool destroyAmmo = false;
        // The mode fires the weapon's own caliber, so the loaded stack or the item itself is used;
        // otherwise the alternate-caliber branch below draws from inventory.
        if (currentMode.caliber == weaponItem.itemData.weaponDefinition.caliber)
        {
            //this is when skill item is used (and equipped in special slot)
            if (weaponItem.itemData.weaponDefinition.caliber == Caliber.type_Special_Self)
            {
                // Self-consuming items spend one unit of the weapon item itself from the
                // inventory.
                Item result = inventory.Remove(weaponItem, 1);
                InventorySlot itemSlot = inventory.GetItemsSlot(weaponItem);
                // In the special slot the item is destroyed once none are left; elsewhere it is
                // destroyed when the removal returned nothing.
                if (itemSlot == InventorySlot.Special && inventory.GetAmountOfItem(weaponItem) == 0)
                {
                    destroyAmmo = true;
                }
                if (itemSlot != InventorySlot.Special && result == null)
                {
                    destroyAmmo = true;
                }
                // Records what was spent so the projectile can carry it: the removed item, or the
                // weapon item when removal returned null.
                shotHolder.usedAmmoItem = result == null ? weaponItem : result;
            }
            else if (ammo != null && currentMode.ammoConsumptionPerShot > 0)
            {
                // Ammo is spent on any hit, or on every shot when misses are not ignored. With
                // ignoreMissedShots set and zero results, nothing is consumed.
                if (shotHolder.shotResults.Length > 0 || currentMode.ignoreMissedShots == false)
                {
                    // Math.Abs keeps this a subtraction even if consumption is configured as a
                    // negative number.
                    ammo.AddAmount(-Math.Abs(currentMode.ammoConsumptionPerShot));
                }
                // For reclaimable projectiles, one unit is split off the loaded stack and handed
                // on as usedAmmoItem.
                if (AssetDB.GetInstance().GetPrefab<Projectile>(GetProjectileRef(attackData)).reclaimable)
                {
                    shotHolder.usedAmmoItem = ammo.Split(1);
                }
            }
        }
        else if (currentMode.ammoConsumptionPerShot > 0)
        {
            //this is when alternate fire mode is used, for example shotguns fire shells by default, but can also shoot slugs
            Item newAmmo = GetCompatibleAmmo(inventory, currentMode.caliber);
            newAmmo.AddAmount(-Math.Abs(currentMode.ammoConsumptionPerShot));
            if (AssetDB.GetInstance().GetPrefab<Projectile>(GetProjectileRef(attackData)).reclaimable)
            {
                shotHolder.usedAmmoItem = newAmmo.Split(1);
            }
            // A stack emptied by this shot is taken out of the inventory.
            if (newAmmo.GetAmount() <= 0)
            {
                inventory.Remove(newAmmo);
            }
        }

        // A projectile is spawned only if the mode or ammo names one, and then only on a hit or
        // when misses are not ignored.
        bool fired = false;
        if (GetProjectileRef(attackData) != AssetDB.ASSET_ID_NONE)
        {
            if (shotHolder.shotResults.Length > 0 || currentMode.ignoreMissedShots == false)
            {
                CreateProjectile(shotHolder, attackData);
                fired = true;
            }
        }
        // A melee swing with no projectile and no results reports a miss event for the shooter.
        if (!fired && shotHolder.shotResults.Length == 0 && currentMode.usedSkill == Skill.Melee)
        {
            GameManager.GetInstance().SendSystemEvent(shooter.photonView.viewID, SystemEvent.Missed);
        }
        // Spent self-consuming items are destroyed on the unit across the network, then dropped
        // from their slot and the inventory is resynchronized.
        if (destroyAmmo)
        {
            if (shooter is UnitController)
            {
                shooter.photonView.RPC("DestroyEquipedItem", PhotonTargets.All);
            }
            InventorySlot itemSlot = inventory.GetItemsSlot(weaponItem);
            if (itemSlot != InventorySlot.None)
            {
                inventory.DropFromSlot(itemSlot);
                inventory.Synchronize(inventory.photonView);
            }
        }
    }

    /// <summary>
    /// Snapshot of weapon, mode, loaded ammo and properties for ShootAt and projectile lookup.
    /// </summary>
    public AttackData GetAttackData()
    {
        return new AttackData
        {
            weapon = weaponItem,
            fireMode = GetCurrentMode(),
            ammo = this.ammo,
            weaponProps = GetCurrentProperties()
        };
    }

    /// <summary>
    /// Loads from inventory. Weapons with no magazine do nothing, and an explicitly given ammo type
    /// must be compatible. Without one, it keeps the current type if the inventory holds more of
    /// it, otherwise it picks the best compatible stack.
    /// </summary>
    public void ReloadNow(Inventory inventory, Item newAmmo, bool loadFully)
    {
        if (GetCurrentProperties().magazineSize == 0)
        {
            return;
        }
        if (newAmmo != null)
        {
            if (IsAmmoCompatible(newAmmo) == false)
            {
                return;
            }
        }
        else
        { 
            if (ammo == null || inventory.GetAmountOfItem(ammo) == 0)
            {
                newAmmo = GetCompatibleAmmo(inventory, weaponItem.itemData.weaponDefinition.caliber);
            }
            else
            {
                newAmmo = ammo;
            }
        }
        
        int existingCount = 0;

        // A non-empty loaded stack goes back to the inventory. Its count is carried only when it
        // is the same ammo, so a partial reload tops up instead of discarding rounds.
        if (ammo != null && ammo.GetAmount() > 0)
        {
            if (ammo.Equals(newAmmo))
            {
                existingCount = ammo.GetAmount();
            }
            inventory.Add(ammo);
        }
        else
        {
            // An empty loaded stack with a network view is destroyed over the network instead of
            // being returned.
            if (ammo != null && ammo.photonView.viewID != 0)
            {
                GameManager.GetInstance().NetDestroy(ammo.gameObject);
            }
        }

        // Magazine 6, reloadAmount 2, 3 rounds of the same ammo loaded: min(6, 3 + 2) = 5 are
        // taken back out. With loadFully set, the full 6 are requested.
        int newCount = loadFully ? GetCurrentProperties().magazineSize 
            : Math.Min(GetCurrentProperties().magazineSize, existingCount + GetCurrentProperties().reloadAmount);

        // Whatever the inventory removal returns becomes the new loaded stack.
        ammo = inventory.Remove(newAmmo, newCount);

        // Rebuilds the properties and cooldown so the new ammo modifier takes effect.
        CalculateCurrentProperties();

        if (ammo == null)
            Debug.LogError("Ammo is null");
    }

    /// <summary>
    /// lastShotTime 10 and cooldown 2 give true until 12 seconds after level load.
    /// </summary>
    public bool IsCoolingDown()
    {
        return lastShotTime + currentCooldown > Time.timeSinceLevelLoad;
    }

    /// <summary>
    /// Note; this is tied to attacking unit's attack speed.
    /// </summary>
    public float GetCoolDownLength(DestructibleEntity shooter)
    {
        // Without a shooter the mode's base cooldown is used.
        if (shooter == null)
        {
            return currentMode.cooldown;
        }
        // Attack speed 1 keeps the cooldown, 1.5 halves it, and 2 reduces it to zero. A 3-second
        // mode at speed 1.5 gives 3 × 0.5 = 1.5 s.
        return currentMode.cooldown * (2f - shooter.GetAttackSpeed(currentMode.usedSkill));
    }

    /// <summary>
    /// Returns the fraction of the cooldown already elapsed, not the time left. lastShotTime 10,
    /// now 11 and cooldown 2 give 0.5, and the value keeps growing past 1. A zero cooldown makes
    /// the float division yield infinity or NaN.
    /// </summary>
    public float GetCoolDownRemaining()
    {
        return (Time.timeSinceLevelLoad - lastShotTime) / currentCooldown;
    }

    [PunRPC]
    public void PlayAttackFX(int index)
    {
        // Effects count as relevant only on the client that owns the weapon's owner.
        PlayAttackFX(index, ownerEntity != null && ownerEntity.IsOwnedBy(PhotonNetwork.player));
    }

    public void PlayAttackFX(int index, bool relevant)
    {
        // Index 0 is the pre-attack effect, 1 the attack effect and 2 the post-attack effect; any
        // other index and missing instances do nothing.
        switch (index)
        {
            case 0:
                if (preAttackFXInstance != null)
                {
                    preAttackFXInstance.Play(relevant);
                }
                break;
            case 1:
                if (attackFXInstance != null)
                {
                    attackFXInstance.Play(relevant);
                }
                break;
            case 2:
                if (postAttackFXInstance != null)
                {
                    postAttackFXInstance.Play(relevant);
                }
                break;
        }
    }

    [PunRPC]
    public void AbortShootFX(bool outOfAmmo)
    {
        // Stops the looping attack effect. The empty-magazine sound plays only when the abort was
        // for lack of ammo and a model is shown.
        if (attackFXInstance != null)
        {
            attackFXInstance.Stop();
        }
        if (weaponItem.GetActiveInstance() != null && outOfAmmo)
        {
            PlayEmptyMagSFX();
        }
    }

    [PunRPC]
    public void PlayReloadSFX(int index)
    {
        // Out-of-range or unset indices are ignored. Playback is relevant only for a unit the
        // local player owns and has selected, and it requires ownerEntity to be set.
        if (reloadFXInstances != null && index < reloadFXInstances.Length && reloadFXInstances[index] != null)
        {
            reloadFXInstances[index].Play(ownerEntity.IsOwnedBy(PhotonNetwork.player) && ownerEntity is UnitController && ((UnitController)ownerEntity).isSelected);
        }
    }

    [PunRPC]
    public void PlayEmptyMagSFX()
    {
        if (emptyFXInstance != null)
        {
            // Uses the same relevance rule as the reload sounds: a locally owned, selected unit.
            emptyFXInstance.Play(ownerEntity.IsOwnedBy(PhotonNetwork.player) && ownerEntity is UnitController && ((UnitController)ownerEntity).isSelected);
        }
    }

    /// <summary>
    /// Called for attackset to play attack animations
    /// </summary>
    public void PlayAnimation(AnimationSlot slot, AttackType attackSlot, float startTime, float speed)
    {
        // Without a spawned model there is no weapon type to look animations up by.
        if (weaponItem.GetActiveInstance() == null)
        {
            return;
        }
        // The lookup always uses the standing stance and is keyed by the model's weapon type and
        // the attack slot; a missing entry is skipped.
        AnimationData animationData = animControl.GetAnimationData(slot, Stance.Stand, weaponItem.GetActiveInstance().weaponModelProperties.weaponType, attackSlot);
        if (animationData == null)
        {
            return;
        }

        animControl.SetSpeed(animationData, speed);
        animControl.Play(animationData, startTime);
    }

    public int GetAmmoCount()
    {
        // Zero when nothing is loaded.
        return ammo == null? 0 : ammo.GetAmount();    
    }

    public Item GetWeaponItem(){
        return weaponItem;
    }

    public bool HasAmmoToShoot(Inventory inventory)
    {
        // Modes that consume nothing, self-consuming modes and caliber 0 can always fire.
        if (GetCurrentMode().ammoConsumptionPerShot == 0 || currentMode.caliber == Caliber.type_Special_Self || currentMode.caliber == 0)
            return true;

        // Alternate-caliber modes draw directly from the inventory, while the primary caliber
        // needs rounds in the loaded stack.
        if (currentMode.caliber != weaponItem.itemData.weaponDefinition.caliber)
        {
            return GetCompatibleAmmo(inventory, GetCurrentMode().caliber) != null;
        }
        return GetAmmoCount() > 0;
    }

    /// <summary>
    /// Checks run in order, and each failing check overwrites the previous result, so the last one
    /// that fails is reported. A left arm broken on a two-handed, non-leg weapon plus a race
    /// restriction yields CantUse_Race_Restricted, and two broken arms outrank one.
    /// </summary>
    public WeaponUseValidation CanUnitUseWeapon(UnitController owner, Inventory inventory)
    {
        WeaponUseValidation validation = WeaponUseValidation.CanUse;
        if (owner.charInfo.status.leftArmBroken && weaponItem.weaponController.currentMode.legAttack == false && weaponItem.itemData.weaponDefinition.baseProperties.oneHanded == false)
        {
            validation = WeaponUseValidation.CantUse_BrokenArm;
        }
        if (owner.charInfo.status.rightArmBroken && weaponItem.weaponController.currentMode.legAttack == false && weaponItem.itemData.weaponDefinition.baseProperties.oneHanded == false)
        {
            validation = WeaponUseValidation.CantUse_BrokenArm;
        }
        if (owner.charInfo.status.leftArmBroken && owner.charInfo.status.rightArmBroken && weaponItem.weaponController.currentMode.legAttack == false)
        {
            validation = WeaponUseValidation.CantUse_BrokenBothArms;
        }
        if (weaponItem.weaponController.currentMode.legAttack)
        {
            if (owner.charInfo.status.leftLegBroken || owner.charInfo.status.rightLegBroken)
            {
                validation = WeaponUseValidation.CantUse_BrokenLeg;
            }
        }
        // An empty restriction list allows every race.
        if (weaponItem.itemData.collectibleProps.restrictedRaces.Count > 0 &&
            weaponItem.itemData.collectibleProps.restrictedRaces.Contains(owner.charInfo.race) == false)
        {
            validation = WeaponUseValidation.CantUse_Race_Restricted;
        }
        return validation;
    }

    /// <summary>
    /// With an explicit ammo item, only its inventory stock is checked and compatibility is left to
    /// ReloadNow. Alternate-caliber modes always return false.
    /// </summary>
    public bool CanReload(Inventory inventory, Item newAmmo = null)
    {
        if (newAmmo != null)
        {
            return inventory.GetAmountOfItem(newAmmo) > 0;
        }
        if (currentMode.caliber == weaponItem.itemData.weaponDefinition.caliber)
        {
            // If more of the loaded compatible type is in the inventory, reloading is possible.
            if (ammo != null && IsAmmoCompatible(ammo))
            {
                if (inventory.GetAmountOfItem(ammo) > 0)
                {
                    return true;
                }
                else
                {
                    // With no more of the loaded type but rounds still in the magazine, no reload
                    // is offered; only an empty magazine falls through to any other compatible
                    // stack.
                    if (ammo.GetAmount() > 0)
                    {
                        return false;
                    }
                    return GetCompatibleAmmo(inventory, weaponItem.itemData.weaponDefinition.caliber) != null;
                }
            }
            else
            {
                return GetCompatibleAmmo(inventory, weaponItem.itemData.weaponDefinition.caliber) != null;
            }
        }
        return false;
    }

    /// <summary>
    /// Candidates are sorted by descending cost per unit, then by display name, and the first match
    /// wins, so the most expensive compatible stack is chosen. Returns null when nothing matches.
    /// </summary>
    public Item GetCompatibleAmmo(Inventory inventory, Caliber caliber)
    {
        // Bow weapons accept any item flagged as bow ammo, searched across all inventory items
        // instead of only Ammo-typed ones.
        if (caliber == Caliber.type_Special_Arrow)
        {
            List<Item> itemList = new List<Item>(inventory.items);
            itemList = itemList
                .OrderByDescending(x => x.itemData.collectibleProps.costPerUnit)
                .ThenBy(x => x.GetDisplayName())
                .ToList();
            for (int i = 0, count = itemList.Count; i < count; i++)
            {
                Item item = itemList[i];
                if (item.itemData.collectibleProps.bowAmmo)
                {
                    return item;
                }
            }
        }
        else 
        { 
            List<Item> itemList = inventory.GetItemsOfType(ItemType.Ammo);
            itemList = itemList
            .OrderByDescending(x => x.itemData.collectibleProps.costPerUnit)
            .ThenBy(x => x.GetDisplayName())
            .ToList();
            if (itemList.Count > 0)
            {
                for (int i = 0, count = itemList.Count; i < count; i++)
                {
                    Item item = itemList[i];
                    // Other calibers need an Ammo item whose caliber equals the requested one.
                    if (item.itemData.ammoProps.caliber.Equals(caliber))
                    {
                        return item;
                    }
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Matches against the weapon's own caliber, not the current mode's, and returns every match in
    /// the same cost-then-name order as GetCompatibleAmmo.
    /// </summary>
    public List<Item> GetAllCompatibleAmmo(Inventory inventory)
    {
        List<Item> compatibleAmmos = new List<Item>();
        if (weaponItem.itemData.weaponDefinition.caliber == Caliber.type_Special_Arrow)
        {
            List<Item> itemList = inventory.items;
            foreach (Item item in itemList)
            {
                if (item.itemData.collectibleProps.bowAmmo)
                {
                    compatibleAmmos.Add(item);
                }
            }
        }
        else 
        { 
            List<Item> itemList = inventory.GetItemsOfType(ItemType.Ammo);
            if (itemList.Count > 0)
            {
                foreach (Item item in itemList)
                {
                    if (item.itemData.ammoProps.caliber.Equals(weaponItem.itemData.weaponDefinition.caliber))
                    {
                        compatibleAmmos.Add(item);
                    }
                }
            }
        }
        compatibleAmmos = compatibleAmmos
            .OrderByDescending(x => x.itemData.collectibleProps.costPerUnit)
            .ThenBy(x => x.GetDisplayName())
            .ToList();
        return compatibleAmmos;
    }
    /// <summary>
    /// Sums stack amounts instead of counting stacks, using the weapon's own caliber and the same
    /// bow rule as GetAllCompatibleAmmo.
    /// </summary>
    public int CountAllCompatibleAmmo(Inventory inventory)
    {
        int count = 0;
        if (weaponItem.itemData.weaponDefinition.caliber == Caliber.type_Special_Arrow)
        {
            List<Item> itemList = inventory.items;
            foreach (Item item in itemList)
            {
                if (item.itemData.collectibleProps.bowAmmo)
                {
                    count += item.GetAmount();
                }
            }
        }
        else 
        { 
            List<Item> itemList = inventory.GetItemsOfType(ItemType.Ammo);
            if (itemList.Count > 0)
            {
                foreach (Item item in itemList)
                {
                    if (item.itemData.ammoProps.caliber.Equals(weaponItem.itemData.weaponDefinition.caliber))
                    {
                        count += item.GetAmount();
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Compares against the weapon's base caliber, with bow-ammo items also accepted for bow
    /// weapons; the current mode's caliber is not consulted.
    /// </summary>
    public bool IsAmmoCompatible(Item item)
    {
        if (item == null)
        {
            return false;
        }
        return (item.itemData.ammoProps.caliber.Equals(weaponItem.itemData.weaponDefinition.caliber) 
            || weaponItem.itemData.weaponDefinition.caliber == Caliber.type_Special_Arrow && item.itemData.collectibleProps.bowAmmo);
    }

    public WeaponProperties GetCurrentProperties()
    {
        // Builds lazily when nothing has been computed yet.
        if (currentProperties == null)
        {
            CalculateCurrentProperties();
        }
        return currentProperties;
    }

    public void CalculateCurrentProperties()
    {
        // Starts from the Clone result of the base properties, applies the mode modifier and then
        // the loaded ammo's modifier, and finally recomputes the cooldown for the current owner.
        currentProperties = (WeaponProperties)weaponItem.itemData.weaponDefinition.baseProperties.Clone();
        currentProperties.applyModifier(currentMode.weaponModifier);
        if (ammo != null && ammo != default(Item))
        {
            currentProperties.applyModifier(ammo.itemData.ammoProps.weaponModifier);
        }
        //Note this relies on owner entity being correct; use Wrist.equippedItemEntity or weaponController.ownerEntity
        currentCooldown = GetCoolDownLength(ownerEntity);
    }

    public FireMode GetCurrentMode(){
        return currentMode;
    }

    /// <summary>
    /// Rebuilds the mode's muzzle effects, then clears the burst and recalculates properties.
    /// Effects are created only when a model instance and a muzzle exist, so calling this before
    /// WeaponEquiped leaves them null.
    /// </summary>
    public void SetCurrentMode(FireMode mode)
    {
        //Always reset fx if mode is changed.
        if (attackFXInstance != null)
        {
            Destroy(attackFXInstance.gameObject);
            attackFXInstance = null;
        }
        
        if (preAttackFXInstance != null)
        {
            Destroy(preAttackFXInstance.gameObject);
            preAttackFXInstance = null;
        }

        if (postAttackFXInstance != null)
        {
            Destroy(postAttackFXInstance.gameObject);
            postAttackFXInstance = null;
        }

        if (weaponItem.GetActiveInstance() != null && mode.attackFxID != AssetDB.ASSET_ID_NONE)
        {
            if (GetMuzzle() != null)
            {
                // Each effect is parented to the muzzle so that it follows the weapon as it moves.
                GameObject fxObject = AssetDB.GetInstance().CreateInstance<SpecialEffect>(mode.attackFxID, GetMuzzle().position, GetMuzzle().rotation);
                fxObject.transform.parent = GetMuzzle().transform;
                attackFXInstance = fxObject.GetComponent<SpecialEffect>();
                attackFXInstance.destroyAfterSecs = 0;
            }
        }

        if (weaponItem.GetActiveInstance() != null && mode.preAttackFxID != AssetDB.ASSET_ID_NONE)
        {
            if (GetMuzzle() != null)
            {
                GameObject fxObject = AssetDB.GetInstance().CreateInstance<SpecialEffect>(mode.preAttackFxID, GetMuzzle().position, GetMuzzle().rotation);
                fxObject.transform.parent = GetMuzzle().transform;
                preAttackFXInstance = fxObject.GetComponent<SpecialEffect>();
                preAttackFXInstance.destroyAfterSecs = 0;
            }
        }

        if (weaponItem.GetActiveInstance() != null && mode.postAttackFxID != AssetDB.ASSET_ID_NONE)
        {
            if (GetMuzzle() != null)
            {
                GameObject fxObject = AssetDB.GetInstance().CreateInstance<SpecialEffect>(mode.postAttackFxID, GetMuzzle().position, GetMuzzle().rotation);
                fxObject.transform.parent = GetMuzzle().transform;
                postAttackFXInstance = fxObject.GetComponent<SpecialEffect>();
                postAttackFXInstance.destroyAfterSecs = 0;
            }
        }
        // The mode is assigned before CalculateCurrentProperties so the new mode's modifier and
        // cooldown are used.
        this.currentMode = mode;
        Reset();

        CalculateCurrentProperties();
    }

    public int GetCurrentModeIndex()
    {
        // Gives -1 when the current mode is not in the definition's list.
        return weaponItem.itemData.weaponDefinition.fireModes.IndexOf(currentMode);
    }

    public string GetFiremodeName(int modeIndex)
    {
        // The localization key uses the asset ID as eight uppercase hex digits: asset 255 with
        // mode 1 gives "Items.000000FF.FireMode_1_Name".
        return Texts.GetText("Items." + weaponItem.itemData.assetID.ToString("X8") + ".FireMode_" + modeIndex + "_Name");
    }

    public void SwitchMode()
    {
        SetCurrentMode(GetSwitchedFireMode());
    }

    public FireMode GetSwitchedFireMode()
    {
        int currentModeIndex = weaponItem.itemData.weaponDefinition.fireModes.IndexOf(currentMode);
        // Wraps around: with 3 modes, index 2 goes to 0. An unknown current mode (-1) also yields
        // index 0.
        int newModeIndex = (currentModeIndex + 1) % weaponItem.itemData.weaponDefinition.fireModes.Count;
        return weaponItem.itemData.weaponDefinition.fireModes[newModeIndex];
    }

    public void SynchWeapon()
    {
        // Only the master client broadcasts. Missing ammo is sent as ID 0 with count -1.
        if (PhotonNetwork.isMasterClient)
        {
            photonView.RPC("NetUpdateWeapon", PhotonTargets.Others, ammo == null ? 0 : ammo.photonView.viewID, ammo == null ? -1 : ammo.GetAmount(), GetCurrentModeIndex(), currentCooldown, (int)aimTarget);
        }
    }

    [PunRPC]
    public void NetUpdateWeapon(int ammoId, int ammoCount, int modeIndex, float cooldown, int aimTarget)
    {
        // Resolves the ammo by network ID and forces its amount to the master's count.
        ammo = Utilities.FindItemById(ammoId);
        if (ammo != null)
        {
            ammo.SetAmount(ammoCount);
        }
        // The mode is switched only for a valid index that differs from the current one, so
        // effects are not rebuilt needlessly.
        if (modeIndex >= 0 && modeIndex < weaponItem.itemData.weaponDefinition.fireModes.Count && GetCurrentModeIndex() != modeIndex)
        {
            SetCurrentMode(weaponItem.itemData.weaponDefinition.fireModes[modeIndex]);
        }
        // Assigned after SetCurrentMode, which recomputes the cooldown locally, so the master's
        // value is the one that remains.
        currentCooldown = cooldown;
        this.aimTarget = (Limb)aimTarget;
    }

    [PunRPC]
    public void UpdateLoadedFX()
    {
        // The loaded-and-active effect runs only while rounds are loaded, the mode enables it and
        // the carrying container is currently visible.
        if (GetAmmoCount() > 0 && currentMode.enableActiveAndLoadedFX)
        {
            if (loadedFXInstance != null && !loadedFXInstance.isPlaying)
            {
                VisibleEntity visibility = Utilities.GetCachedComponent<VisibleEntity>(weaponItem.container.gameObject);
                if (visibility != null && visibility.IsVisible())
                {
                    loadedFXInstance.gameObject.SetActive(true);
                    loadedFXInstance.Play();
                }
            }
        }
        else if (loadedFXInstance != null)
        {
            loadedFXInstance.Stop();
            loadedFXInstance.gameObject.SetActive(false);
        }

        // Displays the loaded ammo model on weapons configured to show it.
        if (weaponItem.GetActiveInstance() != null && weaponItem.GetActiveInstance().weaponModelProperties.showLoadedAmmo)
        { 
            if (GetAmmoCount() > 0)
            {
                // The displayed model is rebuilt when the loaded stack changed or its instance has
                // gone.
                if (shownAmmo != ammo || (shownAmmo != null && shownAmmo.GetActiveInstance() == null))
                {
                    if (shownAmmo != null)
                    {
                        shownAmmo.DestroyInstance();
                    }
                    if (ammo != null)
                    {
                        ItemModel instance = ammo.Instantiate(false, false, weaponItem.GetActiveInstance().weaponModelProperties.shownAmmoPosition, LayerMask.NameToLayer("Item"));
                        // Colliders on the displayed round are disabled and made triggers so it
                        // does not physically interact with anything.
                        foreach (Collider collider in instance.GetComponentsInChildren<Collider>())
                        {
                            collider.enabled = false;
                            collider.isTrigger = true;
                        }   
                        Utilities.CloneMaterials(ammo.GetActiveInstance().gameObject);
                    }
                    shownAmmo = ammo;
                }
                VisibleEntity visibility = Utilities.GetCachedComponent<VisibleEntity>(weaponItem.container.gameObject);
                // While the container itself is hidden, the displayed round gets the container's
                // seen, heard, sneaking and popped state.
                if (visibility != null && shownAmmo != null && visibility.IsVisible() == false)
                {
                    shownAmmo.UpdateVisibility(visibility.IsSeen(), visibility.IsHeard(), visibility.IsSneaking(), visibility.IsPopped());

                }
            }
            else if (shownAmmo != null && shownAmmo.GetActiveInstance() != null)
            {
                // An empty magazine removes the displayed round.
                shownAmmo.DestroyInstance();
                shownAmmo = null;
            }
        }
    }

    private void LoadSpecialFX()
    {
        // Creates the reload, empty-magazine and loaded effects from the model's properties,
        // parented to the model. It needs a spawned model instance and is called from
        // WeaponEquiped.
        if (weaponItem.GetActiveInstance() != null && weaponItem.GetActiveInstance().weaponModelProperties.reloadFxID != null && weaponItem.GetActiveInstance().weaponModelProperties.reloadFxID.Length > 0)
        {
            reloadFXInstances = new SpecialEffect[weaponItem.GetActiveInstance().weaponModelProperties.reloadFxID.Length];
            Vector3 position;
            Quaternion rotation;
            // Reload effects spawn at the configured anchor, or at the model root when none is
            // set.
            if (weaponItem.GetActiveInstance().weaponModelProperties.reloadFXPosition != null)
            {
                position = weaponItem.GetActiveInstance().weaponModelProperties.reloadFXPosition.position;
                rotation = weaponItem.GetActiveInstance().weaponModelProperties.reloadFXPosition.rotation;
            }
            else
            {
                position = weaponItem.GetActiveInstance().transform.position;
                rotation = weaponItem.GetActiveInstance().transform.rotation;
            }
            for (int i = 0; i < weaponItem.GetActiveInstance().weaponModelProperties.reloadFxID.Length; i++)
            {
                if (weaponItem.GetActiveInstance().weaponModelProperties.reloadFxID[i] != AssetDB.ASSET_ID_NONE)
                {
                    GameObject fxObject = AssetDB.GetInstance().CreateInstance<SpecialEffect>(weaponItem.GetActiveInstance().weaponModelProperties.reloadFxID[i], position, rotation);
                    fxObject.transform.parent = weaponItem.GetActiveInstance().transform;
                    reloadFXInstances[i] = fxObject.GetComponent<SpecialEffect>();
                    reloadFXInstances[i].destroyAfterSecs = 0;
                }
            }
        }
        if (weaponItem.GetActiveInstance() != null && weaponItem.GetActiveInstance().weaponModelProperties.emptyFxID != AssetDB.ASSET_ID_NONE)
        {
            Vector3 position;
            Quaternion rotation;
            if (weaponItem.GetActiveInstance().weaponModelProperties.emptyFXPosition != null)
            {
                position = weaponItem.GetActiveInstance().weaponModelProperties.emptyFXPosition.position;
                rotation = weaponItem.GetActiveInstance().weaponModelProperties.emptyFXPosition.rotation;
            }
            else
            {
                position = weaponItem.GetActiveInstance().transform.position;
                rotation = weaponItem.GetActiveInstance().transform.rotation;
            }

            GameObject fxObject = AssetDB.GetInstance().CreateInstance<SpecialEffect>(weaponItem.GetActiveInstance().weaponModelProperties.emptyFxID, position, rotation);
            fxObject.transform.parent = weaponItem.GetActiveInstance().transform;
            emptyFXInstance = fxObject.GetComponent<SpecialEffect>();
            emptyFXInstance.destroyAfterSecs = 0;
        }

        // The loaded effect always spawns at the model root.
        if (weaponItem.GetActiveInstance() != null && weaponItem.GetActiveInstance().weaponModelProperties.activeAndLoadedFxID != AssetDB.ASSET_ID_NONE)
        {
            Vector3 position;
            Quaternion rotation;
            
            position = weaponItem.GetActiveInstance().transform.position;
            rotation = weaponItem.GetActiveInstance().transform.rotation;
            
            GameObject fxObject = AssetDB.GetInstance().CreateInstance<SpecialEffectSequence>(weaponItem.GetActiveInstance().weaponModelProperties.activeAndLoadedFxID, position, rotation);
            fxObject.transform.parent = weaponItem.GetActiveInstance().transform;
            loadedFXInstance = fxObject.GetComponent<SpecialEffectSequence>();
            loadedFXInstance.destroyAfterSecs = 0;
        }
    }

    /// <summary>
    /// Called when the cycle is finished to make player able to start new cycle
    /// </summary>
    public void Reset()
    {
        // Clearing the holder ends the burst's link to its shot results.
        shotsFired = 0;
        shotHolder = null;
    }

    /// <summary>
    /// Returns current ammo back to inventory.
    /// </summary>
    public void UnLoad (Inventory inventory)
    {
        // Does nothing when nothing is loaded; otherwise the stack goes back and the magazine
        // reads as empty.
        if (ammo != null)
        {
            inventory.Add(ammo);
            ammo = null;
        }
    }

    /// <summary>
    /// Gets called when weapon is equipped to setup owner and prepare animations and effects
    /// </summary>
    public void WeaponEquiped(DestructibleEntity owner, Transform muzzle)
    {
        // Owner and muzzle must be set before the steps below, which use them.
        ownerEntity = owner;
        this.muzzle = muzzle;
        LoadSpecialFX();
        // Re-applying the same mode spawns its muzzle effects now that a muzzle exists and
        // recomputes the cooldown with the owner's attack speed.
        SetCurrentMode(currentMode);
        if (weaponItem.GetActiveInstance() != null)
        {
            Animator anim = weaponItem.GetActiveInstance().GetComponent<Animator>();
            if (anim != null)
            {
                animControl.SetAnimator(anim);
                animControl.animations = weaponItem.GetActiveInstance().weaponModelProperties.weaponAnimations;
            }
        }
        UpdateLoadedFX();

        // Grenades inherit the unit's last grenade throw time, so the cooldown carries over across
        // grenade items.
        if (weaponItem.itemData.itemType == ItemType.Grenade && owner is UnitController)
        {
            lastShotTime = ((UnitController)owner).lastNadeShotTime;
        }
    }

    public Limb GetAimTarget()
    {
        // Modes that cannot aim always report Limb.none, whatever was stored.
        if (currentMode.canAim)
        {
            return aimTarget;
        }
        return Limb.none;
    }

    [PunRPC]
    public void SetAimTarget(int target)
    {
        // A non-master client forwards the request to the master and flushes it immediately, and
        // also applies it locally below.
        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("SetAimTarget", PhotonTargets.MasterClient, target);
            PhotonNetwork.SendOutgoingCommands();
        }
        Limb limb = (Limb)target;

        // The target is ignored for modes that cannot aim.
        if (GetCurrentMode().canAim)
        {
            aimTarget = limb;
        }
    }

    public Skill GetUsedSkill()
    {
        return currentMode.usedSkill;
    }

    /// <summary>
    /// Spawns the authoritative projectile here, then tells every other client to spawn a visual
    /// copy. One AddProjectileTarget RPC per result follows; each attaches to the receiver's
    /// lastProjectile, so these must arrive after the create call.
    /// </summary>
    public void CreateProjectile(ShotHolder shotHolder, AttackData attackData)
    {
        CreateServerProjectile(shotHolder, attackData);
        photonView.RPC("CreateClientProjectile", PhotonTargets.Others,
            shotHolder.targetLocation, shotHolder.originalTarget, shotHolder.shooter.photonView.viewID,
            shotHolder.usedAmmoItem == null ? 0 : shotHolder.usedAmmoItem.photonView.viewID, (int)attackData.GetVisualDamageType(), GetProjectileRef(attackData));
        foreach (ShotResult shotResult in shotHolder.shotResults)
        {
            photonView.RPC("AddProjectileTarget", PhotonTargets.Others, shotResult.target.photonView.viewID, (int)shotResult.limbMask, (int)shotResult.hitType);
        }
    }

    [PunRPC]
    public void CreateClientProjectile(Vector3 targetLocation, Vector3 originalTarget, int shooterID, int usedAmmo, int visualDamageType, int projectileRef)
    {
        // Late-joining clients skip replaying projectile spawns.
        if (GameManager.lateJoining)
        {
            return;
        }
        lastShotTime = Time.timeSinceLevelLoad;
        Item usedAmmoItem = Utilities.FindItemById(usedAmmo);
        DestructibleEntity shooterEntity = (DestructibleEntity)Utilities.FindEntityById(shooterID);

        // Mirrors the grenade timestamp that CreateServerProjectile sets, so the throwing unit's
        // grenade cooldown matches on this client.
        if (weaponItem.itemData.itemType == ItemType.Grenade && shooterEntity is UnitController)
        {
            ((UnitController)shooterEntity).lastNadeShotTime = Time.timeSinceLevelLoad;
        }

        // Initially relevant only to the client owning the shooter; AddProjectileTarget can raise
        // this later.
        bool relevant = shooterEntity.IsOwnedBy(PhotonNetwork.player);

        Transform muzzle = GetMuzzle();
        if (muzzle == null)
        {
            muzzle = shooterEntity.visibility_source[0];
        }

        // The projectile is aimed from the shooter's first visibility source toward the target but
        // spawns at the muzzle.
        GameObject instance = AssetDB.GetInstance().GetPooledInstance<Projectile>(projectileRef, muzzle.position, Quaternion.LookRotation(targetLocation - shooterEntity.visibility_source[0].position, Vector3.up));
        
        lastProjectile = instance.GetComponent<Projectile>();
        lastProjectile.sourceLocation = instance.transform.position;
        lastProjectile.targetLocation = targetLocation;
        lastProjectile.originalTarget = originalTarget;
        // The copy's attack data carries this client's current mode and properties with the sent
        // ammo item.
        lastProjectile.attackData = new AttackData
        {
            ammo = usedAmmoItem,
            fireMode = GetCurrentMode(),
            weaponProps = GetCurrentProperties()
        };
        lastProjectile.visualDamageType = (VisualDamageType)visualDamageType;

        lastProjectile.usedAmmoItem = usedAmmoItem;
        lastProjectile.shooter = shooterEntity;
        lastProjectile.relevant = relevant;

        lastProjectile.StartProjectile();

        UpdateLoadedFX();
    }

    [PunRPC]
    public void AddProjectileTarget(int targetEntity, int limb, int hitType)
    {
        if (GameManager.lateJoining)
        {
            return;
        }
        if (lastProjectile != null)
        {
            Entity entity = Utilities.FindEntityById(targetEntity);
            // The entity found is cast to DestructibleEntity and handed on even when the lookup
            // found nothing.
            lastProjectile.AddShotTarget((DestructibleEntity)entity, (Limb)limb, (HitType)hitType);
            // A hit on a locally owned entity makes the projectile relevant when the weapon's
            // owner is a selected unit.
            if (entity != null && entity.IsOwnedBy(PhotonNetwork.player))
            {
                if (ownerEntity is UnitController && ((UnitController)ownerEntity).isSelected)
                {
                    lastProjectile.relevant = true;
                }
            }
        }
    }

    public void CreateServerProjectile(ShotHolder shot, AttackData attackData)
    {
        Transform muzzle = GetMuzzle();
        if (muzzle == null)
        {
            muzzle = shot.shooter.visibility_source[0];
        }

        if (weaponItem.itemData.itemType == ItemType.Grenade && ownerEntity is UnitController)
        {
            ((UnitController)ownerEntity).lastNadeShotTime = Time.timeSinceLevelLoad;
        }

        // The direction is measured from the shooter's eye point, not from the muzzle.
        Vector3 direction = shot.targetLocation - shot.shooter.visibility_source[0].position;

        // A target at the eye point gives a zero vector, which LookRotation cannot orient, so the
        // shooter's facing is used instead.
        if (direction.Equals(Vector3.zero))
        {
            direction = shot.shooter.transform.forward;
        }

        GameObject projectile = AssetDB.GetInstance().GetPooledInstance<Projectile>(GetProjectileRef(attackData), muzzle.position,
            Quaternion.LookRotation(direction, Vector3.up));

        Projectile instance = projectile.GetComponent<Projectile>();
        instance.SetShotHolder(shot);
        // Copies only ammo, mode and properties into a fresh AttackData for the projectile.
        instance.attackData = new AttackData
        {
            ammo = attackData.ammo,
            fireMode = attackData.fireMode,
            weaponProps = attackData.weaponProps
        };
        instance.visualDamageType = instance.attackData.GetVisualDamageType();
        instance.targetLocation = shot.targetLocation;
        instance.sourceLocation = projectile.transform.position;
        instance.originalTarget = shot.originalTarget;

        instance.usedAmmoItem = shot.usedAmmoItem;
        instance.shooter = shot.shooter;

        instance.StartProjectile();

        // Targets are added after StartProjectile, in the same order as the shot results.
        foreach (ShotResult shotResult in shot.shotResults)
        {
            instance.AddShotTarget(shotResult.target, shotResult.limbMask, shotResult.hitType);
        }
        UpdateLoadedFX();
    }

    private Transform GetMuzzle()
    {
        // Missing muzzles are logged only in the editor and never for traps.
        if (muzzle == null && Application.isEditor && weaponItem.itemData.itemType != ItemType.Trap)
        {
            Debug.LogError("Missing muzzle!");
        }
        return muzzle == null ? null : muzzle;
    }

    public int GetProjectileRef(AttackData attackData)
    {
        // A projectile override on the loaded ammo wins over the mode's projectile. With no ammo,
        // or an override equal to ASSET_ID_NONE, the mode's own ID is used.
        int projectileRef = attackData.fireMode.projectileID;
        if (attackData.ammo != null && attackData.ammo.itemData.ammoProps.projectileOverrideID != AssetDB.ASSET_ID_NONE)
        {
            projectileRef = attackData.ammo.itemData.ammoProps.projectileOverrideID;
        }
        return projectileRef;
    }

    public bool ValidateRange(DestructibleEntity shooter, DestructibleEntity targetEntity)
    {
        bool tooClose;
        bool tooFar;
        return ValidateRange(shooter, targetEntity, out tooClose, out tooFar);
    }

    public bool ValidateRange(DestructibleEntity shooter, DestructibleEntity targetEntity, out bool tooClose, out bool tooFar, float maxRangeMultiplier = 1)
    {
        // Distance is the shorter of the eye-to-target and root-to-target lengths, so the closer
        // reference point counts.
        Vector3 target = Utilities.GetAttackPos(targetEntity, shooter);
        Vector3 v1 = shooter.visibility_source[0].position - target;
        Vector3 v2 = shooter.transform.position - target;

        float distance = Mathf.Min(v1.magnitude, v2.magnitude);

        // Bounds are exclusive here: exactly minRange passes. With max 10 and multiplier 1.5, 14
        // passes and 16 is too far.
        tooClose = distance < currentMode.minRange;
        tooFar = distance > currentMode.maxRange * maxRangeMultiplier;

        return !tooClose && !tooFar;
    }

    public bool ValidateRange(DestructibleEntity shooter, Vector3 targetLocation)
    {
        bool tooClose;
        bool tooFar;
        return ValidateRange(shooter, targetLocation, out tooClose, out tooFar);
    }

    public bool ValidateRange(DestructibleEntity shooter, Vector3 targetLocation, out bool tooClose, out bool tooFar)
    {
        // Uses the same eye-or-root minimum as the entity overload, but with inclusive bounds:
        // exactly minRange is too close and exactly maxRange too far.
        Vector3 v1 = targetLocation - shooter.visibility_source[0].position;
        Vector3 v2 = targetLocation - shooter.transform.position;
        float distance = Mathf.Min(v1.magnitude, v2.magnitude);
        // Grenades use only the root vector, with its drop capped at 1 unit. A target at (3, -5,
        // 4) is measured as (3, -1, 4), about 5.1 instead of 7.07, so low targets count as nearer.
        if (weaponItem.itemData.itemType == ItemType.Grenade)
        {
            if (v2.y < -1)
            {
                v2.y = -1;
            }

            distance = v2.magnitude;
        }

        tooClose = distance <= currentMode.minRange;
        tooFar = distance >= currentMode.maxRange;

        return !tooClose && !tooFar;
    }
}
