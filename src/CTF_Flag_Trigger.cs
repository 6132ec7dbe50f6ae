/*
 * Keeps the parent flag's collidingUnits list of the units inside this trigger, on the master
 * client only, where CTF_Flag.Update reads it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CTF_Flag_Trigger : MonoBehaviour {

    public CTF_Flag parent;

    void OnTriggerEnter(Collider other)
    {
        if (PhotonNetwork.isMasterClient)
        {
            // GetRoot maps a child collider to its unit, and the Contains check stops a unit with
            // several colliders from being added twice.
            UnitController unit = OcclusionData.GetRoot(other.gameObject).GetComponent<UnitController>();
            if (unit != null && !parent.collidingUnits.Contains(unit))
            {
                parent.collidingUnits.Add(unit);
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (PhotonNetwork.isMasterClient)
        {
            UnitController unit = OcclusionData.GetRoot(other.gameObject).GetComponent<UnitController>();
            if (unit != null)
            {
                parent.collidingUnits.Remove(unit);
            }
        }        
    }
}
