namespace AnimationOrTween
{
    /// <summary>
    /// Determines the behavour logic for situations when a tween is told to play while it's disabled.
    /// </summary>

    public enum EnableCondition
	{
		/// <summary>
		/// Zero is the default, so an unset field does nothing.
		/// </summary>
		DoNothing = 0,
		EnableThenPlay = 1,
		IgnoreDisabledState = 2,
	}
}
