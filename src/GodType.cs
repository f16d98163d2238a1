public enum GodType {
    Health,
    Peace,
    NothingEverHappens,
    Freedom
}
