/*
 * Pins the left hand to a weapon handle through animator IK on layer 1. The weight is zeroed by
 * StartBlendIn and raised back toward one by Update.
 */
using UnityEngine;

public class LeftHandIK : MonoBehaviour
{
	public Transform weaponHandle;

	internal Animator animator;

	public Transform leftHandBone;

	private float weight = 1f;

	private void Update()
	{
		if (weight < 1f)
		{
			// At 4 per second, a blend from zero takes about a quarter second.
			weight += 4f * Time.deltaTime;
		}
	}

	public void StartBlendIn()
	{
		weight = 0f;
	}

	private void OnAnimatorIK(int layerIndex)
	{
		if (animator != null && layerIndex == 1 && weaponHandle != null && leftHandBone != null)
		{
			animator.SetIKPosition(AvatarIKGoal.LeftHand, weaponHandle.position);
			animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, weight);
			animator.SetIKRotation(AvatarIKGoal.LeftHand, weaponHandle.rotation);
			animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, weight);
		}
	}
}
