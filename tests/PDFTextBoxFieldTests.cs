/*
 * Exercises the PDF text box field end to end: each test builds a small PDF with TestPdfs, drives
 * a PDFTextBoxField through Add, Delete, Fill or GetValue, and reads the written bytes back with a
 * PdfReader to check the field dictionary, its widgets and their appearance streams. Fields are
 * looked up by name, so a fresh field object with the same name is enough to delete, fill or read
 * a field that an earlier object added. Failures are checked through the boolean result plus the
 * exact ErrorMessage text, and a failed Add is expected to leave no field behind.
 */
using System.Text;
using Evrinex.MultiPlatformSDK.Embed.FormFields;
using Evrinex.MultiPlatformSDK.Embed.PDFDocuments;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace Evrinex.MultiPlatformSDK.Embed.Tests
{
    public class PDFTextBoxFieldTests
    {
        /// <summary>
        /// Builds an unadded 200 x 30 box at x 72 and the given y, which counts down from the page
        /// top; callers change Metadata, Style or the text options before calling Add.
        /// </summary>
        private static PDFTextBoxField NewTextBox(PDFDocument document, string name = "Name", float y = 100)
        {
            PDFTextBoxField field = new PDFTextBoxField(document);
            field.Metadata.FieldName = name;
            field.Metadata.StartingX = 72;
            field.Metadata.StartingY = y;
            field.Metadata.Width = 200;
            field.Metadata.Height = 30;
            return field;
        }

        /// <summary>
        /// Sets every option at once so one merged dictionary shows how each maps to a PDF key.
        /// </summary>
        [Fact]
        public void AddWritesANewTextBoxWithItsSettings()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            PDFTextBoxField field = NewTextBox(document);
            field.Metadata.Tooltip = "Your name";
            field.Metadata.ReadOnly = true;
            field.Metadata.Required = true;
            field.Metadata.Locked = true;
            field.Metadata.Visibility = VisibilityOptions.Hidden;
            field.Metadata.Orientation = OrientationOptions.Degrees90;
            field.Style.FontFace = FontFaces.Courier;
            field.Style.FontSize = 10;
            field.Style.BorderStyle = BorderStyles.Dashed;
            field.Style.BorderWidth = 2;
            field.DefaultValue = "Ada";
            field.TextAlign = TextAlignOptions.Center;
            field.IsMultiline = true;
            field.ScrollText = true;
            field.CharacterLimit = 20;

            // Passing ErrorMessage as the assertion text shows the refusal reason if Add fails.
            Assert.True(field.Add(), field.ErrorMessage);

            // Merged joins the field's own keys with its first widget's keys, so field keys like
            // /V and widget keys like /Rect are read from one dictionary.
            PdfDictionary merged = TestPdfs.Merged(document.GetBytes(), "Name");
            Assert.Equal("Ada", merged.GetAsString(PdfName.V).ToUnicodeString());
            Assert.Equal("Ada", merged.GetAsString(PdfName.Dv).ToUnicodeString());
            Assert.Equal("Your name", merged.GetAsString(PdfName.Tu).ToUnicodeString());
            // ReadOnly is flag bit value 1 and Required is 2; with ScrollText on, no do-not-scroll
            // bit is expected, so only these plus multiline are set.
            Assert.Equal(1 + 2 + PdfFormField.FF_MULTILINE, merged.GetAsNumber(PdfName.Ff).IntValue);
            Assert.Equal(20, merged.GetAsNumber(PdfName.Maxlen).IntValue);
            // Quadding 1 is centred text, matching TextAlign Center.
            Assert.Equal(1, merged.GetAsNumber(PdfName.Q).IntValue);
            // Locked plus print is expected even when hidden, so Hidden adds its bit without
            // removing print.
            Assert.Equal((PdfAnnotation.FLAGS_LOCKED + PdfAnnotation.FLAGS_PRINT) | PdfAnnotation.FLAGS_HIDDEN,
                merged.GetAsNumber(PdfName.F).IntValue);
            Assert.Equal(90, merged.GetAsDict(PdfName.Mk).GetAsNumber(PdfName.R).IntValue);
            // The dashed border style is written as the name /D in the border style dictionary.
            Assert.Equal("/D", merged.GetAsDict(PdfName.Bs).Get(PdfName.S).ToString());
            Assert.StartsWith("/Cour 10 Tf", merged.GetAsString(PdfName.Da).ToString());
            Rectangle rect = PdfReader.GetNormalizedRectangle(merged.GetAsArray(PdfName.Rect));
            // Y is measured from the top of the 792 high page: top is 792 - 100 = 692 and bottom
            // is 692 - 30 = 662, while x runs 72 to 72 + 200 = 272.
            Assert.Equal(new[] { 72f, 662f, 272f, 692f }, new[] { rect.Left, rect.Bottom, rect.Right, rect.Top });
        }

        /// <summary>
        /// A second Add under an existing text field name does not fail but attaches another widget
        /// to the same field.
        /// </summary>
        [Fact]
        public void AddWithAnExistingNameAddsASecondWidgetShowingTheOneValue()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            PDFTextBoxField first = NewTextBox(document);
            first.DefaultValue = "Shared";
            Assert.True(first.Add(), first.ErrorMessage);

            PDFTextBoxField second = NewTextBox(document, y: 300);
            second.DefaultValue = "Shared";
            Assert.True(second.Add(), second.ErrorMessage);

            AcroFields.Item item = new PdfReader(document.GetBytes()).AcroFields.GetFieldItem("Name");
            Assert.Equal(2, item.Size);
            // Both widgets must draw the shared value in their appearance, not just store it in
            // /V.
            Assert.Contains("(Shared)Tj", TestPdfs.AppearanceText(item.GetWidget(0)));
            Assert.Contains("(Shared)Tj", TestPdfs.AppearanceText(item.GetWidget(1)));
        }

        /// <summary>
        /// Delete works by name, so this second object never had Add called on it.
        /// </summary>
        [Fact]
        public void DeleteRemovesTheTextBox()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            Assert.True(NewTextBox(document).Add());

            PDFTextBoxField field = NewTextBox(document);
            Assert.True(field.Delete(), field.ErrorMessage);

            // None means no field of any type remains under the name.
            Assert.Equal(FieldTypesEx.None, document.GetFieldType("Name"));
        }

        [Fact]
        public void FillWritesTheValue()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            Assert.True(NewTextBox(document).Add());

            PDFTextBoxField field = NewTextBox(document);
            Assert.True(field.Fill("Grace"), field.ErrorMessage);

            // Fill writes /V, which AcroFields.GetField returns.
            Assert.Equal("Grace", new PdfReader(document.GetBytes()).AcroFields.GetField("Name"));
        }

        [Fact]
        public void GetValueReadsTheStoredValue()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            PDFTextBoxField added = NewTextBox(document);
            added.DefaultValue = "Stored";
            Assert.True(added.Add());

            // The default value given at Add is what a later GetValue returns as the stored value.
            Assert.Equal("Stored", NewTextBox(document).GetValue());
        }
        /// <summary>
        /// One document serves all four cases because each Add is refused before anything is
        /// written.
        /// </summary>
        [Fact]
        public void AddRefusesBadNamesPagesSizesAndPlaces()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            // A name of only a space counts as empty.
            PDFTextBoxField field = NewTextBox(document, name: " ");
            Assert.False(field.Add());
            Assert.Equal("Failed to add field, the field name specified is null or empty.", field.ErrorMessage);

            field = NewTextBox(document);
            // The blank document has one page, so page 2 is out of range.
            field.Metadata.PageNumber = 2;
            Assert.False(field.Add());
            Assert.Equal("Invalid page number specified.", field.ErrorMessage);

            field = NewTextBox(document);
            field.Metadata.Width = 0;
            Assert.False(field.Add());
            Assert.Equal("Failed to add field,invalid field location OR size parameter(s) specified.", field.ErrorMessage);

            // With y 780 the box would reach 780 + 30 = 810, past the 792 page height.
            field = NewTextBox(document, y: 780);
            Assert.False(field.Add());
            Assert.Equal("Failed to add field,location OR size parameter(s) specified are larger than the PDF page coordinates.", field.ErrorMessage);
            // None here confirms that none of the refused calls left a partial field.
            Assert.Equal(FieldTypesEx.None, document.GetFieldType("Name"));
        }

        /// <summary>
        /// A name already held by a field of another type is refused instead of getting a text box
        /// widget.
        /// </summary>
        [Fact]
        public void AddRefusesANameUsedByAComboBox()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            PDFComboBoxField combo = new PDFComboBoxField(document);
            combo.Metadata.FieldName = "Name";
            combo.Metadata.Width = 100;
            combo.Metadata.Height = 20;
            combo.AddItem("A", "a");
            Assert.True(combo.Add(), combo.ErrorMessage);

            PDFTextBoxField field = NewTextBox(document);
            Assert.False(field.Add());
            Assert.Equal("Failed to add the field, the field name specified is already in use with a different field type.", field.ErrorMessage);
        }

        /// <summary>
        /// Covers signed documents first, then documents whose encryption permissions lack what an
        /// operation needs.
        /// </summary>
        [Fact]
        public void SignedDocumentsAndPermissionsRefuseChanges()
        {
            PDFTextBoxField field = NewTextBox(new PDFDocument(TestPdfs.Signed()));
            Assert.False(field.Add());
            Assert.Equal("Failed to add the field, adding field is not permitted on a signed document.", field.ErrorMessage);
            Assert.False(field.Delete());
            Assert.Equal("Failed to delete the field,deleting field is not permitted on a signed document.", field.ErrorMessage);

            // AllowFillIn alone is not enough to add a field.
            field = NewTextBox(new PDFDocument(TestPdfs.Encrypted(PdfWriter.AllowFillIn)));
            Assert.False(field.Add());
            Assert.Equal("Failed to perform requested operation, the document does not have required permissions.", field.ErrorMessage);

            // The field is added to an unencrypted copy first so that Fill meets an existing field
            // and fails only on permissions.
            PDFDocument withField = new PDFDocument(TestPdfs.Blank());
            Assert.True(NewTextBox(withField).Add());
            // Printing alone does not permit filling.
            field = NewTextBox(new PDFDocument(TestPdfs.Encrypted(PdfWriter.AllowPrinting, withField.GetBytes())));
            Assert.False(field.Fill("x"));
            Assert.Equal("Failed to perform requested operation, the document does not have required permissions.", field.ErrorMessage);
        }

        /// <summary>
        /// Fill checks the stored field's read-only flag and character limit, not the options of
        /// the object calling Fill.
        /// </summary>
        [Fact]
        public void FillRefusesReadOnlyFieldsAndValuesOverTheLimit()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            PDFTextBoxField readOnly = NewTextBox(document, name: "Locked");
            readOnly.Metadata.ReadOnly = true;
            Assert.True(readOnly.Add());
            PDFTextBoxField limited = NewTextBox(document, name: "Short", y: 300);
            limited.CharacterLimit = 3;
            Assert.True(limited.Add());

            PDFTextBoxField field = NewTextBox(document, name: "Locked");
            Assert.False(field.Fill("x"));
            Assert.Equal("Failed to fill the field, the specified field is read only.", field.ErrorMessage);

            field = NewTextBox(document, name: "Short");
            Assert.False(field.Fill("four"));
            Assert.Equal("Specified value has exceeded the allowed character limit value", field.ErrorMessage);
            // The limit is inclusive: three characters pass a limit of 3.
            Assert.True(field.Fill("abc"), field.ErrorMessage);
        }

        /// <summary>
        /// Add validates the limit range 1 to 1000000000, the comb count range 1 to 999, and the
        /// default value length against the limit.
        /// </summary>
        [Fact]
        public void AddChecksTheCharacterLimitAndCombCount()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            PDFTextBoxField field = NewTextBox(document);
            field.CharacterLimit = 0;
            Assert.False(field.Add());
            Assert.Equal("Failed to add field, the value entered must be between 1 to 1000000000.", field.ErrorMessage);

            field = NewTextBox(document);
            field.CombCharacters = 1000;
            Assert.False(field.Add());
            Assert.Equal("Failed to add field, the value entered must be between 1 and 999.", field.ErrorMessage);

            field = NewTextBox(document);
            field.CharacterLimit = 3;
            field.DefaultValue = "four";
            Assert.False(field.Add());
            Assert.Equal("Specified value has exceeded the allowed character limit value", field.ErrorMessage);
        }

        /// <summary>
        /// Bytes that do not parse as a PDF make Add report the same message as a blank name,
        /// GetValue return null and Fill fail.
        /// </summary>
        [Fact]
        public void BytesThatAreNoPdfAreRefused()
        {
            PDFTextBoxField field = NewTextBox(new PDFDocument(Encoding.ASCII.GetBytes("no pdf")));
            Assert.False(field.Add());
            Assert.Equal("Failed to add field, the field name specified is null or empty.", field.ErrorMessage);
            Assert.Null(field.GetValue());
            Assert.False(field.Fill("x"));
        }

        /// <summary>
        /// The page's /Rotate of 90 means the caller's viewed coordinates must be mapped into the
        /// unrotated page space before they are stored.
        /// </summary>
        [Fact]
        public void YIsFlippedAgainstTheRotatedPageHeight()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank(rotation: 90));
            PDFTextBoxField field = NewTextBox(document);
            // Height 50 against width 200 keeps the expected edges 100 to 150 and 72 to 272 easy
            // to tell apart.
            field.Metadata.Height = 50;
            Assert.True(field.Add(), field.ErrorMessage);

            Rectangle rect = PdfReader.GetNormalizedRectangle(
                TestPdfs.Merged(document.GetBytes(), "Name").GetAsArray(PdfName.Rect));
            // The viewed page is 792 x 612; the stamper stores the rectangle in the unrotated
            // page, where x runs down from the viewed top and y right from the viewed left.
            Assert.Equal(new[] { 100f, 72f, 150f, 272f }, new[] { rect.Left, rect.Bottom, rect.Right, rect.Top });
        }

        /// <summary>
        /// Comb is written only for a single-line, non-scrolling field with no character limit; the
        /// other three each break one of these conditions.
        /// </summary>
        [Fact]
        public void CombOnlyOnASingleLineNonScrollingFieldWithNoCharacterLimit()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            // Y 0 puts the box flush with the page top, from 792 down to 762.
            PDFTextBoxField comb = NewTextBox(document, name: "Comb", y: 0);
            comb.CombCharacters = 5;
            PDFTextBoxField multiline = NewTextBox(document, name: "Multiline", y: 100);
            multiline.CombCharacters = 5;
            multiline.IsMultiline = true;
            PDFTextBoxField scrolling = NewTextBox(document, name: "Scrolling", y: 200);
            scrolling.CombCharacters = 5;
            scrolling.ScrollText = true;
            PDFTextBoxField limited = NewTextBox(document, name: "Limited", y: 300);
            limited.CombCharacters = 5;
            limited.CharacterLimit = 8;
            foreach (PDFTextBoxField field in new[] { comb, multiline, scrolling, limited })
                Assert.True(field.Add(), field.ErrorMessage);

            byte[] pdf = document.GetBytes();
            // Reads /Ff from each field's first widget merged with its field.
            int Flags(string name) => TestPdfs.Merged(pdf, name).GetAsNumber(PdfName.Ff).IntValue;
            Assert.NotEqual(0, Flags("Comb") & PdfFormField.FF_COMB);
            // For a comb field, /MaxLen carries the comb count of 5.
            Assert.Equal(5, TestPdfs.Merged(pdf, "Comb").GetAsNumber(PdfName.Maxlen).IntValue);
            Assert.Equal(0, Flags("Multiline") & PdfFormField.FF_COMB);
            Assert.Equal(0, Flags("Scrolling") & PdfFormField.FF_COMB);
            Assert.Equal(0, Flags("Limited") & PdfFormField.FF_COMB);
            // When comb is dropped because of a limit, /MaxLen keeps the character limit of 8
            // instead of the comb count.
            Assert.Equal(8, TestPdfs.Merged(pdf, "Limited").GetAsNumber(PdfName.Maxlen).IntValue);
        }

        [Fact]
        public void AddWithNoDefaultValueGivesAnEmptyField()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            PDFTextBoxField field = NewTextBox(document);
            Assert.True(field.Add(), field.ErrorMessage);

            // With no default value the field still has a value, and it is empty, not null.
            Assert.Equal("", new PdfReader(document.GetBytes()).AcroFields.GetField("Name"));
        }

        /// <summary>
        /// The mask compares only the read-only, required and multiline bits, so other flags set on
        /// the field do not affect the check.
        /// </summary>
        [Fact]
        public void SecondWidgetOfASingleLineReadOnlyRequiredFieldGetsNoMultilineFlag()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            for (int y = 100; y <= 300; y += 200)
            {
                PDFTextBoxField field = NewTextBox(document, y: y);
                field.Metadata.ReadOnly = true;
                field.Metadata.Required = true;
                Assert.True(field.Add(), field.ErrorMessage);
            }

            int flags = TestPdfs.Merged(document.GetBytes(), "Name").GetAsNumber(PdfName.Ff).IntValue;
            Assert.Equal(1 + 2, flags & (1 + 2 + PdfFormField.FF_MULTILINE));
        }

        /// <summary>
        /// The loop adds widgets at y 100, 300 and 500; the third asks for no comb, and after every
        /// Add the read-only, do-not-scroll and comb bits must still be set on the field.
        /// </summary>
        [Fact]
        public void AWidgetAddedToACombFieldKeepsItsOtherFlags()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            for (int y = 100; y <= 500; y += 200)
            {
                PDFTextBoxField field = NewTextBox(document, y: y);
                field.Metadata.ReadOnly = true;
                if (y < 500) field.CombCharacters = 5;
                Assert.True(field.Add(), field.ErrorMessage);

                int flags = TestPdfs.Merged(document.GetBytes(), "Name").GetAsNumber(PdfName.Ff).IntValue;
                int kept = 1 + PdfFormField.FF_DONOTSCROLL + PdfFormField.FF_COMB;
                Assert.Equal(kept, flags & kept);
            }
        }

        /// <summary>
        /// Adding to a field must cope with missing /MK on the widget and missing /DV and /Ff on
        /// its parent, and must not reset the typed value.
        /// </summary>
        [Fact]
        public void AWidgetIsAddedToAFieldWithNoDefaultFlagsOrRotationAndKeepsItsValue()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            PDFTextBoxField first = NewTextBox(document);
            first.DefaultValue = "Typed";
            Assert.True(first.Add(), first.ErrorMessage);
            // The stamper edit removes these keys after the first Add, producing a field the
            // library did not write that way itself.
            document.UpdateBytes(TestPdfs.Stamp(document.GetBytes(), stamper =>
            {
                PdfDictionary widget = stamper.AcroFields.GetFieldItem("Name").GetWidget(0);
                widget.Remove(PdfName.Mk);
                widget.GetAsDict(PdfName.Parent).Remove(PdfName.Dv);
                widget.GetAsDict(PdfName.Parent).Remove(PdfName.Ff);
            }));

            PDFTextBoxField second = NewTextBox(document, y: 300);
            Assert.True(second.Add(), second.ErrorMessage);

            AcroFields.Item item = new PdfReader(document.GetBytes()).AcroFields.GetFieldItem("Name");
            Assert.Equal(2, item.Size);
            // /V must still hold the first value even though the second object set no default.
            Assert.Equal("Typed", item.GetMerged(0).GetAsString(PdfName.V).ToUnicodeString());
            Assert.Contains("(Typed)Tj", TestPdfs.AppearanceText(item.GetWidget(0)));
            Assert.Contains("(Typed)Tj", TestPdfs.AppearanceText(item.GetWidget(1)));
        }

        /// <summary>
        /// The first widget has a fractional x and grey colours; the second is added while de-DE,
        /// which writes decimals with a comma, is the current culture, and both widgets must still
        /// be drawn inside their rects.
        /// </summary>
        [Fact]
        public void AWidgetIsAddedUnderACommaCultureToAFieldWithFractionalRectAndColours()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            PDFTextBoxField first = NewTextBox(document);
            first.Metadata.StartingX = 72.5f;
            first.Style.FontColor = System.Drawing.Color.Gray;
            first.Style.FillColor = System.Drawing.Color.Gray;
            Assert.True(first.Add(), first.ErrorMessage);

            TestPdfs.UnderCulture("de-DE", () =>
            {
                PDFTextBoxField second = NewTextBox(document, y: 300);
                Assert.True(second.Add(), second.ErrorMessage);
            });
            TestPdfs.AssertDrawnInRect(document.GetBytes(), "Name");
        }

        /// <summary>
        /// Orientation and page rotation add up: 270 + 180 = 450, stored as 450 - 360 = 90.
        /// </summary>
        [Fact]
        public void OrientationPlusPageRotationWrapsBy360()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank(rotation: 180));
            PDFTextBoxField field = NewTextBox(document);
            field.Metadata.Orientation = OrientationOptions.Degrees270;
            Assert.True(field.Add(), field.ErrorMessage);

            PdfDictionary mk = TestPdfs.Merged(document.GetBytes(), "Name").GetAsDict(PdfName.Mk);
            Assert.Equal(90, mk.GetAsNumber(PdfName.R).IntValue);
        }

        /// <summary>
        /// Covers page rotation for a first and an added widget, then widget orientation on an
        /// unrotated page, checking the appearance matrix and box after each Add.
        /// </summary>
        [Fact]
        public void EveryWidgetIsDrawnInItsRectTurnedByItsRotation()
        {
            PDFDocument turnedPage = new PDFDocument(TestPdfs.Blank(rotation: 90));
            Assert.True(NewTextBox(turnedPage).Add());
            TestPdfs.AssertDrawnInRect(turnedPage.GetBytes(), "Name");
            Assert.True(NewTextBox(turnedPage, y: 400).Add());
            TestPdfs.AssertDrawnInRect(turnedPage.GetBytes(), "Name");

            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            PDFTextBoxField turned = NewTextBox(document);
            turned.Metadata.Orientation = OrientationOptions.Degrees90;
            Assert.True(turned.Add(), turned.ErrorMessage);
            TestPdfs.AssertDrawnInRect(document.GetBytes(), "Name");
        }
    }
}
