/*
 * Describes a stat modifier tied to an item, with a duration or a permanent flag and an optional
 * chained effect. The constructor mutates a non-null secondary effect by setting its
 * isSecondaryEffect.
 */
using UnityEngine;

[System.Serializable]
public class Effect {
	public int itemID;
	public Stats effect;
	public bool permanent;
	public float duration;
	public bool isSecondaryEffect;
	public Effect secondaryEffect;

	public Effect(int itemID, Stats effect, bool permanent, float duration, Effect secondaryEffect)
	{
		this.itemID = itemID;
		this.effect = effect;
		this.permanent = permanent;
		this.duration = duration;
		this.secondaryEffect = secondaryEffect;

		if(secondaryEffect != null)
			secondaryEffect.isSecondaryEffect = true;
	}
}
