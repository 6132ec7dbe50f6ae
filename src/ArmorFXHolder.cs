/*
 * Component grouping references to armor sounds, limb surfaces, impact and death effects, and a
 * burn texture.
 */
using System;
using UnityEngine;

[Serializable]
public class ArmorFXHolder : MonoBehaviour
{
	public ArmorSFX armor_Sounds = new ArmorSFX();

	public LimbSurfaceTypes limbSurfaceTypes;

	public ImpactFXHolder impactEffectHolder;

	public DeathFXHolder deathEffectHolder;

	public Texture2D burnTexture;
}
