using System.IO;
using Evrinex.MultiPlatformSDK.Embed.PDFDocuments;
using iTextSharp.text.pdf;

namespace Evrinex.MultiPlatformSDK.Embed.FormFields
{
    /// <summary>
    /// The base of the PDF form field classes: the field's metadata and style, and the work
    /// the field types share.
    /// </summary>
    public abstract class PDFFormField
    {
        private PDFFormFieldMetadata _metadata = new PDFFormFieldMetadata();
        private PDFFormFieldStyle _style = new PDFFormFieldStyle();

        /// <summary>
        /// Gets the field's name, place on its page and behaviour.
        /// </summary>
        public PDFFormFieldMetadata Metadata
        {
            get { return _metadata; }
        }

        /// <summary>
        /// Gets the field's font, colours and border.
        /// </summary>
        public PDFFormFieldStyle Style
        {
            get { return _style; }
        }

        /// <summary>
        /// Adds this field to its document.
        /// </summary>
        /// <returns>true if successful, otherwise false</returns>
        public abstract bool Add();

        /// <summary>
        /// Deletes this field from its document.
        /// </summary>
        /// <returns>true if successful, otherwise false</returns>
        public abstract bool Delete();

        /// <summary>
        /// Resets Metadata and Style to their defaults.
        /// </summary>
        protected void ClearAll()
        {
            _metadata = new PDFFormFieldMetadata();
            _style = new PDFFormFieldStyle();
        }

        /// <summary>
        /// Removes the field named in Metadata from the document and writes the new bytes back.
        /// </summary>
        /// <returns>true if a field was removed, otherwise false</returns>
        protected bool DeleteFormField(PDFDocument pdfDocument)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                PdfStamper stamper = new PdfStamper(pdfDocument.GetReader(), stream);
                bool removed = stamper.AcroFields.RemoveField(Metadata.FieldName);
                stamper.Close();
                if (removed)
                {
                    pdfDocument.UpdateBytes(stream.ToArray());
                }
                return removed;
            }
        }

        /// <summary>
        /// Returns whether the flags of the field named in Metadata carry the ReadOnly bit.
        /// </summary>
        protected bool IsReadOnly(PDFDocument pdfDocument)
        {
            AcroFields.Item item = pdfDocument.GetReader().AcroFields.GetFieldItem(Metadata.FieldName);
            PdfNumber flags = item == null ? null : item.GetMerged(0).GetAsNumber(PdfName.Ff);
            return flags != null && (flags.IntValue & PdfFormField.FF_READ_ONLY) != 0;
        }

        /// <summary>
        /// Returns the standard font name of a font face; NotSupported gives Helvetica.
        /// </summary>
        protected string GetFontFaceName(FontFaces fontFace)
        {
            switch (fontFace)
            {
                case FontFaces.Courier:
                    return "Courier";
                case FontFaces.CourierBold:
                    return "Courier-Bold";
                case FontFaces.CourierBoldOblique:
                    return "Courier-BoldOblique";
                case FontFaces.CourierOblique:
                    return "Courier-Oblique";
                case FontFaces.HelveticaBold:
                    return "Helvetica-Bold";
                case FontFaces.HelveticaBoldOblique:
                    return "Helvetica-BoldOblique";
                case FontFaces.HelveticaOblique:
                    return "Helvetica-Oblique";
                case FontFaces.TimesBold:
                    return "Times-Bold";
                case FontFaces.TimesBoldItalic:
                    return "Times-BoldItalic";
                case FontFaces.TimesItalic:
                    return "Times-Italic";
                case FontFaces.TimesRoman:
                    return "Times-Roman";
                case FontFaces.Symbol:
                    return "Symbol";
                case FontFaces.AdobePi:
                    return "ZapfDingbats";
                default:
                    return "Helvetica";
            }
        }
    }
}
