/*
 * Drives the first-person player: fixed-step movement through the CharacterController with
 * footstep audio, look input that yaws the body and aims a detached Cinemachine camera, and the
 * interact button. Interact either drops the held Holdable or starts interacting with the
 * InteractionZone's target, and that interaction stops on button release or when the target leaves
 * view. Holding an object that carries an Inspectable freezes both look and movement. Disabling
 * the component removes the input callbacks and halts FixedUpdate, which is how RoundManager
 * freezes the player.
 */
using System;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(PlayerInput))]
[RequireComponent(typeof(CharacterController))]
public class Player : Singleton<Player>
{
    [Header("Controls")]
    [SerializeField] private Vector2 lookSensitivity = Vector2.one;
    [Min(0)] public float maxMoveSpeed = 1;
    [Min(0)] public float acceleration = 1;

    [field: SerializeField] public CinemachineCamera camera { get; private set; }

    [SerializeField] private int _sanity;
    public int Sanity
    {
        get
        {
            return _sanity;
        }
        set
        {
            // Every write is clamped to 0..MaxSanity: with MaxSanity 3, setting -1 stores 0 and
            // setting 5 stores 3.
            _sanity = Math.Clamp(value, 0, MaxSanity);
        }
    }
    [field: SerializeField] public int MaxSanity { get; private set; }

    [field: SerializeField] public InteractionZone interactionZone { get; private set; }
    [SerializeField] private GameObject maskMode;
    public InputAction moveAction { get; private set; }
    public InputAction lookAction { get; private set; }
    public InputAction interactAction { get; private set; }
    private Vector3 velocity;
    private float cameraXRot;
    private float cameraYRot;

    public Holdable HeldObject { get; private set; }

    /// <summary>
    /// Both are false only when the held object also carries an Inspectable.
    /// </summary>
    public bool CanLook => HeldObject == null || !HeldObject.TryGetComponent(out Inspectable _);
    public bool CanMove => HeldObject == null || !HeldObject.TryGetComponent(out Inspectable _);

    [HideInInspector] public PlayerInput playerInput
    {
        get
        {
            if (m_PlayerInput == null)
            {
                m_PlayerInput = GetComponent<PlayerInput>();
            }
            return m_PlayerInput;
        }
    }
    private PlayerInput m_PlayerInput;

    [HideInInspector] public CharacterController characterController
    {
        get
        {
            if (m_CharacterController == null)
            {
                m_CharacterController = GetComponent<CharacterController>();
            }
            return m_CharacterController;
        }
    }
    private CharacterController m_CharacterController;


    private Interactable currentInteractable;


    public override void Awake()
    {
        base.Awake();
        // Actions are looked up by map/action path, so renaming Move, Look or Interact in the
        // asset leaves these null.
        moveAction = playerInput.actions.FindAction("Player/Move");
        lookAction = playerInput.actions.FindAction("Player/Look");
        interactAction = playerInput.actions.FindAction("Player/Interact");
    }

    private void Start()
    {
        // Once detached, the camera no longer inherits the body's rotation, so the local angles
        // OnLook gives it act as world angles.
        camera.transform.parent = null;
    }

    private void OnEnable()
    {
        AddInputListeners();
    }

    private void OnDisable()
    {
        RemoveInputListeners();
    }

    private void FixedUpdate()
    {
        ProcessMovement();
        var footsteps = AudioManager.Instance.GetSource(GameSound.Footsteps);
        // Footsteps follow the controller's actual velocity, so pushing into a wall that blocks
        // all motion silences them.
        if (characterController.velocity.magnitude == 0)
        {
            if (footsteps.isPlaying)
            {
                footsteps.Stop();
            }
        }
        else
        {
            if (!footsteps.isPlaying)
            {
                footsteps.Play();
            }
        }
    }

    public void PickUp(Holdable holdable)
    {
        // Only one object can be held; picking up while holding throws instead of swapping.
        if (HeldObject != null)
        {
            throw new Exception("Already holding " + HeldObject.gameObject.name);
        }

        HeldObject = holdable;
        HeldObject.OnPickedUp.Invoke();

        AudioManager.Instance.Play(GameSound.PickupHoldableObject);
    }

    public void DropHeldObject()
    {
        if (HeldObject == null)
        {
            throw new Exception("Not holding an object");
        }

        // The drop event fires while HeldObject still refers to the object, so listeners can read
        // it.
        HeldObject.OnDropped.Invoke();
        HeldObject = null;

        AudioManager.Instance.Play(GameSound.DropHoldableObject);
    }

    private void AddInputListeners()
    {
        // Clearing first makes repeated enables subscribe each handler once; removing an absent
        // handler does nothing.
        RemoveInputListeners();
        lookAction.performed += OnLook;
        interactAction.performed += OnInteractPerformed;
        interactAction.canceled += OnInteractCancelled;
    }

    private void RemoveInputListeners()
    {
        lookAction.performed -= OnLook;
        interactAction.performed -= OnInteractPerformed;
        interactAction.canceled -= OnInteractCancelled;
    }

    private void ProcessMovement()
    {
        Vector2 input = moveAction.ReadValue<Vector2>();

        // Apply movement hack
        Vector3 dvz = transform.forward * input.y * acceleration * Time.fixedDeltaTime;
        Vector3 dvx = transform.right * input.x * acceleration * Time.fixedDeltaTime;
        velocity += dvz + dvx;
        // Speed is capped at maxMoveSpeed: with acceleration 1, a 0.02 s fixed step and full
        // forward input, 0.02 is added per step, so a cap of 1 is reached after 50 steps.
        velocity = Vector3.ClampMagnitude(velocity, maxMoveSpeed);

        // With no input, the speed drops by acceleration times the fixed step until it reaches zero.
        if (input.sqrMagnitude == 0)
        {
            float deceleration = acceleration * Time.fixedDeltaTime;
            if (deceleration > 0)
            {
                velocity = Vector3.MoveTowards(velocity, Vector3.zero, deceleration);
            }
        }

        // Velocity keeps building while CanMove is false and is applied once movement is allowed
        // again.
        if (CanMove)
        {
            characterController.Move(velocity * Time.fixedDeltaTime);
        }
    }

    // Callbacks
    private void OnLook(InputAction.CallbackContext ctx)
    {
        if (!CanLook) return;

        Vector2 input = ctx.ReadValue<Vector2>();

        input.x *= lookSensitivity.x;
        input.y *= lookSensitivity.y;
        cameraXRot += -input.y;
        cameraYRot += input.x;

        // Pitch is limited to 80 degrees up or down; yaw accumulates without wrapping.
        cameraXRot = Mathf.Clamp(cameraXRot, -80, 80);

        // The body receives only the yaw, and the camera is rebuilt from pitch, yaw and the body's
        // roll.
        Vector3 rot = transform.localEulerAngles;
        rot.y = cameraYRot;

        transform.localEulerAngles = rot;
        camera.transform.localEulerAngles = new(cameraXRot, transform.localEulerAngles.y, rot.z);
    }

    private void OnInteractPerformed(InputAction.CallbackContext ctx)
    {
        // The input callback and InteractionZone share this entry point.
        OnInteractPerformed();
    }

    public void OnInteractPerformed()
    {
        // During god time the button neither drops nor starts anything.
        if (RoundManager.Instance.ItsGodTime)
        {
            return;
        }

        if (HeldObject != null)
        {
            // With something held, the press only drops it and never starts a new interaction.
            DropHeldObject();
            return;
        }

        var interactable = interactionZone.GetClosestInteractable();
        if (interactable == null)
        {
            return;
        }

        interactable.OnInteractionStarted.Invoke();
        currentInteractable = interactable;
        // Leaving view ends the interaction even if the button is still held; the check covers
        // release having ended it first, or another interaction having begun since.
        currentInteractable.OnExitedPlayerView.AddListenerOneTime(() =>
        {
            if (currentInteractable != interactable) return;
            currentInteractable.OnInteractionStopped.Invoke();
            currentInteractable = null;
        });
    }

    private void OnInteractCancelled(InputAction.CallbackContext ctx)
    {
        // Release stops only an interaction still in progress; one already ended by leaving view
        // has cleared the field.
        if (currentInteractable == null) return;
        currentInteractable.OnInteractionStopped.Invoke();
        currentInteractable = null;
    }
}
