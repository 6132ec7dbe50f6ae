/*
 * Holds impact effects and two sets of impact vocal clips, normal and hard.
 */
using System;
using UnityEngine;

[Serializable]
public class ImpactFXHolder : MonoBehaviour
{
	public ImpactFX[] impactEffects;

	public AudioClip[] normalImpactVocals;

	public AudioClip[] hardImpactVocals;
}
