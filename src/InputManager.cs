/*
 * Switches the player's PlayerInput between its Player and UI action maps, keeping the Global map
 * enabled in both. The cursor is locked for Player and freed for UI. Awake reads PlayerInput from
 * Player.Instance, so the player singleton must already be available then.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class InputManager : Singleton<InputManager>
{
    private PlayerInput playerInput;

    public override void Awake()
    {
        base.Awake();
        playerInput = Player.Instance.GetComponent<PlayerInput>();
        DisableAllMapsAndEnableGlobal();
    }

    private void Start()
    {
        UsePlayerMap();
    }

    public void UsePlayerMap()
    {
        DisableAllMapsAndEnableGlobal();
        playerInput.actions.FindActionMap("Player").Enable();
        Cursor.lockState = CursorLockMode.Locked;
    }

    public void UseUIMap()
    {
        DisableAllMapsAndEnableGlobal();
        playerInput.actions.FindActionMap("UI").Enable();
        Cursor.lockState = CursorLockMode.None;
    }

    private void DisableAllMapsAndEnableGlobal()
    {
        foreach (var actionMap in playerInput.actions.actionMaps)
        {
            actionMap.Disable();
        }
        playerInput.actions.FindActionMap("Global").Enable();
    }
}
