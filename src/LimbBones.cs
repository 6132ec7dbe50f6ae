/*
 * Groups Transform references for a skeleton's head, chest, hip, upper and lower arm and leg
 * bones, plus the right hand.
 */
using UnityEngine;

[System.Serializable]
public struct LimbBones
{
    public Transform headBone;
    public Transform chestBone;
    public Transform hipBone;
    public Transform leftUpperArmBone;
    public Transform leftLowerArmBone;
    public Transform rightUpperArmBone;
    public Transform rightLowerArmBone;
    public Transform rightHandBone;
    public Transform leftUpperLegBone;
    public Transform leftLowerLegBone;
    public Transform rightUpperLegBone;
    public Transform rightLowerLegBone;
}
