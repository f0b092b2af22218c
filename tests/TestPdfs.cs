using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace Evrinex.MultiPlatformSDK.Embed.Tests
{
    /// <summary>
    /// Builds the PDFs the tests run on, and reads fields back from written bytes.
    /// </summary>
    internal static class TestPdfs
    {
        /// <summary>Letter-sized (612 x 792) blank pages, each with the given /Rotate.</summary>
        public static byte[] Blank(int pages = 1, int rotation = 0)
        {
            Rectangle size = new Rectangle(612, 792);
            for (int turn = 0; turn < rotation; turn += 90)
                size = size.Rotate();
            using (MemoryStream stream = new MemoryStream())
            {
                Document document = new Document(size);
                PdfWriter writer = PdfWriter.GetInstance(document, stream);
                document.Open();
                for (int i = 0; i < pages; i++)
                {
                    document.NewPage();
                    writer.PageEmpty = false;
                }
                document.Close();
                return stream.ToArray();
            }
        }

        /// <summary>The PDF (a blank page by default) encrypted with an owner password and only these permissions.</summary>
        public static byte[] Encrypted(int permissions, byte[] pdf = null)
        {
            return Stamp(pdf ?? Blank(), stamper =>
                stamper.SetEncryption(null, System.Text.Encoding.ASCII.GetBytes("owner"), permissions,
                    PdfWriter.STRENGTH128BITS));
        }

        /// <summary>A blank page with a signature field whose value is a signature dictionary.</summary>
        public static byte[] Signed()
        {
            return Stamp(Blank(), stamper =>
            {
                PdfFormField field = PdfFormField.CreateSignature(stamper.Writer);
                field.FieldName = "Signature1";
                field.SetWidget(new Rectangle(10, 10, 100, 40), PdfAnnotation.HighlightInvert);
                PdfDictionary signature = new PdfDictionary(PdfName.Sig);
                signature.Put(PdfName.Contents, new PdfString(new byte[] { 1, 2, 3 }).SetHexWriting(true));
                signature.Put(PdfName.Byterange, new PdfArray(new int[] { 0, 10, 20, 30 }));
                field.Put(PdfName.V, signature);
                stamper.AddAnnotation(field, 1);
            });
        }

        /// <summary>Runs an edit through a stamper over the bytes and returns the new bytes.</summary>
        public static byte[] Stamp(byte[] pdf, System.Action<PdfStamper> edit)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                PdfStamper stamper = new PdfStamper(new PdfReader(pdf), stream);
                edit(stamper);
                stamper.Close();
                return stream.ToArray();
            }
        }

        /// <summary>The merged dictionary of the named field's widget at the given index.</summary>
        public static PdfDictionary Merged(byte[] pdf, string name, int widget = 0)
        {
            return new PdfReader(pdf).AcroFields.GetFieldItem(name).GetMerged(widget);
        }

        /// <summary>The widget's normal appearance stream.</summary>
        public static PdfDictionary NormalAppearance(PdfDictionary widget)
        {
            return (PdfDictionary)PdfReader.GetPdfObject(widget.GetAsDict(PdfName.Ap).Get(PdfName.N));
        }

        /// <summary>
        /// Asserts that each widget of the named field is drawn in its /Rect: the /Matrix of its
        /// normal appearance turns by /MK /R, and the /BBox, so turned, has the /Rect's size.
        /// </summary>
        public static void AssertDrawnInRect(byte[] pdf, string name)
        {
            AcroFields.Item item = new PdfReader(pdf).AcroFields.GetFieldItem(name);
            for (int i = 0; i < item.Size; i++)
            {
                PdfDictionary widget = item.GetWidget(i);
                PdfDictionary appearance = NormalAppearance(widget);
                PdfArray matrix = appearance.GetAsArray(PdfName.Matrix);
                int turn = matrix == null ? 0 : (int)System.Math.Round(System.Math.Atan2(
                    matrix.GetAsNumber(1).FloatValue, matrix.GetAsNumber(0).FloatValue) * 180 / System.Math.PI);
                Assert.Equal(widget.GetAsDict(PdfName.Mk).GetAsNumber(PdfName.R).IntValue % 360, (turn + 360) % 360);
                Rectangle box = PdfReader.GetNormalizedRectangle(appearance.GetAsArray(PdfName.Bbox));
                Rectangle rect = PdfReader.GetNormalizedRectangle(widget.GetAsArray(PdfName.Rect));
                if (turn % 180 != 0)
                    box = box.Rotate();
                Assert.Equal(new[] { rect.Width, rect.Height }, new[] { box.Width, box.Height });
            }
        }

        /// <summary>Runs the action with the named culture as the current culture.</summary>
        public static void UnderCulture(string name, System.Action action)
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(name);
            try
            {
                action();
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>The content of the widget's normal appearance stream.</summary>
        public static string AppearanceText(PdfDictionary widget)
        {
            return System.Text.Encoding.ASCII.GetString(PdfReader.GetStreamBytes((PrStream)NormalAppearance(widget)));
        }
    }
}
