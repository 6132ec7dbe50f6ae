// Stand-in for the RagdollHelper component (ragdoll / animation blending): it holds its state, references and combined meshes and simulates no physics.
// Dismember takes the limb as System.Enum because the game's Limb enum lives in src/.
using System;
using System.Collections.Generic;
using UnityEngine;

public class RagdollHelper : MonoBehaviour
{
    public enum RagdollState
    {
        animated,
        ragdolled
    }

    public RagdollState state = RagdollState.animated;
    public Animator anim;
    public Transform bodyRoot;
    public List<SkinnedMeshRenderer> combinedMeshes = new List<SkinnedMeshRenderer>();

    public bool ragdolled
    {
        get { return state != RagdollState.animated; }
        set
        {
            if (value) state = RagdollState.ragdolled;
            else if (state == RagdollState.ragdolled) state = RagdollState.animated;
        }
    }

    public void CombineMeshes(List<SkinnedMeshRenderer> meshes)
    {
        if (meshes == null) return;
        for (int i = 0; i < meshes.Count; i++)
        {
            if (meshes[i] != null && !combinedMeshes.Contains(meshes[i])) combinedMeshes.Add(meshes[i]);
        }
    }

    public void UpdateBodyparts()
    {
    }

    public void StripAndCacheRagdoll()
    {
    }

    public void StripRagdoll()
    {
    }

    public void ReBuildRagdoll(bool resetVelocities)
    {
    }

    public void ConvertStatic()
    {
    }

    public void ResetIndicatorPos()
    {
    }

    public void Dismember(Enum limb, Vector3 force, bool gibbed)
    {
    }
}
