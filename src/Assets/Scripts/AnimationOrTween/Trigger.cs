namespace AnimationOrTween
{
    /// <summary>
    /// What kind of interaction will be required to trigger the animation.
    /// </summary>

    public enum Trigger
	{
		/// <summary>
		/// No explicit values, so inserting a member renumbers every later one.
		/// </summary>
		OnClick,
		OnHover,
		OnPress,
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
		OnActivate,
		OnActivateTrue,
		OnActivateFalse,
		OnDoubleClick,
		OnSelect,
		OnSelectTrue,
		OnSelectFalse,
	}
}
