/*
 * Slides a drawer between its local position at Awake and that position plus an offset. A
 * coroutine that restarts each time IsOpen changes drives the slide. Every slide starts from the
 * current position, so toggling mid-slide reverses from where the drawer is.
 */
using System.Collections;
using UnityEngine;


public class Drawer : MonoBehaviour {

    [SerializeField]
    private Vector3 offsetWhenOpen = default;
    [SerializeField]
    private float openingDuration = 1f/3f;
    [SerializeField]
    private float closingDuration = 1f/3f;

    private Vector3 closedLocalPosition = default;
    private Coroutine animationCoroutine = default;
    private bool _isOpen = default;
    public bool IsOpen {
        get {
            return _isOpen;
        }
        set {
            // Repeating the current value is ignored, so an ongoing slide keeps going.
            if (_isOpen == value) {
                return;
            }
            _isOpen = value;

            // Only one slide runs at a time; the previous one is stopped before the new one
            // starts.
            if (animationCoroutine != null) {
                StopCoroutine(animationCoroutine);
                animationCoroutine = null;
            }
            animationCoroutine = StartCoroutine(_isOpen ? OpenCoroutine() : CloseCoroutine());
        }
    }

    private void Awake() {
        closedLocalPosition = transform.localPosition;
    }

    private IEnumerator OpenCoroutine() {
        float startTime = Time.time;
        Vector3 startLocalPosition = transform.localPosition;

        while (true) {
            // Progress is elapsed time over duration, clamped to 0..1. With a duration of 1/3 s,
            // after 0.1 s the drawer is 30% of the way there.
            float progress = Mathf.Clamp01((Time.time - startTime) / openingDuration);
            transform.localPosition = Vector3.Lerp(startLocalPosition, closedLocalPosition + offsetWhenOpen, progress);

            // Ending after the clamped final step leaves the drawer exactly at its target.
            if (progress >= 1f) {
                break;
            }

            yield return null;
        }
    }

    private IEnumerator CloseCoroutine() {
        float startTime = Time.time;
        Vector3 startLocalPosition = transform.localPosition;

        while (true) {
            float progress = Mathf.Clamp01((Time.time - startTime) / closingDuration);
            transform.localPosition = Vector3.Lerp(startLocalPosition, closedLocalPosition, progress);

            if (progress >= 1f) {
                break;
            }

            yield return null;
        }
    }

    public void ToggleOpen() {
        IsOpen = !IsOpen;
    }
}
