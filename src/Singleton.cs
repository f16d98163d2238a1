using UnityEngine;


/// <summary>
/// One instance per scene. While unset or destroyed, Instance looks the object up in the scene, so
/// an Awake that runs before the other one's still finds it.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {

    private static T instance;

    public static T Instance {
        get {
            if (instance == null) {
                instance = FindAnyObjectByType<T>();
            }
            return instance;
        }
    }

    public virtual void Awake() {
        instance = this as T;
    }
}
