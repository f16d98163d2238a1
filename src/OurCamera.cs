/*
 * Exposes one Transform that is assigned only through serialized Inspector data.
 */
using UnityEngine;

public class OurCamera : MonoBehaviour
{
    [field: SerializeField]
    public Transform InspectingContainer { get; private set; }
}
