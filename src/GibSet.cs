/*
 * Maps each body limb to the transform used as its gib, through one switch over eleven assignable
 * fields.
 */
using System;
using UnityEngine;

[Serializable]
public class GibSet : MonoBehaviour
{
	/// <summary>
	/// Eyes fall back to the head gib, so both eyes and head return the head field. Any Limb value
	/// without a case returns null, and so does a case whose field was left unassigned, so callers
	/// must check the result.
	/// </summary>
	public Transform GetLimbGib(Limb limb)
	{
		Transform result;
		switch (limb)
		{
		case Limb.eyes:
		case Limb.head:
			result = this.head;
			break;
		case Limb.torso:
			result = this.torso;
			break;
		case Limb.groin:
			result = this.groin;
			break;
		case Limb.leftArm:
			result = this.leftArm;
			break;
		case Limb.leftHand:
			result = this.leftHand;
			break;
		case Limb.rightArm:
			result = this.rightArm;
			break;
		case Limb.rightHand:
			result = this.rightHand;
			break;
		case Limb.leftLeg:
			result = this.leftLeg;
			break;
		case Limb.leftFoot:
			result = this.leftFoot;
			break;
		case Limb.rightLeg:
			result = this.rightLeg;
			break;
		case Limb.rightFoot:
			result = this.rightFoot;
			break;
		default:
			result = null;
			break;
		}
		return result;
	}

	public Transform head;

	public Transform leftArm;

	public Transform rightArm;

	public Transform leftLeg;

	public Transform rightLeg;

	public Transform torso;

	public Transform groin;

	public Transform leftHand;

	public Transform rightHand;

	public Transform leftFoot;

	public Transform rightFoot;
}
