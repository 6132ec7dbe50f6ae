/*
 * What an attachment is bound to: nothing, a limb, or the parent limb.
 */
using System;

[Serializable]
public enum AttachmentTarget
{
	Nothing = 0,
	Limb = 1,
	ParentLimb = 2
}
