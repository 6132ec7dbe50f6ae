/*
 * Serializable race definition: stat bounds table, item references for the body and attacks, heal
 * skill, default colors and ranges for run and walk speed.
 */
using UnityEngine;

[System.Serializable]
public class Race 
{
    public string name;
    public RaceID id;
    public bool playable = true;
	public bool hasGender;
	public bool canCrouch;
	public bool hasHands;
    public int cost;
	public AllStats statBounds;

    /// <summary>
    /// The AssetRef attribute tags each of these ints as an Item reference. They hold ids, not
    /// objects.
    /// </summary>
    [AssetRef(AssetRefType.Item)]
    public int defaultBodyRef;

	[AssetRef(AssetRefType.Item)]
	public int meleeAttack1Ref;

    [AssetRef(AssetRefType.Item)]
    public int meleeAttack2Ref;

    [AssetRef(AssetRefType.Item)]
    public int pushKickRef;
	
	public Skill healSkill;

	public Color defaultSkinColor;
	public Color defaultHairColor;
    public Color defaultPlayerColor;

    public float runSpeedMin;
	public float runSpeedMax;
	public float walkSpeedMin;
	public float walkSpeedMax;
	public float animBlendMultiplier;

	/// <summary>
	/// The parameters do not include name, playable, canCrouch or hasHands, so a constructed race
	/// has a null name, playable true from its initializer, and false for canCrouch and hasHands
	/// until they are set elsewhere. animBlendMultiplier is 1 when omitted.
	/// </summary>
	public Race(RaceID id, bool hasGender, int cost, 
		AllStats statBounds, 
		int defaultBodyRef, int meleeAttack1Ref, int meleeAttack2Ref, int pushKickRef,
		Skill healSkill,
		Color defaultSkinColor, Color defaultHairColor, Color defaultPlayerColor, 
		float runSpeedMin, float runSpeedMax, float walkSpeedMin, float walkSpeedMax, 
		float animBlendMultiplier = 1) {
		this.id = id;
		this.hasGender = hasGender;
		this.cost = cost;
		this.statBounds = statBounds;
		this.defaultBodyRef = defaultBodyRef;
		this.meleeAttack1Ref = meleeAttack1Ref;
		this.meleeAttack2Ref = meleeAttack2Ref;
        this.pushKickRef = pushKickRef;
		this.healSkill = healSkill;
		this.defaultSkinColor = defaultSkinColor;
		this.defaultHairColor = defaultHairColor;
		this.defaultPlayerColor = defaultPlayerColor;
		this.runSpeedMin = runSpeedMin;
		this.runSpeedMax = runSpeedMax;
		this.walkSpeedMin = walkSpeedMin;
		this.walkSpeedMax = walkSpeedMax;
		this.animBlendMultiplier = animBlendMultiplier;
	}
}
