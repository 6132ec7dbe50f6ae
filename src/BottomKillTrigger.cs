/*
 * When a collider enters this trigger, the unit found at its root object is killed one frame
 * later, on the master client only and only if it is still alive; the death is sent to all clients
 * over RPCs and reported to the game manager.
 */
using UnityEngine;
using System.Collections;

public class BottomKillTrigger : MonoBehaviour {


    void OnTriggerEnter(Collider other)
    {
        UnitController uc = Utilities.GetCachedComponent<UnitController>(OcclusionData.GetRoot(other.gameObject));
        StartCoroutine(KillUnit(uc));
    }


    IEnumerator KillUnit(UnitController otherUnit)
    {
        // Waits one frame before acting, so the null and IsAlive tests below see the unit's state
        // after that frame has passed.
        yield return null;
        if (otherUnit != null && otherUnit.IsAlive() && PhotonNetwork.isMasterClient)
        {
            otherUnit.photonView.RPC("Die", PhotonTargets.All, Vector3.zero, true, 1, false, 0);
            GameManager.GetInstance().UnitDied(otherUnit.ownerPlayerID, otherUnit.photonView.viewID, 0);
            otherUnit.photonView.RPC("DisableRagDoll", PhotonTargets.All);
            otherUnit.photonView.RPC("SetPassengerBody", PhotonTargets.All);
        }
    }
}
