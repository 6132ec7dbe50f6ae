/*
 * Identifies each wearable cosmetic decoration, and each member's DecorationData attribute records
 * its category, subcategory, the Limb flag it belongs to and two boolean settings. The attribute
 * ties this enum to DecorationCategory, DecorationSubCategory and the Limb bit flags, so a
 * decoration's grouping lives on its own member rather than in a separate table. Members have no
 * explicit values and number from 0 in declaration order, so inserting or reordering them shifts
 * every later value.
 */
using UnityEngine;

[System.Serializable]
public enum DecorationID
{
    /// <summary>
    /// Hair entries use category Head, subcategory Hair and the head limb (bit 1&lt;&lt;2, value
    /// 4), with the first flag true and the second false.
    /// </summary>
    [DecorationData(DecorationCategory.Head, DecorationSubCategory.Hair, Limb.head, true, false)]
    Hair_Elvis,

    [DecorationData(DecorationCategory.Head, DecorationSubCategory.Hair, Limb.head, true, false)]
    Hair_Mohawk,

    [DecorationData(DecorationCategory.Head, DecorationSubCategory.Hair, Limb.head, true, false)]
    Hair_Balding,

    [DecorationData(DecorationCategory.Head, DecorationSubCategory.Hair, Limb.head, true, false)]
    Hair_Claudio,

    [DecorationData(DecorationCategory.Head, DecorationSubCategory.Hair, Limb.head, true, false)]
    Hair_Girl_Long,

    [DecorationData(DecorationCategory.Head, DecorationSubCategory.Hair, Limb.head, true, false)]
    Hair_ClassicPunk,

    [DecorationData(DecorationCategory.Head, DecorationSubCategory.Hair, Limb.head, true, false)]
    Hair_Dreads,

    [DecorationData(DecorationCategory.Head, DecorationSubCategory.Hair, Limb.head, true, false)]
    Hair_Emo,

    [DecorationData(DecorationCategory.Head, DecorationSubCategory.Hair, Limb.head, true, false)]
    Hair_Ponytail,

    [DecorationData(DecorationCategory.Head, DecorationSubCategory.Hair, Limb.head, true, false)]
    Hair_Ragny,

    [DecorationData(DecorationCategory.Head, DecorationSubCategory.Hair, Limb.head, true, false)]
    Hair_Rancid,

    [DecorationData(DecorationCategory.Head, DecorationSubCategory.Hair, Limb.head, true, false)]
    Hair_Military,

    [DecorationData(DecorationCategory.Head, DecorationSubCategory.Hair, Limb.head, true, false)]
    Hair_Regular_male,

    /// <summary>
    /// Mustaches and beards are filed under Face with subcategory Jaws, and like the hair entries
    /// they set the first flag true.
    /// </summary>
    [DecorationData(DecorationCategory.Face, DecorationSubCategory.Jaws, Limb.head, true, false)]
    Mustache_Hogan,

    [DecorationData(DecorationCategory.Face, DecorationSubCategory.Jaws, Limb.head, true, false)]
    Mustache_Stalin,

    [DecorationData(DecorationCategory.Face, DecorationSubCategory.Jaws, Limb.head, true, false)]
    Beard_Chin,

    [DecorationData(DecorationCategory.Face, DecorationSubCategory.Jaws, Limb.head, true, false)]
    Beard_Full_Long,

    [DecorationData(DecorationCategory.Face, DecorationSubCategory.Jaws, Limb.head, true, false)]
    Beard_Full_Short,

    [DecorationData(DecorationCategory.Face, DecorationSubCategory.Jaws, Limb.head, true, false)]
    Beard_Goatee,

    /// <summary>
    /// The gas mask shares the Face/Jaws grouping with the facial hair but clears the first flag,
    /// as does every later entry.
    /// </summary>
    [DecorationData(DecorationCategory.Face, DecorationSubCategory.Jaws, Limb.head, false, false)]
    Jaws_GasMask,

    /// <summary>
    /// Eyewear goes under Face with subcategory Eyes; a separate goggles entry further down sits
    /// under Head/Hats instead.
    /// </summary>
    [DecorationData(DecorationCategory.Face, DecorationSubCategory.Eyes, Limb.head, false, false)]
    Eyes_AviatorGlasses,

    [DecorationData(DecorationCategory.Face, DecorationSubCategory.Eyes, Limb.head, false, false)]
    Eyes_Goggles,

    [DecorationData(DecorationCategory.Face, DecorationSubCategory.Eyes, Limb.head, false, false)]
    Eyes_Skeleton_Mask,

    /// <summary>
    /// Hats share category Head with the hair but use subcategory Hats, and none of them sets
    /// either flag.
    /// </summary>
    [DecorationData(DecorationCategory.Head, DecorationSubCategory.Hats, Limb.head, false, false)]
    Hat_Beanie,

    [DecorationData(DecorationCategory.Head, DecorationSubCategory.Hats, Limb.head, false, false)]
    Hat_CowboyHat,

    [DecorationData(DecorationCategory.Head, DecorationSubCategory.Hats, Limb.head, false, false)]
    Hat_BaseballCap,

    [DecorationData(DecorationCategory.Head, DecorationSubCategory.Hats, Limb.head, false, false)]
    Hat_Goggles,

    [DecorationData(DecorationCategory.Head, DecorationSubCategory.Hats, Limb.head, false, false)]
    Hat_Horny_Goggles,

    /// <summary>
    /// Leg pieces come in left/right pairs, each attached to the matching foot flag (leftFoot 2048,
    /// rightFoot 4096) rather than a leg flag.
    /// </summary>
    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Legs, Limb.leftFoot, false, false)]
    Legs_MedievalKneeProtectorL,

    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Legs, Limb.rightFoot, false, false)]
    Legs_MedievalKneeProtectorR,

    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Legs, Limb.leftFoot, false, false)]
    Legs_KneeSkullL,

    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Legs, Limb.rightFoot, false, false)]
    Legs_KneeSkullR,

    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Legs, Limb.leftFoot, false, false)]
    Legs_Cotton_ProtectorL,

    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Legs, Limb.rightFoot, false, false)]
    Legs_Cotton_ProtectorR,

    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Legs, Limb.leftFoot, false, false)]
    Legs_SkeletonL,

    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Legs, Limb.rightFoot, false, false)]
    Legs_SkeletonR,

    /// <summary>
    /// Shoulder pieces mostly attach to torso (128); the skull version below uses rightArm (16)
    /// instead.
    /// </summary>
    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Shoulder, Limb.torso, false, false)]
    Shoulder_Snail,

    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Shoulder, Limb.rightArm, false, false)]
    Shoulder_Skull,

    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Shoulder, Limb.torso, false, false)]
    Shoulder_TirePad,

    /// <summary>
    /// Chest pieces attach to torso and clear both flags.
    /// </summary>
    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Chest, Limb.torso, false, false)]
    Chest_Clutch,

    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Chest, Limb.torso, false, false)]
    Chest_Skeleton,

    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Chest, Limb.torso, false, false)]
    Chest_Sawblade,

    /// <summary>
    /// The two backpacks are the only entries whose second flag is true.
    /// </summary>
    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Back, Limb.torso, false, true)]
    Backpack_Clutch,

    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Back, Limb.torso, false, true)]
    Backpack_Skeleton,

    /// <summary>
    /// Both arm pieces attach to the leftHand flag (512).
    /// </summary>
    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Arms, Limb.leftHand, false, false)]
    Arm_Cotton_Protector,

    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Arms, Limb.leftHand, false, false)]
    Arm_Skeleton,

    /// <summary>
    /// Crotch pieces attach to the groin flag (256).
    /// </summary>
    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Crotch, Limb.groin, false, false)]
    Crotch_Bad_Snake,

    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Crotch, Limb.groin, false, false)]
    Crotch_Funnel,

    /// <summary>
    /// The trailing comma after the last member is allowed in C# and adds no member.
    /// </summary>
    [DecorationData(DecorationCategory.Body, DecorationSubCategory.Crotch, Limb.groin, false, false)]
    Crotch_Skull,
}
