/*
 * Networked ball that units dribble, shoot and kick. Only the master client runs its logic. A unit
 * that touches the ball becomes the carrier, and Update pulls the now-kinematic ball to a point
 * just ahead of that unit while rolling it visually. Aiming shoots the ball toward the aim target,
 * and equipping the push kick kicks it forward and up. Both release it to physics.
 * ignoredCollisions gives each releasing or robbed unit a one-second cooldown before it can take
 * the ball again.
 */
using System.Collections.Generic;
using UnityEngine;

public class FootBall : SynchedEntity
{
    /// <summary>
    /// Maps each unit to the seconds left before it may take the ball. Update counts these down on
    /// the master client.
    /// </summary>
    Dictionary<UnitController, float> ignoredCollisions = new Dictionary<UnitController, float>();

    UnitController carrier;
    public Vector3 kickVector = Vector3.up;
    public float kickForce = 300f;
    public float shootForceMultiplier = 1.5f;

    Rigidbody rbody;
    SphereCollider collider;

    public override void Awake()
    {
        base.Awake();
        rbody = GetComponent<Rigidbody>();
        collider = GetComponent<SphereCollider>();
        // Starts kinematic. InitEntity then decides whether physics runs.
        rbody.isKinematic = true;
    }

    public override void InitEntity()
    {
        base.InitEntity();
        InitSynchronization(new Transform[] {this.transform});
        synchTypes[0] = SynchType.Global;
        // Physics runs only when the map is not being edited.
        rbody.isKinematic = GUIManager.isEditingMap;
    }

    public override void Update()
    {
        base.Update();

        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        // Only rolling in x,z space

        if (carrier != null)
        {
            // Move towards the target unit
            Vector3 targetPos = carrier.transform.position + carrier.transform.forward * (carrier.capsule.radius + 0.1f) + Vector3.up * collider.radius;
            // The target point is just past the carrier's capsule, 0.1 ahead, and raised by the
            // ball radius.
            Vector3 distance = targetPos - transform.position;
            // Crossing the step with down gives a horizontal axis at right angles to it, which is
            // the axis a rolling ball turns around.
            Vector3 rollAngle = Vector3.Cross(distance, Vector3.down);
            // Degrees for this step are distance over circumference times 360. For example, radius
            // 0.11 and a 0.1 step give about 52 degrees, applied at 40% like the position.
            float rotateSpeed = distance.magnitude * 360f / (Mathf.PI * collider.radius * 2);
            transform.Rotate(rollAngle, rotateSpeed * 0.4f, Space.World);
            // Each master frame closes 40% of the remaining gap, so the ball trails the carrier
            // rather than snapping to it.
            transform.position = Vector3.Lerp(transform.position, targetPos, 0.4f);

            if (carrier.IsActionActive(Action.Aim))
            {
                // Shoot
                if (!ignoredCollisions.ContainsKey(carrier))
                {
                    ignoredCollisions.Add(carrier, 1f);
                } else {
                    ignoredCollisions[carrier] = 1f;
                }

                // Physics takes over from the follow code. With default values the shot force is
                // 300 × 1.5 = 450 toward the aim task's location.
                rbody.isKinematic = false;
                Vector3 dir = (carrier.GetActionInstance(Action.Aim).currentTask.location - carrier.transform.position).normalized;
                rbody.AddForce(dir * kickForce * shootForceMultiplier);

                // Interrupting and clearing the carrier's tasks ends the aim that triggered the
                // shot.
                carrier.InterruptActiveStates(Action.Stop);
                carrier.ClearTaskQueue(Action.Stop);
                carrier = null;
            }
            else if (carrier.activeWeaponController == carrier.inventory.pushKick.weaponController)
            {
                if (!ignoredCollisions.ContainsKey(carrier))
                {
                    ignoredCollisions.Add(carrier, 1f);
                }
                else
                {
                    ignoredCollisions[carrier] = 1f;
                }

                rbody.isKinematic = false;
                if (carrier.IsMoving())
                {
                    // A moving carrier passes on its velocity, and the kick force is then added on
                    // top.
                    rbody.velocity = carrier.lastVelocity;
                }

                // The direction is forward plus kickVector, normalized. With the default up vector
                // and a level forward, this is 45 degrees upward.
                rbody.AddForce((carrier.transform.forward + kickVector).normalized * kickForce);
                carrier = null;
            }
        }

        // Expired entries are removed each frame. The loop iterates over a copy of the keys, so
        // entries can be changed or removed while iterating.
        try
        {
            foreach (UnitController key in new List<UnitController>(ignoredCollisions.Keys))
            {
                float val = ignoredCollisions[key] - Time.deltaTime;
                // Entries start at 1 and lose Time.deltaTime each frame, so a unit is ignored for
                // about one second of scaled time.
                if (val <= 0f)
                {
                    ignoredCollisions.Remove(key);
                    continue;
                }
                ignoredCollisions[key] = val;
            }
        }
        catch { }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }
        // Colliders on child objects are mapped to their root object to find the UnitController.
        UnitController otherUnit = OcclusionData.GetRoot(other.gameObject).GetComponent<UnitController>();
        if (otherUnit != null)
        {
            if (!otherUnit.IsAlive())
            {
                return;
            }
            if (ignoredCollisions.ContainsKey(otherUnit))
            {
                return;
            }
            // When a unit takes the ball from another, the previous carrier gets the cooldown and
            // cannot take it straight back.
            if (carrier != null)
            {
                if (!ignoredCollisions.ContainsKey(carrier))
                {
                    ignoredCollisions.Add(carrier, 1f);
                }
                else
                {
                    ignoredCollisions[carrier] = 1f;
                }
            }
            carrier = otherUnit;
            // Kinematic again, so the follow code in Update controls the position.
            rbody.isKinematic = true;
        }
    }
}
