/*
 * Marker attribute for serialized fields; it adds no members of its own.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute
{
}
