namespace Evrinex.MultiPlatformSDK.Embed.FormFields
{
    /// <summary>
    /// The alignment of a text box's text.
    /// </summary>
    public enum TextAlignOptions
    {
        Left,
        Center,
        Right
    }
}
