/*
 * Holds the collider, events and Rigidbody that other components use for something the player can
 * interact with. It raises none of these events itself, and looks up the Rigidbody on first access
 * and caches it.
 */
using UnityEngine;
using UnityEngine.Events;


[RequireComponent(typeof(Rigidbody))]
public class Interactable : MonoBehaviour {

    [field: SerializeField]
    public new Collider collider { get; private set; }


    public UnityEvent OnInteractionStarted = new UnityEvent();
    public UnityEvent OnInteractionStopped = new UnityEvent();

    public UnityEvent OnEnteredPlayerView = new UnityEvent();
    public UnityEvent OnExitedPlayerView = new UnityEvent();


    private Rigidbody m_Rigidbody = null;
    [HideInInspector]
    public new Rigidbody rigidbody {
        get {
            if (m_Rigidbody == null) {
                m_Rigidbody = GetComponent<Rigidbody>();
            }
            return m_Rigidbody;
        }
    }
}
