/*
 * Value type pairing the unit calling for help with a time stamp.
 */
using UnityEngine;

public struct CallForHelp
{
    public CallForHelp(UnitController srcUnit, float timeStamp)
    {
        this.srcUnit = srcUnit;
        this.timeStamp = timeStamp;
    }

    public UnitController srcUnit;
    public float timeStamp;
}
