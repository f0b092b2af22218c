namespace Evrinex.MultiPlatformSDK.Embed.FormFields
{
    /// <summary>
    /// The border styles of a form field's widget.
    /// </summary>
    public enum BorderStyles
    {
        Solid,
        Beveled,
        Dashed,
        Inset,
        Underlined
    }
}
