/*
 * Marker property attribute with no members of its own.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{
}
