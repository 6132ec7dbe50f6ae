/*
 * Holds death-effect assets: two asset-referenced effect IDs, splash, pulse and drip decal emitter
 * prefabs, a gib set and a list of death effects.
 */
using System;
using UnityEngine;

[Serializable]
public class DeathFXHolder : MonoBehaviour
{
	[AssetRef(AssetRefType.SpecialFX)]
	public int dismembermentSplashFxID;

	[AssetRef(AssetRefType.SpecialFX)]
	public int dismembermentPulseFxID;

	public DecalEmitter splashEmitterPrefab;

	public DecalEmitter pulseEmitterPrefab;

	public DecalEmitter dripEmitterPrefab;

	public GibSet gibs;

	public DeathFX[] deathEffects;
}
