/*
 * Highlights an interactable by adding an extra material to its renderer when it enters the
 * player's view. It restores the materials recorded at Awake when the object leaves the view or
 * this component is disabled.
 */
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(Interactable))]
public class InteractableEffect : MonoBehaviour {

    [SerializeField]
    private Material canInteractMaterial = null;

    [SerializeField]
    private MeshRenderer renderer = null;

    private List<Material> originalMaterials = new List<Material>();

    private Interactable m_Interactable = null;
    [HideInInspector]
    public Interactable interactable {
        get {
            if (m_Interactable == null) {
                m_Interactable = GetComponent<Interactable>();
            }
            return m_Interactable;
        }
    }


    private void Awake() {
        // Recorded once. The highlight always appends to this saved list, so repeated view events
        // never stack extra materials.
        originalMaterials = new List<Material>(renderer.materials);
    }

    private void OnEnable() {
        interactable.OnEnteredPlayerView.AddListener(OnEnteredPlayerView);
        interactable.OnExitedPlayerView.AddListener(OnExitedPlayerView);
    }

    private void OnDisable() {
        // Clears any highlight before unsubscribing, so disabling never leaves the object
        // highlighted.
        Reset();
        interactable.OnEnteredPlayerView.RemoveListener(OnEnteredPlayerView);
        interactable.OnExitedPlayerView.RemoveListener(OnExitedPlayerView);
    }

    public void Reset() {
        renderer.SetMaterials(originalMaterials);
    }

    private void OnEnteredPlayerView() {
        // If not the closest interactable, don't show outline
        if (Singleton<Player>.Instance != null && Singleton<Player>.Instance.interactionZone.GetClosestInteractable() != interactable) {
            return;
        }

        renderer.SetMaterials(new List<Material>(originalMaterials) { canInteractMaterial });
    }

    private void OnExitedPlayerView() {
        Reset();
    }
}
