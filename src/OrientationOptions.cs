namespace Evrinex.MultiPlatformSDK.Embed.FormFields
{
    /// <summary>
    /// The rotation of a form field on its page; each value is the angle in degrees.
    /// </summary>
    public enum OrientationOptions
    {
        Degrees0 = 0,
        Degrees90 = 90,
        Degrees180 = 180,
        Degrees270 = 270
    }
}
