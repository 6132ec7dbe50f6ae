/*
 * Tracks one character's temporary injuries, knockout and knockdown state, current health and
 * carried load. Each injury is a flag paired with a counter. Cripple sets the flag and adds time
 * to the counter, Heal clears both, and IsCrippled, HasCrippledLimb and GetCrippledLimbs read the
 * flags back. A hand and arm on the same side share one pair of fields, as do a foot and leg.
 * Clone gives an independent copy because every field is a bool or float.
 */
using System.Collections.Generic;

[System.Serializable]
public class CharacterStatus : System.ICloneable {

	 /// <summary>
	 /// Each bool/float pair belongs together. Within this class a counter grows only in Cripple
	 /// and is zeroed only in Heal.
	 /// </summary>
	 public bool leftLegBroken;
	 public float leftLegBrokenCounter;
	 public bool rightLegBroken;
	 public float rightLegBrokenCounter;
	 public bool leftArmBroken;
	 public float leftArmBrokenCounter;
	 public bool rightArmBroken;
	 public float rightArmBrokenCounter;
	 public bool concussion;
	 public float concussionCounter;
	 public bool winded;
	 public float windedCounter;
	 public bool blinded;
	 public float blindedCounter;

	 public bool knockedOut;
	 public bool knockedDown;
	 public float knockoutTimer;
	 public float currentHealth;
	 
	 public float loadCarried;
	 public bool encumbered;
	 public bool overburdened;

    public CharacterStatus() { }

	/// <summary>
	/// Any Limb value without a case here reports false.
	/// </summary>
	public bool IsCrippled(Limb limb)
	{
		switch(limb)
		{
			case Limb.eyes: return blinded;
			case Limb.groin: return winded;
			case Limb.head: return concussion;
			case Limb.leftArm: case Limb.leftHand: return leftArmBroken;
			case Limb.rightArm: case Limb.rightHand: return rightArmBroken;
			case Limb.leftFoot: case Limb.leftLeg: return leftLegBroken;
			case Limb.rightFoot: case Limb.rightLeg: return rightLegBroken;
			default: return false;
		}
	}

	/// <summary>
	/// Repeated calls stack. Crippling the left hand for 5 and then the left arm for 3 leaves
	/// leftArmBrokenCounter at 8. A Limb with no case changes nothing.
	/// </summary>
	public void Cripple(Limb limb, float time)
	{
		switch(limb)
		{
			case Limb.eyes: 
				blinded = true;
				blindedCounter += time;
				break;
			case Limb.head: 
				concussion = true;
				concussionCounter += time;
				break;
			case Limb.leftArm: 
			case Limb.leftHand:
				leftArmBroken = true;
				leftArmBrokenCounter += time;	
				break;
			case Limb.rightArm:
			case Limb.rightHand: 
				rightArmBroken = true;
				rightArmBrokenCounter += time;
				break;
			case Limb.leftLeg:
			case Limb.leftFoot:
				leftLegBroken = true;
				leftLegBrokenCounter += time;
				break;
			case Limb.rightLeg: 
			case Limb.rightFoot:
				rightLegBroken = true;
				rightLegBrokenCounter += time;
				break;
			case Limb.groin:
				winded = true;
				windedCounter += time;
				break;
		}
	}

	/// <summary>
	/// Sets the counter to zero instead of subtracting from it, so one call fully clears an injury
	/// however many times it was inflicted.
	/// </summary>
	public void Heal(Limb limb)
	{
		switch(limb)
		{
			case Limb.eyes: 
				blinded = false;
				blindedCounter = 0;
				break;
			case Limb.groin: 
				winded = false;
				windedCounter = 0;
				break;
			case Limb.head: 
				concussion = false;
				concussionCounter = 0;
				break;
			case Limb.leftArm:
			case Limb.leftHand:
				leftArmBroken = false;
				leftArmBrokenCounter = 0;
				break;
			case Limb.rightArm:
			case Limb.rightHand: 
				rightArmBroken = false;
				rightArmBrokenCounter = 0;
				break;
			case Limb.leftLeg: 
			case Limb.leftFoot:
				leftLegBroken = false;
				leftLegBrokenCounter = 0;
				break;
			case Limb.rightLeg:
			case Limb.rightFoot:
				rightLegBroken = false;
				rightLegBrokenCounter = 0;
				break;
		}
	}

	public bool HasCrippledLimb()
	{
		return (blinded || concussion || leftArmBroken || rightArmBroken 
			|| leftLegBroken || rightLegBroken || winded);
	}

	/// <summary>
	/// Builds a new list on each call in a fixed order: eyes, head, left arm, right arm, left leg,
	/// right leg, groin. A side crippled through a hand or foot is reported as leftArm, rightArm,
	/// leftLeg or rightLeg.
	/// </summary>
	public List<Limb> GetCrippledLimbs()
	{
		List<Limb> crippledLimbs = new List<Limb>();
		if(blinded)
			crippledLimbs.Add(Limb.eyes);
		if(concussion)
			crippledLimbs.Add(Limb.head);
		if(leftArmBroken)
			crippledLimbs.Add(Limb.leftArm);
		if(rightArmBroken)
			crippledLimbs.Add(Limb.rightArm);
		if(leftLegBroken)
			crippledLimbs.Add(Limb.leftLeg);
		if(rightLegBroken)
			crippledLimbs.Add(Limb.rightLeg);
		if(winded)
			crippledLimbs.Add(Limb.groin);
		return crippledLimbs;
	}

    public object Clone()
    {
        return this.MemberwiseClone();
    }
}
