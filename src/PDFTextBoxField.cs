/*
 * Adds, removes, fills and reads one text-box form field in a PDF held by a PDFDocument, using
 * iTextSharp. Each public operation first gets a fresh PdfReader from the document and checks the
 * field name, the page, the field type, signatures and permissions. Writing operations then run a
 * PdfStamper into a memory stream and hand the resulting bytes back to the document through
 * UpdateBytes. Failures come back as false or null with ErrorMessage set, not as exceptions. Text
 * settings such as limits, flags and alignment live in instance fields that Add reads and that
 * Fill and GetValue reload from the document through ReadFieldSettings. Private helpers build each
 * widget's /DA string, border, visibility flags and normal appearance from Style and Metadata.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Evrinex.MultiPlatformSDK.Embed.PDFDocuments;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Evrinex.MultiPlatformSDK.Embed.FormFields
{
    /// <summary>
    /// Holds one text-box field. Its name, page, position, size and flags come from the inherited
    /// Metadata, and its font, colours and border come from Style; this class adds the text-only
    /// settings. An instance keeps its settings between calls, so a later Add can see limits or a
    /// value that an earlier Fill or GetValue loaded from the document.
    /// </summary>
    public class PDFTextBoxField : PDFFormField
    {
        /// <summary>
        /// These texts go into ErrorMessage when an operation refuses or fails. The public methods
        /// return false or null alongside them instead of throwing.
        /// </summary>
        private const string ERROR_MSG_BAD_DOC = "Failed to add field, the field name specified is null or empty.";
        private const string ERROR_MSG_FIELD_NAME_NULL_EMPTY_ADD = "Failed to add field, the field name specified is null or empty.";
        private const string ERROR_MSG_FIELD_NAME_NULL_EMPTY_DELETE = "Failed to delete field, the field name specified is null or empty.";
        private const string ERROR_MSG_FIELD_NAME_NULL_EMPTY_FILL = "Failed to fill the field, the field name specified is null or empty.";
        private const string ERROR_MSG_FIELD_VALUE_NULL_EMPTY_ADD = "Failed to fill the field, the field value specified is null or empty.";
        private const string ERROR_MSG_BAD_PAGE_NUMBER = "Invalid page number specified.";
        private const string ERROR_MSG_BAD_PARAMS1 = "Failed to add field,invalid field location OR size parameter(s) specified.";
        private const string ERROR_MSG_BAD_PARAMS2 = "Failed to add field,location OR size parameter(s) specified are larger than the PDF page coordinates.";
        private const string ERROR_MSG_SIGNED_DOC_DELETE = "Failed to delete the field,deleting field is not permitted on a signed document.";
        private const string ERROR_MSG_SIGNED_DOC_ADD = "Failed to add the field, adding field is not permitted on a signed document.";
        private const string ERROR_MSG_BAD_FIELD_NAME_ADD = "Failed to add the field, the field name specified is already in use with a different field type.";
        private const string ERROR_MSG_FIELD_NAME_NOT_EXIST = "The document does not contain the specified  field.";
        private const string ERROR_MSG_FIELD_READ_ONLY_SET_STATE = "Failed to fill the field, the specified field is read only.";
        private const string ERROR_MSG_PERMISSIONS = "Failed to perform requested operation, the document does not have required permissions.";
        private const string ERROR_MSG_LIMIT_EXCEEDED = "Specified value has exceeded the allowed character limit value";
        private const string ERROR_MSG_ADOBE_CLONE_FIELD_NOT_SUPPORTED = "Failed to add field, field with same name which was created in other PDF creator already exist.";
        private const string ERROR_MSG_TEXT_COMB_LIMIT = "Failed to add field, the value entered must be between 1 and 999.";
        private const string ERROR_MSG_TEXT_CHAR_LIMIT = "Failed to add field, the value entered must be between 1 to 1000000000.";

        /// <summary>
        /// Cleared at the start of every public operation and set only when that operation ends
        /// early, so it describes the most recent call and is null after a success.
        /// </summary>
        private string _errorMessage;

        /// <summary>
        /// Starts empty so that Add can call Replace on it without a null check. Fill and GetValue
        /// overwrite it with the field's current value read from the document.
        /// </summary>
        private string _defaultValue = string.Empty;
        private TextAlignOptions _textAlign;
        /// <summary>
        /// Zero means no comb. ReadFieldSettings fills this and the character limit from the same
        /// /MaxLen entry.
        /// </summary>
        private uint _combCharacters;
        /// <summary>
        /// Zero means no limit in Add's length checks and flag building.
        /// </summary>
        private uint _characterLimit;
        private Boolean _scrollText;
        private Boolean _passwordField;
        private Boolean _multiline;
        private PDFDocument _pdfDocument;
        /// <summary>
        /// Set only by the CharacterLimit setter and never cleared here. Once a limit has been
        /// assigned, Add range-checks it and, when extending an existing field, writes it to the
        /// field's /MaxLen.
        /// </summary>
        private bool _applyCharLimit;
        /// <summary>
        /// Set only by the CombCharacters setter. Add checks the comb range only when no character
        /// limit was assigned, because the character-limit test comes first.
        /// </summary>
        private bool _applyCombLimit;

        public PDFTextBoxField(PDFDocument pdfDocument)
        {
            // Every operation reads this document through GetReader and replaces its bytes through
            // UpdateBytes after a successful write.
            _pdfDocument = pdfDocument;
        }

        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        public TextAlignOptions TextAlign
        {
            get { return _textAlign; }
            set { _textAlign = value; }
        }

        /// <summary>
        /// Add sets the password flag only for single-line fields; a multiline field with this set
        /// gets no password flag.
        /// </summary>
        public bool IsPasswordField
        {
            get { return _passwordField; }
            set { _passwordField = value; }
        }

        public bool IsMultiline
        {
            get { return _multiline; }
            set { _multiline = value; }
        }

        /// <summary>
        /// Assigning any value, zero included, marks the limit as explicit. Add then rejects values
        /// outside 1 to 1000000000, so setting 0 makes Add fail rather than remove the limit.
        /// </summary>
        public uint CharacterLimit
        {
            get { return _characterLimit; }
            set
            {
                _applyCharLimit = true;
                _characterLimit = value;
            }
        }


        /// <summary>
        /// When false, Add sets the do-not-scroll flag, and a comb layout is only applied while
        /// this is false.
        /// </summary>
        public bool ScrollText
        {
            get { return _scrollText; }
            set { _scrollText = value; }
        }

        /// <summary>
        /// Assigning any value marks the comb as explicit. Add rejects values outside 1 to 999, but
        /// only when CharacterLimit was never assigned.
        /// </summary>
        public uint CombCharacters
        {
            get { return _combCharacters; }
            set
            {
                _applyCombLimit = true;
                _combCharacters = value;
            }
        }

        /// <summary>
        /// Null after a call that succeeded.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        /// <summary>
        /// Places a widget for the field named in Metadata on Metadata.PageNumber. When no field of
        /// that name exists, it creates a new text field with one widget. When a text field of that
        /// name exists, it adds another widget to it, updates the field's flags, limits, default,
        /// value and tooltip, and rebuilds the appearance of every existing widget. Returns true
        /// once the stamped bytes replace the document's.
        /// </summary>
        public override bool Add()
        {
            _errorMessage = null;
            byte[] pdfdocument = null;
            PdfReader reader = null;
            PdfStamper stamper = null;
            try
            {
                // Metadata positions are in points from the page's top-left corner, with Y growing
                // downward; the flip into PDF space happens when rect is built below. finishingX
                // and finishingY are the far corner of the box.
                float startingX = Metadata.StartingX;
                float startingY = Metadata.StartingY;
                float width = Metadata.Width;
                float height = Metadata.Height;
                float finishingX = startingX + width;
                float finishingY = startingY + height;

                float completePdfWidth = 0;
                float completePdfHeight = 0;
                // The numeric value of Orientation is used as degrees and has the page rotation
                // added to it further down.
                int rotationAngle = (int)Metadata.Orientation;
                int fieldPropValues = 0;
                int visibilityFlags = 0;

                // Any signed signature field makes Add refuse before the document is touched.
                List<string> signatures = _pdfDocument.GetFieldList(FieldTypes.SignedSignature);
                if (signatures != null && signatures.Count != 0)
                {
                    _errorMessage = ERROR_MSG_SIGNED_DOC_ADD;
                    return false;
                }

                // The trim is stored back into Metadata, so a name given as " Name " finds the
                // field "Name", and the caller sees the trimmed name afterwards.
                if (!string.IsNullOrEmpty(Metadata.FieldName))
                {
                    Metadata.FieldName = Metadata.FieldName.Trim();
                }

                try
                {
                    // Any exception from GetReader ends the call with false before the name is
                    // checked.
                    reader = _pdfDocument.GetReader();
                }
                catch
                {
                    _errorMessage = ERROR_MSG_FIELD_NAME_NULL_EMPTY_ADD;
                    return false;
                }
                if (string.IsNullOrEmpty(Metadata.FieldName))
                {
                    _errorMessage = ERROR_MSG_FIELD_NAME_NULL_EMPTY_ADD;
                    return false;
                }

                if (!_pdfDocument.PageExists(Metadata.PageNumber))
                {
                    _errorMessage = ERROR_MSG_BAD_PAGE_NUMBER;
                    return false;
                }

                // Unknown means no field has this name, and it is treated as TextBox so a new name
                // passes. A name already held by another type of field is refused.
                FieldTypesEx fieldType = _pdfDocument.GetFieldType(Metadata.FieldName);
                if (fieldType == FieldTypesEx.Unknown)
                    fieldType = FieldTypesEx.TextBox;
                if (fieldType != FieldTypesEx.TextBox)
                {
                    _errorMessage = ERROR_MSG_BAD_FIELD_NAME_ADD;
                    return false;
                }

                // GetPageSizeWithRotation returns the box as displayed. A 612 by 792 page rotated
                // 90 degrees measures 792 wide and 612 high here, so the bounds below are checked
                // against what a viewer shows.
                Rectangle pageSize = reader.GetPageSizeWithRotation(Metadata.PageNumber);
                completePdfHeight = pageSize.Top - pageSize.Bottom;
                completePdfWidth = pageSize.Right - pageSize.Left;

                // A start at zero is allowed, but a zero or negative width or height is not.
                if (startingX < 0 || startingY < 0 || height <= 0 || width <= 0)
                {
                    _errorMessage = ERROR_MSG_BAD_PARAMS1;
                    return false;
                }

                // The whole box must lie on the page. On a page 612 wide, X 500 with width 150
                // ends at 650 and is refused, while X 462 with width 150 ends exactly at 612 and
                // passes.
                if (startingX > completePdfWidth
                || startingY > completePdfHeight
                || (startingX + width) > completePdfWidth
                || (startingY + height) > completePdfHeight)
                {
                    _errorMessage = ERROR_MSG_BAD_PARAMS2;
                    return false;
                }

                // Permissions are checked only after the geometry, so bad coordinates are reported
                // first even on a document that forbids changes.
                if (!_pdfDocument.DocumentChangesAllowed)
                {
                    _errorMessage = ERROR_MSG_PERMISSIONS;
                    return false;
                }

                // When both limits were assigned, only the character limit is range-checked. A
                // nonzero character limit also keeps the new-field path from applying the comb.
                if (_applyCharLimit)
                {
                    if (_characterLimit == 0 || _characterLimit > 1000000000)
                    {
                        _errorMessage = ERROR_MSG_TEXT_CHAR_LIMIT;
                        return false;
                    }
                }
                else if (_applyCombLimit)
                {
                    if (_combCharacters == 0 || _combCharacters > 999)
                    {
                        _errorMessage = ERROR_MSG_TEXT_COMB_LIMIT;
                        return false;
                    }
                }

                string defValue = _defaultValue;
                // For single-line fields the shown text has Environment.NewLine replaced by a
                // space, so "A\r\nB" becomes "A B" where NewLine is "\r\n". The /DV written below
                // keeps the raw text.
                if (!(IsMultiline)) defValue = _defaultValue.Replace(Environment.NewLine, " ");
                else defValue = _defaultValue;

                // Lengths are measured on the converted text, and a limit of 0 counts as none.
                // With a limit of 5, the default "Hello!" has 6 characters and is refused.
                if (!string.IsNullOrEmpty(_defaultValue))
                {
                    if (_characterLimit < defValue.Length && _characterLimit > 0)
                    {
                        _errorMessage = ERROR_MSG_LIMIT_EXCEEDED;
                        return false;
                    }

                    if (_combCharacters < defValue.Length && _combCharacters > 0)
                    {
                        _errorMessage = ERROR_MSG_LIMIT_EXCEEDED;
                        return false;
                    }
                }

                rotationAngle += reader.GetPageRotation(Metadata.PageNumber);
                // The field's orientation and the page rotation are added together and wrapped by
                // 360, so 270 + 180 = 450 becomes 90.
                rotationAngle %= 360;

                // The stamper rewrites the whole file into this stream (append false), and its
                // bytes become the document's only after Close at the end.
                using (MemoryStream stream = new MemoryStream())
                {
                    stamper = new PdfStamper(reader, stream, '\0', false);
                    AcroFields acroFields = stamper.AcroFields;
                    // Whether the name already exists decides between the new-field branch and the
                    // existing-field branch; the type check above has already ruled out non-text
                    // fields.
                    AcroFields.Item item = acroFields.GetFieldItem(Metadata.FieldName);
                    // The Y values are flipped into PDF space, whose origin is the bottom-left
                    // corner. On a page 792 high, StartingY 100 and Height 20 give a box from y
                    // 772 down to 752.
                    Rectangle rect = new Rectangle(startingX, completePdfHeight - startingY,
                                finishingX, completePdfHeight - finishingY);

                    if (item == null)
                    {
                        //create a new field
                        PdfFormField txtField = PdfFormField.CreateTextField(stamper.Writer, false, true, 0);
                        // The field dictionary gets the name, the raw default as /DV, the optional
                        // tooltip as /TU and the converted text as /V. The /Ff entry put further
                        // down replaces any flags stored by CreateTextField.
                        txtField.Put(PdfName.T, new PdfString(Metadata.FieldName));
                        txtField.Put(PdfName.DV, new PdfString(_defaultValue));
                        if (!(string.IsNullOrEmpty(Metadata.Tooltip)))
                            txtField.Put(PdfName.TU,
                            new PdfString(Metadata.Tooltip));
                        txtField.ValueAsString = defValue;

                        // The widget is a separate dictionary, tied to the field through /Parent
                        // here and through the field's /Kids below. The existing-field branch of a
                        // later Add relies on this split, because it needs a /Parent to extend the
                        // field.
                        PdfAnnotation annot = new PdfAnnotation(stamper.Writer, rect);
                        annot.Put(PdfName.TYPE, PdfName.ANNOT);
                        annot.Put(PdfName.SUBTYPE, PdfName.WIDGET);
                        annot.Put(PdfName.PARENT, txtField.IndirectReference);
                        // Color.Empty means no colour was chosen, and then /MK gets no background
                        // or border colour entry.
                        if (Style.FillColor != System.Drawing.Color.Empty)
                            annot.MKBackgroundColor = new iTextSharp.text.BaseColor(Style.FillColor);

                        if (Style.BorderColor != System.Drawing.Color.Empty)
                            annot.MKBorderColor = new iTextSharp.text.BaseColor(Style.BorderColor);

                        // /MK /R carries the combined orientation and page rotation, so a viewer
                        // that regenerates the appearance turns the text the same way as the
                        // stream built below.
                        annot.MKRotation = rotationAngle;
                        switch (_textAlign)
                        {
                            case TextAlignOptions.Center:
                                // Left is left unset because viewers treat a missing Q as
                                // Q_LEFT.
                                annot.Put(PdfName.Q,
                                   new iTextSharp.text.pdf.PdfNumber(PdfFormField.Q_CENTER));
                                break;
                            case TextAlignOptions.Right:
                                annot.Put(PdfName.Q,
                                    new iTextSharp.text.pdf.PdfNumber(PdfFormField.Q_RIGHT));
                                break;
                        }

                        // SetDefaultAppearance caps Style.FontSize at 300 before
                        // SetFieldAppearance reads it, so /DA and the appearance stream use the
                        // same size.
                        SetBorderStyles(ref annot);
                        visibilityFlags = SetFieldVisibility(visibilityFlags);
                        SetDefaultAppearance(ref annot, stamper, rect);       
                        // A character limit becomes /MaxLen. The comb block below writes its own
                        // /MaxLen only when the character limit is 0, so at most one of them is
                        // stored.
                        if (_characterLimit > 0)
                        {
                            txtField.Put(PdfName.MAXLEN, new iTextSharp.text.pdf.PdfNumber(_characterLimit));
                        }
                        // The flags are summed. A single-line field without scrolling that is
                        // required gets do-not-scroll (8388608) plus required (2), which is
                        // 8388610.
                        if (!_scrollText)
                            fieldPropValues += PdfFormField.FF_DONOTSCROLL;
                        if (Metadata.ReadOnly)
                            fieldPropValues += PdfFormField.FF_READ_ONLY;
                        if (Metadata.Required)
                            fieldPropValues += PdfFormField.FF_REQUIRED;
                        if (_multiline)
                            fieldPropValues += PdfFormField.FF_MULTILINE;

                        if (_passwordField && !(_multiline))
                            fieldPropValues += PdfFormField.FF_PASSWORD
                                + PdfFormField.FF_DONOTSPELLCHECK;


                        // A comb needs a single-line field without scrolling, a comb count from 1
                        // to 999 and no character limit. /MaxLen then holds the number of cells
                        // the box is split into.
                        if (!_multiline && !_scrollText && _combCharacters > 0 && _combCharacters <= 999 && _characterLimit == 0)
                        {
                            fieldPropValues += PdfFormField.FF_COMB
                                + PdfFormField.FF_DONOTSPELLCHECK;
                            txtField.Put(PdfName.MAXLEN, new iTextSharp.text.pdf.PdfNumber(_combCharacters));
                        }

                        // Annotation flags for visibility go on the widget, while the field flags
                        // go on the field's /Ff; these are two separate flag sets.
                        annot.Flags = visibilityFlags;

                        txtField.Put(PdfName.FF,
                            new iTextSharp.text.pdf.PdfNumber(fieldPropValues));

                        // The appearance receives the raw default, because SetFieldAppearance does
                        // its own line-break handling for single-line fields.
                        PdfAppearance appearance = SetFieldAppearance(stamper, rect, fieldPropValues, _defaultValue, rotationAngle);

                        annot.SetAppearance(PdfName.N, appearance);
                        // The widget is added to the page first. The field is added after its
                        // /Kids array is filled, so it is written already pointing at its widget.
                        stamper.AddAnnotation(annot, Metadata.PageNumber);

                        PdfArray kids = new PdfArray();
                        kids.Add(annot.IndirectReference);
                        txtField.Put(PdfName.KIDS, kids);
                        stamper.AddAnnotation(txtField, Metadata.PageNumber);
                    }
                    else
                    {
                        //field already exist, update the existing field annotation
                        PdfAnnotation annot = new PdfAnnotation(stamper.Writer, rect);
                        // The new widget gets the new box. The field's own dictionary, reached
                        // through /Parent, receives the updated flags, limits, values and tooltip.
                        annot.Put(PdfName.TYPE, PdfName.ANNOT);
                        annot.Put(PdfName.SUBTYPE, PdfName.WIDGET);

                        //process the merged dictionary part first
                        PdfDictionary mergedDic = item.GetMerged(0);
                        // GetMerged(0) combines the first widget with the entries it inherits from
                        // its field. /Parent is present only when widget and field are separate
                        // dictionaries, and /Kids is read through that merge from the field.
                        PdfDictionary parentDic = mergedDic.GetAsDict(PdfName.PARENT);
                        PdfArray kids = mergedDic.GetAsArray(PdfName.KIDS);
                        PdfString dv = null, value = null, tooltip = null;
                        string toolTipValue = null;
                        int option = 0;
                        // The existing /Q is copied to the new widget further down, so the widget
                        // keeps the field's current alignment and TextAlign is not applied on this
                        // path.
                        iTextSharp.text.pdf.PdfNumber qNum = (iTextSharp.text.pdf.PdfNumber)mergedDic.Get(PdfName.Q);
                        // Without a parent, widget and field are one merged dictionary, which this
                        // branch cannot extend; the else branch refuses such fields.
                        if (parentDic != null)
                        {
                            // These flags are rebuilt from this object's settings. Unlike the
                            // new-field path, the comb bit is added here without
                            // do-not-spell-check.
                            if (!(_scrollText)) option += PdfFormField.FF_DONOTSCROLL;
                            if (!_multiline && !_scrollText && _combCharacters > 0 && _combCharacters <= 999 && _characterLimit == 0)
                            {
                                option += PdfFormField.FF_COMB;
                            }

                            if (_multiline)
                            {
                                if (Metadata.ReadOnly) option += PdfFormField.FF_READ_ONLY;
                                if (Metadata.Required) option += PdfFormField.FF_REQUIRED;
                                option += PdfFormField.FF_MULTILINE;
                            }
                            else
                            {
                                if (Metadata.ReadOnly && Metadata.Required)
                                    option = option + PdfFormField.FF_READ_ONLY + PdfFormField.FF_REQUIRED;
                                else if (Metadata.ReadOnly)
                                    option += PdfFormField.FF_READ_ONLY;
                                else if (Metadata.Required) option += PdfFormField.FF_REQUIRED;
                                // The same pair as for password fields in the new-field path.
                                if (_passwordField) option = option + PdfFormField.FF_PASSWORD
                                    + PdfFormField.FF_DONOTSPELLCHECK;
                            }

                            // The field's current /MaxLen is only consulted when neither limit was
                            // supplied.
                            iTextSharp.text.pdf.PdfNumber maxLength = mergedDic.GetAsNumber(PdfName.MAXLEN);
                            // An explicit character limit wins. It is checked against the
                            // converted default, written on the field, and _combCharacters is
                            // zeroed so the rendering below and later calls on this object treat
                            // the field as non-comb. A limit of 4 with the default "12345" is
                            // refused.
                            if (_applyCharLimit)
                            {
                                if (defValue.Length > _characterLimit)
                                {
                                    _errorMessage = ERROR_MSG_LIMIT_EXCEEDED;
                                    // The stamper output is stored even on this failure, so the
                                    // document's bytes are replaced before false is returned.
                                    stamper.Close();
                                    pdfdocument = stream.ToArray();
                                    _pdfDocument.UpdateBytes(pdfdocument);
                                    return false;
                                }
                                parentDic.Put(PdfName.MAXLEN, new iTextSharp.text.pdf.PdfNumber(_characterLimit));
                                _combCharacters = 0;
                            }
                            else if (_combCharacters > 0)
                            {
                                // The comb count here may come from the setter or from an earlier
                                // ReadFieldSettings on this object. A default longer than the
                                // number of cells is refused.
                                if (defValue.Length > _combCharacters)
                                {
                                    _errorMessage = ERROR_MSG_LIMIT_EXCEEDED;
                                    stamper.Close();
                                    pdfdocument = stream.ToArray();
                                    _pdfDocument.UpdateBytes(pdfdocument);
                                    return false;
                                }
                                // The comb bit joins the bits gathered above.
                                option |= PdfFormField.FF_COMB;
                                parentDic.Put(PdfName.MAXLEN, new iTextSharp.text.pdf.PdfNumber(_combCharacters));
                            }
                            else
                            {
                                // With no limit supplied, an existing comb bit is carried over
                                // from the field's /Ff, so a comb field stays a comb.
                                iTextSharp.text.pdf.PdfNumber ffInstance = mergedDic.GetAsNumber(PdfName.FF);
                                int FFInt = ffInstance == null ? 0 : ffInstance.IntValue;
                                if ((FFInt & PdfFormField.FF_COMB) == PdfFormField.FF_COMB) option |= PdfFormField.FF_COMB;
                                if (_applyCharLimit)
                                {
                                    parentDic.Put(PdfName.MAXLEN, new iTextSharp.text.pdf.PdfNumber(_characterLimit));
                                    _combCharacters = 0;
                                }
                                else if (_combCharacters > 0)
                                {
                                    option |= PdfFormField.FF_COMB;
                                    parentDic.Put(PdfName.MAXLEN, new iTextSharp.text.pdf.PdfNumber(_combCharacters));
                                }
                                else
                                {
                                    // The field's existing /MaxLen still bounds the new default.
                                    // With /MaxLen 3, the default "abcd" is refused; otherwise the
                                    // same entry is written back.
                                    if (maxLength != null && defValue.Length > maxLength.IntValue)
                                    {
                                        _errorMessage = ERROR_MSG_LIMIT_EXCEEDED;
                                        stamper.Close();
                                        pdfdocument = stream.ToArray();
                                        _pdfDocument.UpdateBytes(pdfdocument);
                                        return false;
                                    }
                                    parentDic.Put(PdfName.MAXLEN, maxLength);
                                }
                            }

                            // The new widget gets visibility flags from Metadata. The field's /Ff
                            // is then replaced by option as a whole, so any bit that option does
                            // not carry is dropped.
                            annot.Flags = SetFieldVisibility(0);
                            parentDic.Put(PdfName.FF, new iTextSharp.text.pdf.PdfNumber(option));
                            // A field with no stored default has an empty one.
                            dv = (PdfString)parentDic.Get(PdfName.DV) ?? new PdfString();
                            // The value is read before /DV is replaced, so the test below compares
                            // it with the old default.
                            value = (PdfString)parentDic.Get(PdfName.V);
                            parentDic.Put(PdfName.DV, new PdfString(_defaultValue));
                            // /V becomes the new default when there was no value, when the value
                            // still equalled the old default, or when the default itself changes.
                            // With old default "A" and value "A", a new default "B" gives value
                            // "B". With old default "A", value "X" and default "A" again, "X"
                            // stays. With old default "A", value "X" and new default "B", the
                            // value becomes "B".
                            if (value == null || value.ToString() == dv.ToString())
                            {
                                parentDic.Put(PdfName.V, new PdfString(defValue));
                            }
                            else
                            {
                                if (dv.ToString() != _defaultValue)
                                {
                                    parentDic.Put(PdfName.V, new PdfString(defValue));
                                }
                            }
                            // This value, read back after the update, is the text drawn for the
                            // new widget and for every existing kid.
                            value = (PdfString)parentDic.Get(PdfName.V);
                            // When Metadata has no tooltip, the field's existing /TU is kept.
                            if (string.IsNullOrEmpty(Metadata.Tooltip))
                            {
                                tooltip = (PdfString)parentDic.Get(PdfName.TU);
                                if (tooltip != null) toolTipValue = tooltip.ToString();
                            }
                            else toolTipValue = Metadata.Tooltip;
                            parentDic.Put(PdfName.TU, new PdfString(toolTipValue));

                            SetDefaultAppearance(ref annot, stamper, rect);

                            if (Style.FillColor != System.Drawing.Color.Empty)
                                annot.MKBackgroundColor = new iTextSharp.text.BaseColor(Style.FillColor);

                            if (Style.BorderColor != System.Drawing.Color.Empty)
                                annot.MKBorderColor = new iTextSharp.text.BaseColor(Style.BorderColor);

                            SetBorderStyles(ref annot);
                            annot.Put(PdfName.Q, qNum);
                            // Unlike the new-field path, /MK /R and the drawing use only the page
                            // rotation, so Metadata.Orientation has no effect here. With that
                            // rotation, SetFieldAppearance does not swap the box.
                            annot.MKRotation = reader.GetPageRotation(Metadata.PageNumber);

                            PdfAppearance appearance = SetFieldAppearance(stamper, rect, option, value.ToString(), reader.GetPageRotation(Metadata.PageNumber));
                            annot.SetAppearance(PdfName.N, appearance);
                        }
                        else
                        {
                            // Reached for fields whose widget and field share one dictionary. The
                            // bytes are stored before false is returned, as in the limit failures
                            // above.
                            _errorMessage = ERROR_MSG_ADOBE_CLONE_FIELD_NOT_SUPPORTED;
                            stamper.Close();
                            pdfdocument = stream.ToArray();
                            _pdfDocument.UpdateBytes(pdfdocument);
                            return false;
                        }


                        //process the  fields list
                        if (kids != null)
                        {
                            // Each existing widget gets a fresh normal appearance. It is built
                            // from that widget's own box, border, colours and rotation, the
                            // field's /DA, the updated value and the new flags, so every widget
                            // shows the same text after the change.
                            for (int j = 0; j < kids.Size; j++)
                            {
                                PdfDictionary textDic = kids.GetAsDict(j);
                                if (textDic != null)
                                {
                                    PdfArray kidRect = textDic.GetAsArray(PdfName.RECT);
                                    PdfDictionary mk = textDic.GetAsDict(PdfName.MK);
                                    PdfNumber rotationNumber = mk == null ? null : mk.GetAsNumber(PdfName.R);
                                    int rotation = rotationNumber == null ? 0 : rotationNumber.IntValue;
                                    // The /Rect numbers are parsed with the invariant culture, so
                                    // "12.5" reads the same whatever the thread's culture is.
                                    Rectangle txtRect = new Rectangle(float.Parse(kidRect[0].ToString(), CultureInfo.InvariantCulture),
                                    float.Parse(kidRect[1].ToString(), CultureInfo.InvariantCulture),
                                    float.Parse(kidRect[2].ToString(), CultureInfo.InvariantCulture),
                                    float.Parse(kidRect[3].ToString(), CultureInfo.InvariantCulture));
                                    // /Rect is in the page's own space, and the drawing's box is
                                    // the box before its turn.
                                    if (rotation % 180 != 0) txtRect = txtRect.Rotate();

                                    // This TextField only generates an appearance. Its /AP is
                                    // copied into the kid, and the generated field itself is never
                                    // added to the document.
                                    iTextSharp.text.pdf.TextField txtField = new iTextSharp.text.pdf.TextField(stamper.Writer,
                                        txtRect, Metadata.FieldName);
                                    SetChildAppearance(ref txtField, textDic, mergedDic);
                                    txtField.Text = value.ToString();
                                    txtField.Options = option;

                                    PdfFormField formField = txtField.GetTextField();
                                    PdfDictionary AP = formField.GetAsDict(PdfName.AP);
                                    textDic.Put(PdfName.AP, AP);
                                }
                            }
                        }
                        // The new widget joins /Kids after the loop, so the loop does not draw it
                        // again. Its /Parent is copied from the first kid, which is an existing
                        // widget when the field already had kids.
                        kids.Add(annot.IndirectReference);
                        PdfDictionary firstKid = kids.GetAsDict(0);
                        annot.Put(PdfName.PARENT, firstKid.Get(PdfName.PARENT));
                        stamper.AddAnnotation(annot, Metadata.PageNumber);
                    }

                    // Close writes the complete document into the stream. ToArray is read
                    // afterwards, which a MemoryStream allows even once it has been closed.
                    stamper.Close();
                    pdfdocument = stream.ToArray();
                    _pdfDocument.UpdateBytes(pdfdocument);
                }

                return true;

            }
            catch (Exception objException)
            {
                // Any exception, whether from iTextSharp, number parsing or a limit value, becomes
                // ErrorMessage and false. The document keeps its previous bytes unless UpdateBytes
                // had already run.
                _errorMessage = objException.Message;
                return false;
            }
        }

        /// <summary>
        /// Removes the text box named in Metadata. The call is refused on signed documents, when
        /// changes are not permitted and when the name belongs to another type of field.
        /// </summary>
        public override bool Delete()
        {
            _errorMessage = null;
            string[] items = null;
            PdfReader reader = null;
            AcroFields acroFields = null;

            try
            {
                // Any signed signature field refuses the delete, as it refuses Add.
                List<string> signatures = _pdfDocument.GetFieldList(FieldTypes.SignedSignature);
                if (signatures != null && signatures.Count != 0)
                {
                    _errorMessage = ERROR_MSG_SIGNED_DOC_DELETE;
                    return false;
                }

                if (!string.IsNullOrEmpty(Metadata.FieldName))
                {
                    Metadata.FieldName = Metadata.FieldName.Trim();
                }
                try
                {
                    reader = _pdfDocument.GetReader();
                }
                catch
                {
                    _errorMessage = ERROR_MSG_FIELD_NAME_NULL_EMPTY_ADD;
                    return false;
                }
                if (string.IsNullOrEmpty(Metadata.FieldName))
                {
                    _errorMessage = ERROR_MSG_FIELD_NAME_NULL_EMPTY_DELETE;
                    return false;
                }

                acroFields = reader.AcroFields;
                // Unknown means no field has this name. The permission check comes only after this
                // existence check.
                FieldTypesEx fieldTypes = _pdfDocument.GetFieldType(Metadata.FieldName);

                if (fieldTypes == FieldTypesEx.Unknown)
                {
                    _errorMessage = ERROR_MSG_FIELD_NAME_NOT_EXIST;
                    return false;
                }

                if (!_pdfDocument.DocumentChangesAllowed)
                {
                    _errorMessage = ERROR_MSG_PERMISSIONS;
                    return false;
                }

                // The names are copied into an array before the loop, so the loop does not
                // enumerate the reader's dictionary while DeleteFormField changes the document.
                IDictionary<String, AcroFields.Item> fields = acroFields.Fields;
                items = new string[fields.Count];
                fields.Keys.CopyTo(items, 0);

                foreach (string key in items)
                {
                    // Names are compared exactly and case-sensitively after the trim. When no key
                    // matches, nothing is deleted and true is still returned.
                    if (key == Metadata.FieldName)
                    {
                        if (FieldTypesEx.TextBox == _pdfDocument.GetFieldType(Metadata.FieldName))
                        {
                            // Removal is left to the inherited DeleteFormField, given the whole
                            // document; this method writes no bytes itself.
                            DeleteFormField(_pdfDocument);
                        }
                        else
                        {
                            _errorMessage = ERROR_MSG_BAD_FIELD_NAME_ADD;
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception objException)
            {
                _errorMessage = objException.Message;
                return false;
            }

        }

        /// <summary>
        /// Writes fieldValue as the text of the field named in Metadata. It is refused when the
        /// field is missing or read-only, or when the document does not allow form filling. Returns
        /// true after the new bytes replace the document's, and also when the name matches no text
        /// field.
        /// </summary>
        public bool Fill(string fieldValue)
        {
            _errorMessage = null;
            byte[] pdfdocument = null;
            string[] items = null;
            PdfReader reader = null;
            PdfStamper stamper = null;
            AcroFields acroFields = null;

            try
            {
                if (!string.IsNullOrEmpty(Metadata.FieldName))
                {
                    Metadata.FieldName = Metadata.FieldName.Trim();
                }
                try
                {
                    reader = _pdfDocument.GetReader();
                }
                catch
                {
                    _errorMessage = ERROR_MSG_FIELD_NAME_NULL_EMPTY_ADD;
                    return false;
                }
                if (string.IsNullOrEmpty(Metadata.FieldName))
                {
                    _errorMessage = ERROR_MSG_FIELD_NAME_NULL_EMPTY_FILL;
                    return false;
                }

                // A null value becomes the empty string, so passing null clears the field instead
                // of failing.
                if (string.IsNullOrEmpty(fieldValue)) fieldValue = string.Empty;

                acroFields = reader.AcroFields;

                if (FieldTypesEx.Unknown == _pdfDocument.GetFieldType(Metadata.FieldName))
                {
                    _errorMessage = ERROR_MSG_FIELD_NAME_NOT_EXIST;
                    return false;
                }

                IDictionary<String, AcroFields.Item> fields = acroFields.Fields;
                items = new string[fields.Count];
                fields.Keys.CopyTo(items, 0);

                if (string.IsNullOrEmpty(Metadata.FieldName))
                {
                    _errorMessage = ERROR_MSG_FIELD_NAME_NULL_EMPTY_ADD;
                    return false;
                }

                if (FieldTypesEx.Unknown == _pdfDocument.GetFieldType(Metadata.FieldName))
                {
                    _errorMessage = ERROR_MSG_FIELD_NAME_NOT_EXIST;
                    return false;
                }

                // IsReadOnly is inherited and is given the whole document to inspect.
                if (IsReadOnly(_pdfDocument))
                {
                    _errorMessage = ERROR_MSG_FIELD_READ_ONLY_SET_STATE;
                    return false;
                }

                if (!_pdfDocument.FormFieldFillingAllowed)
                {
                    _errorMessage = ERROR_MSG_PERMISSIONS;
                    return false;
                }

                // Only the key equal to the name, and only when iTextSharp reports it as a text
                // field, is written. Other field types pass through and the method still returns
                // true.
                foreach (string key in items)
                {
                    if (key == Metadata.FieldName)
                    {
                        if (acroFields.GetFieldType(key) == AcroFields.FIELD_TYPE_TEXT)
                        {
                            using (MemoryStream stream = new MemoryStream())
                            {
                                // Append mode (true) keeps the original bytes unchanged and writes
                                // the edit as an incremental update after them.
                                stamper = new iTextSharp.text.pdf.PdfStamper(reader, stream, '\0', true);
                                AcroFields fields1 = stamper.AcroFields;
                                // This loads the field's flags, alignment and /MaxLen into this
                                // object. Without a /MaxLen, the limit this object already held is
                                // used for the check below.
                                ReadFieldSettings(fields1);

                                if (!string.IsNullOrEmpty(fieldValue))
                                {
                                    // Each line break counts as one character. With /MaxLen 10 and
                                    // NewLine "\r\n", "Hello\r\nWorld" becomes "Hello World", 11
                                    // characters, and is refused.
                                    string checkCharLimit = fieldValue.Replace(Environment.NewLine, " ");
                                    if (_characterLimit < checkCharLimit.Length && _characterLimit > 0)
                                    {
                                        _errorMessage = ERROR_MSG_LIMIT_EXCEEDED;
                                        stamper.Close();
                                        pdfdocument = stream.ToArray();
                                        _pdfDocument.UpdateBytes(pdfdocument);
                                        return false;
                                    }
                                }
                                // The rich value is set first and the plain value second. SetField
                                // regenerates the widget appearance from the plain text.
                                fields1.SetFieldRichValue(Metadata.FieldName, fieldValue);
                                fields1.SetField(Metadata.FieldName, fieldValue);
                                stamper.Close();
                                pdfdocument = stream.ToArray();
                                _pdfDocument.UpdateBytes(pdfdocument);

                            }
                        }
                    }
                }

                return true;

            }
            catch (Exception objException)
            {
                _errorMessage = objException.Message;
                return false;
            }

        }

        /// <summary>
        /// Returns the current value of the field named in Metadata, or null when the reader cannot
        /// be obtained, the field is missing or an exception occurs. Unlike the other operations,
        /// the name is not trimmed here.
        /// </summary>
        public string GetValue()
        {
            _errorMessage = null;
            PdfReader reader = null;
            AcroFields acroFields = null;

            try
            {
                try
                {
                    reader = _pdfDocument.GetReader();
                }
                catch
                {
                    _errorMessage = ERROR_MSG_FIELD_NAME_NULL_EMPTY_ADD;
                    return null;
                }
                acroFields = reader.AcroFields;
                if (FieldTypesEx.Unknown == _pdfDocument.GetFieldType(Metadata.FieldName))
                {
                    _errorMessage = ERROR_MSG_FIELD_NAME_NOT_EXIST;
                    return null;
                }
                // ReadFieldSettings overwrites _defaultValue with the field's current value, so
                // afterwards the DefaultValue property returns that value, and this object also
                // takes on the field's flags, alignment and limits.
                ReadFieldSettings(acroFields);

                if (_multiline)
                {
                    // Only carriage returns are replaced, so "a\r\nb" comes back as "a \nb" for a
                    // multiline field.
                    return _defaultValue.Replace("\r", " ");
                }

                return _defaultValue;

            }
            catch (Exception objException)
            {
                _errorMessage = objException.Message;
                return null;
            }
        }

        /// <summary>
        /// Builds the normal appearance stream from Style and the alignment, using a WinAnsi font
        /// that is embedded, turned by the widget's /MK /R. BorderWidth is truncated to an integer.
        /// </summary>
        private PdfAppearance SetFieldAppearance(iTextSharp.text.pdf.PdfStamper stamper,
        Rectangle rect, int fieldFlags, string fieldVal, int rotation)
        {
            // The font is created with WinAnsi encoding and embedded, from the name
            // GetFontFaceName gives for Style.FontFace.
            string fName = GetFontFaceName(Style.FontFace);
            BaseFont bf = BaseFont.CreateFont(fName, "winansi", true);
            // rect is as shown on the rotated page, and the drawing's box is the box before its
            // turn, so it is turned when the drawing turns a quarter more than the page.
            if ((rotation - stamper.Reader.GetPageRotation(Metadata.PageNumber)) % 180 != 0) rect = rect.Rotate();
            TextField text = new TextField(stamper.Writer, rect, Metadata.FieldName);
            // The test is true whenever the text contains "\r\n". Each pair then becomes a space
            // and the ends are trimmed, so " A\r\nB\r\n" becomes "A B", while a lone "\n" stays.
            if (!(IsMultiline) && fieldVal.Contains("\r\n") && fieldVal.Contains("\r"))
                fieldVal = fieldVal.Replace("\r\n", " ").Trim();
            text.Text = fieldVal;
            // The field flags go to the generator as its options; a password flag, for example,
            // makes the generated appearance hide the text.
            text.Options = fieldFlags;
            if (Style.FontColor == System.Drawing.Color.Empty)
                text.TextColor = BaseColor.BLACK;
            else
            {
                text.TextColor = new BaseColor(Style.FontColor);
            }
            text.Font = bf;
            text.FontSize = Style.FontSize;
            switch (_textAlign)
            {
                case TextAlignOptions.Center:
                    text.Alignment = iTextSharp.text.Element.ALIGN_CENTER;
                    break;
                case TextAlignOptions.Right:
                    text.Alignment = iTextSharp.text.Element.ALIGN_RIGHT;
                    break;
                default:
                    text.Alignment = iTextSharp.text.Element.ALIGN_LEFT;
                    break;
            }

            // The drawing is turned by the given rotation, together with the box swap above. With
            // orientation 90 on an unturned page, a box 200 wide and 20 high is drawn as 20 by 200
            // and then turned.
            text.Rotation = rotation;
            if (Style.FillColor != System.Drawing.Color.Empty)
                text.BackgroundColor = new BaseColor(Style.FillColor);
            if (Style.BorderColor != System.Drawing.Color.Empty)
                text.BorderColor = new BaseColor(Style.BorderColor);
            // The cast truncates, so a border width of 1.9 is drawn as 1.
            text.BorderWidth = (int)Style.BorderWidth;
            switch (Style.BorderStyle)
            {
                case BorderStyles.Beveled:
                    text.BorderStyle = PdfBorderDictionary.STYLE_BEVELED;
                    break;
                case BorderStyles.Dashed:
                    text.BorderStyle = PdfBorderDictionary.STYLE_DASHED;
                    break;
                case BorderStyles.Inset:
                    text.BorderStyle = PdfBorderDictionary.STYLE_INSET;
                    break;
                case BorderStyles.Underlined:
                    text.BorderStyle = PdfBorderDictionary.STYLE_UNDERLINE;
                    break;
                default:
                    text.BorderStyle = PdfBorderDictionary.STYLE_SOLID;
                    break;
            }

            return text.GetAppearance();
        }

        /// <summary>
        /// Writes the widget's /BS border dictionary from Style. The width is truncated to an
        /// integer, and any style not listed is written as solid.
        /// </summary>
        private void SetBorderStyles(ref PdfAnnotation annot)
        {
            switch (Style.BorderStyle)
            {
                case BorderStyles.Beveled:
                    annot.BorderStyle = new PdfBorderDictionary((int)Style.BorderWidth, PdfBorderDictionary.STYLE_BEVELED);
                    break;
                case BorderStyles.Dashed:
                    annot.BorderStyle = new PdfBorderDictionary((int)Style.BorderWidth, PdfBorderDictionary.STYLE_DASHED);
                    break;
                case BorderStyles.Inset:
                    annot.BorderStyle = new PdfBorderDictionary((int)Style.BorderWidth, PdfBorderDictionary.STYLE_INSET);
                    break;
                case BorderStyles.Underlined:
                    annot.BorderStyle = new PdfBorderDictionary((int)Style.BorderWidth, PdfBorderDictionary.STYLE_UNDERLINE);
                    break;
                default:
                    annot.BorderStyle = new PdfBorderDictionary((int)Style.BorderWidth, PdfBorderDictionary.STYLE_SOLID);
                    break;
            }
        }

        /// <summary>
        /// The argument's value is replaced, not combined, so the result depends only on Metadata.
        /// Because + binds tighter than |, a hidden and locked field gets (128 + 4) | 2, which is
        /// 134. VisiblePrintDisabled gives only the lock flag, or 0.
        /// </summary>
        private int SetFieldVisibility(int visibilityFlags)
        {
            int lockFlag = 0;
            if (Metadata.Locked) lockFlag = PdfAnnotation.FLAGS_LOCKED;
            switch (Metadata.Visibility)
            {
                case VisibilityOptions.Hidden:
                    visibilityFlags = lockFlag + PdfAnnotation.FLAGS_PRINT | PdfAnnotation.FLAGS_HIDDEN;
                    break;
                case VisibilityOptions.HiddenPrintEnabled:
                    visibilityFlags = lockFlag + PdfAnnotation.FLAGS_PRINT | PdfAnnotation.FLAGS_NOVIEW;
                    break;
                case VisibilityOptions.VisiblePrintDisabled:
                    visibilityFlags = lockFlag;
                    break;
                default:
                    visibilityFlags = lockFlag + PdfAnnotation.FLAGS_PRINT;
                    break;
            }
            return visibilityFlags;
        }

        private void SetDefaultAppearance(ref PdfAnnotation annot, PdfStamper stamper, Rectangle rect)
        {
            // The page's under-content is used only to create an appearance template; nothing is
            // drawn on the page.
            PdfContentByte cb = stamper.GetUnderContent(Metadata.PageNumber);
            PdfAppearance appearance = cb.CreateAppearance(rect.Width, rect.Height);
            // The duplicate starts without content, so its content is exactly the font and colour
            // operators added next, and that content becomes the widget's /DA string.
            PdfAppearance DA = (PdfAppearance)appearance.Duplicate;
            string sFontName = GetFontFaceName(Style.FontFace);
            // FontFactory resolves the font by the name GetFontFaceName returns, and /DA refers to
            // that font.
            BaseFont bFont = iTextSharp.text.FontFactory.GetFont(sFontName).BaseFont;
            // The cap is written back into Style, so a size of 400 becomes 300 for this /DA and
            // for every later drawing that reads Style.
            if (Style.FontSize > 300)
            {
                Style.FontSize = 300;
            }
            DA.SetFontAndSize(bFont, Style.FontSize);
            if (Style.FontColor != System.Drawing.Color.Empty)
                DA.SetColorFill(new BaseColor(Style.FontColor));
            else
                DA.SetColorFill(BaseColor.BLACK);
            annot.DefaultAppearanceString = DA;

        }

        /// <summary>
        /// Loads the current value and the text settings of the field named in Metadata into this
        /// object's fields. Settings that a field does not carry keep whatever this object held
        /// before.
        /// </summary>
        private void ReadFieldSettings(AcroFields acroFields)
        {
            // GetField returns the field's value, which is stored as the default that Add and
            // GetValue later use.
            _defaultValue = acroFields.GetField(Metadata.FieldName);
            AcroFields.Item item = acroFields.GetFieldItem(Metadata.FieldName);


            if (item != null)
            {
                // The first widget is preferred. When it has no /Ff, the merged dictionary, which
                // includes the field's inherited entries, is used for the flags, /Q and /MaxLen.
                PdfDictionary dic = item.GetWidget(0);
                if (dic == null)
                {
                    dic = item.GetMerged(0);
                }

                if (dic != null)
                {
                    if (dic.GetAsNumber(PdfName.FF) == null)
                    {
                        dic = item.GetMerged(0);
                    }
                    if (dic.GetAsNumber(PdfName.FF) != null)
                    {
                        int flags = dic.GetAsNumber(PdfName.FF).IntValue;
                        // The multiline and password settings are only ever switched on here,
                        // never off, so they stay true after a field that carried them was read.
                        if ((flags & PdfFormField.FF_MULTILINE) == PdfFormField.FF_MULTILINE)
                        {
                            _multiline = true;
                        }

                        if ((flags & PdfFormField.FF_PASSWORD) == PdfFormField.FF_PASSWORD)
                        {
                            _passwordField = true;
                        }

                        // Scrolling counts as on whenever the do-not-scroll bit is clear.
                        if ((flags & PdfFormField.FF_DONOTSCROLL) != PdfFormField.FF_DONOTSCROLL)
                        {
                            _scrollText = true;
                        }

                        // A missing /Q, or any value other than center or right, reads as left.
                        iTextSharp.text.pdf.PdfNumber numberItem = dic.GetAsNumber(PdfName.Q);
                        if (numberItem != null)
                        {
                            if (numberItem.IntValue == PdfFormField.Q_CENTER)
                            {
                                _textAlign = TextAlignOptions.Center;
                            }
                            else if (numberItem.IntValue == PdfFormField.Q_RIGHT)
                            {
                                _textAlign = TextAlignOptions.Right;
                            }
                            else
                            {
                                _textAlign = TextAlignOptions.Left;
                            }
                        }
                        else
                        {
                            _textAlign = TextAlignOptions.Left;
                        }
                    }

                    // The same /MaxLen fills both the character limit and the comb count, without
                    // touching the apply markers. A negative value makes uint.Parse throw, and the
                    // calling method's catch reports it.
                    iTextSharp.text.pdf.PdfNumber maxLength = dic.GetAsNumber(PdfName.MAXLEN);
                    if (maxLength != null)
                    {
                        _characterLimit = uint.Parse(maxLength.IntValue.ToString());
                        _combCharacters = uint.Parse(maxLength.IntValue.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Maps a font resource name from a /DA string to a FontFaces value, and returns
        /// NotSupported for any name not listed. The match is case-sensitive, so "/CoBo" and
        /// "/CoBO" are different faces.
        /// </summary>
        private FontFaces GetFontFace(string fontName)
        {
            FontFaces font = FontFaces.NotSupported;
            try
            {
                switch (fontName)
                {
                    case "/Cour":
                        font = FontFaces.Courier;
                        break;
                    case "/CoBo":
                        font = FontFaces.CourierBold;
                        break;
                    case "/CoBO":
                        font = FontFaces.CourierBoldOblique;
                        break;
                    case "/CoOb":
                        font = FontFaces.CourierOblique;
                        break;
                    case "/Helv":
                        font = FontFaces.Helvetica;
                        break;
                    case "/HeBo":
                        font = FontFaces.HelveticaBold;
                        break;
                    case "/HeBO":
                        font = FontFaces.HelveticaBoldOblique;
                        break;
                    case "/HeOb":
                        font = FontFaces.HelveticaOblique;
                        break;
                    case "/TiBo":
                        font = FontFaces.TimesBold;
                        break;
                    case "/TiBI":
                        font = FontFaces.TimesBoldItalic;
                        break;
                    case "/TiIt":
                        font = FontFaces.TimesItalic;
                        break;
                    case "/TiRo":
                        font = FontFaces.TimesRoman;
                        break;
                    case "/Symb":
                        font = FontFaces.Symbol;
                        break;
                    case "/ZaDb":
                        font = FontFaces.AdobePi;
                        break;
                    default:
                        font = FontFaces.NotSupported;
                        break;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return font;
        }

        /// <summary>
        /// Copies a widget's own border, font, text colour, rotation, background colour and border
        /// colour onto the TextField that rebuilds its appearance.
        /// </summary>
        private void SetChildAppearance(ref iTextSharp.text.pdf.TextField txtField, PdfDictionary txtDic, PdfDictionary mergedDic)
        {
            // A null widget dictionary leaves txtField unchanged.
            if (txtDic != null)
            {
                if (txtDic.GetAsDict(PdfName.BS) != null)
                {
                    PdfObject objName = txtDic.GetAsDict(PdfName.BS).Get(PdfName.S);
                    // Substring(1) drops the leading slash of the PDF name, so "/D" becomes "D"; a
                    // missing /S gives the empty string and then a solid border.
                    string nameStyle = objName == null ? string.Empty : objName.ToString().Substring(1);
                    switch (nameStyle)
                    {
                        //Border Style
                        case "B":
                            txtField.BorderStyle = PdfBorderDictionary.STYLE_BEVELED;
                            break;
                        case "D":
                            txtField.BorderStyle = PdfBorderDictionary.STYLE_DASHED;
                            break;
                        case "I":
                            txtField.BorderStyle = PdfBorderDictionary.STYLE_INSET;
                            break;
                        case "U":
                            txtField.BorderStyle = PdfBorderDictionary.STYLE_UNDERLINE;
                            break;
                        default:
                            txtField.BorderStyle = PdfBorderDictionary.STYLE_SOLID;
                            break;
                    }

                    if (txtDic.GetAsDict(PdfName.BS).GetAsNumber(PdfName.W) != null)
                    {
                        int borderWidthS = txtDic.GetAsDict(PdfName.BS).GetAsNumber(PdfName.W).IntValue;
                        // Widths 2 and 3 are kept as they are; every other width, 0 included, is
                        // drawn as 1.
                        switch (borderWidthS)
                        {
                            //border width
                            case 2:
                                txtField.BorderWidth = 2;
                                break;
                            case 3:
                                txtField.BorderWidth = 3;
                                break;
                            default:
                                txtField.BorderWidth = 1;
                                break;
                        }
                    }
                }

                // /DA is read from the merged dictionary, so every kid gets the field-level font
                // and colour. The string is split on single spaces.
                PdfString defAppearance = mergedDic.GetAsString(PdfName.DA);
                if (defAppearance != null)
                {
                    string daStmt = defAppearance.ToString(), fontFaceName = null;
                    string[] daArray = daStmt.Split(' ');
                    int noOfStatements = daArray.Count();
                    // Token 0 is the font resource name, token 1 the size and token 2 the
                    // operator; the size is not applied here.
                    fontFaceName = daArray[0];
                    string fontSizeValue = daArray[1];
                    string fontOperator = daArray[2];

                    // A colour is read only when there are more than five tokens and all three
                    // parse. "/Helv 12 Tf 1 0 0 rg" has seven tokens and gives red (255, 0, 0).
                    // "/Helv 12 Tf 0 g" has five tokens, so the generator's default text colour
                    // stays.
                    if (noOfStatements > 5)
                    {
                        float convValue = 0;
                        bool isSuccess1 = float.TryParse(daArray[3], NumberStyles.Float, CultureInfo.InvariantCulture, out convValue);
                        bool isSuccess2 = float.TryParse(daArray[4], NumberStyles.Float, CultureInfo.InvariantCulture, out convValue);
                        bool isSuccess3 = float.TryParse(daArray[5], NumberStyles.Float, CultureInfo.InvariantCulture, out convValue);

                        if (isSuccess1)
                        {
                            if (isSuccess2)
                            {
                                if (isSuccess3)
                                {
                                    int r = System.Convert.ToInt32(float.Parse(daArray[3], CultureInfo.InvariantCulture) * 255);
                                    int g = System.Convert.ToInt32(float.Parse(daArray[4], CultureInfo.InvariantCulture) * 255);
                                    int b = System.Convert.ToInt32(float.Parse(daArray[5], CultureInfo.InvariantCulture) * 255);
                                    System.Drawing.Color color = System.Drawing.Color.FromArgb(r, g, b);
                                    txtField.TextColor = new BaseColor(color);
                                }
                            }
                        }
                    }

                    // Style.FontFace is overwritten with the field's font, so Style keeps that
                    // font after Add, and the lines below read it back.
                    Style.FontFace = GetFontFace(fontFaceName);
                }
                else
                {
                    // A field without /DA is drawn in Helvetica.
                    Style.FontFace = GetFontFace("/Helv");
                }
                string fNames = GetFontFaceName(Style.FontFace);
                // The font is created embedded with WinAnsi encoding, as in SetFieldAppearance.
                iTextSharp.text.pdf.BaseFont stdfont = BaseFont.CreateFont(fNames, "winansi", true);
                txtField.Font = stdfont;

                // The rotation comes from the widget's own /MK /R and is 0 when absent, which
                // matches the box rotation applied in Add's loop.
                PdfDictionary mkDic = txtDic.GetAsDict(PdfName.MK);
                PdfNumber rotationNumber = mkDic == null ? null : mkDic.GetAsNumber(PdfName.R);

                int rotation = rotationNumber == null ? 0 : rotationNumber.IntValue;
                txtField.Rotation = rotation;
                if (mkDic != null)
                {
                    // The /MK background and border colour arrays are converted by GetBaseColor;
                    // an array that is absent leaves the generator's default.
                    PdfArray backgroundColor = mkDic.GetAsArray(PdfName.BG);
                    if (backgroundColor != null)
                    {
                        txtField.BackgroundColor = GetBaseColor(backgroundColor);
                    }

                    PdfArray borderColor = mkDic.GetAsArray(PdfName.BC);
                    if (borderColor != null)
                    {
                        txtField.BorderColor = GetBaseColor(borderColor);
                    }
                }
            }
        }

        /// <summary>
        /// One entry is read as gray, four as CMYK and three as RGB, each from 0 to 1.
        /// </summary>
        private BaseColor GetBaseColor(PdfArray arr)
        {
            // The entries are converted with the invariant culture. [0.5] gives a gray, [0 0 1]
            // gives blue as RGB, and [0 0 0 1] gives CMYK black.
            iTextSharp.text.pdf.PdfObject[] cArray = arr.ToArray();
            float[] cPoints = new float[4];
            cPoints[0] = System.Convert.ToSingle(cArray[0].ToString(), CultureInfo.InvariantCulture);
            if (cArray.Length == 1) return new GrayColor(cPoints[0]);
            cPoints[1] = System.Convert.ToSingle(cArray[1].ToString(), CultureInfo.InvariantCulture);
            cPoints[2] = System.Convert.ToSingle(cArray[2].ToString(), CultureInfo.InvariantCulture);
            if (cArray.Length == 4)
            {
                cPoints[3] = System.Convert.ToSingle(cArray[3].ToString(), CultureInfo.InvariantCulture);
                return new CmykColor(cPoints[0], cPoints[1], cPoints[2], cPoints[3]);
            }
            return new BaseColor(cPoints[0], cPoints[1], cPoints[2]);

        }
    }
}
