using System;
using System.Collections.Generic;
using System.IO;
using Evrinex.MultiPlatformSDK.Embed.FormFields;
using Evrinex.MultiPlatformSDK.Embed.PDFDocuments;

// Adds a text box and a combo box to the PDF named by the first argument, fills and selects them,
// prints what they read back and writes the result to the path in the second argument.
PDFDocument document = new PDFDocument(File.ReadAllBytes(args[0]));

PDFTextBoxField textBox = new PDFTextBoxField(document);
textBox.Metadata.FieldName = "Name";
textBox.Metadata.StartingX = 72;
textBox.Metadata.StartingY = 72;
textBox.Metadata.Width = 200;
textBox.Metadata.Height = 24;
textBox.Style.BorderColor = System.Drawing.Color.Blue;
textBox.DefaultValue = "Your name";
if (!textBox.Add()) throw new InvalidOperationException(textBox.ErrorMessage);
if (!textBox.Fill("Ada Lovelace")) throw new InvalidOperationException(textBox.ErrorMessage);

PDFComboBoxField comboBox = new PDFComboBoxField(document);
comboBox.Metadata.FieldName = "Colour";
comboBox.Metadata.StartingX = 72;
comboBox.Metadata.StartingY = 120;
comboBox.Metadata.Width = 200;
comboBox.Metadata.Height = 24;
comboBox.Style.BorderColor = System.Drawing.Color.Blue;
comboBox.AddItem("Red", "R");
comboBox.AddItem("Green", "G");
comboBox.AddItem("Blue", "B");
if (!comboBox.Add()) throw new InvalidOperationException(comboBox.ErrorMessage);
comboBox.Metadata.FieldName = "Colour";
if (!comboBox.SelectItem("Green", "G")) throw new InvalidOperationException(comboBox.ErrorMessage);

Console.WriteLine("Name value: " + textBox.GetValue());
foreach (KeyValuePair<string, string> item in comboBox.GetItems())
    Console.WriteLine("Colour item: " + item.Key + " = " + item.Value);
Console.WriteLine("Colour selected: " + comboBox.GetSelectedItem());

File.WriteAllBytes(args[1], document.GetBytes());
