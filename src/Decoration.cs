/*
 * Decoration pairs a DecorationID with a GameObject mesh. DecorationData is a custom attribute
 * that carries a category, subcategory, attached limb and two flags for burning and dismemberment
 * rigging.
 */
using UnityEngine;

[System.Serializable]
public class Decoration
{        
	public DecorationID ID;
	public GameObject mesh;
}

public class DecorationData : System.Attribute
{
	public DecorationCategory category;
	public DecorationSubCategory subCategory;
	public bool removeOnBurn;
	public Limb attachedToLimb;
	public bool reRigForDismemberment;
	
	public DecorationData(DecorationCategory category, DecorationSubCategory subCategory, Limb attachedToLimb, bool removeOnBurn, bool reRigForDismemberment)
	{
		this.category = category;
		this.subCategory = subCategory;
		this.attachedToLimb = attachedToLimb;
		this.removeOnBurn = removeOnBurn;
		this.reRigForDismemberment = reRigForDismemberment;
	}
}
