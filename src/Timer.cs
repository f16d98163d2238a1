using UnityEngine;
using UnityEngine.Events;


/// <summary>
/// Counts scaled time up to its duration and can be paused and resumed. When the time is up it stops
/// at progress 1 and invokes onUpdate, onStop and onFinished, in that order.
/// </summary>
public class Timer : MonoBehaviour {

    [SerializeField]
    [Min(0)]
    private float duration = 1f;

    public readonly UnityEvent onUpdate = new UnityEvent();
    public readonly UnityEvent onStop = new UnityEvent();
    public readonly UnityEvent onFinished = new UnityEvent();

    private float elapsed = default;
    private bool isRunning = default;
    public bool isPaused { get; private set; }


    public void Play() {
        elapsed = 0f;
        isRunning = true;
        isPaused = false;
    }

    /// <summary>
    /// Does nothing on a timer that is not running, so it is never left paused before it ran.
    /// </summary>
    public void Pause() {
        if (isRunning) {
            isPaused = true;
        }
    }

    public void UnPause() {
        isPaused = false;
    }

    public float GetProgress() {
        return elapsed / duration;
    }

    private void Update() {
        if (!isRunning || isPaused) {
            return;
        }

        elapsed = Mathf.Min(elapsed + Time.deltaTime, duration);
        if (elapsed < duration) {
            onUpdate.Invoke();
            return;
        }

        isRunning = false;
        onUpdate.Invoke();
        onStop.Invoke();
        onFinished.Invoke();
    }
}
