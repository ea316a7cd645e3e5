namespace AnimationOrTween
{
    /// <summary>
    /// Animation direction -- forward, or in reverse.
    /// </summary>

    public enum Direction
{
	/// <summary>
	/// Reverse and Forward are negatives of each other, with Toggle at zero.
	/// </summary>
	Reverse = -1,
	Toggle = 0,
	Forward = 1,
}
}
