/// <summary>
/// Lists device classes by phone or tablet and screen density, numbered from zero.
/// </summary>
public enum Devices
{
    PHONE_RETINA = 0,
    TABLET_RETINA,
    TABLET_NON_RETINA,
    PHONE_MD,
    PHONE_HD,
    TABLET_HD
}
