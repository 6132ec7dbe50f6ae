/*
 * Describes an item's 3D model in the scene and, for armor, the character body it provides. In
 * Awake, ItemModel moves its whole hierarchy to the "Item" layer and links the ArmorFXHolder on
 * the same object into armorModelProperties, which later drives impact effects, surface types,
 * death effects and vocals. In Start it caches a UnitController from the direct parent and
 * forwards animation events and footsteps to it. ArmorModelProperties maps each Limb value to
 * body, meat-cap and swap meshes and shows or hides decoration meshes by selection, dismemberment
 * or burning, reading per-ID DecorationData through Utilities.GetEnumAttribute. The remaining
 * classes are serialized configuration: impact and death effect entries, limb mesh sets, camera
 * and collider presets, and fire modes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class ItemModel : MonoBehaviour
{
	[AssetID(AssetRefType.ItemModel)]
	public int assetID;
	public Vector3 adjustedPosition;
	public Vector3 adjustedRotation;
	public Vector3 holsterPosition;
	public Vector3 holsterRotation;
	public Vector3 droppedRotation;

	public Vector3 snapshotAdjustedPosition;
	public Vector3 snapshotAdjustedRotation;
	public float   snapshotCameraZoom = 0.0f;

	public Transform[] visibility_source;

	public WeaponModelProperties weaponModelProperties;
	public ArmorModelProperties  armorModelProperties;

	public AnimationData[] replacementAnimations;

	//cached values
	UnitController unit;

	void Awake()
	{
		Utilities.SetLayerRecursively(gameObject, LayerMask.NameToLayer("Item"));
		// GetComponent looks only at this object, so an ArmorFXHolder on a child is not found;
		// without one, armorEffects becomes null and the armor lookups below fall back to their
		// defaults (Flesh surface, no impact FX, no vocals).
		armorModelProperties.armorEffects = GetComponent<ArmorFXHolder>();
		if (armorModelProperties.armorEffects != null)
		{
			// deathEffects is assigned only when a holder exists; GetDeathFX returns null while it
			// is unset.
			armorModelProperties.deathEffects = armorModelProperties.armorEffects.deathEffectHolder;
		}
	}
	
	void Start()
	{
		// Only the direct parent is checked; if it has no UnitController, unit stays null and the
		// forwarding methods below do nothing. Calls arriving before Start also find unit null and
		// are dropped.
		if (transform.parent != null)
			unit = transform.parent.gameObject.GetComponent<UnitController>();
	}

	public void ProcessAnimationEvent(string eventName)
	{
		// Relays the event name to the cached unit, and does nothing when there is none.
		if (unit != null)
		{
			unit.ProcessAnimationEvent(eventName);
		}
	}

	public void PlayFootStepSound()
	{
		// Footsteps are suppressed while the unit has a current vehicle.
		if (unit != null && unit.currentVehicle == null)
			unit.PlayFootStepSound();
	}

	public Transform[] GetVisibilitySources()
	{
		// Falls back to the model's own transform when no sources are assigned, so callers always
		// get at least one entry; the fallback is a new array on each call.
		if (visibility_source == null || visibility_source.Length == 0)
		{
			return new Transform[] { transform };
		}
		return visibility_source;
	}
}

[Serializable]
public class WeaponModelProperties
{
	public Transform weapon_muzzle;
	public Transform weapon_handle;
	public Transform reloadFXPosition;
	public Transform emptyFXPosition;
	public Transform shownAmmoPosition;
	public bool showLoadedAmmo;
	[AssetRef(AssetRefType.SpecialFXSequence)]
	public int activeAndLoadedFxID;

	public WeaponHolsterSlot holsterSlot;
	public WeaponType weaponType;

	public bool playReloadPre;
	public bool playReloadPost;
	[AssetRef(AssetRefType.SpecialFX)] public int[] reloadFxID;
	[AssetRef(AssetRefType.SpecialFX)] public int emptyFxID;

	public List<AnimationData>  weaponAnimations;
}

[Serializable]
public class ArmorModelProperties
{
	public Transform rootBone;
	public Transform weapon_mount;
	public Transform weaponHolster_Back;
	public Transform weaponHolster_Leg;
	public Transform flagHolder;

	public LimbBones limbBones;
	public LimbMeshes limbMeshes;
	public LimbMeshes meatCapMeshes;
	public LimbMeshes swapMeshes;

	public List<Decoration> decorations;

	public CharacterCapsuleColliderData charColliderStandData;
	public CharacterCapsuleColliderData charColliderCrouchData;

	public BarracksPreviewCameraSetup barracksPreviewCameraSetup;

	public float indicatorSize = 0.07f;
	public float minimapIndicatorSize = 0.14f;
	public Vector3 charEditorMaxZoomOffset;
	public PathFindingSize pathFindingSize = PathFindingSize.Small_Stand;

	public float ladderClimbDistance = 0.50f;

	public float Stand_Vis_Src_Offset = 1.4f;
	public float Crouch_Vis_Src_Offset = 0.9f;

	public bool canBeDismembered = true;

	/// <summary>
	/// Internal, so Unity does not serialize these; they are filled in by ItemModel.Awake at
	/// runtime.
	/// </summary>
	internal DeathFXHolder deathEffects;
	internal ArmorFXHolder armorEffects;

	/// <summary>
	/// Static, so this cache of enum-name strings is shared by every ArmorModelProperties instance
	/// and lasts for the life of the process, gaining one entry per distinct DecorationID seen in
	/// UpdateDecorations.
	/// </summary>
	static Dictionary<DecorationID,string> decorIDtoStringCache = new Dictionary<DecorationID, string>();

	public ImpactFX GetEffectSequenceForDamageType(VisualDamageType damageType, Limb limb, HitType hitType)
	{
		// Returns null when there is no armor FX holder, no impact holder or an empty impact
		// array; otherwise the limb's surface type, the damage type and the hit type are handed to
		// Utilities.FindImpactFXInArray to pick an entry.
		SurfaceType surfaceType = GetLimbSurfaceType(limb);
		if (armorEffects != null && armorEffects.impactEffectHolder != null && armorEffects.impactEffectHolder.impactEffects.Length > 0)
		{
			return Utilities.FindImpactFXInArray(damageType, surfaceType, hitType, armorEffects.impactEffectHolder.impactEffects);
		}
		return null;
	}

	public SurfaceType GetLimbSurfaceType(Limb limb)
	{
		// Without an armor FX holder every limb counts as Flesh; with one, each listed Limb value
		// reads its own entry from limbSurfaceTypes, and any other value, including combined
		// flags, also falls back to Flesh.
		if (armorEffects == null)
			return SurfaceType.Flesh;

		switch (limb)
		{
			case Limb.eyes: return armorEffects.limbSurfaceTypes.eyeSurfaceType;
			case Limb.groin: return armorEffects.limbSurfaceTypes.groinSurfaceType;
			case Limb.torso: return armorEffects.limbSurfaceTypes.torsoSurfaceType;
			case Limb.head: return armorEffects.limbSurfaceTypes.headSurfaceType;
			case Limb.leftArm: return armorEffects.limbSurfaceTypes.leftArmSurfaceType;
			case Limb.leftHand: return armorEffects.limbSurfaceTypes.leftHandSurfaceType;
			case Limb.leftLeg: return armorEffects.limbSurfaceTypes.leftLegSurfaceType;
			case Limb.leftFoot: return armorEffects.limbSurfaceTypes.leftFootSurfaceType;
			case Limb.rightArm: return armorEffects.limbSurfaceTypes.rightArmSurfaceType;
			case Limb.rightHand: return armorEffects.limbSurfaceTypes.rightHandSurfaceType;
			case Limb.rightLeg: return armorEffects.limbSurfaceTypes.rightLegSurfaceType;
			case Limb.rightFoot: return armorEffects.limbSurfaceTypes.rightFootSurfaceType;
			default: return SurfaceType.Flesh;
		}
	}

	public IEnumerable<Transform> GetMeatCaps()
	{
		// Unlike GetBodyMeshes, unassigned meat caps are skipped, so the result holds zero to
		// eleven transforms in head, chest, hip, arm, leg order.
		List<Transform> list = new List<Transform>();
		if (meatCapMeshes.headMesh != null)
			list.Add(meatCapMeshes.headMesh.transform);

		if (meatCapMeshes.chestMesh != null)
			list.Add(meatCapMeshes.chestMesh.transform);

		if (meatCapMeshes.hipMesh != null)
			list.Add(meatCapMeshes.hipMesh.transform);

		if (meatCapMeshes.leftUpperArmMesh != null)
			list.Add(meatCapMeshes.leftUpperArmMesh.transform);

		if (meatCapMeshes.leftLowerArmMesh != null)
			list.Add(meatCapMeshes.leftLowerArmMesh.transform);

		if (meatCapMeshes.rightUpperArmMesh != null)
			list.Add(meatCapMeshes.rightUpperArmMesh.transform);

		if (meatCapMeshes.rightLowerArmMesh != null)
			list.Add(meatCapMeshes.rightLowerArmMesh.transform);

		if (meatCapMeshes.leftUpperLegMesh != null)
			list.Add(meatCapMeshes.leftUpperLegMesh.transform);

		if (meatCapMeshes.leftLowerLegMesh != null)
			list.Add(meatCapMeshes.leftLowerLegMesh.transform);

		if (meatCapMeshes.rightUpperLegMesh != null)
			list.Add(meatCapMeshes.rightUpperLegMesh.transform);

		if (meatCapMeshes.rightLowerLegMesh != null)
			list.Add(meatCapMeshes.rightLowerLegMesh.transform);

		return list;
	}

	// Returns all body meshes
	public List<SkinnedMeshRenderer> GetBodyMeshes()
	{
		// Always returns exactly eleven entries in a fixed order and keeps null slots, so callers
		// must expect nulls for unassigned meshes.
		List<SkinnedMeshRenderer> meshes = new List<SkinnedMeshRenderer>();
		meshes.Add(limbMeshes.headMesh);
		meshes.Add(limbMeshes.chestMesh);
		meshes.Add(limbMeshes.hipMesh);
		meshes.Add(limbMeshes.leftUpperArmMesh);
		meshes.Add(limbMeshes.leftLowerArmMesh);
		meshes.Add(limbMeshes.rightUpperArmMesh);
		meshes.Add(limbMeshes.rightLowerArmMesh);
		meshes.Add(limbMeshes.leftUpperLegMesh);
		meshes.Add(limbMeshes.leftLowerLegMesh);
		meshes.Add(limbMeshes.rightUpperLegMesh);
		meshes.Add(limbMeshes.rightLowerLegMesh);
		return meshes;
	}

	public SkinnedMeshRenderer GetLimbMesh(Limb limb)
	{
		// Eyes share the head mesh; arms and legs map to their upper segments, hands to lower arms
		// and feet to lower legs. Any other value, including a combination of flags, falls through
		// to the hip mesh.
		switch (limb)
		{
			case Limb.eyes:
			case Limb.head: return limbMeshes.headMesh;
			case Limb.groin: return limbMeshes.hipMesh;
			case Limb.torso: return limbMeshes.chestMesh;
			case Limb.leftArm: return limbMeshes.leftUpperArmMesh;
			case Limb.leftHand: return limbMeshes.leftLowerArmMesh;
			case Limb.leftLeg: return limbMeshes.leftUpperLegMesh;
			case Limb.leftFoot: return limbMeshes.leftLowerLegMesh;
			case Limb.rightArm: return limbMeshes.rightUpperArmMesh;
			case Limb.rightHand: return limbMeshes.rightLowerArmMesh;
			case Limb.rightLeg: return limbMeshes.rightUpperLegMesh;
			case Limb.rightFoot: return limbMeshes.rightLowerLegMesh;
			default: return limbMeshes.hipMesh;
		}
	}

	public SkinnedMeshRenderer GetLimbMeatCap(Limb limb)
	{
		// Same limb-to-segment mapping as GetLimbMesh, applied to the meat-cap set; the result is
		// null if that cap is unassigned.
		switch (limb)
		{
			case Limb.eyes:
			case Limb.head: return meatCapMeshes.headMesh;
			case Limb.groin: return meatCapMeshes.hipMesh;
			case Limb.torso: return meatCapMeshes.chestMesh;
			case Limb.leftArm: return meatCapMeshes.leftUpperArmMesh;
			case Limb.leftHand: return meatCapMeshes.leftLowerArmMesh;
			case Limb.leftLeg: return meatCapMeshes.leftUpperLegMesh;
			case Limb.leftFoot: return meatCapMeshes.leftLowerLegMesh;
			case Limb.rightArm: return meatCapMeshes.rightUpperArmMesh;
			case Limb.rightHand: return meatCapMeshes.rightLowerArmMesh;
			case Limb.rightLeg: return meatCapMeshes.rightUpperLegMesh;
			case Limb.rightFoot: return meatCapMeshes.rightLowerLegMesh;
			default: return meatCapMeshes.hipMesh;
		}
	}

	public SkinnedMeshRenderer GetSwapMesh(Limb limb)
	{
		// Same mapping again for the swap-mesh set, with the same hip fallback.
		switch (limb)
		{
			case Limb.eyes:
			case Limb.head: return swapMeshes.headMesh;
			case Limb.groin: return swapMeshes.hipMesh;
			case Limb.torso: return swapMeshes.chestMesh;
			case Limb.leftArm: return swapMeshes.leftUpperArmMesh;
			case Limb.leftHand: return swapMeshes.leftLowerArmMesh;
			case Limb.leftLeg: return swapMeshes.leftUpperLegMesh;
			case Limb.leftFoot: return swapMeshes.leftLowerLegMesh;
			case Limb.rightArm: return swapMeshes.rightUpperArmMesh;
			case Limb.rightHand: return swapMeshes.rightLowerArmMesh;
			case Limb.rightLeg: return swapMeshes.rightUpperLegMesh;
			case Limb.rightFoot: return swapMeshes.rightLowerLegMesh;
			default: return swapMeshes.hipMesh;
		}
	}

	public bool HasDecoration(DecorationID decorId)
	{
		// Linear scan comparing IDs with Equals; returns true on the first match.
		foreach (Decoration decoration in decorations)
		{
			if (decoration.ID.Equals(decorId))
			{
				return true;
			}
		}
		return false;
	}

	public void UpdateDecorations(List<string> selectedDecorations)
	{
		// Each decoration is shown exactly when its ID's enum name appears in selectedDecorations,
		// by exact case-sensitive string match. Decorations not listed are actively hidden rather
		// than left as they were.
		foreach (Decoration decoration in decorations)
		{
			string decorStr;
			// Each ID's name string is built once and then reused from the shared cache on later
			// calls.
			if (!decorIDtoStringCache.TryGetValue(decoration.ID, out decorStr))
			{
				decorStr = decoration.ID.ToString();
				decorIDtoStringCache.Add(decoration.ID, decorStr);
			}
			
			if (selectedDecorations.Contains(decorStr))
			{
				decoration.mesh.SetActive(true);
			}
			else
			{
				decoration.mesh.SetActive(false);
			}
		}
	}

	public void HideGibbedDecorations(Limb limb)
	{
		// A gib reported on the eyes is tested as the head, so decorations attached to the head
		// are hidden too.
		if (limb == Limb.eyes)
		{
			limb = Limb.head;
		}
		foreach (Decoration decoration in decorations)
		{
			DecorationData decorationData = Utilities.GetEnumAttribute<DecorationID, DecorationData>(decoration.ID);
			// attachedToLimb is a Limb bit mask, and any bit shared with the gibbed limb hides the
			// decoration; for example, a mask covering head and torso is hidden by a head gib.
			// Decorations are only hidden here, never shown again.
			if ((decorationData.attachedToLimb & limb) > (Limb)0)
			{
				decoration.mesh.SetActive(false);
			}
		}
	}

	public List<Renderer> GetBurnableDecorations()
	{
		// Collects the renderers of decorations that are not removed on burn, which are the ones
		// HideBurnedDecorations leaves visible.
		List<Renderer> renderers = new List<Renderer>();
		foreach (Decoration decoration in decorations)
		{
			DecorationData decorationData = Utilities.GetEnumAttribute<DecorationID, DecorationData>(decoration.ID);
			if (!decorationData.removeOnBurn)
				renderers.AddRange(decoration.mesh.GetComponentsInChildren<Renderer>());
		}

		return renderers;
	}

	public List<SkinnedMeshRenderer> GetRiggableDecorations(Limb limb)
	{
		List<SkinnedMeshRenderer> renderers = new List<SkinnedMeshRenderer>();
		foreach (Decoration decoration in decorations)
		{
			DecorationData decorationData = Utilities.GetEnumAttribute<DecorationID, DecorationData>(decoration.ID);
			// A decoration qualifies only when its limb mask overlaps the given limb and
			// reRigForDismemberment is set; only SkinnedMeshRenderers under it are gathered.
			if ((decorationData.attachedToLimb & limb) > (Limb)0 && decorationData.reRigForDismemberment)
				renderers.AddRange(decoration.mesh.GetComponentsInChildren<SkinnedMeshRenderer>());
		}

		return renderers;
	}

	public void HideBurnedDecorations()
	{
		foreach (Decoration decoration in decorations)
		{
			DecorationData decorationData = Utilities.GetEnumAttribute<DecorationID, DecorationData>(decoration.ID);
			// Counterpart of GetBurnableDecorations: decorations flagged removeOnBurn are hidden,
			// and the rest are left untouched.
			if (decorationData.removeOnBurn)
			{
				decoration.mesh.SetActive(false);
			}
		}
	}

	public DeathFX GetDeathFX(VisualDamageType damageType, bool critical)
	{
		// Entries are tested in array order. The first one whose damage flags overlap damageType
		// and whose critical flag equals the request wins, so a narrower entry must come before a
		// broader one. Returns null when there is no holder, no array or no match.
		if (deathEffects != null && deathEffects.deathEffects != null)
		{
			foreach (DeathFX fX in deathEffects.deathEffects)
			{
				if ((fX.damageTypes & damageType) > (VisualDamageType)0 && fX.critical.Equals(critical))
				{
					return fX;
				}
			}
		}
		return null;
	}

	public AudioClip[] GetImpactVocals(HitType hitType)
	{
		if (armorEffects == null || armorEffects.impactEffectHolder == null)
		{
			return null;
		}
		else
		{
			// Only Normal and Hard hits have vocal sets; any other HitType yields null, as does a
			// missing holder.
			if (hitType == HitType.Normal)
			{
				return armorEffects.impactEffectHolder.normalImpactVocals;
			}
			else if (hitType == HitType.Hard)
			{
				return armorEffects.impactEffectHolder.hardImpactVocals;
			}
			return null;
		}
	}
}

[Serializable]
public class ImpactFX
{
	/// <summary>
	/// One candidate in an ArmorFXHolder's impact array; damageTypes and surfaceTypes are flag
	/// masks, so one entry can cover several kinds.
	/// </summary>
	public string label;
	public HitType hitType;
	[EnumFlags] public VisualDamageType damageTypes;
	[EnumFlags] public SurfaceType surfaceTypes;
	public string[] decalNames;
	public int decalRandomRotationRange = 360;
	public float decalSize;
	[AssetRef(AssetRefType.SpecialFXSequence)] public int effectID;
}

[Serializable]
public class DeathFX
{
	public string name;
	[EnumFlags] public VisualDamageType damageTypes;
	public bool critical;
	public AnimationData[] deathAnimation;
	[FormerlySerializedAs("textureAnimationRef")] public bool textureSwap;
	[FormerlySerializedAs("soundEffects")] public AudioClip[] vocals;
	public bool fullBodyFX;
	public DeathLimbFX[] limbEffects;

	public DeathLimbFX GetLimbEffect(Limb limb)
	{
		// Returns the first limb effect whose limbMask shares a bit with limb, so list order
		// decides between overlapping masks; returns null when none match.
		foreach (var limbFX in limbEffects)
		{
			if ((limbFX.limbMask & limb) > (Limb)0)
			{
				return limbFX;
			}
		}
		return null;
	}
}

[Serializable]
public class DeathLimbFX
{
	public string name;
	[EnumFlags] public Limb limbMask;
	public bool dismemberLimb;
	[AssetRef(AssetRefType.SpecialFXSequence)] public int effectID;
	public bool swapLimbMesh;
	public bool gibLimb;
	public AttachmentTarget attachFXTo = AttachmentTarget.Limb;
}

[Serializable]
public class RecolorReference
{
	public Renderer renderer;
	public int[] materialIndex;
}

/// <summary>
/// A struct, so assigning it copies all eleven references; the body, meat-cap and swap sets in
/// ArmorModelProperties are separate values.
/// </summary>
[Serializable]
public struct LimbMeshes
{
	public SkinnedMeshRenderer headMesh;
	public SkinnedMeshRenderer chestMesh;
	public SkinnedMeshRenderer hipMesh;
	public SkinnedMeshRenderer leftUpperArmMesh;
	public SkinnedMeshRenderer leftLowerArmMesh;
	public SkinnedMeshRenderer rightUpperArmMesh;
	public SkinnedMeshRenderer rightLowerArmMesh;
	public SkinnedMeshRenderer leftUpperLegMesh;
	public SkinnedMeshRenderer leftLowerLegMesh;
	public SkinnedMeshRenderer rightUpperLegMesh;
	public SkinnedMeshRenderer rightLowerLegMesh;

	public Renderer[] GetRenderers()
	{
		// Same eleven slots in the same order as GetBodyMeshes, nulls included, in a new array on
		// each call.
		return new Renderer[] { headMesh, 
								chestMesh, 
								hipMesh,
							    leftUpperArmMesh,
							    leftLowerArmMesh,
							    rightUpperArmMesh,
							    rightLowerArmMesh,
							    leftUpperLegMesh,
							    leftLowerLegMesh,
							    rightUpperLegMesh,
							    rightLowerLegMesh };
	}
}

[Serializable]
public class LimbSurfaceTypes
{
	public SurfaceType headSurfaceType;
	public SurfaceType eyeSurfaceType;
	public SurfaceType torsoSurfaceType;
	public SurfaceType groinSurfaceType;
	public SurfaceType leftArmSurfaceType;
	public SurfaceType leftLegSurfaceType;
	public SurfaceType rightArmSurfaceType;
	public SurfaceType rightLegSurfaceType;
	public SurfaceType leftHandSurfaceType;
	public SurfaceType rightHandSurfaceType;
	public SurfaceType leftFootSurfaceType;
	public SurfaceType rightFootSurfaceType;
}

[Serializable]
public class BarracksPreviewCameraSetup
{
	public Vector3 cameraRelativePositon = new Vector3(0f, 2.4f, 3.9f);
	public Vector3 cameraRotation        = new Vector3(15f, 180f, 0f);
}

[Serializable]
public class CharacterCapsuleColliderData
{
	public float height       = 2f;
	public float radius       = 0.35f;
	public int direction      = 1;
	public Vector3 centerOffset  = new Vector3(0f, 1f, 0f);
}

[Serializable]
public class FireMode
{
	public string displayName;
	[AssetRef(AssetRefType.SpecialFX)] public int preAttackFxID;
	[AssetRef(AssetRefType.SpecialFX)] public int attackFxID;
	[AssetRef(AssetRefType.SpecialFX)] public int postAttackFxID;
	[AssetRef(AssetRefType.Projectile)] public int projectileID;

	public AttackType attackAnimation;
	public AttackSpeed attackSpeed;
	public int shots = 1;
	public int ammoConsumptionPerShot = 1;
	[FormerlySerializedAs("range")] public float maxRange = 50.0f;
	[Tooltip ("Missed attacks will not consume ammo, play shotFX or spawn projectile")]
	public bool ignoreMissedShots;
	public WeaponProperties weaponModifier;
	public float cooldown;
	public float minRange;
	public bool inaccurateAtCloseRange;
	public GameDamageType baseDamageType;
	public float baseDamage;
	public bool damageFadesOffWithRange;
	public VisualDamageType visualDamageType;
	public SpecialDamageType specialDamageType;
	public float specialDamage;
	public bool canPenetrate;
	public bool canAim;
	public bool forceFireOnly;
	public bool legAttack;

	public Skill usedSkill;
	public Caliber caliber;

	public SpreadType spread;
	[Tooltip("The spread of the shot.\nStraight: (0.5..1) The diameter of the tube around the shot\nCone: (30..90) The angle of the cone around the shot\nRadial: (1..10) Radius of the sphere around the shot")]
	public float spreadRange;
	public bool grenadeArc;
	public int pushForce;
	public bool enableActiveAndLoadedFX;

	public int GetAmmoConsuption()
	{
		// Total ammo one attack uses is shots times ammoConsumptionPerShot: 3 shots at 2 each
		// gives 6, and the defaults give 1.
		return ammoConsumptionPerShot * shots;
	}
}
