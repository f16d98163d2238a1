/*
 * Pulls a nail out while the player holds an interaction. The serialized timer plays during the
 * interaction and pauses when it stops, moving the nail along a curve toward its final local
 * position. When the timer stops, the nail falls free under physics and raises OnNailRemoved,
 * which Board counts. Nothing happens until the game has started.
 */
using UnityEngine;
using UnityEngine.Events;


[RequireComponent(typeof(Rigidbody))]
public class Nail : MonoBehaviour {

    [SerializeField]
    private Timer timer = default;
    [SerializeField]
    private Vector3 finalPosition = default;
    [SerializeField]
    private CapsuleCollider mainCollider = default;
    [SerializeField]
    private AnimationCurve function = default;

    private Vector3 initialPosition = default;
    private Interactable interactable = default;

    public UnityEvent OnNailRemoved = new UnityEvent();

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
        interactable = GetComponent<Interactable>();
        if (interactable == null) {
            // RequireComponent does not guarantee an Interactable, so a missing one is reported
            // here.
            throw new System.Exception($"{nameof(Nail)} must begin with an {nameof(Interactable)} component");
        }

        initialPosition = transform.localPosition;

        interactable.OnInteractionStarted.AddListener(OnInteractionStarted);
        interactable.OnInteractionStopped.AddListener(OnInteractionStopped);
        timer.onStop.AddListener(OnTimerStopped);
        // The curve reshapes timer progress: where it evaluates to 0.5, the nail sits halfway
        // between initialPosition and finalPosition.
        timer.onUpdate.AddListener(() => transform.localPosition =
            Vector3.Lerp(initialPosition, finalPosition, function.Evaluate(timer.GetProgress())));
    }

    private void OnInteractionStarted() {
        if (!Singleton<RoundManager>.Instance.GameStarted) {
            return;
        }

        // Unpausing keeps the pull progress made so far; Play is used only when the timer is not
        // paused.
        if (timer.isPaused) {
            timer.UnPause();
            return;
        }
        
        timer.Play();
    }

    private void OnInteractionStopped() {
        if (!Singleton<RoundManager>.Instance.GameStarted) {
            return;
        }

        timer.Pause();
    }

    private void OnTimerStopped() {
        if (!Singleton<RoundManager>.Instance.GameStarted) {
            return;
        }
        
        rigidbody.isKinematic = false;
        rigidbody.useGravity = true;

        var interactableCollider = interactable.collider;
        var interactableEffect = interactable.GetComponentInChildren<InteractableEffect>();

        if (interactableEffect != null) {
            Destroy(interactableEffect);
        }
        Destroy(interactable);
        // The main collider is kept and made solid so the falling nail collides. A separate
        // interaction collider is removed along with the Interactable.
        if (interactableCollider != mainCollider) {
            Destroy(interactableCollider);
        }

        mainCollider.isTrigger = false;
        // The nail is detached while keeping its world pose, so it falls on its own.
        transform.SetParent(null, true);

        OnNailRemoved.Invoke();
    }
}
