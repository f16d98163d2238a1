/*
 * Lets a held object be examined. On pick-up it moves the object into the main camera's inspecting
 * container at a set distance and rotation. While it is held, horizontal look input spins the
 * container, and on drop the object's parent, sibling order, world pose and layer are restored.
 */
using UnityEngine;
using UnityEngine.InputSystem;


[RequireComponent(typeof(Holdable))]
public class Inspectable : MonoBehaviour {

    [SerializeField]
    private float distanceWhenHeld = 2f;
    [SerializeField]
    private Vector3 rotationWhenHeld = default;
    [SerializeField]
    private Vector2 lookSensitivity = Vector2.one;

    private InputAction lookAction = default;
    private Holdable holdable = default;
    private Vector3 defaultPosition = default;
    private Vector3 defaultEulerAngles = default;
    private Transform defaultParent = default;
    private int defaultSiblingIndex = default;
    private int defaultLayer = default;


    private void Awake() {
        if (!TryGetComponent<Holdable>(out holdable)) {
            throw new System.Exception("No Holdable");
        }
        // Needs the Player singleton and its PlayerInput to be available when this Awake runs.
        lookAction = Singleton<Player>.Instance.playerInput.actions.FindAction("Player/Look");
    }

    private void OnEnable() {
        AddInputListeners();
        holdable.OnPickedUp.AddListener(OnPickedUp);
        holdable.OnDropped.AddListener(OnDropped);
    }

    private void OnDisable() {
        RemoveInputListeners();
        holdable.OnPickedUp.RemoveListener(OnPickedUp);
        holdable.OnDropped.RemoveListener(OnDropped);
    }

    private void AddInputListeners() {
        // Removing the handler first keeps OnLook from being subscribed twice; removing a handler
        // that was never added does nothing.
        RemoveInputListeners();

        lookAction.performed += OnLook;
    }

    private void RemoveInputListeners() {
        lookAction.performed -= OnLook;
    }

    private void OnLook(InputAction.CallbackContext ctx) {
        // Every Inspectable hears the shared look action, but only the one currently held reacts.
        if (Singleton<Player>.Instance.HeldObject != holdable) {
            return;
        }

        Vector2 delta = ctx.ReadValue<Vector2>();

        // The product is computed as Vector2, so only lookSensitivity.y scales the turn. A delta.x
        // of 5 with sensitivity y of 2 turns the container by -10 degrees around its up axis.
        GetInspectingContainer().Rotate(-delta.x * Vector3.up * lookSensitivity);
    }

    private void OnPickedUp() {
        defaultParent = transform.parent;
        defaultSiblingIndex = transform.GetSiblingIndex();
        defaultPosition = transform.position;
        defaultEulerAngles = transform.eulerAngles;
        defaultLayer = gameObject.layer;
        
        var inspectContainer = GetInspectingContainer();

        // Resetting the container on each pick-up keeps rotation from an earlier inspection from
        // carrying over.
        inspectContainer.localEulerAngles = Vector3.zero;
        inspectContainer.localPosition = new Vector3(0f, 0f, distanceWhenHeld);
        transform.SetParent(inspectContainer);
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = rotationWhenHeld;
        gameObject.layer = LayerMask.NameToLayer("Inspecting");
    }

    private void OnDropped() {
        // The saved position and angles are world values applied after reparenting, so the object
        // goes back exactly where it was.
        transform.SetParent(defaultParent);
        transform.SetSiblingIndex(defaultSiblingIndex);
        transform.position = defaultPosition;
        transform.eulerAngles = defaultEulerAngles;
        gameObject.layer = defaultLayer;
    }

    private Transform GetInspectingContainer() {
        var inspectingContainer = Camera.main.GetComponent<OurCamera>().InspectingContainer;
        if (inspectingContainer == null) {
            throw new System.Exception("Cannot find inspecting container");
        }
        return inspectingContainer;
    }
}
