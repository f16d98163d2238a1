/*
 * Animates a door between the local pose it has at Awake and an open pose, driven by setting
 * IsOpen. Each change restarts a coroutine that starts from the door's current pose, so reversing
 * mid-motion turns back smoothly. The open position is the closed position plus an offset, but the
 * open rotation is an absolute local rotation, not one added to the closed rotation.
 */
using System.Collections;
using UnityEngine;


public class Door : MonoBehaviour {

    [SerializeField]
    private Vector3 rotationWhenOpen = default;
    [SerializeField]
    private Vector3 positionOffsetWhenOpen = default;
    [SerializeField]
    private float openingDuration = 1f/3f;
    [SerializeField]
    private float closingDuration = 1f/3f;

    private Vector3 closedLocalPosition = default;
    private Quaternion closedLocalRotation = default;
    private Coroutine animationCoroutine = default;
    private bool _isOpen = default;
    public bool IsOpen {
        get {
            return _isOpen;
        }
        set {
            // Setting the current value does nothing, so a running animation is not restarted.
            if (_isOpen == value) {
                return;
            }
            _isOpen = value;

            // Stops the other direction's coroutine so the two never fight over the transform.
            if (animationCoroutine != null) {
                StopCoroutine(animationCoroutine);
                animationCoroutine = null;
            }
            animationCoroutine = StartCoroutine(_isOpen ? OpenCoroutine() : CloseCoroutine());
        }
    }


    private void Awake() {
        closedLocalPosition = transform.localPosition;
        closedLocalRotation = transform.localRotation;
    }

    private IEnumerator OpenCoroutine() {
        float startTime = Time.time;
        transform.GetLocalPositionAndRotation(out Vector3 startLocalPosition, out Quaternion startLocalRotation);

        while (true) {
            // Progress depends on elapsed time. With the default third of a second it reaches 0.5
            // after about 0.17 s, and a reversal halfway still takes the full duration to cover
            // half the distance.
            float progress = Mathf.Clamp01((Time.time - startTime) / openingDuration);
            transform.SetLocalPositionAndRotation(
                Vector3.Lerp(startLocalPosition, closedLocalPosition + positionOffsetWhenOpen, progress),
                Quaternion.Lerp(startLocalRotation, Quaternion.Euler(rotationWhenOpen), progress));

            // Breaking only after writing progress 1 leaves the door exactly on its target pose.
            if (progress >= 1f) {
                break;
            }

            yield return null;
        }
    }

    private IEnumerator CloseCoroutine() {
        float startTime = Time.time;
        transform.GetLocalPositionAndRotation(out Vector3 startLocalPosition, out Quaternion startLocalRotation);

        while (true) {
            float progress = Mathf.Clamp01((Time.time - startTime) / closingDuration);
            transform.SetLocalPositionAndRotation(
                Vector3.Lerp(startLocalPosition, closedLocalPosition, progress),
                Quaternion.Lerp(startLocalRotation, closedLocalRotation, progress));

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
