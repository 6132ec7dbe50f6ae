/*
 * Watches a single bone collider of a unit and forwards hard collisions with non-player objects to
 * the unit as fall damage on that limb.
 */
using UnityEngine;

public class FallDamageListener : MonoBehaviour
{
  UnitController unit;
  Limb limb = Limb.none;

  void
  Start()
  {
    unit = OcclusionData.GetRoot(gameObject).GetComponent<UnitController>();
    if (unit != null)
    {
      limb = unit.FindLimbForBone(transform);
    }
    // The component removes itself when no unit is found or the bone maps to no limb.
    if (limb == Limb.none)
    {
      Destroy(this);
    }
  }

  void OnCollisionEnter(Collision collision)
  {
    if (collision.gameObject.layer != LayerMask.NameToLayer("Player") &&
        collision.gameObject.layer != LayerMask.NameToLayer("DeadPlayer"))
    {
      // A squared value above 1 means a relative speed above 1 unit per second.
      if (collision.relativeVelocity.sqrMagnitude > 1)
      {
        unit.HandleFallDamage(limb, collision.contacts[0].point, collision.relativeVelocity);
      }
    }
  }
}
