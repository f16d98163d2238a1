/*
 * Tracks the Interactables whose own collider is inside this trigger capsule, and each frame picks
 * the one most directly in front as the target for the player's interact action. Trigger callbacks
 * keep the visible list free of duplicates. Update filters out destroyed, disabled and currently
 * held entries, and a change of target raises the old target's exit event and the new one's enter
 * event. During god time no target is chosen.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(CapsuleCollider))]
public class InteractionZone : MonoBehaviour
{
    [HideInInspector] public new CapsuleCollider collider
    {
        get
        {
            if (m_Collider == null)
            {
                m_Collider = GetComponent<CapsuleCollider>();
            }
            return m_Collider;
        }
    }

    private CapsuleCollider m_Collider;



    private Interactable closestInteractable;



    private void Update()
    {
        var previousClosest = closestInteractable;
        // The sort key is the dot product of the unit direction to each candidate with this
        // forward axis, and LastOrDefault takes the highest, so facing beats distance: one
        // straight ahead scores 1 and wins over a nearer one off to the side scoring 0.
        closestInteractable = visible
            .Where(x =>
                x != null &&
                x.isActiveAndEnabled &&
                (Player.Instance.HeldObject == null || x.gameObject != Player.Instance.HeldObject.gameObject)
            )
            .OrderBy(x => Vector3.Dot((x.transform.position - transform.position).normalized, transform.forward))
            .LastOrDefault();
        if (RoundManager.Instance.ItsGodTime)
        {
            closestInteractable = null;
        }

        if (previousClosest != closestInteractable)
        {
            if (previousClosest != null)
            {
                previousClosest.OnExitedPlayerView.Invoke();
            }
            if (closestInteractable != null)
            {
                closestInteractable.OnEnteredPlayerView.Invoke();

                // Holding interact while sweeping onto a new non-Holdable target starts
                // interacting with it at once, without a fresh press.
                if (Player.Instance.interactAction.controls.Any(control => control.IsActuated()) &&
                    !closestInteractable.TryGetComponent(out Holdable _))
                {
                    Player.Instance.OnInteractPerformed();
                }
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.TryGetComponent(out Interactable interactable)) return;
        if (other != interactable.collider) return;

        if (visible.Contains(interactable)) return;

        visible.Add(interactable);
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.TryGetComponent(out Interactable interactable)) return;
        if (other != interactable.collider) return;

        if (!visible.Contains(interactable)) return;

        visible.Remove(interactable);
    }

    private System.Collections.Generic.List<Interactable> visible = new();

    public Interactable GetClosestInteractable()
    {
        return closestInteractable;
    }
}
