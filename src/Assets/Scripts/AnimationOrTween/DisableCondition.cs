namespace AnimationOrTween {
    /// <summary>
    /// Determines what action (if any) will be taken when a tween finishes playing.
    /// </summary>

    public enum DisableCondition {
        /// <summary>
        /// Same signs as Direction: -1 reverse, 1 forward, 0 never disables.
        /// </summary>
        DisableAfterReverse = -1,
        DoNotDisable = 0,
        DisableAfterForward = 1,
    }
}
