/*
 * While active, freezes game time and hands input to the UI map. Deactivating it, as the resume
 * button does, restores normal time and the player map; the quit button closes the application.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseScreen : MonoBehaviour
{
    [SerializeField] private Button resumeButton;
    [SerializeField] private Button quitButton;

    private void Awake()
    {
        resumeButton.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });

        quitButton.onClick.AddListener(() =>
        {
            Application.Quit();
        });
    }

    private void OnEnable()
    {
        Time.timeScale = 0;
        InputManager.Instance.UseUIMap();
    }

    private void OnDisable()
    {
        Time.timeScale = 1;
        if (InputManager.Instance != null)
        {
            InputManager.Instance.UsePlayerMap();
        }
    }
}
