/*
 * Wins the game the first time a collider belonging to the Player singleton enters this zone. It
 * then destroys the zone so it cannot fire again.
 */
using UnityEngine;


[RequireComponent(typeof(Collider))]
public class WinZone : MonoBehaviour {

    private Collider m_Collider = null;
    [HideInInspector]
    public new Collider collider {
        get {
            if (m_Collider == null) {
                m_Collider = GetComponent<Collider>();
            }
            return m_Collider;
        }
    }


    private void OnTriggerEnter(Collider other) {
        if (other.GetComponentInParent<Player>() != Singleton<Player>.Instance) {
            return;
        }

        Singleton<RoundManager>.Instance.WinGame();
        Destroy(gameObject);
    }
}
