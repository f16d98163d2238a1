/*
 * Each time it is enabled, shows one randomly chosen variant of a clue by toggling that variant's
 * objects. When disabled, it puts every variant's objects back to their default state.
 */
using UnityEngine;


public class Clue : MonoBehaviour {

	[System.Serializable]
	public class ClueOption {
		public GameObject[] ToEnable = default;
		public GameObject[] ToDisable = default;
	}

	public enum DifficultyType {
		Easy,
		Normal,
		Hard
	}

	[field: SerializeField]
	public DifficultyType Difficulty { get; private set; } = default;
	public bool IsHallucination { get; set; } = default;

	[SerializeField]
	private ClueOption[] options = default;


	private void OnEnable() {
		if (options.Length == 0) {
			return;
		}

		// An object listed in both arrays of the chosen option ends up active, because enabling
		// runs after disabling.
		ClueOption randomOption = options[Random.Range(0, options.Length)];

		foreach (var item in randomOption.ToDisable) {
			item.SetActive(false);
		}

		foreach (var item in randomOption.ToEnable) {
			item.SetActive(true);
		}
	}

	private void OnDisable() {
		ResetToDefaultState();
	}

	/// <summary>
	/// Undoes an option: objects it enables are turned off and objects it disables are turned back
	/// on.
	/// </summary>
	private void ResetOptionToDefaultState(ClueOption option) {
		foreach (var item in option.ToEnable) {
			item.SetActive(false);
		}

		foreach (var item in option.ToDisable) {
			item.SetActive(true);
		}
	}

	public void ResetToDefaultState() {
		foreach (var item in options) {
			ResetOptionToDefaultState(item);
		}
	}
}
