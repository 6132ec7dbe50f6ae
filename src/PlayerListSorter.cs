/*
 * Orders PlayerInfo entries by their photonPlayer so that entries without a photonPlayer sort
 * after all others, and two such entries compare equal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerListSorter : IComparer<PlayerInfo>
{
    public Vector3 rayCasrSource;

    public int Compare(PlayerInfo x, PlayerInfo y)
    {
        //Handling null

        if (x.photonPlayer == null)
        {
            return y.photonPlayer == null ? 0 : 1;
        }
        else if (y.photonPlayer == null)
        {
            return -1;
        }

        return (x.photonPlayer.CompareTo(y.photonPlayer));
    }
}
