/*
 * Holds per-surface footstep clip arrays and per-limb cripple clips, and picks one clip for a
 * given surface type or limb. Both lookups are plain switches over the fields, with no caching or
 * state kept between calls.
 */
using System;
using UnityEngine;

[Serializable]
public class ArmorSFX
{
	public AudioClip[] gravelFootsteps;

	public AudioClip[] concreteFootsteps;

	public AudioClip[] woodFootsteps;

	public AudioClip[] metalFootsteps;

	public AudioClip[] stoneFootsteps;

	public AudioClip[] grassFootsteps;

	public AudioClip[] waterFootsteps;

	public AudioClip[] mudFootsteps;

	public AudioClip ladderFootStepMetal;

	public AudioClip ladderFootStepWood;

	public AudioClip crippledEyes;

	public AudioClip crippledHead;

	public AudioClip crippledLeftArm;

	public AudioClip crippledRightArm;

	public AudioClip crippledLeftLeg;

	public AudioClip crippledRightLeg;

	public AudioClip crippledGroin;

	/// <summary>
	/// Returns a random clip from the array matching the surface. Random.Range with int bounds
	/// excludes the upper bound, so an array of length 3 yields index 0, 1 or 2. The matching array
	/// must be non-empty, because Random.Range(0, 0) returns 0, which is out of range on an empty
	/// array. Surface types with no case log an error and return null.
	/// </summary>
	public AudioClip GetFootstepForMaterial(SurfaceType mat)
	{
		AudioClip result;
		switch (mat)
		{
		case SurfaceType.Gravel:
			result = this.gravelFootsteps[UnityEngine.Random.Range(0, this.gravelFootsteps.Length)];
			break;
		case SurfaceType.Concrete:
			result = this.concreteFootsteps[UnityEngine.Random.Range(0, this.concreteFootsteps.Length)];
			break;
		case SurfaceType.Metal:
			result = this.metalFootsteps[UnityEngine.Random.Range(0, this.metalFootsteps.Length)];
			break;
		case SurfaceType.Mud:
			result = this.mudFootsteps[UnityEngine.Random.Range(0, this.mudFootsteps.Length)];
			break;
		case SurfaceType.Stone:
			result = this.stoneFootsteps[UnityEngine.Random.Range(0, this.stoneFootsteps.Length)];
			break;
		case SurfaceType.Water:
			result = this.waterFootsteps[UnityEngine.Random.Range(0, this.waterFootsteps.Length)];
			break;
		case SurfaceType.Wood:
			result = this.woodFootsteps[UnityEngine.Random.Range(0, this.woodFootsteps.Length)];
			break;
		case SurfaceType.Grass:
			result = this.grassFootsteps[UnityEngine.Random.Range(0, this.grassFootsteps.Length)];
			break;
		default:
			UnityEngine.Debug.LogError("Missing armor sfx category: " + mat);
			result = null;
			break;
		}
		return result;
	}

	/// <summary>
	/// Hands share the arm clip and feet share the leg clip, so leftHand returns crippledLeftArm.
	/// Torso and any other unlisted limb return null, so callers should expect null.
	/// </summary>
	public AudioClip GetCrippleSound(Limb limb)
	{
		AudioClip result;
		switch (limb)
		{
		case Limb.eyes:
			result = this.crippledEyes;
			break;
		case Limb.head:
			result = this.crippledHead;
			break;
		case Limb.leftArm:
		case Limb.leftHand:
			result = this.crippledLeftArm;
			break;
		case Limb.rightArm:
		case Limb.rightHand:
			result = this.crippledRightArm;
			break;
		case Limb.leftLeg:
		case Limb.leftFoot:
			result = this.crippledLeftLeg;
			break;
		case Limb.rightLeg:
		case Limb.rightFoot:
			result = this.crippledRightLeg;
			break;
		case Limb.groin:
			result = this.crippledGroin;
			break;
		default:
			result = null;
			break;
		}
		return result;
	}
}
