namespace Evrinex.MultiPlatformSDK.Embed.PDFDocuments
{
    /// <summary>
    /// The kinds of field that PDFDocument.GetFieldList lists.
    /// </summary>
    public enum FieldTypes
    {
        SignedSignature
    }
}
