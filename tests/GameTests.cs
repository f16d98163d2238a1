/*
 * xUnit tests that drive the house scene through input actions and fixed-step frames, then check
 * its state. The constructor reseeds Random and reloads the house before every test. Helpers turn
 * look and interact requests into whole frames, and StartGame clicks the clock and lets the round
 * begin. Tests share static singletons such as Player.Instance, RoundManager.Instance,
 * Keyboard.current and Time.timeScale, which is why the assembly attribute turns off parallel
 * runs. Output redirects Console.Out to catch logged lines such as "sound: Pickup".
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test loads the start's house scene and plays it through the stand-in's input and frames.
/// </summary>
public class GameTests {

    /// <summary>
    /// RoundStart is the time StartGame runs after the clock click; lights come back on within it.
    /// FirstJudgement is the time after StartGame at which the first visitor has been judged, and
    /// FirstJudgement - 8 (41 seconds) still falls while the god is at the door.
    /// </summary>
    private const float RoundStart = 2.1f, FirstJudgement = 49f;

    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test. It releases the
    /// digit keys so a key left pressed earlier cannot choose the next round, and it seeds Random
    /// with 7 before House.Load so any draw made while the scene loads repeats from run to run.
    /// </summary>
    public GameTests() {
        foreach (KeyControl key in new[] { Keyboard.current.digit1Key, Keyboard.current.digit2Key, Keyboard.current.digit3Key }) {
            key.Release();
        }
        Random.InitState(7);
        House.Load();
    }

    private static Player Player => Player.Instance;

    private static InputAction Action(string name) => House.Actions.FindAction(name);

    /// <summary>
    /// Advances the game by exactly one fixed timestep.
    /// </summary>
    private static void Frame() => PlayerLoop.Step(Time.fixedDeltaTime);

    private static void Look(float dx, float dy = 0f) {
        Action("Player/Look").Perform(new Vector2(dx, dy));
        Frame();
    }

    /// <summary>
    /// Turns to an absolute bearing by the shortest signed yaw, in [-180, 180). Both angles lie in
    /// [0, 360), so the sum before % is at least 180 and % never sees a negative. Example: bearing
    /// 10 from yaw 350 gives (10 - 350 + 540) % 360 - 180 = 20, and bearing 90 from yaw 0 gives 90.
    /// </summary>
    private static void Face(float bearing) => Look((bearing - Player.transform.eulerAngles.y + 540f) % 360f - 180f);

    /// <summary>
    /// Holds for one frame and releases for another, so the game sees both the press and the
    /// release as separate frames.
    /// </summary>
    private static void Click() {
        Action("Player/Interact").Hold(1f);
        Frame();
        Action("Player/Interact").Release();
        Frame();
    }

    /// <summary>
    /// Keeps interact down for the given simulated time; this is how the tests pull nails.
    /// </summary>
    private static void HoldInteract(float seconds) {
        Action("Player/Interact").Hold(1f);
        PlayerLoop.Run(seconds);
        Action("Player/Interact").Release();
        Frame();
    }

    /// <summary>
    /// Includes inactive objects. First throws when no name matches, and with SortMode.None it is
    /// unspecified which object wins when names repeat.
    /// </summary>
    private static GameObject Find(string name) {
        return Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).First(t => t.name == name).gameObject;
    }

    /// <summary>
    /// Reads a private instance field by reflection. It only finds fields declared on the runtime
    /// type, and GetValue throws when the name is absent because GetField returns null.
    /// </summary>
    private static T Get<T>(object target, string name) {
        return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    /// <summary>
    /// The finally block restores the real console even when play throws, so a failed assertion
    /// does not swallow later output.
    /// </summary>
    private static string Output(Action play) {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try {
            play();
        } finally {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>
    /// Starts the game at the clock with the digit key held through the lights-out.
    /// </summary>
    private static void StartGame(KeyControl key) {
        // A null key starts a round with no digit held. In these tests digit1 leads to
        // HealthClues, digit2 to PeaceClues, and digit3 to a round with no clues and the board.
        key?.Press();
        Face(House.ClockBearing);
        Click();
        PlayerLoop.Run(RoundStart);
        key?.Release();
    }

    /// <summary>
    /// True when the scene has no lights at all, because All over an empty set is true.
    /// </summary>
    private static bool LightsOn => Object.FindObjectsByType<Light>(FindObjectsInactive.Include, FindObjectsSortMode.None).All(l => l.gameObject.activeInHierarchy);

    /// <summary>
    /// FindObjectsInactive.Exclude limits this to clues whose objects are active.
    /// </summary>
    private static Clue[] CluesInView => Object.FindObjectsByType<Clue>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

    private static bool Highlighted(string name) => Find(name).GetComponent<MeshRenderer>().materials.Contains(House.Highlight);

    [Fact]
    public void TheSceneLoadsWithAmbienceAndThePlayerMap() {
        Assert.True(AudioManager.Instance.GetSource(GameSound.Ambiant).isPlaying);
        Assert.True(House.Actions.FindActionMap("Player").enabled);
        Assert.False(House.Actions.FindActionMap("UI").enabled);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void TheClockStartsTheGameOnceAndItsHandsFollowTheRound() {
        StartGame(null);
        Assert.True(RoundManager.Instance.GameStarted);
        Assert.False(Find("Clock").GetComponent<Interactable>().enabled);
        Assert.Null(Player.interactionZone.GetClosestInteractable());
        // The clock is disabled by now, so this second click must not restart or shift the round
        // timer checked below.
        Click();

        PlayerLoop.Run(7.5f);
        float progress = RoundManager.Instance.Timer.GetProgress();
        Assert.InRange(progress, 0.2f, 0.3f);
        // The hour hand's forward follows Euler(-90 + 360·progress, -90, -90). At progress 0.25
        // the x angle is -90 + 90 = 0.
        Vector3 expected = Quaternion.Euler(-90f + progress * 360f, -90f, -90f) * Vector3.forward;
        Assert.True(Vector3.Distance(expected, Find("HourHand").transform.localRotation * Vector3.forward) < 0.01f);
    }

    [Fact]
    public void ARoundTurnsTheLightsOffThenShowsTheCluesOfItsGod() {
        Keyboard.current.digit1Key.Press();
        Face(House.ClockBearing);
        Click();
        // Checked on the click frame itself: lights go out and no clue is shown before RoundStart
        // elapses.
        Assert.False(LightsOn);
        Assert.Empty(CluesInView);

        PlayerLoop.Run(RoundStart);
        Assert.True(LightsOn);
        Assert.InRange(CluesInView.Length, 3, 5);
        Assert.All(CluesInView, clue => Assert.Equal("HealthClues", clue.transform.parent.name));
        Assert.All(CluesInView, clue => Assert.False(clue.IsHallucination));
        Assert.True(Player.enabled);
        float progress = RoundManager.Instance.Timer.GetProgress();
        Frame();
        // One more frame must move the timer forward, which shows the round clock runs once the
        // player is enabled.
        Assert.True(RoundManager.Instance.Timer.GetProgress() > progress);
    }

    [Fact]
    public void ARoundWhereNobodyComesGoesOnToTheNextAfterItsDelay() {
        StartGame(Keyboard.current.digit3Key);
        Assert.Empty(CluesInView);

        // With no visitor, the lights stay on until some point between 32.5 and 33 seconds after
        // start. They then go out with no God spawned, and after another RoundStart the next round
        // begins with progress near 0.
        PlayerLoop.Run(32.5f);
        Assert.True(LightsOn);
        PlayerLoop.Run(0.5f);
        Assert.False(LightsOn);
        Assert.Null(Object.FindAnyObjectByType<God>());
        PlayerLoop.Run(RoundStart);
        Assert.True(LightsOn);
        Assert.InRange(RoundManager.Instance.Timer.GetProgress(), 0f, 0.05f);
    }

    [Fact]
    public void AVisitorJudgedWithItsMaskLeavesAndTheNextRoundStarts() {
        StartGame(Keyboard.current.digit2Key);
        Face(House.PeaceMaskBearing);
        // The PeaceMask is picked up before the visit so it is held when the digit2 visitor is
        // judged.
        Click();
        Assert.Equal("PeaceMask", Player.HeldObject.name);

        PlayerLoop.Run(FirstJudgement);
        Assert.NotNull(Object.FindAnyObjectByType<God>());
        Assert.True(LightsOn);
        PlayerLoop.Run(4f);
        Assert.Null(Object.FindAnyObjectByType<God>());
        // Lights going out again, with the game still started, marks the start of the next round.
        Assert.False(LightsOn);
        Assert.True(RoundManager.Instance.GameStarted);
    }

    [Fact]
    public void AVisitorJudgedWithoutItsMaskKillsThePlayerAndTheSceneReloads() {
        StartGame(Keyboard.current.digit1Key);
        RoundManager oldRoundManager = RoundManager.Instance;

        PlayerLoop.Run(FirstJudgement);
        Assert.True(oldRoundManager.deadCamera.activeSelf);
        PlayerLoop.Run(3.1f);
        // Unity's overloaded == reports a destroyed object as null, so this proves the reload
        // replaced the old RoundManager.
        Assert.True(oldRoundManager == null);
        Assert.False(RoundManager.Instance.GameStarted);
        Assert.Equal(House.SceneName, SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ThePlayerTurnsAndWalksWithFootstepsWhileMoving() {
        Look(-120f);
        // A dx of -120 from yaw 0 gives 240, so look input maps to degrees one to one.
        Assert.Equal(240f, Player.transform.eulerAngles.y, 3);

        Action("Player/Move").Hold(new Vector2(0f, 1f));
        PlayerLoop.Run(1f);
        Assert.True(Vector3.Distance(House.At(240f, 2f), Player.transform.position) < 0.1f);
        Assert.True(AudioManager.Instance.GetSource(GameSound.Footsteps).isPlaying);
        // After one second forward, the player is 2 units along bearing 240. With acceleration set
        // to 1 and the key released, the test expects a further 2 units, which is what a speed of
        // 2 falling at 1 per second covers in 2 seconds. Footsteps must stop once the player is
        // still.
        Player.acceleration = 1f;
        Action("Player/Move").Release();
        PlayerLoop.Run(2.1f);
        Assert.True(Vector3.Distance(House.At(240f, 4f), Player.transform.position) < 0.1f);
        Assert.False(AudioManager.Instance.GetSource(GameSound.Footsteps).isPlaying);
    }

    [Fact]
    public void TheFacedInteractableIsHighlightedUntilThePlayerLooksAway() {
        Face(House.DrawerBearing);
        Assert.Equal("Drawer", Player.interactionZone.GetClosestInteractable().name);
        // The highlight material follows GetClosestInteractable, and turning 90 degrees away drops
        // it.
        Assert.True(Highlighted("Drawer"));
        Look(90f);
        Assert.False(Highlighted("Drawer"));
    }

    [Fact]
    public void InteractPicksUpAndInteractAgainDrops() {
        Face(House.HealthMaskBearing);
        // The pickup and drop are detected through the sound lines written to the console.
        Assert.Contains("sound: Pickup", Output(Click));
        Assert.Equal("HealthMask", Player.HeldObject.name);
        Assert.Contains("sound: Drop", Output(Click));
        Assert.Null(Player.HeldObject);
    }

    [Fact]
    public void TheInspectedLetterTurnsWithLookAndGoesBackExactlyOnDrop() {
        Transform letter = Find("Letter").transform;
        Transform desk = letter.parent;
        Vector3 position = letter.position;
        Face(House.LetterBearing);
        Click();
        Transform container = Camera.main.GetComponent<OurCamera>().InspectingContainer;
        Assert.Same(container, letter.parent);
        // Inspecting moves the letter under the camera's InspectingContainer and onto the
        // Inspecting layer.
        Assert.Equal(LayerMask.NameToLayer("Inspecting"), letter.gameObject.layer);

        float yaw = Player.transform.eulerAngles.y;
        Look(30f, 30f);
        // Look input now turns the container instead of the player: dx 30 gives a container yaw of
        // 330, the player's yaw is unchanged, and the move input leaves the player at the origin.
        Assert.Equal(330f, container.localEulerAngles.y, 3);
        Assert.Equal(yaw, Player.transform.eulerAngles.y);
        Action("Player/Move").Hold(new Vector2(0f, 1f));
        PlayerLoop.Run(0.5f);
        Action("Player/Move").Release();
        Assert.Equal(Vector3.zero, Player.transform.position);

        Click();
        Assert.Same(desk, letter.parent);
        // Dropping must restore the original parent, sibling index 0, world position within 1e-5
        // and layer 0.
        Assert.Equal(0, letter.GetSiblingIndex());
        Assert.True(Vector3.Distance(position, letter.position) < 1e-5f);
        Assert.Equal(0, letter.gameObject.layer);
    }

    [Fact]
    public void AMaskCostsSanityAndShowsTheOverlayWhileHeld() {
        Face(House.HealthMaskBearing);
        Click();
        // Sanity is charged on pickup only; it stays 4 after the drop, while the overlay and the
        // mask's hidden mesh switch back.
        Assert.Equal(4, Player.Sanity);
        Assert.True(Find("MaskOverlay").activeSelf);
        Assert.False(Find("HealthMask").GetComponent<MeshRenderer>().enabled);
        Click();
        Assert.False(Find("MaskOverlay").activeSelf);
        Assert.True(Find("HealthMask").GetComponent<MeshRenderer>().enabled);
        Assert.Equal(4, Player.Sanity);
    }

    [Fact]
    public void PullingBothNailsDropsTheBoard() {
        StartGame(Keyboard.current.digit3Key);
        Board board = Object.FindAnyObjectByType<Board>();
        Face(House.LeftNailBearing);
        HoldInteract(2.1f);
        // Pulling one nail removes its Interactable, but the board stays kinematic until the
        // second nail is pulled.
        Assert.Null(Find("LeftNail").GetComponent<Interactable>());
        Assert.True(board.rigidbody.isKinematic);

        Face(House.RightNailBearing);
        HoldInteract(2.1f);
        Assert.False(board.rigidbody.isKinematic);
        Assert.Null(board.transform.parent);
        PlayerLoop.Run(0.5f);
        // Once unparented and non-kinematic, the board must fall below y = -0.5 within half a
        // second.
        Assert.True(board.transform.position.y < -0.5f);
    }

    [Fact]
    public void TheDrawerAndTheDoorOpenAndClose() {
        foreach (var (name, bearing) in new[] { ("Drawer", House.DrawerBearing), ("Cupboard", House.CupboardBearing) }) {
            Transform thing = Find(name).transform;
            Vector3 closed = thing.localPosition;
            Quaternion closedRotation = thing.localRotation;
            Face(bearing);
            Click();
            PlayerLoop.Run(0.5f);
            // The drawer counts as open if it slid more than 0.3. The cupboard counts as open if
            // its forward vector moved by a chord over 1, meaning more than 60 degrees, since
            // 2·sin(30°) = 1.
            Assert.True(Vector3.Distance(closed, thing.localPosition) > 0.3f || Vector3.Distance(closedRotation * Vector3.forward, thing.localRotation * Vector3.forward) > 1f);
            Click();
            PlayerLoop.Run(0.5f);
            // The second click must bring the exact closed pose back, and the loop afterwards
            // checks that the drawer reports closed.
            Assert.Equal(closed, thing.localPosition);
            Assert.True(Vector3.Distance(closedRotation * Vector3.forward, thing.localRotation * Vector3.forward) < 1e-4f);
        }
        Assert.False(Object.FindAnyObjectByType<Drawer>().IsOpen);
    }

    [Fact]
    public void WalkingIntoTheWinZoneLoadsTheWinScene() {
        // Starting at z = -3.2 and facing 180, one second of walking is expected to reach the win
        // zone.
        Player.transform.position = new Vector3(0f, 0f, -3.2f);
        Face(180f);
        Action("Player/Move").Hold(new Vector2(0f, 1f));
        PlayerLoop.Run(1f);
        Action("Player/Move").Release();
        Assert.Equal("WinScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void PauseStopsTimeAndHandsInputToTheUiUntilResumeAndQuitEnds() {
        Action("Global/Pause").Perform(1f);
        Frame();
        Assert.Equal(0f, Time.timeScale);
        Assert.True(House.Actions.FindActionMap("UI").enabled);
        Assert.False(House.Actions.FindActionMap("Player").enabled);
        // Pausing sets timeScale to 0, swaps the Player map for the UI map and unlocks the cursor;
        // Resume undoes all three.
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        Find("Resume").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(1f, Time.timeScale);
        Assert.True(House.Actions.FindActionMap("Player").enabled);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        Action("Global/Pause").Perform(1f);
        // Quit is invoked straight after the second pause without a frame, so HasQuit must be set
        // by the button handler itself.
        Find("Quit").GetComponent<Button>().onClick.Invoke();
        Assert.True(PlayerLoop.HasQuit);
    }

    [Fact]
    public void ARatOutsideTheRadiusTurnsBackToTheCentre() {
        ParticleSystem particles = Object.FindAnyObjectByType<Rats>().particleSystem;
        // The centre is the emitter's position plus the shape's offset. A rat placed 2 units out
        // and moving outward at 3 must have its velocity reversed after one frame.
        Vector3 centre = particles.transform.position + particles.shape.position;
        var rats = new ParticleSystem.Particle[particles.particleCount];
        particles.GetParticles(rats);
        rats[0].position = centre + new Vector3(2f, 0f, 0f);
        rats[0].velocity = new Vector3(3f, 0f, 0f);
        particles.SetParticles(rats, rats.Length);
        Frame();
        particles.GetParticles(rats);
        Assert.True(Vector3.Distance(new Vector3(-3f, 0f, 0f), rats[0].velocity) < 0.01f);
    }

    [Fact]
    public void TheDrawNeverPicksFreedomAndNeverNobodyFirst() {
        var gods = new System.Collections.Generic.HashSet<GodType>();
        for (int seed = 0; seed < 12; seed++) {
            Random.InitState(seed);
            House.Load();
            StartGame(null);
            // The first round's god is read from the private godThisRound field. Across 12 seeds
            // only Health and Peace may appear, and the comparison relies on Health sorting before
            // Peace in GodType.
            gods.Add(Get<GodType>(RoundManager.Instance, "godThisRound"));
        }
        Assert.Equal(new[] { GodType.Health, GodType.Peace }, gods.OrderBy(g => g));
    }

    [Fact]
    public void HallucinationsStayFewerThanTheRealCluesAndNeverReplaceOne() {
        for (int seed = 0; seed < 8; seed++) {
            Random.InitState(seed);
            House.Load();
            Player.Sanity = -3;
            // Setting sanity to -3 reads back as 0, so sanity is clamped at zero before the round
            // starts.
            Assert.Equal(0, Player.Sanity);
            StartGame(Keyboard.current.digit2Key);
            Clue[] real = CluesInView.Where(c => !c.IsHallucination).ToArray();
            Assert.All(real, clue => Assert.Equal("PeaceClues", clue.transform.parent.name));
            var hallucinations = CluesInView.Where(c => c.IsHallucination).GroupBy(c => c.transform.parent).ToList();
            // Hallucinations are grouped by parent, and each group must be smaller than the number
            // of real Peace clues.
            Assert.All(hallucinations, group => Assert.True(group.Count() < real.Length));
        }
    }

    [Fact]
    public void AClueShowsOneOptionAndPutsEveryOptionBack() {
        GameObject clue = Find("Blood on the wall");
        clue.SetActive(true);
        // Enabling the clue shows exactly one option: Stain hides Painting and Handprint hides
        // Mirror. Disabling the clue shows both originals again.
        Assert.Equal(1, new[] { "Stain", "Handprint" }.Count(n => Find(n).activeSelf));
        Assert.Equal(Find("Stain").activeSelf, !Find("Painting").activeSelf);
        Assert.Equal(Find("Handprint").activeSelf, !Find("Mirror").activeSelf);
        clue.SetActive(false);
        Assert.False(Find("Stain").activeSelf || Find("Handprint").activeSelf);
        Assert.True(Find("Painting").activeSelf && Find("Mirror").activeSelf);
    }

    [Fact]
    public void ANailIgnoresTheClockAndResumesFromWhereItWasReleased() {
        Transform nail = Find("LeftNail").transform;
        Vector3 start = nail.localPosition;
        Face(House.LeftNailBearing);
        HoldInteract(2.5f);
        // Before the game starts, holding for 2.5 seconds leaves the nail where it was.
        Assert.Equal(start, nail.localPosition);

        StartGame(Keyboard.current.digit3Key);
        Face(House.LeftNailBearing);
        HoldInteract(1f);
        Vector3 halfway = nail.localPosition;
        Assert.InRange(Vector3.Distance(start, halfway), 0.2f, 0.3f);
        PlayerLoop.Run(1f);
        // Progress is kept on release and does not decay over a second. The remaining 1.1 seconds
        // finish the pull, the same 2.1 seconds total used elsewhere.
        Assert.Equal(halfway, nail.localPosition);
        HoldInteract(1.1f);
        Assert.Null(nail.GetComponent<Interactable>());
    }

    [Fact]
    public void HoldingInteractWhileSweepingPullsANailButGrabsNoHoldable() {
        StartGame(Keyboard.current.digit3Key);
        Face(240f);
        // Interact stays held while Face steps a frame at each turn. Sweeping onto the mask must
        // not grab it, but resting on the nail pulls it.
        Action("Player/Interact").Hold(1f);
        Face(House.HealthMaskBearing);
        Assert.Null(Player.HeldObject);
        Face(House.LeftNailBearing);
        PlayerLoop.Run(2.1f);
        Assert.Null(Find("LeftNail").GetComponent<Interactable>());
    }

    [Fact]
    public void LookingUpAndDownStopsAtEightyDegrees() {
        Look(0f, -200f);
        // Negative dy raises the x angle. Pitch is clamped to ±80 degrees, so -80 reads back as
        // 280 in eulerAngles.
        Assert.Equal(80f, Player.camera.transform.eulerAngles.x, 3);
        Look(0f, 400f);
        Assert.Equal(280f, Player.camera.transform.eulerAngles.x, 3);
    }

    [Fact]
    public void WhileTheGodIsAtTheDoorNothingCanBeTargeted() {
        StartGame(Keyboard.current.digit1Key);
        PlayerLoop.Run(FirstJudgement - 8f);
        Assert.True(RoundManager.Instance.ItsGodTime);
        Assert.Null(Player.interactionZone.GetClosestInteractable());
        // Calling the handler directly while ItsGodTime is set must still pick nothing up.
        Player.OnInteractPerformed();
        Assert.Null(Player.HeldObject);
    }
}
