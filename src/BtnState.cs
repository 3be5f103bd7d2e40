/// <summary>
/// Lists button states, numbered from zero with ACTIVE first.
/// </summary>
public enum BtnState
{
    ACTIVE = 0,
    INACTIVE,
    ENABLED_COLLIDER,
    DISABLED_COLLIDER,
    HIDDEN,
    SELECTED,
    IDLE,
    INACTIVE_BY_TUTORIAL
}
