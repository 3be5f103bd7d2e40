namespace AnimationOrTween
{
	/// <summary>
	/// When to play tween animation.
	/// </summary>

	public enum Trigger
	{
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

	/// <summary>
	/// What to do if the tweening component was previously disabled.
	/// </summary>

	public enum EnableCondition
	{
		DoNothing,
		EnableThenPlay,
		IgnoreDisabledState,
	}

	/// <summary>
	/// What to do with the tweening component once the tween has finished.
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// Values carry a sign: negative means the reverse direction, positive forward, zero
		/// neither.
		/// </summary>
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}

	/// <summary>
	/// Direction to play the tween in.
	/// </summary>

	public enum Direction
	{
		/// <summary>
		/// Negative plays reverse, positive forward, zero toggles.
		/// </summary>
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}
}
