/*
 * Holds one character animation entry (up to three clips, speed, wrap mode, IK flag) together with
 * the stance, slot, weapon and attack keys it belongs to, and turns those four keys into an
 * Animator state name. GetStateName first looks up the GetStateID number in a static table loaded
 * once from a text resource. It only builds the name from enum names when the ID is not listed.
 * Equals and GetHashCode compare entries by the same keys.
 */
using System.Text;
using System.Linq;
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class AnimationData
{
	
	/// <summary>
	/// Filled on the first GetCachedStateName call and shared by every instance; maps GetStateID
	/// numbers to state names.
	/// </summary>
	private static Dictionary<int, string> stateNameCache;

	public string clipName;
	public float speed = 1f;
	public float transitionDuration = -1f;
	public AnimationClip clip;
	public AnimationClip clip2;
	public AnimationClip clip3;
	[HideInInspector] public int timesPlayed; // How many times a unique clip has been played, set in code
	[HideInInspector] public int stateHash; // Animator clip hash set once in code for extremely fast lookup
	[HideInInspector] public float blend;
	
	[TooltipAttribute("Must be loop or wrapForever to ensure animation events are properly triggering")]
	public WrapMode wrapMode = WrapMode.ClampForever;
	public AnimationSlot slot;
	[EnumFlagsAttribute]
	public Stance stance;
	public WeaponType weaponType;
	public AttackType attackSlot;
	public bool leftHandIK;
	internal float currentSpeed = 1f;

	public override bool Equals (object obj)
	{
		var other = obj as AnimationData;
		if (other == null) return false;
		
		// The stance test is a flag subset check: it holds when other carries every stance flag
		// set on this entry.
		return other.slot == this.slot
			&& (other.stance & this.stance) == this.stance
			&& this.weaponType == other.weaponType
			&& other.attackSlot == this.attackSlot;
	}

	public override int GetHashCode ()
	{
		int hash = 13;
		hash = (hash * 7) + this.slot.GetHashCode();
		hash = (hash * 11) + this.stance.GetHashCode();
		hash = (hash * 13) + this.weaponType.GetHashCode();
		hash = (hash * 17) + this.attackSlot.GetHashCode();
		return hash;
	}

	/// <summary>
	/// Get a unique state name determined by various animation parameters
	/// </summary>
	public string GetStateName() {
		return AnimationData.GetCachedStateName(this.stance, this.slot, this.weaponType, this.attackSlot);
	}
	
	public static int GetStateID(Stance stance, AnimationSlot slot, WeaponType weaponType, AttackType attackSlot) {
		// Packs the keys into decimal positions, e.g. stance 2, slot 3, weapon 4, attack 1 gives
		// 200000 + 3000 + 40 + 1 = 203041; the keys stay apart only while attackSlot < 10,
		// weaponType < 100 and slot < 100.
		int stateID = 0;
		stateID += (int) stance * 100000;
		stateID += (int) slot * 1000;
		stateID += (int) weaponType * 10;
		stateID += (int) attackSlot;
		return stateID;
	}

	public static string GetCachedStateName (Stance stance, AnimationSlot slot, WeaponType weaponType, AttackType attackSlot) {
		if (stateNameCache == null) {
			stateNameCache = new Dictionary<int, string>();
			TextAsset textAsst = (Resources.Load("AnimationStateNameCache", typeof(TextAsset)) as TextAsset);
			// Splitting on both CR and LF with empties removed accepts either line ending; each
			// line needs a 10-character integer ID, one separator character, then the name, and a
			// repeated ID makes Add throw.
			string[] sNames = textAsst.text.Split(new[]{"\r", "\n"}, StringSplitOptions.RemoveEmptyEntries);
			// The text already sits in sNames, so the asset can be released.
			Resources.UnloadAsset(textAsst);
			for (int i = 0; i < sNames.Length; i++) {
				stateNameCache.Add(int.Parse(sNames[i].Substring(0, 10)), sNames[i].Substring(11).Trim());
			}
		}
		string stateName = null;
		if (stateNameCache.TryGetValue(GetStateID(stance, slot, weaponType, attackSlot), out stateName)) {
			return stateName;
		} else {
			// IDs missing from the table fall back to building the name, which can return null.
			return GetStateName(stance, slot, weaponType, attackSlot);
		}
	}
	
	/// <summary>
	/// Get a unique state name determined by various animation parameters
	/// </summary>
	public static string GetStateName (Stance stance, AnimationSlot slot, WeaponType weaponType, AttackType attackSlot) {
		StringBuilder sb = new StringBuilder(50);
		// Stand stance adds no prefix, so Stand, Walk, None gives "Walk_Unarmed".
		if (stance != Stance.Stand) {
			sb.Append(stance.ToString());
			sb.Append("_");
		}
		sb.Append(slot.ToString());
		// Only these slots get a weapon suffix, with WeaponType.None written as Unarmed.
		if (slot == AnimationSlot.Idle || slot == AnimationSlot.Combat_Ready || slot == AnimationSlot.Walk 
				  || slot == AnimationSlot.Run || slot == AnimationSlot.Reload || slot == AnimationSlot.Reload_Post 
				  || slot == AnimationSlot.Reload_Pre || slot == AnimationSlot.Attack_Windup 
				  || slot == AnimationSlot.Attack_Release || slot == AnimationSlot.Attack_Post_Release) {
			if (weaponType == WeaponType.None) {
				sb.Append("_Unarmed");
			} else {
				sb.Append("_");
				sb.Append(weaponType.ToString());
			}
		}
		// Attack slots also get the attack suffix, but with AttackType.None the built text is
		// dropped and null is returned, so callers must handle null.
		if (slot == AnimationSlot.Attack_Windup 
				  || slot == AnimationSlot.Attack_Release || slot == AnimationSlot.Attack_Post_Release) {
			sb.Append("_");
			sb.Append(attackSlot.ToString());
			if (attackSlot == AttackType.None) {
				return null; // This slot is not used by other weapon types
			}
		}

		return sb.ToString();
	}
}
