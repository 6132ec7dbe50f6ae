using UnityEngine;

/// <summary>
/// when to apply damage 
/// </summary>
public enum CollisionCondition
{
    /// <summary>
    /// Enum fields are stored by integer value, so add new conditions at the end. Inserting one
    /// shifts every later value.
    /// </summary>
    Enter,  //when collided and then collided again
    Delay,  //when colliding after a delay
    Constant,
    Exit    //when stop collide

}
