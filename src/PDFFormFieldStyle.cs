using System.Drawing;

namespace Evrinex.MultiPlatformSDK.Embed.FormFields
{
    /// <summary>
    /// A form field's font, colours and border. A colour left as Color.Empty is not set.
    /// </summary>
    public class PDFFormFieldStyle
    {
        /// <summary>
        /// Gets or sets the font of the field's text.
        /// </summary>
        public FontFaces FontFace { get; set; } = FontFaces.Helvetica;

        /// <summary>
        /// Gets or sets the size of the field's text.
        /// </summary>
        public float FontSize { get; set; } = 12;

        /// <summary>
        /// Gets or sets the colour of the field's text.
        /// </summary>
        public Color FontColor { get; set; }

        /// <summary>
        /// Gets or sets the widget's background colour.
        /// </summary>
        public Color FillColor { get; set; }

        /// <summary>
        /// Gets or sets the widget's border colour.
        /// </summary>
        public Color BorderColor { get; set; }

        /// <summary>
        /// Gets or sets the widget's border style.
        /// </summary>
        public BorderStyles BorderStyle { get; set; }

        /// <summary>
        /// Gets or sets the widget's border width.
        /// </summary>
        public float BorderWidth { get; set; } = 1;
    }
}
