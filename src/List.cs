using System.Collections.Generic;


/// <summary>
/// List helpers that draw from UnityEngine.Random, so Random.InitState makes them repeatable.
/// </summary>
public static class List {

    /// <summary>
    /// Fisher-Yates shuffle, in place.
    /// </summary>
    public static void Shuffle<T>(IList<T> list) {
        for (int i = list.Count - 1; i > 0; i--) {
            int j = UnityEngine.Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }
}
