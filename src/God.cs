/*
 * Decides the player's fate at a round's end. The player survives only while holding an object
 * with a Mask whose GodType equals this god's. A mismatch, or holding nothing, plays the scare
 * sound and switches to the dead camera, then reloads the active scene three seconds later. A
 * match destroys this object after four seconds. Destruction raises OnDestroyed, except while the
 * application is quitting.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class God : MonoBehaviour
{
    public readonly UnityEvent OnDestroyed = new();
    private bool isQuitting;

    [field: SerializeField] public GodType GodType { get; private set; }

    private void Awake()
    {
        Application.quitting += OnQuitting;
    }

    private void OnQuitting() => isQuitting = true;

    private void OnDestroy()
    {
        Application.quitting -= OnQuitting;
        // The flag comes from Application.quitting, so listeners are not told about destruction
        // caused by shutdown.
        if (isQuitting)
        {
            return;
        }
        OnDestroyed.Invoke();
    }

    public bool JudgeThePlayer()
    {
        Debug.Log("Judging the player", this);

        Mask mask = null;
        if (Player.Instance.HeldObject != null)
        {
            mask = Player.Instance.HeldObject.GetComponent<Mask>();
        }

        // No held object leaves mask null, which counts as a failed judgement.
        if (mask == null || mask.GodType != GodType)
        {
            KillThePlayer();
            return false;
        }
        else
        {
            LeaveTheHouse();
            return true;
        }
    }

    private void KillThePlayer()
    {
        Debug.Log("Killing the player", this);
        StartCoroutine(killCoroutine());
        static System.Collections.IEnumerator killCoroutine()
        {
            AudioManager.Instance.Play(GameSound.GodScare);

            yield return new WaitForSeconds(0);

            RoundManager.Instance.DoDeadCamera();

            yield return new WaitForSeconds(3);

            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
    }

    private void LeaveTheHouse()
    {
        Debug.Log("Leaving the house", this);
        StartCoroutine(leaveCoroutine());
        System.Collections.IEnumerator leaveCoroutine()
        {
            yield return new WaitForSeconds(0);

            Destroy(gameObject, 4);
        }
    }
}
