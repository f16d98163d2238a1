public enum GameSound {
    Ambiant,
    Footsteps,
    ClockTick,
    ClockRing,
    GodScare,
    GodDoorOpen,
    PickupHoldableObject,
    DropHoldableObject
}
