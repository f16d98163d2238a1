/*
 * Holds a board in place until all of its child Nail components have been removed, then hands it
 * to physics and throws it with the kick force plus a small random jitter.
 */
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(Rigidbody))]
public class Board : MonoBehaviour {

    [SerializeField]
    private Vector3 kick = Vector3.forward * 10f;

    private List<Nail> nails = new List<Nail>();


    private Rigidbody m_Rigidbody;
    [HideInInspector]
    public new Rigidbody rigidbody {
        get {
            if (m_Rigidbody == null) {
                m_Rigidbody = GetComponent<Rigidbody>();
            }
            return m_Rigidbody;
        }
    }


    private void Awake() {
        // The list includes inactive child nails, and those must also be removed before the board
        // falls.
        nails = new List<Nail>(GetComponentsInChildren<Nail>(true));

        foreach (Nail nail in nails) {
            nail.OnNailRemoved.AddListener(() => OnNailRemoved(nail));
        }
    }

    private void OnNailRemoved(Nail nail) {
        nails.Remove(nail);

        if (nails.Count > 0) {
            return;
        }

        rigidbody.isKinematic = false;
        rigidbody.useGravity = true;

        // Each axis jitters by up to a tenth of the kick's length. With the default kick of 10
        // forward, each axis varies by up to ±1.
        float randomEffect = kick.magnitude * 0.1f;
        Vector3 offset = new Vector3(
            Random.Range(-randomEffect, randomEffect),
            Random.Range(-randomEffect, randomEffect),
            Random.Range(-randomEffect, randomEffect));

        // Detaching it while keeping its world pose means the old parent no longer carries it.
        transform.SetParent(null, true);
        rigidbody.AddForce(kick + offset);
    }
}
