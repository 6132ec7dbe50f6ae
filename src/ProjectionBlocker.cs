/*
 * Empty marker component; RequireComponent keeps a Camera on the same GameObject.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ProjectionBlocker : MonoBehaviour {
}
