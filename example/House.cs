using System;
using System.Reflection;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;


/// <summary>
/// The house scene, built in code with the game's own classes and their serialized fields set as a
/// scene file would. The player starts at the centre; what can be used stands around it, each thing
/// at its own bearing (degrees clockwise from ahead), so that looking at it targets it.
/// </summary>
public static class House {

    public const string SceneName = "House";

    public const float ClockBearing = 0f, HealthMaskBearing = 40f, PeaceMaskBearing = 80f, CupboardBearing = 120f;
    public const float LetterBearing = -40f, DrawerBearing = -80f, LeftNailBearing = 167f, RightNailBearing = -167f;

    /// <summary>
    /// The project's one input asset, shared across scene loads.
    /// </summary>
    public static readonly InputActionAsset Actions = new InputActionAsset(
        new InputActionMap("Player", "Move", "Look", "Interact"),
        new InputActionMap("UI"),
        new InputActionMap("Global", "Pause"));

    public static readonly Material Highlight = new Material("Highlight");

    static House() {
        LayerMask.layerNames[6] = "Inspecting";
        PlayerLoop.RegisterScene(SceneName, Build);
        Actions.FindAction("Global/Pause").performed += _ =>
            Object.FindObjectsByType<PauseScreen>(FindObjectsInactive.Include, FindObjectsSortMode.None)[0].gameObject.SetActive(true);
    }

    /// <summary>
    /// Loads the house and runs the frames in which it awakens and starts.
    /// </summary>
    public static void Load() {
        PlayerLoop.HasQuit = false;
        SceneManager.LoadScene(SceneName);
        PlayerLoop.Run(2 * Time.fixedDeltaTime);
    }

    private static void Build() {
        var audio = Make("AudioManager", Vector3.zero);
        var audioManager = audio.AddComponent<AudioManager>();
        foreach (var (field, name, loop) in new[] {
                ("ambiantSource", "Ambiance", true), ("footstepsSource", "Footsteps", true),
                ("clockTickSource", "ClockTick", false), ("clockRingSource", "ClockRing", false),
                ("godScareSource", "GodScare", false), ("godDoorOpenSource", "GodDoorOpen", false),
                ("pickupHoldableObjectSource", "Pickup", false), ("dropHoldableObjectSource", "Drop", false) }) {
            var source = Make(name, Vector3.zero, audio.transform).AddComponent<AudioSource>();
            source.loop = loop;
            Set(audioManager, field, source);
        }

        var player = Make("Player", Vector3.zero);
        var playerCamera = Make("PlayerCamera", Vector3.zero, player.transform).AddComponent<CinemachineCamera>();
        playerCamera.Target.TrackingTarget = player.transform;
        var zone = Make("InteractionZone", new Vector3(0f, 0f, 1.5f), playerCamera.transform);
        var zoneCollider = zone.AddComponent<CapsuleCollider>();
        zoneCollider.isTrigger = true;
        zoneCollider.radius = 0.9f;
        var maskMode = Make("MaskMode", Vector3.zero);
        var playerScript = player.AddComponent<Player>();
        player.GetComponent<PlayerInput>().actions = Actions;
        player.GetComponent<CharacterController>().radius = 0.4f;
        playerScript.maxMoveSpeed = 2f;
        playerScript.acceleration = 100f;
        Set(playerScript, "lookSensitivity", Vector2.one);
        Set(playerScript, "_sanity", 5);
        Set(playerScript, "MaxSanity", 5);
        Set(playerScript, "camera", playerCamera);
        Set(playerScript, "interactionZone", zone.AddComponent<InteractionZone>());
        Set(playerScript, "maskMode", maskMode);

        maskMode.AddComponent<MaskMode>();
        var canvas = Make("MaskOverlay", Vector3.zero, maskMode.transform);
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<RawImage>();
        canvas.SetActive(false);

        var mainCamera = Make("Main Camera", Vector3.zero);
        mainCamera.AddComponent<Camera>();
        Set(mainCamera.AddComponent<OurCamera>(), "InspectingContainer", Make("InspectingContainer", Vector3.zero, mainCamera.transform).transform);
        Make("InputManager", Vector3.zero).AddComponent<InputManager>();

        var rounds = Make("RoundManager", Vector3.zero);
        var roundManager = rounds.AddComponent<RoundManager>();
        Set(rounds.GetComponent<Timer>(), "duration", 30f);
        var godDoor = Make("GodDoor", new Vector3(4f, 0f, 2f));
        Set(godDoor.AddComponent<Door>(), "rotationWhenOpen", new Vector3(0f, 90f, 0f));
        Set(roundManager, "godDoor", godDoor.transform);
        Set(roundManager, "godSpawnPoint", Make("GodSpawnPoint", new Vector3(5f, 0f, 2f)).transform);
        Set(roundManager, "lightsOffDuration", 2f);
        Set(roundManager, "nextRoundDelayWhenNobodyComing", 3f);
        Set(roundManager, "godPrefabs", new[] { Prefab("HealthGod", GodType.Health), Prefab("PeaceGod", GodType.Peace) });
        Set(roundManager, "godCamera", Make("GodCamera", new Vector3(2f, 0f, 1f)).AddComponent<CinemachineCamera>().gameObject);
        Set(roundManager, "deadCamera", Make("DeadCamera", new Vector3(0f, 2f, 0f)).AddComponent<CinemachineCamera>().gameObject);
        roundManager.godCamera.SetActive(false);
        roundManager.deadCamera.SetActive(false);

        BuildClues();

        var clock = Make("Clock", At(ClockBearing, 2f));
        Usable(clock);
        var clockScript = clock.AddComponent<Clock>();
        Set(clockScript, "hourHandTransform", Make("HourHand", Vector3.zero, clock.transform).transform);
        Set(clockScript, "minuteHandTransform", Make("MinuteHand", Vector3.zero, clock.transform).transform);

        foreach (var (name, god, bearing) in new[] { ("HealthMask", GodType.Health, HealthMaskBearing), ("PeaceMask", GodType.Peace, PeaceMaskBearing) }) {
            var mask = Make(name, At(bearing, 2f));
            Usable(mask);
            Set(mask.AddComponent<Mask>(), "GodType", god);
        }

        var desk = Make("Desk", At(LetterBearing, 2f));
        var letter = Make("Letter", Vector3.zero, desk.transform);
        Make("Inkwell", new Vector3(0.3f, 0f, 0f), desk.transform);
        Usable(letter);
        letter.AddComponent<Inspectable>();

        var drawer = Make("Drawer", At(DrawerBearing, 2f));
        var drawerScript = drawer.AddComponent<Drawer>();
        Set(drawerScript, "offsetWhenOpen", new Vector3(0f, 0f, 0.4f));
        Usable(drawer).OnInteractionStarted.AddListener(drawerScript.ToggleOpen);

        var cupboard = Make("Cupboard", At(CupboardBearing, 2f));
        var cupboardDoor = cupboard.AddComponent<Door>();
        Set(cupboardDoor, "rotationWhenOpen", new Vector3(0f, 90f, 0f));
        Usable(cupboard).OnInteractionStarted.AddListener(cupboardDoor.ToggleOpen);

        var board = Make("Board", new Vector3(0f, 0f, -2f));
        board.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        board.AddComponent<Board>().rigidbody.isKinematic = true;
        board.AddComponent<CapsuleCollider>().radius = 1f;
        foreach (var (name, side) in new[] { ("LeftNail", -0.5f), ("RightNail", 0.5f) }) {
            var nail = Make(name, new Vector3(side, 0f, 0.1f), board.transform);
            var nailCollider = Usable(nail).collider as CapsuleCollider;
            nailCollider.isTrigger = true;
            var timer = nail.AddComponent<Timer>();
            Set(timer, "duration", 2f);
            var nailScript = nail.AddComponent<Nail>();
            Set(nailScript, "timer", timer);
            Set(nailScript, "finalPosition", new Vector3(side, 0f, -0.4f));
            Set(nailScript, "mainCollider", nailCollider);
            Set(nailScript, "function", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
        }
        var winZone = Make("WinZone", new Vector3(0f, 0f, -5f));
        var winCollider = winZone.AddComponent<CapsuleCollider>();
        winCollider.isTrigger = true;
        winCollider.radius = 1f;
        winZone.AddComponent<WinZone>();

        Make("CeilingLight", new Vector3(0f, 3f, 0f)).AddComponent<Light>();
        Make("Lamp", At(LetterBearing, 2.5f)).AddComponent<Light>();

        var rats = Make("Rats", new Vector3(0f, 0f, 6f));
        rats.AddComponent<Rats>();
        rats.GetComponent<ParticleSystem>().Emit(4);

        var pause = Make("PauseScreen", Vector3.zero);
        var pauseScreen = pause.AddComponent<PauseScreen>();
        Set(pauseScreen, "resumeButton", Make("Resume", Vector3.zero, pause.transform).AddComponent<Button>());
        Set(pauseScreen, "quitButton", Make("Quit", Vector3.zero, pause.transform).AddComponent<Button>());
        pause.SetActive(false);
    }

    /// <summary>
    /// Five clues or more for Health and Peace, a few for Freedom, none for NothingEverHappens. The
    /// blood clue has two options: each shows its own stain and hides its own thing on the wall.
    /// </summary>
    private static void BuildClues() {
        var clueManager = Make("ClueManager", Vector3.zero);
        var sets = new[] {
            (GodType.Health, new[] { "Bandages", "Pill bottle", "Syringe", "Heart chart", "Blood on the wall" }),
            (GodType.Peace, new[] { "Dove feather", "Olive branch", "White flag", "Candle", "Prayer beads" }),
            (GodType.Freedom, new[] { "Broken chain", "Open cage", "Feather quill" }),
            (GodType.NothingEverHappens, new string[0]) };
        var painting = Make("Painting", At(ClockBearing, 3f));
        var mirror = Make("Mirror", At(CupboardBearing, 3f));
        var godClueSets = new ClueManager.GodClueSet[sets.Length];
        for (int i = 0; i < sets.Length; i++) {
            var container = Make(sets[i].Item1 + "Clues", Vector3.zero, clueManager.transform);
            godClueSets[i] = new ClueManager.GodClueSet { God = sets[i].Item1, CluesContainer = container.transform };
            foreach (string name in sets[i].Item2) {
                var clue = Make(name, At(i * 90f + 45f, 3f), container.transform);
                var options = new Clue.ClueOption[0];
                if (name == "Blood on the wall") {
                    options = new[] {
                        new Clue.ClueOption { ToEnable = new[] { Make("Stain", Vector3.zero, clue.transform) }, ToDisable = new[] { painting } },
                        new Clue.ClueOption { ToEnable = new[] { Make("Handprint", Vector3.zero, clue.transform) }, ToDisable = new[] { mirror } } };
                }
                Set(clue.AddComponent<Clue>(), "options", options);
            }
        }
        Set(clueManager.AddComponent<ClueManager>(), "godClueSets", godClueSets);
    }

    /// <summary>
    /// What the player can use: a solid collider, a kinematic Rigidbody, the Interactable and its
    /// highlight effect on a renderer.
    /// </summary>
    private static Interactable Usable(GameObject gameObject) {
        var collider = gameObject.AddComponent<CapsuleCollider>();
        collider.radius = 0.25f;
        var interactable = gameObject.AddComponent<Interactable>();
        interactable.rigidbody.isKinematic = true;
        Set(interactable, "collider", collider);
        var renderer = gameObject.AddComponent<MeshRenderer>();
        renderer.materials = new[] { new Material(gameObject.name) };
        var effect = gameObject.AddComponent<InteractableEffect>();
        Set(effect, "renderer", renderer);
        Set(effect, "canInteractMaterial", Highlight);
        return interactable;
    }

    private static God Prefab(string name, GodType godType) {
        var prefab = new GameObject(name);
        var god = prefab.AddComponent<God>();
        Set(god, "GodType", godType);
        PlayerLoop.MakePrefab(prefab);
        return god;
    }

    private static GameObject Make(string name, Vector3 localPosition, Transform parent = null) {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent, false);
        gameObject.transform.localPosition = localPosition;
        return gameObject;
    }

    public static Vector3 At(float bearing, float distance) {
        return new Vector3(MathF.Sin(bearing * Mathf.Deg2Rad), 0f, MathF.Cos(bearing * Mathf.Deg2Rad)) * distance;
    }

    /// <summary>
    /// Sets a field as the scene file would, private ones and those behind [field: SerializeField]
    /// properties too.
    /// </summary>
    public static void Set(object target, string name, object value) {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        for (Type type = target.GetType(); type != null; type = type.BaseType) {
            FieldInfo field = type.GetField(name, flags) ?? type.GetField($"<{name}>k__BackingField", flags);
            if (field != null) {
                field.SetValue(target, value);
                return;
            }
        }
        throw new MissingFieldException(target.GetType().Name, name);
    }
}
