/*
 * Turns an interaction with this object into a pick-up request to the Player. It also exposes
 * pick-up and drop events for listeners such as Inspectable; nothing in this class raises them.
 */
using UnityEngine;
using UnityEngine.Events;


[RequireComponent(typeof(Interactable))]
public class Holdable : MonoBehaviour {

	public readonly UnityEvent OnPickedUp = new UnityEvent();
	public readonly UnityEvent OnDropped = new UnityEvent();

	private Interactable interactable = default;


	private void Awake() {
		interactable = GetComponent<Interactable>();
	}

	private void OnEnable() {
		interactable.OnInteractionStarted.AddListener(OnInteractionStarted);
	}

	private void OnDisable() {
		interactable.OnInteractionStarted.RemoveListener(OnInteractionStarted);
	}

	private void OnInteractionStarted() {
		Singleton<Player>.Instance.PickUp(this);
	}
}
