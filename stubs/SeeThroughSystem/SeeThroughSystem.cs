// Stand-in for the see-through camera effect that shows units hidden behind walls: a component that holds its enabled state and draws nothing.
using UnityEngine;

public class SeeThroughSystem : MonoBehaviour
{
}
