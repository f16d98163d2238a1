/*
 * Owns every Clue under this object, grouped per god by a container transform. It hides and resets
 * all clues at start and hands out random clue selections for a god.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;


public class ClueManager : Singleton<ClueManager> {

	[System.Serializable]
	public class GodClueSet {
		public GodType God = default;
		public Transform CluesContainer = default;
	}

    [SerializeField]
	private GodClueSet[] godClueSets = default;


    public override void Awake() {
        base.Awake();

		Clue[] clues = GetComponentsInChildren<Clue>(true);

		foreach (var item in clues) {
			item.gameObject.SetActive(false);
			// The explicit reset also covers clues that were already inactive, whose OnDisable
			// does not run here.
			item.ResetToDefaultState();
		} 
    }

    public Clue[] GetAllCluesForGod(GodType god) {
		return GetGodClueSet(god).CluesContainer.GetComponentsInChildren<Clue>(true);
	}

    public Clue[] GetRandomCluesForGod(GodType god, int maxCount, HashSet<Clue> exclude = null) {
		List<Clue> clues = GetAllCluesForGod(god).Where(clue => exclude == null || !exclude.Contains(clue)).ToList();
		List.Shuffle(clues);
		// Take caps the result. With 5 eligible clues, maxCount 3 returns 3 and maxCount 10
		// returns all 5.
		return clues.Take(maxCount).ToArray();
	}

	private GodClueSet GetGodClueSet(GodType god) {
		// If several sets name the same god, the first one wins.
		GodClueSet clueSet = godClueSets.FirstOrDefault(godClueSet => godClueSet.God == god);
		if (clueSet == null) {
			throw new System.Exception($"Failed to find {nameof(GodClueSet)} for god {god}");
		}
		return clueSet;
	}
}
