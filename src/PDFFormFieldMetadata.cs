namespace Evrinex.MultiPlatformSDK.Embed.FormFields
{
    /// <summary>
    /// A form field's name, place on its page and behaviour.
    /// </summary>
    public class PDFFormFieldMetadata
    {
        /// <summary>
        /// Gets or sets the field's name.
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// Gets or sets the number of the page the widget is placed on, from 1.
        /// </summary>
        public int PageNumber { get; set; } = 1;

        /// <summary>
        /// Gets or sets the widget's left edge, from the page's left side.
        /// </summary>
        public float StartingX { get; set; }

        /// <summary>
        /// Gets or sets the widget's top edge, from the page's top.
        /// </summary>
        public float StartingY { get; set; }

        /// <summary>
        /// Gets or sets the widget's width.
        /// </summary>
        public float Width { get; set; }

        /// <summary>
        /// Gets or sets the widget's height.
        /// </summary>
        public float Height { get; set; }

        /// <summary>
        /// Gets or sets the tooltip shown for the field.
        /// </summary>
        public string Tooltip { get; set; }

        /// <summary>
        /// Gets or sets whether the field cannot be changed by a user.
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Gets or sets whether the field must have a value.
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// Gets or sets whether the widget cannot be moved or deleted by a user.
        /// </summary>
        public bool Locked { get; set; }

        /// <summary>
        /// Gets or sets whether the widget is shown on screen and in print.
        /// </summary>
        public VisibilityOptions Visibility { get; set; }

        /// <summary>
        /// Gets or sets the widget's rotation on the page.
        /// </summary>
        public OrientationOptions Orientation { get; set; }
    }
}
