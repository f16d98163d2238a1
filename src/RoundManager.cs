/*
 * Runs the round cycle. Each round, in a coroutine, darkens all lights, hides every god's clues,
 * picks this round's god and reveals its real clues plus sanity-dependent hallucinations, then
 * starts the Timer, restores the lights and enables the player. When the Timer finishes,
 * EndOfRound starts another round after a delay if nobody comes. Otherwise it spawns the matching
 * god, knocks, turns the camera toward the door, opens it and lets the god judge the player. The
 * spawned god's OnDestroyed starts the next round.
 */
using System;
using System.Collections;
using System.Linq;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(Timer))]
public class RoundManager : Singleton<RoundManager>
{
    public bool GameStarted { get; private set; }

    [SerializeField] private Transform godSpawnPoint;
    [SerializeField] private float lightsOffDuration;
    [SerializeField] private float nextRoundDelayWhenNobodyComing;
    [SerializeField] private God[] godPrefabs;

    [SerializeField]
    [Min(0)]
    private float waitBeforeDoorKnock = 5;
    [SerializeField]
    [Min(0)]
    private float waitBeforeCameraTransition = 5;

    [SerializeField] private Transform godDoor;
    [SerializeField]
    [Min(0)]
    private float waitBeforeDoorOpens = 5;
    [SerializeField]
    [Min(0)]
    private float waitForDoorToOpen = 2;

    public readonly UnityEvent OnKnockOnDoor = new();
    public readonly UnityEvent OnCameraTransition = new();
    public readonly UnityEvent OnDoorOpen = new();

    /// <summary>
    /// Starts at -1 so the first round raises it to 0, the value that marks the opening round.
    /// </summary>
    private int currentRoundIndex = -1;
    private GodType godThisRound;
    /// <summary>
    /// Non-null while EndOfRound runs; it blocks a second overlapping end of round and is cleared
    /// on both normal exits.
    /// </summary>
    private Coroutine endOfRoundCoroutine;

    [field: SerializeField] public GameObject godCamera { get; private set; }
    [field: SerializeField] public GameObject deadCamera { get; private set; }

    public Timer Timer { get; private set; }

    public bool ItsGodTime { get; private set; }

    public override void Awake()
    {
        base.Awake();
        Timer = GetComponent<Timer>();
        AudioManager.Instance.Play(GameSound.Ambiant);
    }

    private void OnEnable()
    {
        Timer.onFinished.AddListener(OnTimerFinished);
    }

    private void OnDisable()
    {
        Timer.onFinished.RemoveListener(OnTimerFinished);
    }

    public void StartGame()
    {
        // A second call throws instead of running rounds twice.
        if (GameStarted)
        {
            throw new Exception("Game already started");
        }

        GameStarted = true;
        Debug.Log("Game started", this);

        StartRound();
    }

    private void OnTimerFinished()
    {
        if (endOfRoundCoroutine != null)
        {
            throw new Exception("Cannot start end of round because end of round is already started");
        }

        endOfRoundCoroutine = StartCoroutine(EndOfRound());
    }

    private void SetLights(bool on)
    {
        // Toggles the GameObjects holding Light components, inactive ones included, so lights
        // switched off earlier are found again.
        var lights = FindObjectsByType<Light>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (var light in lights)
        {
            light.gameObject.SetActive(on);
        }
    }

    private void StartRound()
    {
        AudioManager.Instance.roundStarted = true;
        Debug.Log("Starting round", this);
        StartCoroutine(roundCoroutine());

        IEnumerator roundCoroutine()
        {
            currentRoundIndex += 1;

            SetLights(false);
            yield return new WaitForSeconds(lightsOffDuration);
            var godTypes = Enum.GetValues(typeof(GodType)).Cast<GodType>();
            foreach (var godType in godTypes)
            {
                var allClues = Singleton<ClueManager>.Instance.GetAllCluesForGod(godType);
                foreach (var clue in allClues)
                {
                    clue.gameObject.SetActive(false);
                }
            }

            var list = godTypes.ToList();
            // Freedom is never chosen, and NothingEverHappens is excluded only from the first
            // round; integer Random.Range excludes its upper bound, so every remaining entry can
            // be picked.
            list.Remove(GodType.Freedom);
            if (currentRoundIndex == 0)
            {
                list.Remove(GodType.NothingEverHappens);
            }
            godThisRound = list[UnityEngine.Random.Range(0, list.Count)];
            // Holding 1, 2 or 3 on the keyboard when the draw happens forces Health, Peace or
            // NothingEverHappens.
            if (Keyboard.current.digit1Key.isPressed)
            {
                godThisRound = GodType.Health;
            }
            else if (Keyboard.current.digit2Key.isPressed)
            {
                godThisRound = GodType.Peace;
            }
            else if (Keyboard.current.digit3Key.isPressed)
            {
                godThisRound = GodType.NothingEverHappens;
            }
            Debug.Log($"The god this round is {godThisRound}", gameObject);

            // Integer Random.Range(3, 6) requests 3, 4 or 5 real clues.
            var realClues = Singleton<ClueManager>.Instance.GetRandomCluesForGod(godThisRound, UnityEngine.Random.Range(3, 6));
            foreach (var clue in realClues)
            {
                clue.gameObject.SetActive(true);
                clue.IsHallucination = false;
            }
            if (realClues.Length > 0)
            {
                Debug.Log("Real clues this round:", gameObject);
                foreach (var clue in realClues)
                {
                    Debug.Log(clue.gameObject.name, clue.gameObject);
                }
            }

            foreach (GodType godType in Enum.GetValues(typeof(GodType)))
            {
                // At full sanity it is zero, so no hallucinations appear.
                int lostSanity = Player.Instance.MaxSanity - Player.Instance.Sanity;
                // Per god type, hallucinations are capped by sanity lost and by one fewer than the
                // real clue count: MaxSanity 5, Sanity 3 and 4 real clues give min(2, 3) = 2, so 0
                // to 2 are requested.
                int maxHallucinations = Math.Min(lostSanity, realClues.Length - 1);

                // With no real clues the cap is -1 and Random.Range(0, 0) yields 0, so none are
                // requested.
                var hallucinations = Singleton<ClueManager>.Instance.GetRandomCluesForGod(godType, UnityEngine.Random.Range(0, maxHallucinations + 1), realClues.ToHashSet());
                foreach (var clue in hallucinations)
                {
                    clue.gameObject.SetActive(true);
                    clue.IsHallucination = true;
                }
                if (hallucinations.Length > 0)
                {
                    Debug.Log($"{godType} hallucinations:", gameObject);
                    foreach (var clue in hallucinations)
                    {
                        Debug.Log(clue.gameObject.name, clue.gameObject);
                    }
                }
            }

            this.Timer.Play();

            SetLights(true);
            Player.Instance.enabled = true;
            Debug.Log("Round started", this);
        }
    }

    public void WinGame()
    {
        SceneManager.LoadScene("WinScene");
    }

    private IEnumerator EndOfRound()
    {
        Debug.Log("End of round", this);
        AudioManager.Instance.Play(GameSound.ClockRing);
        AudioManager.Instance.roundStarted = false;

        // With nobody coming there is no god, judgement or camera change; the next round starts
        // after the delay.
        if (godThisRound == GodType.NothingEverHappens)
        {
            yield return new WaitForSeconds(nextRoundDelayWhenNobodyComing);
            StartRound();
            endOfRoundCoroutine = null;
            yield break;
        }

        // Null slots are skipped, and the first prefab whose GodType matches is spawned.
        var prefabs = godPrefabs
            .Where(prefab => prefab != null)
            .Where(prefab => prefab.GodType == godThisRound);
        if (prefabs.Count() == 0)
        {
            throw new Exception($"Missing a god of type {godThisRound} in the list of god prefabs");
        }
        var god = Instantiate(prefabs.First(), godSpawnPoint.position, godSpawnPoint.rotation);
        // The next round starts when this god is destroyed, as happens four seconds after a passed
        // judgement.
        god.OnDestroyed.AddListenerOneTime(StartRound);

        Debug.Log("Waiting before knocking on the door", this);
        yield return new WaitForSeconds(waitBeforeDoorKnock);

        Debug.Log("Knocking on the door", this);
        OnKnockOnDoor.Invoke();

        Debug.Log("Waiting before camera transition", this);
        yield return new WaitForSeconds(waitBeforeCameraTransition);

        Debug.Log("Doing camera transition", this);
        // Disabling the player stops movement, look and interact until the next round re-enables
        // it.
        Player.Instance.enabled = false;
        bool done = false;
        // Polls a flag set by the transition's callback, so this coroutine resumes only after the
        // camera blend completes.
        StartCoroutine(EndOfRoundCameraTransition(onFinished: () => done = true));
        while (!done)
        {
            yield return null;
        }

        Debug.Log("Waiting before opening the door", this);
        yield return new WaitForSeconds(waitBeforeDoorOpens);

        Debug.Log("Opening the door", this);
        godDoor.GetComponent<Door>().IsOpen = true;
        OnDoorOpen.Invoke();

        Debug.Log("Waiting for the door to open", this);
        yield return new WaitForSeconds(waitForDoorToOpen);

        // A passed judgement holds the door open three more seconds; a failed one closes it at
        // once while the god's kill sequence runs.
        if (god.JudgeThePlayer())
        {
            yield return new WaitForSeconds(3f);
        }

        godDoor.GetComponent<Door>().IsOpen = false;

        godCamera.SetActive(false);
        Player.Instance.camera.Target.TrackingTarget = Player.Instance.transform;
        ItsGodTime = false;

        endOfRoundCoroutine = null;
    }

    private IEnumerator EndOfRoundCameraTransition(Action onFinished = null)
    {
        // God time begins as the camera starts turning; this clears InteractionZone's target and
        // blocks interact input until EndOfRound resets it.
        ItsGodTime = true;
        OnCameraTransition.Invoke();
        var camera = Player.Instance.camera;

        var startingDirection = camera.transform.forward;
        // The end direction points from the player to the door, flattened to the horizontal plane
        // and renormalised, so the camera ends level.
        var endingDirection = (godDoor.transform.position - Player.Instance.transform.position).normalized;
        endingDirection.y = 0;
        endingDirection = endingDirection.normalized;

        camera.Target.TrackingTarget = null;
        // The turn takes a quarter of waitBeforeCameraTransition, for example 1.25 s with the
        // default 5.
        float timeLimit = 0.25f * waitBeforeCameraTransition;
        // The timer advances on unscaled time capped at Time.maximumDeltaTime, so a zero timeScale
        // does not stall the turn and one long frame cannot jump far past it.
        for (float timer = 0; timer < timeLimit; timer += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime))
        {
            yield return null;
            camera.transform.forward = Vector3.Lerp(startingDirection, endingDirection, Mathf.SmoothStep(0, 1, timer / timeLimit));
        }

        // Activating the god camera starts a Cinemachine blend, and the loop below waits until the
        // player camera is no longer part of it.
        godCamera.SetActive(true);

        while (camera.IsParticipatingInBlend())
        {
            yield return null;
        }

        onFinished?.Invoke();
    }

    public void DoDeadCamera()
    {
        deadCamera.SetActive(true);
    }
}
