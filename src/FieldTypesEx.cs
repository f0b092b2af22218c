using iTextSharp.text.pdf;

namespace Evrinex.MultiPlatformSDK.Embed.PDFDocuments
{
    /// <summary>
    /// The type of a named field, as PDFDocument.GetFieldType returns it. Unknown and None both
    /// mean that no field has that name.
    /// </summary>
    public enum FieldTypesEx
    {
        None = AcroFields.FIELD_TYPE_NONE,
        Unknown = None,
        PushButton = AcroFields.FIELD_TYPE_PUSHBUTTON,
        CheckBox = AcroFields.FIELD_TYPE_CHECKBOX,
        RadioButton = AcroFields.FIELD_TYPE_RADIOBUTTON,
        TextBox = AcroFields.FIELD_TYPE_TEXT,
        ListBox = AcroFields.FIELD_TYPE_LIST,
        ComboBox = AcroFields.FIELD_TYPE_COMBO,
        Signature = AcroFields.FIELD_TYPE_SIGNATURE
    }
}
