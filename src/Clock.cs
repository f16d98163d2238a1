/*
 * Turns the clock hands from the round timer's progress. When the player first interacts with the
 * clock, it starts the game and disables its own Interactable.
 */
using UnityEngine;


[RequireComponent(typeof(Interactable))]
public class Clock : MonoBehaviour {

    [SerializeField]
    private Transform hourHandTransform = default;
    [SerializeField]
    private Transform minuteHandTransform = default;

    private Interactable interactable = default;
    private Timer roundTimer = default;


    private void Awake() {
        interactable = GetComponent<Interactable>();
    }

    private void Start() {
        roundTimer = Singleton<RoundManager>.Instance.Timer;
    }

    private void OnEnable() {
        interactable.OnInteractionStarted.AddListener(OnInteractionStarted);
    }

    private void OnDisable() {
        interactable.OnInteractionStarted.RemoveListener(OnInteractionStarted);
    }

    private void Update() {
        // One unit of progress is one full turn of the hour hand, and the minute hand turns sixty
        // times as fast. At progress 0.5 the hour hand is 180 degrees past its start and the
        // minute hand has made 30 turns.
        hourHandTransform.localEulerAngles = new Vector3(-90f + roundTimer.GetProgress() * 360f, -90f, -90f);
        minuteHandTransform.localEulerAngles = new Vector3(-90f + roundTimer.GetProgress() * 360f * 60f, -90f, -90f);
    }

    private void OnInteractionStarted() {
        // Once the game has started, interacting with the clock does nothing.
        if (Singleton<RoundManager>.Instance.GameStarted) {
            return;
        }

        Singleton<RoundManager>.Instance.StartGame();
        interactable.enabled = false;
    }
}
