/*
 * Marker property attribute with no data; it only tags fields.
 */
using UnityEngine;

public class PrefabIdAttribute : PropertyAttribute
{
}
