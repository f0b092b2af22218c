/*
 * Checks PDFDocument's queries on PDFs built by TestPdfs: the signed-signature list, the page
 * range, field types by name, the permission properties, and how bytes that are not a PDF are
 * handled.
 */
using System;
using System.Collections.Generic;
using Evrinex.MultiPlatformSDK.Embed.PDFDocuments;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace Evrinex.MultiPlatformSDK.Embed.Tests
{
    public class PDFDocumentTests
    {
        [Fact]
        public void SignedSignatureListHoldsOnlySignedFields()
        {
            // The signed test PDF's one signed field is listed by name.
            Assert.Equal(new List<string> { "Signature1" },
                new PDFDocument(TestPdfs.Signed()).GetFieldList(FieldTypes.SignedSignature));

            // A signature field added without signing it must not be listed, and the result is an
            // empty list, not null.
            byte[] blankSignature = TestPdfs.Stamp(TestPdfs.Blank(), stamper =>
                stamper.AddSignature("Empty", 1, 10, 10, 100, 40));
            Assert.Empty(new PDFDocument(blankSignature).GetFieldList(FieldTypes.SignedSignature));
        }

        [Fact]
        public void PageExistsFromOneToPageCount()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank(pages: 2));
            Assert.False(document.PageExists(0));
            Assert.True(document.PageExists(1));
            Assert.True(document.PageExists(2));
            Assert.False(document.PageExists(3));
        }

        [Fact]
        public void GetFieldTypeNamesEachKindAndNoneForMissingName()
        {
            // Fields of four kinds are stamped onto the signed PDF, so Signature1 is there as well
            // to report its type.
            byte[] pdf = TestPdfs.Stamp(TestPdfs.Signed(), stamper =>
            {
                TextField text = new TextField(stamper.Writer, new Rectangle(10, 100, 100, 120), "Text");
                stamper.AddAnnotation(text.GetTextField(), 1);
                TextField combo = new TextField(stamper.Writer, new Rectangle(10, 200, 100, 220), "Combo");
                combo.Choices = new[] { "A" };
                stamper.AddAnnotation(combo.GetComboField(), 1);
                TextField list = new TextField(stamper.Writer, new Rectangle(10, 300, 100, 320), "List");
                list.Choices = new[] { "A" };
                stamper.AddAnnotation(list.GetListField(), 1);
                RadioCheckField check = new RadioCheckField(stamper.Writer, new Rectangle(10, 400, 30, 420), "Check", "Yes");
                stamper.AddAnnotation(check.CheckField, 1);
            });
            PDFDocument document = new PDFDocument(pdf);

            Assert.Equal(FieldTypesEx.TextBox, document.GetFieldType("Text"));
            Assert.Equal(FieldTypesEx.ComboBox, document.GetFieldType("Combo"));
            Assert.Equal(FieldTypesEx.ListBox, document.GetFieldType("List"));
            Assert.Equal(FieldTypesEx.CheckBox, document.GetFieldType("Check"));
            Assert.Equal(FieldTypesEx.Signature, document.GetFieldType("Signature1"));
            // A name with no field gives None.
            Assert.Equal(FieldTypesEx.None, document.GetFieldType("Missing"));
        }

        [Fact]
        public void PermissionsFollowTheEncryptedDocumentsBits()
        {
            // An unencrypted document allows both changes and filling.
            PDFDocument plain = new PDFDocument(TestPdfs.Blank());
            Assert.True(plain.DocumentChangesAllowed);
            Assert.True(plain.FormFieldFillingAllowed);

            // Encrypted with only the fill-in bit: filling is allowed, content changes are not.
            PDFDocument fillOnly = new PDFDocument(TestPdfs.Encrypted(PdfWriter.AllowFillIn));
            Assert.False(fillOnly.DocumentChangesAllowed);
            Assert.True(fillOnly.FormFieldFillingAllowed);

            // Encrypted with only printing: neither is allowed.
            PDFDocument printOnly = new PDFDocument(TestPdfs.Encrypted(PdfWriter.AllowPrinting));
            Assert.False(printOnly.DocumentChangesAllowed);
            Assert.False(printOnly.FormFieldFillingAllowed);
        }

        [Fact]
        public void BytesThatAreNoPdfThrowFromGetReaderAndGiveNoSignatureList()
        {
            PDFDocument document = new PDFDocument(new byte[] { 1, 2, 3 });
            // GetReader throws on these bytes, while GetFieldList catches the failure and returns
            // null.
            Assert.ThrowsAny<Exception>(() => document.GetReader());
            Assert.Null(document.GetFieldList(FieldTypes.SignedSignature));
        }
    }
}
