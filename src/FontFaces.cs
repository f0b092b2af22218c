namespace Evrinex.MultiPlatformSDK.Embed.FormFields
{
    /// <summary>
    /// The standard PDF fonts a form field can be drawn in. AdobePi is ZapfDingbats.
    /// </summary>
    public enum FontFaces
    {
        Courier,
        CourierBold,
        CourierBoldOblique,
        CourierOblique,
        Helvetica,
        HelveticaBold,
        HelveticaBoldOblique,
        HelveticaOblique,
        TimesBold,
        TimesBoldItalic,
        TimesItalic,
        TimesRoman,
        Symbol,
        AdobePi,
        NotSupported
    }
}
