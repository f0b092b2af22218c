namespace Evrinex.MultiPlatformSDK.Embed.FormFields
{
    /// <summary>
    /// Whether a form field is shown on screen and in print.
    /// </summary>
    public enum VisibilityOptions
    {
        Visible,
        Hidden,
        HiddenPrintEnabled,
        VisiblePrintDisabled
    }
}
