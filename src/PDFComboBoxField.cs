/*
 * Adds, deletes, fills and reads one combo-box form field in a PDF held by a PDFDocument, using
 * iTextSharp to rewrite the document's bytes. Items are kept in an in-memory dictionary of display
 * text to export value, filled by AddItem, RemoveItem or GetItems. Add turns that dictionary into
 * an /Opt array and either creates a new field with one widget or adds a widget to an existing
 * field of the same name, redrawing that field's other widgets. Each public operation first gets a
 * reader from the document and checks the field name, type and permissions, and every write passes
 * the stamper's output to UpdateBytes. Failures return false or null and leave the reason in
 * ErrorMessage rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.IO;
using Evrinex.MultiPlatformSDK.Embed.PDFDocuments;


namespace Evrinex.MultiPlatformSDK.Embed.FormFields
{
	/// <summary>
	/// Represents an PDF combo box form field
	/// </summary>
	public class PDFComboBoxField : PDFFormField
	{
		#region "Default variables"
		/// <summary>
		/// Every operation reads the document through GetReader and replaces its bytes through
		/// UpdateBytes.
		/// </summary>
		private PDFDocument _pdfDocument;
		/// <summary>
		/// Set by each failing path and never cleared on success, so after a successful call it may
		/// still hold an earlier failure's text.
		/// </summary>
		private string _errorMessage;
		/// <summary>
		/// Decides whether a new field gets the edit bit; GetItems and SelectItem set it to true
		/// when the document's field is editable, and nothing here sets it back to false.
		/// </summary>
		private bool _editable;
		private bool _sortItems;
		/// <summary>
		/// May hold either an export value or a display text; the appearance code first looks for
		/// an item whose export value matches and otherwise treats it as display text.
		/// </summary>
		private string _defaultSelection;
		/// <summary>
		/// Key is the display text, value the export value; keys are unique, and an empty export
		/// value makes the item a plain string in /Opt instead of a pair.
		/// </summary>
		private Dictionary<string, string> _items = new Dictionary<string, string>();
		#endregion
		#region "Constant Declarations"

		/// <summary>
		/// Added to the field flags when SortItems is true, both for a new field and when an
		/// existing parent's flags are rebuilt.
		/// </summary>
		private const int FF_SORT = 524288;
		/// <summary>
		/// These texts are what callers see through ErrorMessage; each method stops at the first
		/// check that fails and stores one of them.
		/// </summary>
		private const string ERROR_MSG_FIELD_NAME_NULL_EMPTY_ADD = "Failed to add field, the field name specified is null or empty.";
		private const string ERROR_MSG_BAD_PAGE_NUMBER = "Invalid page number specified.";
		private const string ERROR_MSG_BAD_PARAMS1 = "Failed to add field, invalid field location OR size parameter(s) specified.";
		private const string ERROR_MSG_BAD_PARAMS2 = "Failed to add field, location OR size parameter(s) specified are larger than the PDF page coordinates.";
		private const string ERROR_MSG_FIELD_NAME_EXISTS_IN_OTHER_FIELDTYPE = "Failed to add field, the field name specified is already in use with a different field type.";
        private const string ERROR_MSG_BAD_DOC = "PDF Document load failed. Invalid document may have been provided.";
        private const string ERROR_MSG_FIELD_NAME_NULL_EMPTY_DELETE = "Failed to delete field, the field name specified is null or empty.";
		private const string ERROR_MSG_COMBO_FIELD_ITEM_NAME_NULL_EMPTY_ADD_ITEM = "Failed to add item to the field, the item name specified is null or empty.";
		private const string ERROR_MSG_COMBO_FIELD_EXPORT_VALUE_EXISTS_ADD_ITEM = "Failed to add item to the field, the export value specified already exists.";
		private const string ERROR_MSG_COMBO_NAME_NULL_EMPTY_ADD_SELECT_ITEM = "Failed to select the item, the specified field name is null or empty.";
		private const string ERROR_MSG_COMBO_FIELD_ITEM_NAME_NULL_EMPTY_ADD_SELECT_ITEM = "Failed to add item to the field, the specifieditem name is null or empty.";
		private const string ERROR_MSG_COMBO_FIELD_ITEM_NAME_NULL_EMPTY_REMOVE_ITEM = "Failed to remove the item from the field, the item name specified is null or empty.";
		private const string ERROR_MSG_COMBO_FIELD_ITEMS_EMPTY_ADD = "Failed to add field,the field should have at least one item.";
		private const string ERROR_MSG_COMBO_FIELD_DOES_NOT_EXISTS_SELECT_ITEM = "Failed to select item, the document does not contain specified field.";
		private const string ERROR_MSG_COMBO_FIELD_DOES_NOT_EXISTS_DELETE = "Failed to delete field, the document does not contain specified field";
		private const string ERROR_MSG_SIGNED_DOC_DELETE = "Failed to delete field, deletion of field is not permitted on a signed document.";
		private const string ERROR_MSG_SIGNED_DOC_ADD = "Failed to add field, adding field is not permitted on a signed document.";
		private const string ERROR_MSG_FIELD_NAME_NULL_EMPTY_GET_ITEMS = "Failed to get the items, the specified field name is null or empty.";
		private const string ERROR_MSG_LIST_FIELD_DOES_NOT_EXISTS_GET_ITEMS = "Failed to get  items, the document does not contain the specified field.";
		private const string ERROR_MSG_FIELD_READ_ONLY_SELECT_ITEM = "Failed to  select item, the specified field is read only.";
		private const string ERROR_MSG_FIELD_NAME_NULL_EMPTY_GET_SELECTED_ITEM = "Failed to get the selected  item, the specified field name is null or empty.";
		private const string ERROR_MSG_COMBO_FIELD_DOES_NOT_EXISTS_GET_SELECTED_ITEM = "Failed to get the selected item, the document does not contain the specified field.";
		private const string ERROR_MSG_ADOBE_CLONE_FIELD_NOT_SUPPORTED = "Failed to add field, field with same name which was created in other PDF creator already exist.";
		private const string ERROR_MSG_PERMISSIONS = "Failed to perform requested operation, the document does not have required permissions.";
        private const string ERROR_MSG_COMBO_FIELD_EDITABLE_NOT_ALLOWED = "Failed to select the specified field, the specified field does not allow user to enter custom text.";
		#endregion
		/// <summary>
		/// Only the document is stored; the Metadata and Style that the operations read are not set
		/// here and must be filled in before Add.
		/// </summary>
		public PDFComboBoxField(PDFDocument pdfDocument)
		{
			_pdfDocument = pdfDocument;
		}
		
		/// <summary>
		/// Gets or sets the default selection's export value in the combo-box field 
		/// </summary>
		public string DefaultSelection
		{
			get { return _defaultSelection; }
			set { _defaultSelection = value; }
		}
		/// <summary>
		/// Gets or sets a value that indicates whether this field adds editable capabality or not
		/// </summary>
		public bool Editable
		{
			// Besides the caller, GetItems and SelectItem also set this to true when the field in
			// the document carries both the combo and edit bits.
			get { return _editable; }
			set { _editable = value; }
		}
		/// <summary>
		/// Gets or sets a value that indicates whether the field's items are sorted or not
		/// </summary>
		public bool SortItems
		{
			// Items are written to /Opt in dictionary enumeration order either way; this only sets
			// the sort flag for the viewer.
			get { return _sortItems; }
			set { _sortItems = value; }
		}
		/// <summary>
		/// Gets the last error message. 
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				// Read it only after a call returns false or null, since it is not reset by calls
				// that succeed.
				return _errorMessage;
			}
		}

		/// <summary>
		/// Adds this field to the associated PDF document with the specified field settings
		/// </summary>
		/// <returns>true if successful, otherwise false</returns>
		public override bool Add() 
		{
			// comboItemValues holds the display texts at the same indexes as the /Opt entries
			// built later, so the appearance code can match a selection to its position.
			PdfReader reader = null;
			string[] comboItemValues=null;
			byte[] buffer=null;
			try
			{
				#region "Local Variable Declarations"
				// Metadata coordinates are measured from the top of the page; they are flipped
				// into PDF space when the rectangle is built.
				float x = this.Metadata.StartingX;									// New Field Parameter(s)
				float y = this.Metadata.StartingY;									// New Field Parameter(s)
				float width = this.Metadata.Width;									// New Field Parameter(s)
				float height = this.Metadata.Height;								// New Field Parameter(s)
				float x1 = x + width;												// X2 value of Rectangle with respect to new Field Parameter(s)
				float y1 = y + height;												// Y2 value of Rectangle with respect to new Field Parameter(s)

				float pdfPageHeight = 0;											// PDF Page Information
				float pdfPageWidth = 0;												// PDF Page Information
				#endregion
				// Any failure to get a reader is reported as ERROR_MSG_BAD_DOC, not as the
				// exception's own text.
				try
				{
					reader = _pdfDocument.GetReader();
				}
				catch
				{
                    _errorMessage = ERROR_MSG_BAD_DOC;
                    return false;
                }
				#region "Invalid Parameter Checks"

				//Check Signed Document
				List<string> signatures = _pdfDocument.GetFieldList(FieldTypes.SignedSignature);
				// A single signed signature field is enough to stop the add, before anything is
				// written.
				if (signatures != null && signatures.Count > 0)
				{
					this._errorMessage = ERROR_MSG_SIGNED_DOC_ADD;
					return false;
				}
				//Check Min Data
				if (string.IsNullOrEmpty(Metadata.FieldName))
				{
					this._errorMessage = ERROR_MSG_FIELD_NAME_NULL_EMPTY_ADD;
					return false;
				}
				//Check Page Number
				if (this._pdfDocument.PageExists(Metadata.PageNumber) == false)
				{
					this._errorMessage = ERROR_MSG_BAD_PAGE_NUMBER;
					return false;
				}
				// A name not yet in the document counts as a combo box, so both a new name and an
				// existing combo box pass; any other existing type fails.
				FieldTypesEx fieldType = this._pdfDocument.GetFieldType(Metadata.FieldName);
				if (fieldType == FieldTypesEx.None)
				{
					fieldType = FieldTypesEx.ComboBox;
				}
				switch (fieldType)
				{
					case FieldTypesEx.ComboBox:
						break;
					default:
						this._errorMessage=ERROR_MSG_FIELD_NAME_EXISTS_IN_OTHER_FIELDTYPE; 
						return false;
				}

				// Items must have been supplied through AddItem or loaded by GetItems before Add
				// is called.
				if (_items.Count == 0)
				{
					this._errorMessage = ERROR_MSG_COMBO_FIELD_ITEMS_EMPTY_ADD;
					return false;
				}
				// Sizes are taken with rotation applied, so they are the page as displayed; a 612
				// by 792 page rotated 90 gives width 792 and height 612.
				Rectangle rectPage = reader.GetPageSizeWithRotation(this.Metadata.PageNumber);
				pdfPageHeight = rectPage.Top - rectPage.Bottom;
				pdfPageWidth = rectPage.Right - rectPage.Left;
				// The origin may be exactly zero, but a zero or negative width or height is
				// rejected.
				if (x < 0 || y < 0 || height <= 0 || width <= 0)
				{
					this._errorMessage = ERROR_MSG_BAD_PARAMS1;
					return false;
				}
				// The whole box must lie on the page, touching the edge is allowed; on a page 612
				// wide, x 600 with width 20 reaches 620 and fails.
				if (x > (pdfPageWidth) || y > pdfPageHeight || (x + width) > (pdfPageWidth) || (y + height) > pdfPageHeight)
				{
					this._errorMessage = ERROR_MSG_BAD_PARAMS2;
					return false;
				}
				// The permission check comes after the parameter checks, so a bad size or page is
				// reported even on a locked document.
				if (!_pdfDocument.DocumentChangesAllowed)
				{
					this._errorMessage = ERROR_MSG_PERMISSIONS;
					return false;
				}
				#endregion
				// An item with an empty export value becomes a plain string, any other becomes
				// [export, display]; ("Red","R") gives ["R","Red"] and ("Blue","") gives "Blue".
				// The test is for the empty string only, so a null export value takes the array
				// branch.
				int count = 0;
				comboItemValues = new string[_items.Count];
				PdfArray opts = new PdfArray();
				foreach (KeyValuePair<string, string> item in _items)
				{
					if(item.Value==string.Empty)
					{
						opts.Add(new PdfString(item.Key));
					}
					else
					{
						PdfArray a = new PdfArray();
						a.Add(new PdfString(item.Value));
						a.Add(new PdfString(item.Key));
						opts.Add(a);
					}
					comboItemValues[count] = item.Key; 
					count++; 
				}
				// ms receives the rewritten document and is disposed in the finally block whether
				// the add succeeds, fails or throws.
				MemoryStream ms = new MemoryStream();
				try
				{
					
					// A version of '\0' keeps the reader's PDF version, and false means the whole
					// document is rewritten rather than appended to, unlike SelectItem.
					PdfStamper stamper = new PdfStamper(reader, ms,'\0',false);
					// The top edge is pdfPageHeight - y and the bottom pdfPageHeight - y1; with
					// page height 792, y 100 and height 20 the box runs from 692 down to 672.
					Rectangle rect = new Rectangle(x, pdfPageHeight - y, x1, pdfPageHeight - y1);
					AcroFields fds = stamper.AcroFields;
					// A null item means no field of this name exists yet, which selects the create
					// branch; otherwise the new widget is attached to the existing field.
					AcroFields.Item fField = fds.GetFieldItem(Metadata.FieldName);
					TextField kidField;
					if (fField == null)
					{
						// Display texts become the initial options here. The next line then replaces
						// /Opt with the array that also carries export values.
						PdfFormField ffield = PdfFormField.CreateCombo(stamper.Writer, _editable, comboItemValues, 0);
						ffield.Put(PdfName.OPT, opts);
						// The stored name is trimmed, while every lookup in this class uses
						// Metadata.FieldName as given.
						ffield.Put(PdfName.T, new PdfString(Metadata.FieldName.Trim()));
						if (!string.IsNullOrEmpty(Metadata.Tooltip))
						{
							ffield.Put(PdfName.TU, new PdfString(Metadata.Tooltip.Trim()));
						}
						// Each SetFieldFlags call adds its bit to those already set, so read-only,
						// required and sort combine.
						if (Metadata.ReadOnly)
						{
							ffield.SetFieldFlags(PdfFormField.FF_READ_ONLY);
						}
						if (Metadata.Required)
						{
							ffield.SetFieldFlags(PdfFormField.FF_REQUIRED);
						}
						if (_sortItems == true)
						{
							ffield.SetFieldFlags(FF_SORT);
						}
						// The same string goes into /DV and /V, so the field shows it until a user
						// picks another item; it is written as given, export value or display
						// text.
						if (!string.IsNullOrEmpty(_defaultSelection))
						{
							ffield.DefaultValueAsString = _defaultSelection;
							ffield.ValueAsString = _defaultSelection;
						}

						// The widget is linked to ffield through /Parent and becomes its only kid;
						// ffield is handed to AddAnnotation after /Kids is set.
						PdfAnnotation annot = new PdfAnnotation(stamper.Writer, rect);
						annot.Put(PdfName.TYPE, PdfName.ANNOT);
						annot.Put(PdfName.SUBTYPE, PdfName.WIDGET);
						annot.Put(PdfName.PARENT, ffield.IndirectReference);
						// SetAppearance must run before the widget is added, since it writes the
						// widget's /AP, /MK, /DA, border, rotation and flags.
						SetAppearance(ref annot, stamper, rect, comboItemValues);
						stamper.AddAnnotation(annot, Metadata.PageNumber);
						PdfArray ar = new PdfArray();
						ar.Add(annot.IndirectReference);
						ffield.Put(PdfName.KIDS, ar);
						stamper.AddAnnotation(ffield, Metadata.PageNumber);
					}
					else // Add new combo box field to existing field.
					{
						// annot1 gets its look now, but its /Parent is taken later from the first
						// existing kid.
						PdfAnnotation annot1 = new PdfAnnotation(stamper.Writer, rect);
						annot1.Put(PdfName.TYPE, PdfName.ANNOT);
						annot1.Put(PdfName.SUBTYPE, PdfName.WIDGET);
						SetAppearance(ref annot1, stamper, rect, comboItemValues);
						// GetMerged(0) combines the first widget with its ancestors; only a field
						// whose widgets sit under a separate parent dictionary yields a /Parent
						// here, any other layout goes to the error branch.
						PdfDictionary merged = fField.GetMerged(0);
						PdfDictionary parent = merged.GetAsDict(PdfName.PARENT);
						if (parent != null)
						{
							// Here the tooltip is written even when empty, unlike the new-field
							// path, which skips an empty one.
							parent.Put(PdfName.TU, new PdfString(this.Metadata.Tooltip));

							// The flags are rebuilt from scratch, not merged, so any other bits
							// the existing parent held are dropped. For example, read-only,
							// non-editable and required gives FF_READ_ONLY + FF_COMBO +
							// FF_REQUIRED.
							int flags = 0;
							if (this.Metadata.ReadOnly)
								flags += PdfFormField.FF_READ_ONLY;
							if (_editable)
							{
								flags += PdfFormField.FF_COMBO + PdfFormField.FF_EDIT;
							}
							else
							{
								flags += PdfFormField.FF_COMBO;
							}
							if (this._sortItems == true)
							{
								flags += FF_SORT;
							}
							if (this.Metadata.Required)
							{
								flags += PdfFormField.FF_REQUIRED;
							}

							// /Opt is replaced with this instance's items; /DV and /V change only
							// when a default selection is set, otherwise the old value stays.
							parent.Put(PdfName.FF, new PdfNumber(flags));
							parent.Put(PdfName.OPT, opts);
							if (!string.IsNullOrEmpty(_defaultSelection))
							{
								parent.Put(PdfName.DV, new PdfString(_defaultSelection));
								parent.Put(PdfName.V, new PdfString(_defaultSelection));
							}
						}
						else
						{
							// Even on this failure the stamper is closed and its output replaces
							// the document's bytes before false is returned.
							this._errorMessage = ERROR_MSG_ADOBE_CLONE_FIELD_NOT_SUPPORTED;
							stamper.Close();
							buffer = ms.ToArray();
							_pdfDocument.UpdateBytes(buffer);
							return false;
						}

						// Each existing widget is redrawn with the new choices, keeping its own
						// rectangle, rotation, border and colours and the parent's /DA.
						PdfArray kids = merged.GetAsArray(PdfName.KIDS);
						if (kids != null)
						{


							for (int i = 0; i < kids.Size; i++)
							{
								PdfDictionary kid = kids.GetAsDict(i);
								if (kid != null)
								{
									PdfArray kidRect = kid.GetAsArray(PdfName.RECT);
									PdfDictionary mk = kid.GetAsDict(PdfName.MK);
									// Rotation comes from /MK /R and is 0 when that entry or /MK
									// itself is absent.
									int angle = 0;
									if (mk != null && mk.GetAsNumber(PdfName.R) != null)
										angle = mk.GetAsNumber(PdfName.R).IntValue;
									// Rectangle coordinates are parsed from their printed text, which
									// PDF writes with a point whatever the culture.
									Rectangle boundaryKid = new Rectangle(float.Parse(kidRect[0].ToString(), CultureInfo.InvariantCulture)
														, float.Parse(kidRect[1].ToString(), CultureInfo.InvariantCulture)
														, float.Parse(kidRect[2].ToString(), CultureInfo.InvariantCulture)
														, float.Parse(kidRect[3].ToString(), CultureInfo.InvariantCulture));
									// /Rect is in the page's own space, and the drawing's box is
									// the box before its turn.
									if (angle % 180 != 0)
										boundaryKid = boundaryKid.Rotate();

									// The TextField is only an appearance generator; just the /AP
									// of its combo field is copied back to the kid.
									kidField = new TextField(stamper.Writer, boundaryKid, this.Metadata.FieldName);
									kidField.Rotation = angle;
									SetChildAppearance(ref kidField, kid, parent);
									if (mk != null)
									{
										PdfArray arrBackground = mk.GetAsArray(PdfName.BG);
										if (arrBackground != null)
										{
											kidField.BackgroundColor = GetBaseColor(arrBackground);
										}
										PdfArray arrBorder = mk.GetAsArray(PdfName.BC);
										if (arrBorder != null)
										{
											kidField.BorderColor = GetBaseColor(arrBorder);
										}
									}
									// With items Red→R and Blue→B, a default of "B" finds "Blue"
									// at index 1; a default of "Blue" has no export match and
									// IndexOf still finds 1; "X" gives -1.
									kidField.Choices = comboItemValues;
									if (!string.IsNullOrEmpty(_defaultSelection))
									{
										string selectionText = _items.FirstOrDefault(pair => pair.Value == _defaultSelection).Key;
										if (!string.IsNullOrEmpty(selectionText))
										{
											kidField.ChoiceSelection = Array.IndexOf(comboItemValues, selectionText);
										}
										else
										{
											kidField.ChoiceSelection = Array.IndexOf(comboItemValues, this._defaultSelection);
										}                                       
									}
									PdfFormField ff = kidField.GetComboField();

									// If the generator gives no /AP, an empty dictionary replaces
									// the kid's old appearance.
									PdfDictionary ap = ff.GetAsDict(PdfName.AP);
									if (ap == null)
									{
										ap = new PdfDictionary();
									}

									kid.Put(PdfName.AP, ap);

								}
							}

					
						}
						// The new widget joins the kids list and copies the first kid's /Parent,
						// so it belongs to the same field as the existing widgets.
						kids.Add(annot1.IndirectReference);
						PdfDictionary firstKid = kids.GetAsDict(0);
						annot1.Put(PdfName.PARENT, firstKid.Get(PdfName.PARENT));
						stamper.AddAnnotation(annot1, this.Metadata.PageNumber);
					}
					// Closing the stamper writes the document into ms, which then replaces the
					// document's bytes.
					stamper.Close();
					buffer = ms.ToArray();
					_pdfDocument.UpdateBytes(buffer);
					// Items are dropped after a successful add, so another Add on this instance
					// needs its items supplied again.
					_items.Clear();
					this.ClearAll();
					return true;
				}
				finally
				{
					if (ms != null)
						ms.Dispose();
				}
			}
			catch (Exception ex)
			{
				// Any exception raised while adding, including from iTextSharp, is turned into a
				// false return with its message kept.
				_errorMessage = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Deletes this field from the associated PDF document.
		/// </summary>
		/// <returns>true - if successful, otherwise false</returns>
		public override bool Delete()
		{
			// Checks run in this order: signatures, name, existence, type, document, permissions;
			// the first failure decides the message.
			try
			{
				// Check Signed Documnet.
				List<string> signatures = _pdfDocument.GetFieldList(FieldTypes.SignedSignature);
				if (signatures != null && signatures.Count > 0)
				{
					this._errorMessage = ERROR_MSG_SIGNED_DOC_DELETE;
					return false;
				}
				if (string.IsNullOrEmpty(Metadata.FieldName))
				{
					this._errorMessage = ERROR_MSG_FIELD_NAME_NULL_EMPTY_DELETE;
					return false;
				}
				if (_pdfDocument.GetFieldType(Metadata.FieldName) == FieldTypesEx.None)
				{
					this._errorMessage = ERROR_MSG_COMBO_FIELD_DOES_NOT_EXISTS_DELETE;
					return false;
				}

				FieldTypesEx fieldType = _pdfDocument.GetFieldType(Metadata.FieldName);
				if (fieldType != FieldTypesEx.ComboBox)
				{
					this._errorMessage = ERROR_MSG_FIELD_NAME_EXISTS_IN_OTHER_FIELDTYPE;
					return false;
				}
				if (_pdfDocument == null)
				{
					this._errorMessage = ERROR_MSG_BAD_DOC;
					return false;
				}
				if (!_pdfDocument.DocumentChangesAllowed)
				{
					this._errorMessage = ERROR_MSG_PERMISSIONS;
					return false;
				}
				// The removal itself and its result come from DeleteFormField.
				return DeleteFormField(_pdfDocument);
			}
			catch (Exception ex)
			{
				_errorMessage = ex.Message;
				return false;
			}
		}

		/// <summary>
		///  Add a new item to the field.  
		/// </summary>
		/// <param name="itemText">Text to be displayed for the new item</param>
		/// <param name="exportValue">Value returned when this item selected</param>
		/// <returns>true if item added successfully, otherwise false</returns>
		public bool AddItem(string itemText, string exportValue)
		{
			try
			{
				// Only the display text is required; an empty export value skips the duplicate
				// check, so several items may share an empty export value.
				if (string.IsNullOrEmpty(itemText))
				{
					this._errorMessage = ERROR_MSG_COMBO_FIELD_ITEM_NAME_NULL_EMPTY_ADD_ITEM;
					return false;
				}

				if (!string.IsNullOrEmpty(exportValue) && _items.ContainsValue(exportValue))
				{
					this._errorMessage = ERROR_MSG_COMBO_FIELD_EXPORT_VALUE_EXISTS_ADD_ITEM;
					return false;
				}
				// Dictionary.Add throws on a repeated display text; the catch below turns that
				// into false with the exception's message.
				_items.Add(itemText, exportValue);
				return true;
			}
			catch (Exception ex)
			{
				_errorMessage = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Remove the specified item from the list, only works for explicitly added items
		/// </summary>
		/// <param name="itemText">Text of the item that is to be removed from the combo box field</param>
		/// <returns>true if item successfully removed, otherwise false</returns>
		public bool RemoveItem(string itemText)
		{
			try
			{
				if (string.IsNullOrEmpty(itemText))
				{
					this._errorMessage = ERROR_MSG_COMBO_FIELD_ITEM_NAME_NULL_EMPTY_REMOVE_ITEM;
					return false;
				}
				// Remove returns false for an absent key, which is ignored, so removing an unknown
				// item still reports success.
				_items.Remove(itemText);
				return true;
			}
			catch (Exception ex)
			{
				_errorMessage = ex.Message;
				return false;
			}
		}

        /// <summary>
		/// selects specified item into the field
		/// </summary>
		/// <param name="itemText">Item to be selected</param>
		/// <param name="exportValue">item value that has to be embeded into the file</param>
		/// <returns>true if selection successful, otherwise false</returns>
		public bool SelectItem(string itemText, string exportValue)
		{
            PdfReader reader = null;
			try
			{
				
				// Reader, name, existence, type, item text, read-only state and fill permission
				// are checked in that order before anything is written.
				try
				{
					reader = _pdfDocument.GetReader();
				}
				catch
				{
                    _errorMessage = ERROR_MSG_BAD_DOC;
                    return false;
                }
				if (string.IsNullOrEmpty(Metadata.FieldName))
				{
					this._errorMessage = ERROR_MSG_COMBO_NAME_NULL_EMPTY_ADD_SELECT_ITEM;
					return false;
				}
				
				if (_pdfDocument.GetFieldType(Metadata.FieldName) == FieldTypesEx.None)
				{
					this._errorMessage = ERROR_MSG_COMBO_FIELD_DOES_NOT_EXISTS_SELECT_ITEM;
					return false;
				}
				FieldTypesEx fieldType = _pdfDocument.GetFieldType(Metadata.FieldName);
				if (fieldType != FieldTypesEx.ComboBox)
				{
					this._errorMessage = ERROR_MSG_FIELD_NAME_EXISTS_IN_OTHER_FIELDTYPE;
					return false;
				}
				if (string.IsNullOrEmpty(itemText))
				{
					this._errorMessage = ERROR_MSG_COMBO_FIELD_ITEM_NAME_NULL_EMPTY_ADD_SELECT_ITEM;
					return false;
				}
				// IsReadOnly looks at the field in the document, not at Metadata.ReadOnly.
				if (IsReadOnly(_pdfDocument))
				{
					this._errorMessage = ERROR_MSG_FIELD_READ_ONLY_SELECT_ITEM;
					return false;
				}
				if (!_pdfDocument.FormFieldFillingAllowed)
				{
					this._errorMessage = ERROR_MSG_PERMISSIONS;
					return false;
				}

				// The field is known to exist here because GetFieldType did not return None.
				AcroFields.Item fField = reader.AcroFields.GetFieldItem(Metadata.FieldName);
				PdfDictionary merged = fField.GetMerged(0);
				PdfNumber flags = merged.GetAsNumber(PdfName.FF);
				bool fieldEditable = false;
				if (flags != null)
				{
					// Editable is set only when both the combo and edit bits are present. It is
					// never cleared here, so an earlier true persists on this instance; the
					// selection itself follows the field's own bits.
					if ((flags.IntValue & (PdfFormField.FF_COMBO + PdfFormField.FF_EDIT)) == (PdfFormField.FF_COMBO + PdfFormField.FF_EDIT))
					{
						_editable = true;
						fieldEditable = true;
					}
				}
				using (MemoryStream byteStream = new MemoryStream())
				{
					// Valid choices come from the document's own options, not from this instance's
					// _items.
					string[] array = reader.AcroFields.GetListOptionDisplay(Metadata.FieldName);
					List<string> itemList = new List<string>();
					if (array != null)
						itemList = array.ToList();
					// Free text is accepted only when the field has both combo and edit bits;
					// otherwise itemText must be one of the displayed options.
					if (fieldEditable || itemList.Contains(itemText))
					{
						// true opens the stamper in append mode, so the new value is added as an
						// incremental update after the existing bytes.
						PdfStamper stamper = new PdfStamper(reader, byteStream,'\0', true);
						// With Red→R listed, ("Red","R") writes "R" and ("Red","") writes "Red";
						// ("Green","G") on an editable field writes "Green" and ignores the export
						// value.
						if (itemList.Contains(itemText))
						{
							if (string.IsNullOrEmpty(exportValue))
								stamper.AcroFields.SetField(this.Metadata.FieldName, itemText);
							else
								stamper.AcroFields.SetField(this.Metadata.FieldName, exportValue);
						}
						else
						{
							stamper.AcroFields.SetField(this.Metadata.FieldName, itemText);
						}
						stamper.Close();
						_pdfDocument.UpdateBytes(byteStream.ToArray());
					}
					else
					{
						_errorMessage = ERROR_MSG_COMBO_FIELD_EDITABLE_NOT_ALLOWED;
						return false;
					}
				}
				// Reached only when the stamper output was written back, since the other branch
				// returns false.
				return true;
			}
			catch (Exception ex)
			{
				_errorMessage = ex.Message;
				return false;
			}
		}

				
		/// <summary>
		/// Get the list of available items of specified combo box.
		/// Items will be returned with item text as dictionary key and export value as dictionary value.
		/// </summary>
		/// <returns>List of available items on success, otherwise null</returns>
		public Dictionary<string, string> GetItems()
		{
			PdfReader reader = null;
			try
			{
				try
				{
					reader = _pdfDocument.GetReader();
				}
				catch
				{
                    _errorMessage = ERROR_MSG_BAD_DOC;
                    return null;
                }
				
				if (string.IsNullOrEmpty(Metadata.FieldName))
				{
					this._errorMessage = ERROR_MSG_FIELD_NAME_NULL_EMPTY_GET_ITEMS;
					return null;
				}
				if (_pdfDocument.GetFieldType(Metadata.FieldName) == FieldTypesEx.None)
				{
					this._errorMessage = ERROR_MSG_LIST_FIELD_DOES_NOT_EXISTS_GET_ITEMS;
					return null;
				}
				FieldTypesEx fieldType = _pdfDocument.GetFieldType(Metadata.FieldName);
				if (fieldType != FieldTypesEx.ComboBox)
				{
					this._errorMessage = ERROR_MSG_FIELD_NAME_EXISTS_IN_OTHER_FIELDTYPE;
					return null;
				}
				AcroFields.Item fField = reader.AcroFields.GetFieldItem(Metadata.FieldName);
				PdfDictionary merged = fField.GetMerged(0);
				PdfNumber flags = merged.GetAsNumber(PdfName.FF);
				if (flags != null)
				{
					// Same side effect as in SelectItem: an editable field sets _editable to true
					// on this instance.
					if ((flags.IntValue & (PdfFormField.FF_COMBO + PdfFormField.FF_EDIT)) == (PdfFormField.FF_COMBO + PdfFormField.FF_EDIT))
					{
						_editable = true;
					}
				}
				// Display and export options are read as two parallel arrays, matched by index in
				// the loop below.
				string[] listOfDisplayItem = reader.AcroFields.GetListOptionDisplay(Metadata.FieldName);
				string[] listOfExportItem = reader.AcroFields.GetListOptionExport(Metadata.FieldName);
				if (listOfDisplayItem != null)
				{
					for (int i = 0; i < listOfDisplayItem.Count(); i++)
					{
						// Items read from the document are stored in the instance's own dictionary,
						// replacing an item of the same text, so a later Add can use them. This
						// assumes the export list is at least as long as the display list.
						_items[listOfDisplayItem[i]] = listOfExportItem[i];
					}
					// The instance's own dictionary is returned, not a copy, so items already
					// added locally are included and caller changes affect a later Add.
					return _items;
				}
				// Null here means the field lists no display options.
				return null;
			}
			catch (Exception ex)
			{
				_errorMessage = ex.Message;
				return null;
			}
		}

		/// <summary>
		/// Get the selected item from specified combo box.
		/// </summary>
		/// <returns>Selected Item on success, otherwise null</returns>
		public string GetSelectedItem()
		{
			PdfReader reader = null;
			try
			{
				try
				{
					reader = _pdfDocument.GetReader();
				}
				catch
				{
                    _errorMessage = ERROR_MSG_BAD_DOC;
                    return null;
                }
				
				if (string.IsNullOrEmpty(Metadata.FieldName))
				{
					this._errorMessage = ERROR_MSG_FIELD_NAME_NULL_EMPTY_GET_SELECTED_ITEM;
					return null;
				}
				if (_pdfDocument.GetFieldType(Metadata.FieldName) == FieldTypesEx.None)
				{
					this._errorMessage = ERROR_MSG_COMBO_FIELD_DOES_NOT_EXISTS_GET_SELECTED_ITEM;
					return null;
				}
				FieldTypesEx fieldType = _pdfDocument.GetFieldType(Metadata.FieldName);
				if (fieldType != FieldTypesEx.ComboBox)
				{
					this._errorMessage = ERROR_MSG_FIELD_NAME_EXISTS_IN_OTHER_FIELDTYPE;
					return null;
				}
				// Returns the field's value as stored, which after SelectItem is either the export
				// value or the display text that was written.
				return reader.AcroFields.GetField(Metadata.FieldName);
			}
			catch (Exception ex)
			{
				_errorMessage = ex.Message;
				return null;
			}
		}
		#region "Support functions"
		/// <summary>
		/// Builds the widget's look from Style and Metadata: a TextField combo supplies /AP, while
		/// /MK colours, border, /DA, rotation and flags are set on the annotation directly.
		/// </summary>
		private void SetAppearance(ref PdfAnnotation annot, PdfStamper stamper, Rectangle rect, string[] comboItemValues)
		{
			// rect is as shown on the rotated page, and the drawing's box is the box before its
			// turn, so it is turned when the field turns a quarter on the page.
			TextField kidField = new TextField(stamper.Writer,
				(int)Metadata.Orientation % 180 != 0 ? rect.Rotate() : rect, Metadata.FieldName);
			kidField.Choices = comboItemValues;
			if (!string.IsNullOrEmpty(_defaultSelection))
			{
				string selectionText = _items.FirstOrDefault(x => x.Value == _defaultSelection).Key;
				if (!string.IsNullOrEmpty(selectionText))
				{
					kidField.ChoiceSelection = Array.IndexOf(comboItemValues, selectionText);
				}
				else
				{
					kidField.ChoiceSelection = Array.IndexOf(comboItemValues, this._defaultSelection);
				}  
			} 	
			// An empty fill colour gives white, so the widget always has a background.
			if (Style.FillColor == System.Drawing.Color.Empty)
			{
				kidField.BackgroundColor = BaseColor.WHITE;    
				annot.MKBackgroundColor = BaseColor.WHITE;	

			}
			else
			{
				kidField.BackgroundColor = new BaseColor(Style.FillColor);
				annot.MKBackgroundColor = new BaseColor(Style.FillColor);	
			}

			// With no border colour set, neither the generator nor /MK gets one.
			if (Style.BorderColor != System.Drawing.Color.Empty)
			{
				kidField.BorderColor = new BaseColor(Style.BorderColor);
				annot.MKBorderColor = new BaseColor(Style.BorderColor);	
			}
			// Any style not listed, including an unset one, becomes solid; border width is
			// truncated, so 1.5 becomes 1.
			switch (Style.BorderStyle)
			{
				case BorderStyles.Beveled:
					kidField.BorderStyle = PdfBorderDictionary.STYLE_BEVELED;
					annot.BorderStyle = new PdfBorderDictionary((int)Style.BorderWidth,PdfBorderDictionary.STYLE_BEVELED);
					break;
				case BorderStyles.Dashed:
					kidField.BorderStyle = PdfBorderDictionary.STYLE_DASHED;
					annot.BorderStyle = new PdfBorderDictionary((int)Style.BorderWidth,PdfBorderDictionary.STYLE_DASHED);
					break;
				case BorderStyles.Inset:
					kidField.BorderStyle = PdfBorderDictionary.STYLE_INSET;
					annot.BorderStyle = new PdfBorderDictionary((int)Style.BorderWidth,PdfBorderDictionary.STYLE_INSET);
					break;
				case BorderStyles.Underlined:
					kidField.BorderStyle = PdfBorderDictionary.STYLE_UNDERLINE;
					annot.BorderStyle = new PdfBorderDictionary((int)Style.BorderWidth,PdfBorderDictionary.STYLE_UNDERLINE);
					break;
				default:
					kidField.BorderStyle = PdfBorderDictionary.STYLE_SOLID;
					annot.BorderStyle = new PdfBorderDictionary((int)Style.BorderWidth,PdfBorderDictionary.STYLE_SOLID);
					break;
			}
			kidField.BorderWidth = (int)Style.BorderWidth;

			// The under-content layer is used only to create an appearance template of the
			// widget's size; the font is looked up by the name GetFontFaceName returns.
			PdfContentByte cb = stamper.GetUnderContent(Metadata.PageNumber);
            string fontName = GetFontFaceName(this.Style.FontFace);
            BaseFont bf = FontFactory.GetFont(fontName).BaseFont;
			PdfAppearance appearance = cb.CreateAppearance(rect.Width, rect.Height);
            PdfAppearance defaultAppearance = (PdfAppearance)appearance.Duplicate;

			// The cap writes back into Style, so a size of 400 stays 300 for later uses of the
			// same Style.
			if (Style.FontSize >= 300)
			{
				Style.FontSize = 300;
			}
			// defaultAppearance holds only the font, size and fill colour and becomes the widget's
			// /DA string.
			defaultAppearance.SetFontAndSize(bf, Style.FontSize);
            defaultAppearance.SetColorFill(new BaseColor(Style.FontColor));
			kidField.Font = bf;
			kidField.FontSize = Style.FontSize;
			kidField.TextColor = new BaseColor(Style.FontColor);
			annot.DefaultAppearanceString = defaultAppearance;

			// Field orientation and page rotation add up: 90 on a page rotated 90 gives 180.
			annot.MKRotation = (int)Metadata.Orientation + stamper.Reader.GetPageRotation(Metadata.PageNumber);
			kidField.Rotation = (int)Metadata.Orientation + stamper.Reader.GetPageRotation(Metadata.PageNumber);

			// The lock bit is added to every visibility choice; since + binds tighter than |,
			// lockStatus + FLAGS_PRINT is computed first and the second flag is OR'd in.
			int lockStatus=0;
			if (Metadata.Locked)
			{
				lockStatus=PdfAnnotation.FLAGS_LOCKED;
			}
			switch (Metadata.Visibility)
			{
				case VisibilityOptions.Hidden:
					annot.Flags = lockStatus + PdfAnnotation.FLAGS_PRINT | PdfAnnotation.FLAGS_HIDDEN;
					kidField.Visibility = PdfAnnotation.FLAGS_PRINT | PdfAnnotation.FLAGS_HIDDEN;
					break;

				case VisibilityOptions.HiddenPrintEnabled:
					annot.Flags = lockStatus + PdfAnnotation.FLAGS_PRINT | PdfAnnotation.FLAGS_NOVIEW;
					kidField.Visibility = PdfAnnotation.FLAGS_PRINT | PdfAnnotation.FLAGS_NOVIEW;
					break;

				// Neither print nor view bit is set here, and the generator keeps its default
				// visibility.
				case VisibilityOptions.VisiblePrintDisabled:
					annot.Flags = lockStatus;
					break;

				case VisibilityOptions.Visible:
					annot.Flags = lockStatus + PdfAnnotation.FLAGS_PRINT;
					kidField.Visibility = PdfAnnotation.FLAGS_PRINT;
					break;
			}

			// The generated /AP replaces whatever appearance the annotation had.
			PdfFormField ff = kidField.GetComboField();
			PdfDictionary ap = ff.GetAsDict(PdfName.AP);
			annot.Put(PdfName.AP, ap);
		}

		private BaseColor GetBaseColor(PdfArray arr)
		{
			// Components are read as printed numbers from 0 to 1: [0.5] gives gray 0.5, [0 0 1]
			// gives blue and four values give CMYK.
			PdfObject[] val = arr.ToArray();
			// One array entry is read as gray, four as CMYK and three as RGB.
			float[] vals = new float[4];
			vals[0] = Convert.ToSingle(val[0].ToString(), CultureInfo.InvariantCulture);
			if (val.Length == 1) return new GrayColor(vals[0]);
			vals[1] = Convert.ToSingle(val[1].ToString(), CultureInfo.InvariantCulture);
			vals[2] = Convert.ToSingle(val[2].ToString(), CultureInfo.InvariantCulture);
			if (val.Length == 4)
			{
				vals[3] = Convert.ToSingle(val[3].ToString(), CultureInfo.InvariantCulture);
				return new CmykColor(vals[0], vals[1], vals[2], vals[3]);
			}

			return new BaseColor(vals[0], vals[1], vals[2]);
		}
		/// <summary>
		/// To Set Child Field Appearance like Font size, Font Face, Border and BG etc.
		/// </summary>
		/// <param name="kidField"></param>
		/// <param name="comboChildDic"></param>
		/// <param name="merged"></param>
		private void SetChildAppearance(ref TextField kidField, PdfDictionary comboChildDic, PdfDictionary merged)
		{
			// The /S name prints with its leading slash, which Substring(1) removes, so "/D"
			// becomes "D"; a missing /S gives an empty string and a solid border.
			if (comboChildDic.GetAsDict(PdfName.BS) != null)
			{
				PdfObject pdfo = comboChildDic.GetAsDict(PdfName.BS).Get(PdfName.S);
				string finalValue = pdfo == null ? string.Empty : pdfo.ToString().Substring(1);

				switch (finalValue)
				{
					case "B": // Beveled..
						kidField.BorderStyle = PdfBorderDictionary.STYLE_BEVELED;
						break;

					case "D": //Dashed Border
						kidField.BorderStyle = PdfBorderDictionary.STYLE_DASHED;
						break;

					case "I": // Inset Border
						kidField.BorderStyle = PdfBorderDictionary.STYLE_INSET;
						break;

					case "U": //Underlined Border
						kidField.BorderStyle = PdfBorderDictionary.STYLE_UNDERLINE;
						break;

					default:  //Solid Border
						kidField.BorderStyle = PdfBorderDictionary.STYLE_SOLID;
						break;
				}


				if (comboChildDic.GetAsDict(PdfName.BS).GetAsNumber(PdfName.W) != null)
				{
					// Width 2 stays 2 and 3 stays 3; any other value, including 0 or 1, becomes 1.
					int borderWidth = comboChildDic.GetAsDict(PdfName.BS).GetAsNumber(PdfName.W).IntValue; // Border Thinkness...
					switch (borderWidth)
					{
						case 2: // Thin   
							kidField.BorderWidth = 2;
							break;
						case 3: //Thick 
							kidField.BorderWidth = 3;
							break;
						default: // Medium...
							kidField.BorderWidth = 1;
							break;
					}
				}

			}


			// The caller passes the parent dictionary here, so the text colour and font come from
			// the field's shared /DA, not the kid's own.
			PdfString da = merged.GetAsString(PdfName.DA);

			if (da != null)
			{
				string daString = da.ToString();
				// A default appearance such as "/Helv 12 Tf 0 0 1 rg" splits into seven tokens.
				// Tokens 3 to 5 are read as colour components, so 0 0 1 becomes RGB 0, 0, 255.
				// Strings with six or fewer tokens keep the default text colour.
				string[] daTokens = daString.Split(' ');
				int daTokenCount = daTokens.Count();

				string FontName = daTokens[0];
				if (daTokenCount > 5)
				{
					float out1;
					bool isSuccess1 = float.TryParse(daTokens[3], NumberStyles.Float, CultureInfo.InvariantCulture, out out1);
					bool isSuccess2 = float.TryParse(daTokens[4], NumberStyles.Float, CultureInfo.InvariantCulture, out out1);
					bool isSuccess3 = float.TryParse(daTokens[5], NumberStyles.Float, CultureInfo.InvariantCulture, out out1);
					if (isSuccess1)
					{
						if (isSuccess2)
						{
							if (isSuccess3)
							{
								// Convert.ToInt32 rounds half to even, so a component of 0.5 gives
								// 127.5 and then 128.
								int R = Convert.ToInt32((float.Parse(daTokens[3], CultureInfo.InvariantCulture) * 255));
								int G = Convert.ToInt32((float.Parse(daTokens[4], CultureInfo.InvariantCulture) * 255));
								int B = Convert.ToInt32((float.Parse(daTokens[5], CultureInfo.InvariantCulture) * 255));
								System.Drawing.Color TextColor = System.Drawing.Color.FromArgb(R, G, B);
								kidField.TextColor = new BaseColor(TextColor);
							}
						}
					}
				}
				// Style.FontFace is overwritten on this instance, so later appearance drawing uses
				// the font read from the document.
				this.Style.FontFace = GetFontFace(FontName);
			}
			else
			{
				// A field with no /DA is treated as Helvetica.
				this.Style.FontFace = GetFontFace("/Helv");
			}
            string fontName = GetFontFaceName(this.Style.FontFace);
			// The font is created with winansi encoding and the embed flag set, from the name
			// GetFontFaceName gives for the chosen face.
			BaseFont childFontFace = BaseFont.CreateFont(fontName, "winansi", true);
			kidField.Font = childFontFace;

        }


        /*(Courier /Cour)  (Courier-Bold /CoBo) (Courier-BoldOblique /CoBO) (Courier-Oblique /CoOb)  
(Helvetica /Helv)  (Helvetica-Bold /HeBo) (Helvetica-BoldOblique /HeBO) (Helvetica-Oblique /HeOb)  
(Times-Bold /TiBo) (Times-BoldItalic /TiBI) (Times-Italic /TiIt) (Times-Roman  /TiRo) 
(Symbol /Symb) (ZapfDingbats). /ZaDb */
        private FontFaces GetFontFace(string fontName)
		{
			// Names are matched case-sensitively, so "/CoBo" and "/CoBO" are different faces; any
			// unlisted name returns NotSupported.
			FontFaces retFontFaces = FontFaces.NotSupported;
			try
			{
				switch (fontName)
				{
					case "/Cour":
						retFontFaces = FontFaces.Courier;
						break;
					case "/CoBo":
						retFontFaces = FontFaces.CourierBold;
						break;
					case "/CoBO":
						retFontFaces = FontFaces.CourierBoldOblique;
						break;
					case "/CoOb":
						retFontFaces = FontFaces.CourierOblique;
						break;
					case "/Helv":
						retFontFaces = FontFaces.Helvetica;
						break;
					case "/HeBo":
						retFontFaces = FontFaces.HelveticaBold;
						break;
					case "/HeBO":
						retFontFaces = FontFaces.HelveticaBoldOblique;
						break;
					case "/HeOb":
						retFontFaces = FontFaces.HelveticaOblique;
						break;
					case "/TiBo":
						retFontFaces = FontFaces.TimesBold;
						break;
					case "/TiBI":
						retFontFaces = FontFaces.TimesBoldItalic;
						break;
					case "/TiIt":
						retFontFaces = FontFaces.TimesItalic;
						break;
					case "/TiRo":
						retFontFaces = FontFaces.TimesRoman;
						break;
					case "/Symb":
						retFontFaces = FontFaces.Symbol;
						break;
					case "/ZaDb":
						retFontFaces = FontFaces.AdobePi;
						break;
					default:
						retFontFaces = FontFaces.NotSupported;
						break;
				}
				return retFontFaces;
			}
			catch (Exception ex)
			{
				// The catch only rethrows, so any exception reaches the caller of GetFontFace.
				throw ex;
			}
		}
		#endregion
	}
}
