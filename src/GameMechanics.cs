using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

// NOTE: Rolls on this class should not be changed, as we want AI and human players to have effectively the same system
[System.Serializable]
public class GameMechanics : Photon.MonoBehaviour
{


    public static bool godMode;

    public static bool forceHitRollSuccess;
    public static bool forceKnocDownSuccess;

    public bool debug;

    private int targetLayerMask;
    public static bool overKillMode = false;

    private LOSManager LOSManager;

    private GameManager gameManager;

    public BalanceData balanceData;

    public GameMechanics()
    {
    }

    // Use this for initialization
    void Awake()
    {
        // Set the raycast mask
        targetLayerMask = (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Entity")) | (1 << LayerMask.NameToLayer("Item")) | (1 << LayerMask.NameToLayer("Vehicle"));

        LOSManager = GameObject.FindObjectOfType<LOSManager>();
        gameManager = GetComponent<GameManager>();
    }

    /// <summary>
    ///  Shoot at the specified target position with primaryTarget as main focus, using specified attackType.
    /// </summary>
    public ShotHolder ShootAt(Vector3 targetPos, DestructibleEntity primaryTarget, DestructibleEntity shooter, Limb targetLimb, AttackData attackData)
    {
        Vector3 originalTarget = targetPos;

        // List of combat events that happened with primary target
        ShotResult spr = null;

        List<ShotResult> clog = new List<ShotResult>();

        // If mask contains a limb, get a random one of it
        if (targetLimb != Limb.none)
            targetLimb = GetRandomLimbFromMask(targetLimb);

        // Flags for whether any target was hit
        bool targetWasHit = false;
        bool primaryTargetHit = false;

        // Hit roll for primary target
        if (primaryTarget != null && primaryTarget.IsAlive())
        {
            primaryTargetHit = HitRoll(shooter, primaryTarget, attackData, targetLimb);
            // Safe_bet: after a miss, there is a 50% chance to reroll against the body as a whole,
            // dropping the aimed limb. The dropped limb also applies to the secondary hit rolls
            // below.
            if (!primaryTargetHit && shooter.HasPerk(PerkID.Safe_bet) && Roll(50))
            {
                targetLimb = Limb.none;
                primaryTargetHit = HitRoll(shooter, primaryTarget, attackData, targetLimb);
            }


            targetWasHit = primaryTargetHit;

            // If it was hit
            if (primaryTargetHit)
            {
                if (debug)
                    Debug.Log("Primary target was hit");
                // Do a successful hit
                spr = SuccessFulHit(targetPos, shooter, primaryTarget, targetLimb, attackData, true);
                clog.Add(spr);
            }

        }
        // Get list of all destructible objects around the target position within spread
        List<DestructibleEntity> secondaryTargets = GetSecondaryTargets(attackData, ref targetPos, primaryTarget, shooter, primaryTargetHit);

        // Remove primary target to prevent it from being doubled
        secondaryTargets.Remove(primaryTarget);

        if (debug)
        {
            Debug.Log("Primary target: " + primaryTarget + " null: " + (primaryTarget == null));
            Debug.Log("Secondary targets: " + secondaryTargets.Count);
        }

        // If attack can penetrate through initial target OR if primary target missed
        if (attackData.CanPenetrate() || !primaryTargetHit)
        {
            // For each target in list of targets
            for (int i = 0, iMax = secondaryTargets.Count; i < iMax; i++)
            {
                DestructibleEntity secondaryTarget = secondaryTargets[i];
                // Do hit roll against current target
                bool tertiaryHit = HitRoll(shooter, secondaryTarget, attackData, targetLimb);

                if (debug)
                    Debug.Log("Secondary target " + secondaryTarget + " was hit:" + tertiaryHit);

                targetWasHit = targetWasHit || tertiaryHit;
                if (tertiaryHit)
                {
                    // Add events to list
                    spr = SuccessFulHit(targetPos, shooter, secondaryTarget, Limb.none, attackData, primaryTargetHit);
                    clog.Add(spr);

                    // If it cannot penetrate, stop here
                    if (!attackData.CanPenetrate())
                        break;
                }
            }
        }

        Projectile proj = AssetDB.GetInstance().GetPrefab<Projectile>(attackData.GetProjectileRef());

        // On a miss, or for projectiles that carry on to the wall, the visual endpoint is pushed
        // out to max range and snapped to whatever the ray hits first. Arcs and traps keep their
        // computed point.
        if (!targetWasHit || proj.penetrateToWall)
        {
            if (!proj.grenadeArc && !attackData.trapExplosion)
            {

                GameObject colliderExclude = shooter.gameObject;

                // A shooter inside a vehicle ignores the vehicle's collider, so it does not shoot
                // its own car.
                if (shooter is UnitController && ((UnitController)shooter).currentVehicle != null)
                    colliderExclude = ((UnitController)shooter).currentVehicle.gameObject;

                Vector3 shootOrigin = shooter.visibility_source[0].position;
                Vector3 missedTargetPos = shootOrigin + (targetPos - shootOrigin).normalized * attackData.fireMode.maxRange;

                // If our intended target was missed, then randomize a missed direction vector
                if (!targetWasHit)
                    missedTargetPos += UnityEngine.Random.insideUnitSphere;

                RaycastHit hit;
                if (LOSManager.GetInstance().RayCast(shootOrigin, missedTargetPos, out hit, colliderExclude, null, true, true))
                    targetPos = hit.point;
            }
        }

        // If we didn't launch a trap - stand up
        if (!attackData.trapExplosion && shooter.IsSneaking())
            shooter.photonView.RPC("SetSneakRPC", PhotonTargets.All, false);

        ShotHolder shotHolder = new ShotHolder();
        shotHolder.shooter = shooter;
        shotHolder.targetLocation = targetPos;
        shotHolder.originalTarget = originalTarget;
        shotHolder.shotResults = clog.ToArray();

        // Return list of events
        return shotHolder;
    }

    /// <summary>
    /// Called when we successfully hit a target, visually displaying a report if increased damage or critical hit & killing if damage is over current target HP.
    /// </summary>
    public ShotResult SuccessFulHit(Vector3 targetPos, DestructibleEntity shooter, DestructibleEntity target, Limb targetLimb, AttackData attackData, bool hitPrimary)
    {
        // We use limb mask to keep track of limbs hit by this attack
        ShotResult targetEvents = GetShotResult(target, null, true);

        // Calculate crit chance and save it locally
        float critChance = 5;

        // Add base crit bonus on aimed shot

        if (targetLimb != Limb.none)
        {
            // Add extra bonus for aimed shot (from attack stats)
            critChance += attackData.weaponProps.criticalChanceModifier;
        }


        // Add crit modifier from aiming at a limb
        critChance += GetAimCritBonus(targetLimb);

        // Divide final critical chance by shot count
        critChance /= attackData.fireMode.shots;

        // Add bonus crit chance if flanking
        float angle = Vector3.Angle(target.transform.forward, shooter.transform.position - target.transform.position);

        // More than 60 degrees from the target's facing counts as a flank.
        if (angle > 60)
            critChance += AssetDB.GetInstance().balanceData.flankingCritModifier;

        // Get varience in damage (90-110% of original value)
        bool crit = false;

        // Randomises damage to 90..110% of the base value.
        float rawDamage = attackData.fireMode.baseDamage * UnityEngine.Random.Range(0.9f, 1.1f);

        bool ignoreArmor = false;

        // Add effect variables to save rolls from critical
        float damageMultiplier = 1;

        // Default effects from a critical hit
        float knockDownChance = 0;
        float knockOutChance = 0;
        float knockOutTime = 0;
        float crippleChance = 0;
        float critTime = 0;
        float dropWeapon = 0;

        // Flags to see what critical effect we rolled				
        bool cripple = false;
        bool dropped = false;
        bool knockedOut = false;
        bool knockedDown = false;

        if (overKillMode || Roll(critChance))
        {
            crit = true;

            if (target is UnitController)
            {
                UnitController targetUnit = (UnitController)target;

                // Crit was successful, proceed to roll for specific critical effect
                GetCritEffects(shooter, targetUnit, ref targetLimb, ref ignoreArmor, ref damageMultiplier, ref knockDownChance, ref knockOutChance, ref knockOutTime, ref crippleChance, ref critTime, ref dropWeapon);
            }

            // Set final damage multiplier
            rawDamage = (int)(rawDamage * damageMultiplier);
        }

        // Armour, perks, difficulty and range fall-off are all applied after the crit multiplier.
        rawDamage = CalculateDamage(shooter, target, attackData, rawDamage, ignoreArmor);

        // Roll for knock out, knock down, cripple and weapon drop effects
        if (target is UnitController)
        {
            UnitController targetUnit = (UnitController)target;

            bool isKnockedOut = targetUnit.charInfo.status.knockedOut;

            if (attackData.GetSpecialDamageType() == SpecialDamageType.KnockOut)
                knockOutChance += attackData.GetSpecialDamageAmount();

            if (knockOutChance > 0)
            {
                if (targetUnit.charInfo.HasPerk(PerkID.Thickheaded))
                    knockOutChance /= 2f;

                // Resistance is subtracted after the perk halving. Example: 40 halved to 20, minus
                // 10 resistance, leaves a 10% chance.
                if (Roll(knockOutChance - targetUnit.charInfo.GetCurrentProperties().knockOutResistance))
                {
                    knockedOut = true;
                    isKnockedOut = true;
                }
            }

            if (attackData.GetSpecialDamageType() == SpecialDamageType.KnockDown)
                knockDownChance += attackData.GetSpecialDamageAmount();

            // A knocked out unit cannot be knocked down
            if (knockDownChance > 0 && !isKnockedOut)
            {
                if (targetUnit.charInfo.HasPerk(PerkID.Grounded))
                    knockDownChance /= 2f;

                if (forceKnocDownSuccess || Roll(knockDownChance - targetUnit.charInfo.GetCurrentProperties().knockDownResistance))
                    knockedDown = true;
            }

            // A limb that is already crippled is not rolled again.
            if (crippleChance > 0 && !targetUnit.charInfo.status.IsCrippled(targetLimb) && Roll(crippleChance))
                cripple = true;

            if (dropWeapon > 0 && Roll(dropWeapon))
                dropped = true;
        }

        // Set shot event variables / result object
        targetEvents.weaponItemID = attackData.weapon == null ? 0 : attackData.weapon.itemData.assetID;
        targetEvents.ammoItemID = attackData.ammo == null ? 0 : attackData.ammo.itemData.assetID;
        // Set target object
        targetEvents.target = target;

        // Validate & set damage values
        targetEvents.damage += rawDamage;
        targetEvents.damageType = attackData.GetBaseDamageType();
        targetEvents.visualDamageType = attackData.GetVisualDamageType();

        // Add limb hit to shot result LimbMask
        targetEvents.limbMask |= targetLimb;

        // Set critical event variables
        targetEvents.IgnoreArmor = ignoreArmor;

        // Only set cripple event values if we rolled a hit on crippling check
        targetEvents.Cripple = cripple;

        targetEvents.crippleTime = cripple ? critTime : 0;

        // Only set drop event values if we rolled a hit on drop weapon check
        targetEvents.DropWeapon = dropped;

        // Only set knockout event values if we rolled a hit on ko check
        targetEvents.KnockOut = knockedOut;
        targetEvents.knockOutTime = knockedOut ? knockOutTime : 0;

        // Only set knockdown event values if we rolled a hit on kd check
        targetEvents.KnockDown = knockedDown;

        // Only set crit event values if we rolled a hit crit chance check earlier
        targetEvents.Critical = crit;

        targetEvents.TrapExplosion = attackData.trapExplosion;

        // This is flagged only when the attack cannot penetrate; penetrating secondaries never
        // report a missed primary.
        if(!hitPrimary && !attackData.CanPenetrate())
        {
            targetEvents.MissedPrimary = true;
        }
            

        if (attackData.fireMode.spread == SpreadType.radial)
        {
            // A radial blast pushes away from a point one unit below the detonation, which gives
            // the push an upward lift.
            targetEvents.pushForce = ((target.GetLimbBone(targetLimb).transform.position - (targetPos - Vector3.up)).normalized * attackData.fireMode.pushForce);
        }
        else
        {
            targetEvents.pushForce = (target.transform.position - shooter.transform.position).normalized * attackData.fireMode.pushForce;

            // When the shooter hits itself at zero distance, the normalised vector is zero, so the
            // push falls back to the shooter's facing.
            if (targetEvents.pushForce.Equals(Vector3.zero) && shooter == target)
            {
                targetEvents.pushForce = (shooter.transform.forward) * attackData.fireMode.pushForce;
            }
        }

        // Set hit type
        // default is normal (but needs to be set to something in case we got any damage
        HitType cHitType = HitType.Normal;

        // If it's deflected
        if (rawDamage < target.GetMaxHP() / 10f)
            cHitType = HitType.Deflected;

        if (crit || rawDamage >= target.GetMaxHP() * 0.4 || targetEvents.damage > target.GetCurrentHP())
            cHitType = HitType.Hard;

        // Update target hit type
        if (targetEvents.hitType < cHitType)
            targetEvents.hitType = cHitType;

        return targetEvents;
    }

    private void GetCritEffects(DestructibleEntity shooter, UnitController target, ref Limb limb, ref bool ignoreArmor, ref float damageMultiplier, ref float knockDownChance, ref float knockOutChance, ref float knockOutTime, ref float crippleChance, ref float critTme, ref float dropweapon)
    {
        // An untargeted crit picks a random limb by reference, so the caller's limb changes too
        // and later cripple checks and the limb mask use it.
        if (limb == Limb.none)
            limb = GetRandomLimb();

        balanceData.critTable.FillCritEffects(limb, ref ignoreArmor, ref damageMultiplier, ref knockDownChance, ref knockOutChance, ref knockOutTime, ref crippleChance, ref critTme, ref dropweapon);

        // Handle perks
        if (shooter.HasPerk(PerkID.Devastating_Critical_Hits))
            damageMultiplier *= (100 + balanceData.critTable.BetterCriticalsPerkBonusDamagePercent) / 100.0f;
    }

    /// <summary>
    /// Returns the last matching entry in the log. With createMissing set, a fresh entry is made
    /// and appended when there is no match.
    /// </summary>
    private ShotResult GetShotResult(DestructibleEntity target, List<ShotResult> combatLog, bool createMissing)
    {
        ShotResult results = null;

        if (combatLog != null)
        {
            for (int i = 0; i < combatLog.Count; i++)
            {
                ShotResult r = combatLog[i];
                if (r.target == target)
                    results = r;
            }
        }

        if (results == null && createMissing)
        {
            results = new ShotResult();
            results.target = target;

            if (combatLog != null)
                combatLog.Add(results);
        }

        return results;
    }

    /// <summary>
    /// Calculates damage based on raw damage and whether target has armor.
    /// </summary>
    public float CalculateDamage(DestructibleEntity shooter, DestructibleEntity target, AttackData attackData, float rawDamage, bool ignoreArmor)
    {
        #region Ammo Modifiers


       GameDamageType damageType = attackData.GetBaseDamageType();
        #endregion

        #region Damage modifiers

        float damageModifier = attackData.weaponProps.damageModifier;

        // Add damage modifier
        if (shooter is UnitController && attackData.fireMode.usedSkill != Skill.Traps)
            damageModifier += ((UnitController)shooter).GetCharacterData().GetCurrentProperties().bonusDamage;

        #endregion

        #region Resistance / durability etc.
        // Calculate resistance of target (lower of resistance being hit allowed by armors / bullet proof resistance)
        float actualResistance = target.GetResistance(damageType);

        int armorDRModified = attackData.weaponProps.armorDRModifier;

        // Ignoring resistance resets the two values to 0
        if (ignoreArmor)
        {
            actualResistance = 0;
            armorDRModified = 0;
        }

        #endregion

        if (shooter.HasPerk(PerkID.BoomBug))
        {
            if (attackData.trapExplosion || attackData.fireMode.baseDamageType == GameDamageType.Explosion)
                damageModifier += 20f;
        }


        if (shooter.HasPerk(PerkID.Set_the_world_on_fire) && attackData.fireMode.baseDamageType == GameDamageType.Fire)
            damageModifier += 10f;


        #region final damage calc + Modifiers

        // The damage modifier never goes below -100%, so damage is not made negative by it.
        // Resistance plus armour modifier is clamped to -90..90, so at least 10% always gets
        // through and at most 190%. Example: 20 raw, +20%, 30 resistance gives 20 × 1.2 × 0.7 =
        // 16.8.
        float finalDamage = rawDamage * (Math.Max(0.0f, 100.0f + damageModifier) / 100.0f) * (100.0f - Mathf.Clamp(actualResistance + armorDRModified, -90, 90)) / 100.0f;

        // Check perks that double damage here
        if (shooter.HasPerk(PerkID.Deadly_snake) && shooter.IsSneaking() && attackData.fireMode.usedSkill == Skill.Melee)
            finalDamage *= 2f;

        // Adjust damage according to badness/goodness of player
        finalDamage = GetAdjustedDamage(shooter, target, finalDamage);

        // Modify final damage based on distance if need be

        float distance = (Vector3.Distance(shooter.visibility_source[0].position, Utilities.GetAttackPos(target, shooter)));

        if (attackData.fireMode.damageFadesOffWithRange)
            finalDamage *= balanceData.damageFadeOffCurve.Evaluate((distance / attackData.fireMode.maxRange));

        if (overKillMode)
            finalDamage *= 2;

        // God mode zeroes damage only against owned (player) targets.
        if (godMode && target.GetOwner() != null)
            finalDamage = 0;

        #endregion

        if (debug)
            Debug.Log("RD: " + rawDamage + "DM: " + damageModifier + " DR: " + actualResistance + " DRM: " + armorDRModified + "\nRES: " + finalDamage);

        return finalDamage;
    }

    // This is some even more convoluted mess to adjust damage according to world setting
    // If player is human and active to be shot at, not us, and world setting say friendly/hostile fire effects.
    private float GetAdjustedDamage(DestructibleEntity shooter, DestructibleEntity target, float rawDamage)
    {
        float damage = rawDamage;

        // Hostile-fire scaling applies to hits on enemies, friendly-fire scaling to hits on friends.
        if (gameManager.IsEnemy(shooter, target))
        {
            damage *= gameManager.serverConfig.hostileFirePercent / 100f;
        }

        if (gameManager.IsFriendly(shooter.GetOwnerPlayerID(), target))
        {
            damage *= gameManager.serverConfig.friendlyFirePercent / 100f;
        }

        bool shooterIsBot = false;
        if (shooter is UnitController)
        {
            shooterIsBot = ((UnitController)shooter).isBot;
        }

        bool targetIsBot = false;
        if (target is UnitController)
        {
            targetIsBot = ((UnitController)target).isBot;
        }


        // Shots from unowned, non-bot sources at players scale with the general difficulty
        // setting. The two blocks below mirror this for players shooting unowned units, with the
        // bonus and penalty swapped.
        if (shooter.GetOwner() == null && target.GetOwner() != null && gameManager.IsEnemy(shooter, target) && !shooterIsBot)
        {
            if (gameManager.serverConfig.difficultyModifier == ServerConfig.DifficultyModifier.easy)
            {
                damage *= 0.75f;
            }

            if (gameManager.serverConfig.difficultyModifier == ServerConfig.DifficultyModifier.hard)
            {
                damage *= 1.25f;
            }
        }

        if (shooter.GetOwner() != null && target.GetOwner() == null && gameManager.IsEnemy(shooter, target) && !targetIsBot)
        {
            if (gameManager.serverConfig.difficultyModifier == ServerConfig.DifficultyModifier.easy)
            {
                damage *= 1.25f;
            }

            if (gameManager.serverConfig.difficultyModifier == ServerConfig.DifficultyModifier.hard)
            {
                damage *= 0.75f;
            }
        }

        // Bot shooters use the separate bot difficulty setting instead.
        if (shooter.GetOwner() == null && target.GetOwner() != null && gameManager.IsEnemy(shooter, target) && shooterIsBot)
        {
            if (gameManager.serverConfig.botDifficulty == ServerConfig.BotDifficultyModifier.easy)
            {
                damage *= 0.75f;
            }

            if (gameManager.serverConfig.botDifficulty == ServerConfig.BotDifficultyModifier.hard)
            {
                damage *= 1.25f;
            }
        }

        if (shooter.GetOwner() != null && target.GetOwner() == null && gameManager.IsEnemy(shooter, target) && targetIsBot)
        {
            if (gameManager.serverConfig.botDifficulty == ServerConfig.BotDifficultyModifier.easy)
            {
                damage *= 1.25f;
            }

            if (gameManager.serverConfig.botDifficulty == ServerConfig.BotDifficultyModifier.hard)
            {
                damage *= 0.75f;
            }
        }

        return damage;
    }

    /// <summary>
    /// Gets a random limb, 32 being torso, rest being extremities.
    /// </summary>
    public static Limb GetRandomLimb()
    {
        // Get initial stance
        Limb targetedLimb = Limb.none;

        // Buckets out of 0..99: 30% torso, 40% limbs split by parity, 15% head, 10% groin, 5%
        // eyes.
        int range = UnityEngine.Random.Range(0, 100);

        // Expanded torso to 30
        if (range <= 29)
            targetedLimb = Limb.torso;
        else if (range > 29 && range <= 39)
            targetedLimb = range % 2 == 0 ? Limb.leftArm : Limb.rightHand;
        else if (range > 39 && range <= 49)
            targetedLimb = range % 2 == 0 ? Limb.leftHand : Limb.rightArm;
        else if (range > 49 && range <= 59)
            targetedLimb = range % 2 == 0 ? Limb.leftLeg : Limb.rightLeg;
        else if (range > 59 && range <= 69)
            targetedLimb = range % 2 == 0 ? Limb.leftFoot : Limb.rightFoot;
        else if (range > 69 && range <= 84)
            targetedLimb = Limb.head;
        else if (range > 84 && range <= 94)
            targetedLimb = Limb.groin;
        else if (range > 94)
            targetedLimb = Limb.eyes;

        return targetedLimb;
    }

    /// <summary>
    /// Picks a random limb from a mask based on hit chance % 
    /// </summary>
    public static Limb GetRandomLimbFromMask(Limb mask)
    {
        // Weighted pick: for example a head-and-torso mask gives 60 to 100, so head is hit 37.5%
        // of the time. A limb with no case gets weight 0 and is never chosen.
        Limb[] possibleLimbs = Utilities.GetLimbsFromMask(mask);

        int[] chanceBuckets = new int[possibleLimbs.Length];
        int totalWeight = 0;

        for (int i = 0; i < possibleLimbs.Length; i++)
        {
            switch (possibleLimbs[i])
            {
                case Limb.torso:
                    chanceBuckets[i] = 100;
                    break;
                case Limb.eyes:
                    chanceBuckets[i] = 40;
                    break;
                case Limb.head:
                    chanceBuckets[i] = 60;
                    break;
                case Limb.leftArm:
                    chanceBuckets[i] = 25;
                    break;
                case Limb.leftHand:
                    chanceBuckets[i] = 25;
                    break;
                case Limb.rightArm:
                    chanceBuckets[i] = 25;
                    break;
                case Limb.rightHand:
                    chanceBuckets[i] = 25;
                    break;
                case Limb.leftLeg:
                    chanceBuckets[i] = 12;
                    break;
                case Limb.leftFoot:
                    chanceBuckets[i] = 12;
                    break;
                case Limb.rightLeg:
                    chanceBuckets[i] = 12;
                    break;
                case Limb.rightFoot:
                    chanceBuckets[i] = 12;
                    break;
                case Limb.groin:
                    chanceBuckets[i] = 52;
                    break;
            }

            totalWeight += chanceBuckets[i];
        }

        int selection = UnityEngine.Random.Range(0, totalWeight);

        int sum = 0;
        for (int i = 0; i < possibleLimbs.Length; i++)
        {
            sum += chanceBuckets[i];

            if (selection < sum)
                return possibleLimbs[i];
        }

        // Reached only when the total weight is 0, for example an empty mask, where
        // Random.Range(0, 0) returns 0.
        return Limb.none;
    }

    public bool HitRoll(DestructibleEntity shooter, DestructibleEntity target, AttackData attackData, Limb targetLimb)
    {
        // Radial attacks always "hit" every target they collect; their reach is limited by the
        // overlap sphere and the blast line-of-sight check in GetSecondaryTargets instead.
        if (forceHitRollSuccess || attackData.GetSpreadType() == SpreadType.radial)
            return true;
        else
            return Roll(GetHitChance(shooter, target, attackData, targetLimb));
    }

    /// <summary>
    /// Returns whether roll is success (greater than bonus)
    /// </summary>
    public bool Roll(float chance)
    {
        // Unity's integer Random.Range excludes its upper bound, so the roll is 0..98. The chance
        // is rounded and capped at 95, so no roll is ever certain: a chance of 95 succeeds on 95
        // of 99 values, and zero or negative never succeeds.
        return UnityEngine.Random.Range(0, 99) < Mathf.Clamp(Mathf.Round(chance), 0, 95);
    }

    /// <summary>
    /// Gets a modifier for specific limb, based on if it was aimed or random
    /// </summary>
    /// <param name="targetLimb">Target limb</param>
    public int GetAimPenalty(Limb targetLimb)
    {

        // Only the first limb in a mask sets the penalty.
        switch (Utilities.GetFirstLimbFromMask(targetLimb))
        {
            case Limb.none:
            case Limb.torso:
                return 0;
            case Limb.eyes:
            case Limb.head:
                return balanceData.aimPenaltiesAndBonuses.headAimPenalty;
            case Limb.leftArm:
            case Limb.rightArm:
            case Limb.leftHand:
            case Limb.rightHand:
                return balanceData.aimPenaltiesAndBonuses.armAimPenalty;
            case Limb.leftLeg:
            case Limb.rightLeg:
            case Limb.groin:
            case Limb.leftFoot:
            case Limb.rightFoot:
                return balanceData.aimPenaltiesAndBonuses.legAimPenalty;
        }

        return 0;
    }

    /// <summary>
    /// Gets critical effect bonus based on a limb
    /// </summary>
    /// <param name="targetLimb"></param>
    /// <returns></returns>
    private int GetAimCritBonus(Limb targetLimb)
    {
        switch (Utilities.GetFirstLimbFromMask(targetLimb))
        {
            case Limb.none:
            case Limb.torso:
                return 0;
            case Limb.eyes:
            case Limb.head:
                return balanceData.aimPenaltiesAndBonuses.headAimCritBonus;
            case Limb.leftArm:
            case Limb.rightArm:
            case Limb.leftHand:
            case Limb.rightHand:
                return balanceData.aimPenaltiesAndBonuses.armAimCritBonus;
            case Limb.leftLeg:
            case Limb.rightLeg:
            case Limb.groin:
            case Limb.leftFoot:
            case Limb.rightFoot:
                return balanceData.aimPenaltiesAndBonuses.legAimCritBonus;
        }

        return 0;
    }

    public int GetHitChance(DestructibleEntity shooter, DestructibleEntity target, AttackData attackData, Limb targetLimb)
    {
        // Returns -1 when there is no line of sight, which Roll clamps to 0, so an unseen target
        // is never hit by a normal roll. Radial spreads skip this check entirely because HitRoll
        // returns true for them.
        if (!LOSManager.CanUnitSeeTarget(shooter.photonView.viewID, target.photonView.viewID))
            return -1;

        float distance;

        if (attackData.fireMode.grenadeArc)
            distance = Utilities.HorizontalDistance(shooter.visibility_source[0].position, Utilities.GetAttackPos(target, shooter));
        else
            distance = Vector3.Distance(shooter.visibility_source[0].position, Utilities.GetAttackPos(target, shooter));


        float distModifier = 0;

        // Only add distance check for melee weapons
        if (attackData.fireMode.usedSkill == Skill.Melee)
        {
            // Melee only: up to -12 at max range, plus -2/3 per unit of distance. Example: 3 units
            // at max range 3 gives -12 - 2 = -14.
            distModifier += Mathf.Lerp(0, -12, Mathf.InverseLerp(0, attackData.fireMode.maxRange, distance));
            distModifier -= distance * 2.0f / 3.0f;
        }

        // Self-targeting returns here, after the distance is measured but before any skill, stance
        // or aim terms apply.
        if (shooter == target)
            return 95;

        int skillLevel = shooter.GetSkillLevel(attackData.fireMode.usedSkill);

        // Standing stance has no modifier
        int targetingModifier = 0;

        int aimBonus = GetAimPenalty(targetLimb);

        if (targetLimb != Limb.none && shooter.HasPerk(PerkID.Aim_and_Maim))
        {
            aimBonus -= 10;
            // Aim_and_Maim lowers the limb penalty by 10 but never below zero. Example: a penalty
            // of 25 becomes 15, and a penalty of 5 becomes 0.
            aimBonus = Mathf.Clamp(aimBonus, 0, 999);
        }

        // Get stance bonus
        int stanceBonus = 0;
        if (shooter is UnitController && ((UnitController)shooter).currentStance == Stance.Crouch)
            stanceBonus += AssetDB.GetInstance().balanceData.crouchHitChanceBonus;

        if (target is UnitController && ((UnitController)target).currentStance == Stance.Crouch)
            stanceBonus -= AssetDB.GetInstance().balanceData.crouchEvasionBonus;

        // Check runaim  modifier on unit
        // Get bonus for targetHas started running - for 1 second he's just as hittable
        if (target is UnitController && ((UnitController)target).IsActionActive(Action.Move))
            stanceBonus -= AssetDB.GetInstance().balanceData.runAimModifier;

        // Check for traps - make them always hit
        if (attackData.fireMode.usedSkill == Skill.Traps)
        {
            aimBonus = 0;
            stanceBonus = 0;
            targetingModifier = 0;
            distModifier = 0;
        }

        // This is the only place where the distance penalty is supposed to be applied
        float finalChance = skillLevel + distModifier - target.GetDodgeChance() + targetingModifier + attackData.weaponProps.accuracyModifier + stanceBonus;

        if (attackData.fireMode.inaccurateAtCloseRange)
        {
            // The curve is sampled at distance divided by max range, and the multiplier is clamped
            // to 0..1, so this can only lower the chance.
            finalChance *= Mathf.Clamp(balanceData.closeRangeInaccuracyCurve.Evaluate(distance / attackData.fireMode.maxRange), 0, 1);
        }

        // Being in a vehicle costs 10 points unless the shooter has Roadkiller, which turns it
        // into a 10-point bonus. This is applied before the final clamp.
        if (shooter is UnitController && ((UnitController)shooter).currentVehicle != null)
            finalChance += shooter.HasPerk(PerkID.Roadkiller) ? 10 : -10;

        // The aim penalty is subtracted after the 0..95 clamp, so an aimed shot can return below
        // zero and then never hits. Example: chance 60 with a head penalty of 30 gives 30.
        return (int)Mathf.Clamp(finalChance, 0, 95) - aimBonus;
    }

    /// <summary>
    /// Gets all units within secondary blast radius to target them with specified attack proper
    /// </summary>
    private List<DestructibleEntity> GetSecondaryTargets(AttackData attackData, ref Vector3 targetPos, DestructibleEntity primaryTarget, DestructibleEntity shooter, bool hitPrimaryTarget)
    {
        Vector3 origin = shooter.transform.position;

        Vector3 primaryTargetPosition = primaryTarget == null ? targetPos : primaryTarget.transform.position;

        Vector3 direction = (primaryTargetPosition - origin).normalized;

        List<DestructibleEntity> secondaryTargets = new List<DestructibleEntity>();

        switch (attackData.GetSpreadType())
        {
            // we only target single target
            case SpreadType.none:
                {
                    if (attackData.fireMode.grenadeArc)
                    {
                        Vector3 checkedGroundPos = Utilities.CheckGrenadeArcCollision(shooter.visibility_source[0].position, primaryTargetPosition, shooter as UnitController);

                        if (!checkedGroundPos.Equals(primaryTargetPosition))
                        {
                            primaryTargetPosition = checkedGroundPos;
                            targetPos = primaryTargetPosition;
                        }
                    }
                }
                break;
            // Raycast and penetrate through multiple targets (huge piercing shotguns)
            case SpreadType.straight:
                {
                    // Cast ray for all units within specified range and spread
                    int hitCount = Physics.SphereCastNonAlloc(origin + direction * attackData.GetSpreadRange() / 2, attackData.GetSpreadRange() / 2, direction, Utilities.rayCastHitBuffer, attackData.fireMode.maxRange, targetLayerMask);

                    for (int i = 0; i < hitCount; i++)
                    {
                        DestructibleEntity hitTarget = OcclusionData.GetRoot(Utilities.rayCastHitBuffer[i].transform.gameObject).GetComponent<DestructibleEntity>();

                        // Add target only if it's not null, it's not self, we have LOS on it, it's alive and it's destructible
                        if (hitTarget != null && hitTarget != shooter && hitTarget.IsDestructible() && hitTarget.IsAlive() && LOSManager.CanUnitSeeTarget(shooter.photonView.viewID, hitTarget.photonView.viewID))
                        {

                            // Does not hit inside of a car
                            if (hitTarget is UnitController && ((UnitController)hitTarget).currentVehicle != null)
                                continue;

                            // One entity can own several colliders, so duplicates are dropped.
                            if (!secondaryTargets.Contains(hitTarget))
                            {
                                secondaryTargets.Add(hitTarget);
                            }
                        }
                    }

                    // Remove self if player is on a car
                    if (shooter is UnitController && ((UnitController)shooter).currentVehicle != null)
                        secondaryTargets.Remove(((UnitController)shooter).currentVehicle);

                    // Barricades, doors and containers are taken out of the list, and items are
                    // removed too.
                    FilterTertiaryTargets(secondaryTargets);

                    if (debug)
                        Debug.DrawLine(origin, origin + direction * attackData.fireMode.maxRange, Color.red, 0.2f);
                }
                break;
            case SpreadType.cone:

                // Gathers everything within max range around the shooter. The angle test below
                // then trims this to the cone.
                int numberOfColliders = Physics.OverlapSphereNonAlloc(origin, attackData.fireMode.maxRange, Utilities.overlapColliderBuffer, targetLayerMask);


                for (int i = 0; i < numberOfColliders; i++)
                {
                    GameObject colliderObject = Utilities.overlapColliderBuffer[i].gameObject;
                    DestructibleEntity hitTarget = OcclusionData.GetRoot(colliderObject).GetComponent<DestructibleEntity>();

                    if (hitTarget != null && hitTarget != shooter)
                    {

                        // Does not hit the car
                        if (hitTarget is UnitController && ((UnitController)hitTarget).currentVehicle != null)
                            continue;

                        Vector3 position = hitTarget.transform.position;

                        float angle = Vector3.Angle(primaryTargetPosition - origin, position - origin);

                        // Only targets within half the spread angle of the aim line count, so a
                        // spread of 60 means ±30 degrees.
                        if (angle <= attackData.GetSpreadRange() / 2 && hitTarget != null && hitTarget != shooter && hitTarget.IsDestructible() && hitTarget.IsAlive() && LOSManager.CanUnitSeeTarget(shooter.photonView.viewID, hitTarget.photonView.viewID))
                        {
                            if (!secondaryTargets.Contains(hitTarget))
                                secondaryTargets.Add(hitTarget);
                        }
                    }
                }

                // Remove self if player is on a car
                if (shooter is UnitController && ((UnitController)shooter).currentVehicle != null)
                    secondaryTargets.Remove(((UnitController)shooter).currentVehicle);

                FilterTertiaryTargets(secondaryTargets);

                if (debug)
                {
                    Vector3 direction2 = (primaryTargetPosition - origin).normalized * attackData.fireMode.maxRange;
                    Vector3 direction3 = Utilities.RotateVector(direction2, attackData.GetSpreadRange() / 2, Vector3.up);
                    Vector3 direction4 = Utilities.RotateVector(direction2, -attackData.GetSpreadRange() / 2, Vector3.up);

                    Debug.DrawLine(origin, origin + direction2, Color.red, 0.2f);
                    Debug.DrawLine(origin, origin + direction3, Color.red, 0.2f);
                    Debug.DrawLine(origin, origin + direction4, Color.red, 0.2f);
                }
                break;
            // Radius explosion (Grenades etc)
            case SpreadType.radial:
                {
                    // Traps explode in place, so only thrown/fired explosives look for their landing point
                    if (!attackData.trapExplosion)
                    {
                        if (attackData.fireMode.grenadeArc)
                        {
                            Vector3 checkedGroundPos = Utilities.CheckGrenadeArcCollision(shooter.visibility_source[0].position, primaryTargetPosition, shooter as UnitController);

                            if (!checkedGroundPos.Equals(primaryTargetPosition))
                            {
                                primaryTargetPosition = checkedGroundPos;
                                targetPos = primaryTargetPosition;
                            }

                        }
                        else
                        {
                            RaycastHit hit;
                            if (!hitPrimaryTarget && LOSManager.GetInstance().RayCast(shooter.visibility_source[0].position, primaryTargetPosition, out hit))
                            {
                                // We don't use the unit we hit to make sure grenade won't fly over target
                                primaryTargetPosition = hit.point - (direction * 0.01f);
                                targetPos = primaryTargetPosition;
                            }
                        }

                    }

                    int numberOfColliders2 = Physics.OverlapSphereNonAlloc(primaryTargetPosition, attackData.GetSpreadRange(), Utilities.overlapColliderBuffer, targetLayerMask);

                    for (int i = 0; i < numberOfColliders2; i++)
                    {
                        DestructibleEntity hitTarget = OcclusionData.GetRoot(Utilities.overlapColliderBuffer[i].transform.gameObject).GetComponent<DestructibleEntity>();

                        // Check for LOS from detonation point (so explosions dont go through walls, and test both objects first
                        RaycastHit hitInfo;
                        if (hitTarget != null && hitTarget is UnitController && ((UnitController)hitTarget).currentVehicle != null)
                            continue;

                        // The blast reaches a target only when the ray from the detonation point
                        // to its eye is clear, ignoring the target's own collider.
                        if (hitTarget != null && hitTarget.IsDestructible() && hitTarget.IsAlive() && !secondaryTargets.Contains(hitTarget) && !LOSManager.RayCast(primaryTargetPosition, hitTarget.visibility_source[0].position, out hitInfo, hitTarget.gameObject, null, false, true))
                        {
                            secondaryTargets.Add(hitTarget);
                        }
                    }
                }
                break;
        }

        return secondaryTargets;
    }

    private void FilterTertiaryTargets(List<DestructibleEntity> secondaryTargets)
    {
        // Force piercing weapons to primarily target the outside stuff
        List<DestructibleEntity> tempSecondaries = new List<DestructibleEntity>();

        // Filter out barricades, doors, containers and items
        for (int i = 0, iMax = secondaryTargets.Count; i < iMax; i++)
        {
            DestructibleEntity entity = secondaryTargets[i];

            if (entity is Barricade || entity is Container || entity is DoorEntity)
            {
                tempSecondaries.Add(entity);
                // After a removal, the index steps back and the bound shrinks so the next element
                // is not skipped. Both checks run on the same pass.
                secondaryTargets.RemoveAt(i--);
                iMax--;
            }

            // Don't blow up/destroy other items
            if (entity is Item)
            {
                secondaryTargets.RemoveAt(i--);
                iMax--;
            }
        }
    }

    // Checks if this unit can sneak. only real enemy distance is checked
    public bool CanSneak(UnitController targetUnit)
    {
        bool seen, heard;
        return CanSneak(targetUnit, out seen, out heard);
    }

    public bool CanSneak(UnitController targetUnit, out bool seen, out bool heard)
    {
        seen = false;
        heard = false;

        RevalInfo targetRevalInfo = null;
        // Get reval info about targetUnit. This will now bring detection by local units and only networked ones
        // and no longer performs detection testing, thats done in networked manner using RPCTestForDetection()
        if (LOSManager.revalData.TryGetValue(targetUnit.photonView.viewID, out targetRevalInfo))
        {

            foreach (int key in targetRevalInfo.detectedBy)
            {
                // Indexed lookups here assume every detector has reval data and holds detection
                // info on this unit, and the lookup throws otherwise.
                RevalInfo value = LOSManager.revalData[key];
                // Look for the key of a unit that detected us
                if (value.entity.entityType == EntityType.Unit)
                {
                    // Translate data properly
                    UnitController detectingUnit = (UnitController)value.entity;

                    // Check if that unit is an enemy and its alive, return false if it is, can't sneak when an enemy is watching us!
                    if (gameManager.IsEnemy(targetUnit, detectingUnit) && detectingUnit.IsAlive())
                    {
                        // Get more detection info about the unit thats currently detecting us and fill the blanks for complete detection
                        DetectionInfo detectionInfo = value.detectedUnits[targetUnit.photonView.viewID];
                        seen = detectionInfo.canSee;
                        heard = detectionInfo.canHear;

                        return false;
                    }
                }
            }
        }

        // If we go to this line, the unit cannot se or hear us , return true (can sneak)
        return true;
    }

    public void DoSneakDetectionCheck(VisibleEntity targetEntity)
    {
        float highestDetectionPointCounter = 0;
        float sneakThresholdToBeat = targetEntity.GetStealthStat();

        // Get all LOS info about target
        if (LOSManager.revalData.ContainsKey(targetEntity.photonView.viewID))
        {
            RevalInfo targetRevalInfo = LOSManager.revalData[targetEntity.photonView.viewID];

            foreach (int i in targetRevalInfo.detectedBy)
            {
                // Get list of people that may have detected the unit
                RevalInfo detectorRevalInfo = LOSManager.revalData[i];
                VisibleEntity detectorEntity = detectorRevalInfo.entity;

                // If detector is an enemy, proceed:
                if (gameManager.IsEnemy(targetEntity, detectorEntity))
                {
                    DetectionInfo detectionInfo = detectorRevalInfo.detectedUnits[targetEntity.photonView.viewID];

                    // Traps can only be spotted by sight, never by hearing.
                    if (targetEntity.entityType == EntityType.Trap && !detectionInfo.canSee)
                        continue;

                    // Give extra detection modifier based on moving modifiers and perks
                    float extraDetectionModifier = 1;

                    float movementModifier = 1;

                    // Add movement modifier if the target is "moving" in any way
                    if (targetEntity.IsMoving())
                        movementModifier *= (100f + AssetDB.GetInstance().balanceData.sneakDetectionMovementPenalty) / 100f;

                    if (targetEntity.entityType == EntityType.Unit)
                    {
                        if (((UnitController)targetEntity).HasPerk(PerkID.Silent_Running))
                            movementModifier = 1;
                    }

                    // Chameleon perk gives some form of camo when not moving
                    if (targetEntity.HasPerk(PerkID.Chameleon_Skin) && !targetEntity.IsMoving())
                        movementModifier = (100f - AssetDB.GetInstance().balanceData.sneakDetectionChameleonPerkBonus) / 100f;

                    float angleModifier = 1;

                    float angle = Vector3.Angle(detectorEntity.transform.forward, targetEntity.transform.position - detectorEntity.transform.position);

                    // If the unit is behind detector
                    if (angle > 90 && !targetEntity.HasPerk(PerkID.Sixth_Sense))
                        angleModifier = (100f - AssetDB.GetInstance().balanceData.sneakDetectionAnglePenalty) / 100f;

                    float stanceModifier = 1;

                    // Reduce the stealth detection modifier based on crouching
                    if (targetEntity.entityType == EntityType.Unit && ((UnitController)targetEntity).currentStance == Stance.Crouch)
                        stanceModifier = (100f - AssetDB.GetInstance().balanceData.sneakDetectionCrouchBonus) / 100f;

                    // Now add distance
                    float dist = Vector3.Distance(targetEntity.transform.position, detectorEntity.transform.position);
                    // When the target is neither seen nor heard while moving, the modifier stays 0
                    // and no points are added this tick.
                    float distanceModifier = 0;

                    AnimationCurve distAnimCurve = AssetDB.GetInstance().balanceData.sneakDetetionDistanceModifierCurve;

                    // If the detected unit is seen, then use the curve to calculate how easy it is for detector to notice a sneaky unit
                    if (detectionInfo.canSee)
                        distanceModifier = distAnimCurve.Evaluate(Mathf.InverseLerp(0, detectorEntity.visionDistance, dist));
                    // If it's only heard, then make it easy to detect at first but decrease with distance
                    else if (detectionInfo.canHear && targetEntity.IsMoving())
                        distanceModifier = distAnimCurve.Evaluate(Mathf.InverseLerp(0, detectorEntity.hearingDistance, dist));

                    // If the entity is a trap - we make detection easiest at very close range, to make sure it doesn't go outside of visibility too fast
                    if (targetEntity.entityType == EntityType.Trap && ((Item)targetEntity).IsTrapActive())
                    {
                        // Active traps beyond the max detection range are skipped, and within it
                        // the curve spans only that range.
                        if (dist > balanceData.trapDetectionRangeMax)
                            continue;

                        distanceModifier = distAnimCurve.Evaluate(Mathf.InverseLerp(0, balanceData.trapDetectionRangeMax, dist));
                    }

                    // Complete equationfor detection points, multiplied by the tick rate
                    // This basically means that for every 1 second per skill difference that the unit is visible for, unit will be detected
                    // so if a unit with that has skill 0 is visible for 60 seconds, and sneak threshold is 100, unit will be detected

                    float detectionTickRate = detectorEntity.GetDetectionStat(targetEntity.entityType) * AssetDB.GetInstance().balanceData.detectionSkillToSneakDetectionPointsRatio / 100f * distanceModifier * extraDetectionModifier * movementModifier * stanceModifier * angleModifier;

                    // Scales by 1 - r/200 + U(0, r)/100. Example: r = 20 gives 0.9 to 1.1. The
                    // first term divides by an int, so it is truncated whenever the randomness
                    // value is an integer.
                    detectionTickRate *= 1 - AssetDB.GetInstance().balanceData.sneakDetectionRandomness / 200 + UnityEngine.Random.Range(0, AssetDB.GetInstance().balanceData.sneakDetectionRandomness) / 100f;

                    // Scaled by frame time, so this accumulates per second when called once each
                    // frame.
                    detectionInfo.detectionPointCounter += detectionTickRate * Time.deltaTime;


                    // Get the highest detected point to display it properly on the HUD
                    if (detectionInfo.detectionPointCounter > highestDetectionPointCounter)
                        highestDetectionPointCounter = detectionInfo.detectionPointCounter;

                    // Stays above the threshold after detection, so later calls repeat these RPCs
                    // for as long as it is called.
                    if (detectionInfo.detectionPointCounter > sneakThresholdToBeat)
                    {
                        // Unit has now been detected.
                        targetEntity.photonView.RPC("SetSneakRPC", PhotonTargets.All, false);
                        gameManager.SendSystemEvent(targetEntity.photonView.viewID, SystemEvent.Detected, string.Empty, -1);

                        // Test for detection from AI's perspective
                        LOSManager.photonView.RPC("SneakingUnitWasDetected", PhotonTargets.All, targetEntity.photonView.viewID);
                    }

                }
            }
            // Say  what percentage of being detected this unit is
            if (targetEntity is UnitController)
                ((UnitController)targetEntity).percentDetected = sneakThresholdToBeat == 0f ? 0f : (highestDetectionPointCounter / sneakThresholdToBeat) * 100f;
        }
    }

    public float GetDisarmChance(Item trap, UnitController unit)
    {
        // The disarm chance is just the trap skill capped at 95, and the trap argument is not
        // used.
        return Mathf.Clamp(unit.charInfo.GetCurrentProperties().GetSkillLevel(Skill.Traps), 0, 95);
    }

    public bool CheckForTraps(UnitController unit, Entity entity)
    {
        if (entity.GetBoobyTrap() != null)
        {
            // A visible trap, or a hidden one whose spot roll fails, detonates at the unit's
            // position. Both outcomes return true.
            if (entity.GetBoobyTrapHidden() && Roll(GetDisarmChance(entity.GetBoobyTrap(), unit)))
            {
                entity.photonView.RPC("SetBoobyTrapHidden", PhotonTargets.All, false);
                gameManager.SendSystemEvent(unit.photonView.viewID, SystemEvent.FoundBoobytrap, string.Empty, -1);
                return true;
            }
            else
            {
                gameManager.SendSystemEvent(unit.photonView.viewID, SystemEvent.TriggeredBoobytrap, string.Empty, -1);
                entity.GetBoobyTrap().boobyTrapLocation = unit.transform.position;
                entity.GetBoobyTrap().TrapExplosion();
                return true;
            }
        }
        return false;
    }
}
