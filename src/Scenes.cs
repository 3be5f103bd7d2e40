/// <summary>
/// Lists the phone, tablet and desktop scene variants, numbered from zero.
/// </summary>
public enum Scenes
{
    SCENE_PHONE = 0,
    SCENE_TABLET,
    SCENE_DESKTOP
}
