using UnityEngine.Events;


public static class UnityEventExtensions {

    /// <summary>
    /// The listener runs on the next Invoke only, then removes itself.
    /// </summary>
    public static void AddListenerOneTime(this UnityEvent unityEvent, UnityAction call) {
        UnityAction once = null;
        once = () => {
            unityEvent.RemoveListener(once);
            call();
        };
        unityEvent.AddListener(once);
    }
}
