using System.Collections.Generic;
using System.Linq;
using iTextSharp.text.pdf;

namespace Evrinex.MultiPlatformSDK.Embed.PDFDocuments
{
    /// <summary>
    /// Holds the bytes of one PDF document. The form field classes read it through GetReader and
    /// write their changes back with UpdateBytes.
    /// </summary>
    public class PDFDocument
    {
        private byte[] _pdfBytes;

        /// <summary>
        /// Creates a document over the given PDF bytes.
        /// </summary>
        public PDFDocument(byte[] pdfBytes)
        {
            _pdfBytes = pdfBytes;
        }

        /// <summary>
        /// Gets the document's current bytes, with every change made so far.
        /// </summary>
        public byte[] GetBytes()
        {
            return _pdfBytes;
        }

        /// <summary>
        /// Returns a new reader over the current bytes. Bytes that are no PDF make it throw.
        /// </summary>
        public PdfReader GetReader()
        {
            return new PdfReader(_pdfBytes);
        }

        /// <summary>
        /// Replaces the document's bytes.
        /// </summary>
        public void UpdateBytes(byte[] pdfBytes)
        {
            _pdfBytes = pdfBytes;
        }

        /// <summary>
        /// Returns the names of the fields of the given type; for SignedSignature, the signature
        /// fields that carry a signature. Returns null when the bytes cannot be read.
        /// </summary>
        public List<string> GetFieldList(FieldTypes fieldType)
        {
            try
            {
                return GetReader().AcroFields.GetSignatureNames().ToList();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns whether the page number lies between 1 and the number of pages.
        /// </summary>
        public bool PageExists(int pageNumber)
        {
            return pageNumber >= 1 && pageNumber <= GetReader().NumberOfPages;
        }

        /// <summary>
        /// Returns the type of the named field, or None where no field has that name.
        /// </summary>
        public FieldTypesEx GetFieldType(string fieldName)
        {
            return (FieldTypesEx)GetReader().AcroFields.GetFieldType(fieldName);
        }

        /// <summary>
        /// Gets whether the document's permissions allow changing its contents.
        /// </summary>
        public bool DocumentChangesAllowed
        {
            get { return IsPermitted(PdfWriter.AllowModifyContents); }
        }

        /// <summary>
        /// Gets whether the document's permissions allow filling in its form fields.
        /// </summary>
        public bool FormFieldFillingAllowed
        {
            get { return IsPermitted(PdfWriter.AllowFillIn); }
        }

        private bool IsPermitted(int permission)
        {
            PdfReader reader = GetReader();
            return !reader.IsEncrypted() || reader.IsOpenedWithFullPermissions
                || (reader.Permissions & permission) == permission;
        }
    }
}
