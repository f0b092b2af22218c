/*
 * Exercises PDFComboBoxField against PDFDocument bytes built by TestPdfs, reading results back
 * through a fresh PdfReader or the field's merged dictionary. Most tests create the field with
 * WithComboBox, then act on it through a second object from NewComboBox that carries only a name
 * and a place, so SelectItem, GetItems, GetSelectedItem and Delete have to find the field by name
 * in the document. Failure tests check both the false result and the exact ErrorMessage text, and
 * some reuse one object across attempts, changing one setting at a time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Evrinex.MultiPlatformSDK.Embed.FormFields;
using Evrinex.MultiPlatformSDK.Embed.PDFDocuments;
using iTextSharp.text.pdf;
using Xunit;

namespace Evrinex.MultiPlatformSDK.Embed.Tests
{
    public class PDFComboBoxFieldTests
    {
        /// <summary>
        /// Builds an unadded field 150 by 24 at x 72; y lets a second widget of the same name sit
        /// lower on the page, as at y 300.
        /// </summary>
        private static PDFComboBoxField NewComboBox(PDFDocument document, string name = "Colour", float y = 100)
        {
            PDFComboBoxField field = new PDFComboBoxField(document);
            field.Metadata.FieldName = name;
            field.Metadata.StartingX = 72;
            field.Metadata.StartingY = y;
            field.Metadata.Width = 150;
            field.Metadata.Height = 24;
            return field;
        }

        /// <summary>A document with a combo box "Colour" holding Red (r) and Green (g).</summary>
        private static PDFDocument WithComboBox(bool editable = false, bool readOnly = false)
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            PDFComboBoxField field = NewComboBox(document);
            field.Editable = editable;
            field.Metadata.ReadOnly = readOnly;
            field.AddItem("Red", "r");
            field.AddItem("Green", "g");
            // The message argument makes a failed Add report the field's own ErrorMessage in the
            // test output.
            Assert.True(field.Add(), field.ErrorMessage);
            return document;
        }

        /// <summary>
        /// Renders the /Opt array as space-separated entries: a pair prints as "[export text]" from
        /// its elements 0 and 1, and a plain string prints as itself.
        /// </summary>
        private static string Options(PdfDictionary merged)
        {
            // GetAsString(0) is the export value, so AddItem("Red", "r") shows as "[r Red]".
            return string.Join(" ", merged.GetAsArray(PdfName.Opt).ArrayList.Select(option =>
                option is PdfArray pair ? "[" + pair.GetAsString(0) + " " + pair.GetAsString(1) + "]" : option.ToString()));
        }

        [Fact]
        public void AddWritesANewComboBoxWithItsItemsAndSettings()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            PDFComboBoxField field = NewComboBox(document);
            field.Metadata.Tooltip = "Pick one";
            field.Metadata.Required = true;
            field.Style.FontFace = FontFaces.TimesRoman;
            field.Style.BorderStyle = BorderStyles.Inset;
            Assert.True(field.AddItem("Red", "r"));
            Assert.True(field.AddItem("Blue", "b"));
            Assert.True(field.AddItem("Green", ""));
            // Blue is removed before Add, so it must not reach /Opt.
            Assert.True(field.RemoveItem("Blue"));
            field.DefaultSelection = "r";
            field.Editable = true;
            field.SortItems = true;

            Assert.True(field.Add(), field.ErrorMessage);

            PdfDictionary merged = TestPdfs.Merged(document.GetBytes(), "Colour");
            // Red has an export value and becomes a pair, while Green's empty export value leaves
            // a plain text entry, in the order they were added.
            Assert.Equal("[r Red] Green", Options(merged));
            // DefaultSelection "r" is written both as the current value /V and as the default /DV.
            Assert.Equal("r", merged.GetAsString(PdfName.V).ToUnicodeString());
            Assert.Equal("r", merged.GetAsString(PdfName.Dv).ToUnicodeString());
            Assert.Equal("Pick one", merged.GetAsString(PdfName.Tu).ToUnicodeString());
            // Each setting adds its flag bit: combo, edit from Editable, required from Required,
            // and 1 << 19, which is bit 20, the PDF choice field Sort flag, from SortItems.
            Assert.Equal(PdfFormField.FF_COMBO + PdfFormField.FF_EDIT + PdfFormField.FF_REQUIRED + (1 << 19),
                merged.GetAsNumber(PdfName.Ff).IntValue);
            // BorderStyles.Inset is written as border style /I.
            Assert.Equal("/I", merged.GetAsDict(PdfName.Bs).Get(PdfName.S).ToString());
            // The default appearance uses the font resource for TimesRoman at the style's default
            // size of 12.
            Assert.StartsWith("/TiRo 12 Tf", merged.GetAsString(PdfName.Da).ToString());
            // The drawn appearance shows the text of the selected item, Red, not its export value
            // r.
            Assert.Contains("(Red)Tj", TestPdfs.AppearanceText(merged));
        }

        [Fact]
        public void AddWithAnExistingNameRebuildsTheOptionsAndFlagsAndRedrawsEveryWidget()
        {
            PDFDocument document = WithComboBox();
            PDFComboBoxField second = NewComboBox(document, y: 300);
            second.AddItem("Green", "g");
            second.AddItem("Blue", "b");
            second.DefaultSelection = "b";
            second.Metadata.ReadOnly = true;
            // This Add uses the name that WithComboBox already gave a field.
            Assert.True(second.Add(), second.ErrorMessage);

            AcroFields.Item item = new PdfReader(document.GetBytes()).AcroFields.GetFieldItem("Colour");
            // Two widgets under one field: the second Add attaches a widget instead of creating a
            // second field.
            Assert.Equal(2, item.Size);
            // The first field's [r Red] is gone, so the options come only from the second field's
            // items.
            Assert.Equal("[g Green] [b Blue]", Options(item.GetMerged(0)));
            // Flags are rebuilt too: 1 is the ReadOnly bit plus the combo bit, with no edit or
            // required bits left over.
            Assert.Equal(1 + PdfFormField.FF_COMBO, item.GetMerged(0).GetAsNumber(PdfName.Ff).IntValue);
            // Both the old widget and the new one are drawn with Blue, the new default selection.
            Assert.Contains("(Blue)Tj", TestPdfs.AppearanceText(item.GetWidget(0)));
            Assert.Contains("(Blue)Tj", TestPdfs.AppearanceText(item.GetWidget(1)));
        }

        [Fact]
        public void DeleteRemovesTheComboBox()
        {
            PDFDocument document = WithComboBox();
            PDFComboBoxField field = NewComboBox(document);
            // This object never called Add; Delete works from the name alone.
            Assert.True(field.Delete(), field.ErrorMessage);

            Assert.Equal(FieldTypesEx.None, document.GetFieldType("Colour"));
        }

        [Fact]
        public void SelectItemStoresTheExportValueOrTheText()
        {
            PDFDocument document = WithComboBox();
            PDFComboBoxField field = NewComboBox(document);

            // With an export value given, that value is what is stored.
            Assert.True(field.SelectItem("Green", "g"), field.ErrorMessage);
            Assert.Equal("g", new PdfReader(document.GetBytes()).AcroFields.GetField("Colour"));
            // With a null export value, the item's text is stored instead.
            Assert.True(field.SelectItem("Red", null), field.ErrorMessage);
            Assert.Equal("Red", new PdfReader(document.GetBytes()).AcroFields.GetField("Colour"));
        }

        [Fact]
        public void GetItemsReadsTextAndExportValuesAgainOnARepeatedCall()
        {
            PDFComboBoxField field = NewComboBox(WithComboBox());
            Dictionary<string, string> expected = new Dictionary<string, string> { { "Red", "r" }, { "Green", "g" } };

            // The dictionary maps each item's text to its export value; asking twice must give the
            // same result.
            Assert.Equal(expected, field.GetItems());
            Assert.Equal(expected, field.GetItems());
        }

        [Fact]
        public void GetSelectedItemReadsTheStoredValue()
        {
            PDFDocument document = WithComboBox();
            // Select and read use two separate objects, so the value comes from the document.
            Assert.True(NewComboBox(document).SelectItem("Green", "g"));

            Assert.Equal("g", NewComboBox(document).GetSelectedItem());
        }

        [Fact]
        public void AddRefusesBadNamesItemsPagesSizesAndPlaces()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            PDFComboBoxField field = NewComboBox(document, name: "");
            field.AddItem("Red", "r");
            // The empty name is checked first, even though an item is present.
            Assert.False(field.Add());
            Assert.Equal("Failed to add field, the field name specified is null or empty.", field.ErrorMessage);

            field = NewComboBox(document);
            Assert.False(field.Add());
            // The same object fails next for having no items, before its page or size is checked.
            Assert.Equal("Failed to add field,the field should have at least one item.", field.ErrorMessage);

            field.AddItem("Red", "r");
            field.Metadata.PageNumber = 2;
            // The blank document has one page, so page 2 is refused.
            Assert.False(field.Add());
            Assert.Equal("Invalid page number specified.", field.ErrorMessage);

            field.Metadata.PageNumber = 1;
            // A negative height is caught apart from the page-size check, with its own message.
            field.Metadata.Height = -1;
            Assert.False(field.Add());
            Assert.Equal("Failed to add field, invalid field location OR size parameter(s) specified.", field.ErrorMessage);

            field.Metadata.Height = 24;
            // With x 500 and width 150 the right edge lands at 650, past the blank page's right
            // side.
            field.Metadata.StartingX = 500;
            Assert.False(field.Add());
            Assert.Equal("Failed to add field, location OR size parameter(s) specified are larger than the PDF page coordinates.", field.ErrorMessage);
            // None of the refused attempts left a field named Colour behind.
            Assert.Equal(FieldTypesEx.None, document.GetFieldType("Colour"));
        }

        [Fact]
        public void AddRefusesANameUsedByATextBox()
        {
            // The text box is placed at the default origin; only its name matters here.
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            PDFTextBoxField text = new PDFTextBoxField(document);
            text.Metadata.FieldName = "Colour";
            text.Metadata.Width = 100;
            text.Metadata.Height = 20;
            Assert.True(text.Add(), text.ErrorMessage);

            PDFComboBoxField field = NewComboBox(document);
            field.AddItem("Red", "r");
            Assert.False(field.Add());
            // A name held by a field of another type is refused instead of getting a widget added.
            Assert.Equal("Failed to add field, the field name specified is already in use with a different field type.", field.ErrorMessage);
        }

        [Fact]
        public void SignedDocumentsAndPermissionsRefuseChanges()
        {
            // A signed document refuses both adding and deleting.
            PDFComboBoxField field = NewComboBox(new PDFDocument(TestPdfs.Signed()));
            field.AddItem("Red", "r");
            Assert.False(field.Add());
            Assert.Equal("Failed to add field, adding field is not permitted on a signed document.", field.ErrorMessage);
            Assert.False(field.Delete());
            Assert.Equal("Failed to delete field, deletion of field is not permitted on a signed document.", field.ErrorMessage);

            // Fill-in permission alone is not enough for Add, which needs permission to change
            // contents.
            field = NewComboBox(new PDFDocument(TestPdfs.Encrypted(PdfWriter.AllowFillIn)));
            field.AddItem("Red", "r");
            Assert.False(field.Add());
            Assert.Equal("Failed to perform requested operation, the document does not have required permissions.", field.ErrorMessage);

            // An encrypted copy of a document that already has the combo box, allowing only
            // printing, refuses SelectItem, which needs fill-in permission.
            field = NewComboBox(new PDFDocument(TestPdfs.Encrypted(PdfWriter.AllowPrinting, WithComboBox().GetBytes())));
            Assert.False(field.SelectItem("Red", "r"));
            Assert.Equal("Failed to perform requested operation, the document does not have required permissions.", field.ErrorMessage);
        }

        [Fact]
        public void SelectItemRefusesReadOnlyFieldsAndUnlistedTextUnlessEditable()
        {
            // The ReadOnly flag written by WithComboBox is read back from the document and blocks
            // SelectItem.
            PDFComboBoxField field = NewComboBox(WithComboBox(readOnly: true));
            Assert.False(field.SelectItem("Red", "r"));
            Assert.Equal("Failed to  select item, the specified field is read only.", field.ErrorMessage);

            field = NewComboBox(WithComboBox());
            // Purple is not among the items, and the field was added without Editable.
            Assert.False(field.SelectItem("Purple", null));
            Assert.Equal("Failed to select the specified field, the specified field does not allow user to enter custom text.", field.ErrorMessage);

            PDFDocument editable = WithComboBox(editable: true);
            // With the edit flag set, text outside the list is stored as typed and read back by a
            // fresh object.
            Assert.True(NewComboBox(editable).SelectItem("Purple", null));
            Assert.Equal("Purple", NewComboBox(editable).GetSelectedItem());
        }

        [Fact]
        public void AddItemRefusesAnEmptyTextAndARepeatedExportValue()
        {
            PDFComboBoxField field = NewComboBox(new PDFDocument(TestPdfs.Blank()));
            // Empty item text is refused even with an export value.
            Assert.False(field.AddItem("", "x"));
            Assert.Equal("Failed to add item to the field, the item name specified is null or empty.", field.ErrorMessage);

            Assert.True(field.AddItem("Red", "r"));
            // An export value already used is refused even when the text differs.
            Assert.False(field.AddItem("Rouge", "r"));
            Assert.Equal("Failed to add item to the field, the export value specified already exists.", field.ErrorMessage);
        }

        [Fact]
        public void BytesThatAreNoPdfAndMissingFieldsAreRefused()
        {
            // Bytes that are not a PDF make Add fail with the load message.
            PDFComboBoxField field = NewComboBox(new PDFDocument(Encoding.ASCII.GetBytes("no pdf")));
            field.AddItem("Red", "r");
            Assert.False(field.Add());
            Assert.Equal("PDF Document load failed. Invalid document may have been provided.", field.ErrorMessage);

            field = NewComboBox(new PDFDocument(TestPdfs.Blank()));
            // On a blank document every call that looks up Colour by name fails; the two getters
            // return null rather than an empty result.
            Assert.False(field.SelectItem("Red", "r"));
            Assert.Equal("Failed to select item, the document does not contain specified field.", field.ErrorMessage);
            Assert.Null(field.GetItems());
            Assert.Equal("Failed to get  items, the document does not contain the specified field.", field.ErrorMessage);
            Assert.Null(field.GetSelectedItem());
            Assert.Equal("Failed to get the selected item, the document does not contain the specified field.", field.ErrorMessage);
            Assert.False(field.Delete());
            Assert.Equal("Failed to delete field, the document does not contain specified field", field.ErrorMessage);
        }

        [Fact]
        public void AWidgetIsAddedUnderACommaCultureToAFieldWithFractionalRectAndColours()
        {
            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            // The first widget has a fractional x of 72.5 and gray font and fill colours.
            PDFComboBoxField first = NewComboBox(document);
            first.Metadata.StartingX = 72.5f;
            first.Style.FontColor = System.Drawing.Color.Gray;
            first.Style.FillColor = System.Drawing.Color.Gray;
            first.AddItem("Red", "r");
            Assert.True(first.Add(), first.ErrorMessage);

            // In de-DE, 72.5 is written as "72,5", so the second widget is added to the fractional
            // field while the current culture uses a comma as its decimal separator.
            TestPdfs.UnderCulture("de-DE", () =>
            {
                PDFComboBoxField second = NewComboBox(document, y: 300);
                second.AddItem("Red", "r");
                Assert.True(second.Add(), second.ErrorMessage);
            });
            // Checks that Colour is drawn within its rectangle after both widgets are added.
            TestPdfs.AssertDrawnInRect(document.GetBytes(), "Colour");
        }

        [Fact]
        public void EveryWidgetIsDrawnInItsRectTurnedByItsRotation()
        {
            // The page itself is rotated 90 degrees.
            PDFDocument turnedPage = new PDFDocument(TestPdfs.Blank(rotation: 90));
            // Runs for y 100 and then y 400, adding two widgets to one field and checking the
            // drawing after each.
            for (int y = 100; y <= 400; y += 300)
            {
                PDFComboBoxField field = NewComboBox(turnedPage, y: y);
                field.AddItem("Red", "r");
                Assert.True(field.Add(), field.ErrorMessage);
                TestPdfs.AssertDrawnInRect(turnedPage.GetBytes(), "Colour");
            }

            PDFDocument document = new PDFDocument(TestPdfs.Blank());
            PDFComboBoxField turned = NewComboBox(document);
            // Here the page is upright and only the widget is turned, through Orientation.
            turned.Metadata.Orientation = OrientationOptions.Degrees90;
            turned.AddItem("Red", "r");
            Assert.True(turned.Add(), turned.ErrorMessage);
            TestPdfs.AssertDrawnInRect(document.GetBytes(), "Colour");
        }
    }
}
