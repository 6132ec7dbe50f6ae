/*
 * Declares a plain entity type that adds no behaviour to Entity.
 */
using UnityEngine;

public class Marker : Entity {

    public Marker()
        : base()
    {
    }
}
