// Stand-in for iTextSharp 5's member names over the served port iTextSharp.LGPLv2.Core, which
// names them in PascalCase. Each name that the form field classes call is handed on to the port's
// own member; only SetFieldRichValue, which the port lacks, does its own work.
using System.Linq;

namespace iTextSharp.text
{
    internal static class BaseColorNames
    {
        extension(BaseColor)
        {
            public static BaseColor WHITE => BaseColor.White;
            public static BaseColor BLACK => BaseColor.Black;
        }
    }
}

namespace iTextSharp.text.pdf
{
    internal static class PdfNames
    {
        extension(PdfName)
        {
            public static PdfName ANNOT => PdfName.Annot;
            public static PdfName AP => PdfName.Ap;
            public static PdfName BC => PdfName.Bc;
            public static PdfName BG => PdfName.Bg;
            public static PdfName BS => PdfName.Bs;
            public static PdfName DA => PdfName.Da;
            public static PdfName DV => PdfName.Dv;
            public static PdfName FF => PdfName.Ff;
            public static PdfName KIDS => PdfName.Kids;
            public static PdfName MAXLEN => PdfName.Maxlen;
            public static PdfName MK => PdfName.Mk;
            public static PdfName OPT => PdfName.Opt;
            public static PdfName PARENT => PdfName.Parent;
            public static PdfName RECT => PdfName.Rect;
            public static PdfName SUBTYPE => PdfName.Subtype;
            public static PdfName TU => PdfName.Tu;
            public static PdfName WIDGET => PdfName.Widget;
        }
    }

    internal static class PdfAnnotationNames
    {
        extension(PdfAnnotation annotation)
        {
            public BaseColor MKBackgroundColor { set { annotation.MkBackgroundColor = value; } }
            public BaseColor MKBorderColor { set { annotation.MkBorderColor = value; } }
            public int MKRotation { set { annotation.MkRotation = value; } }
        }
    }

    internal static class PdfArrayNames
    {
        extension(PdfArray array)
        {
            public PdfObject[] ToArray() => array.ArrayList.ToArray();
        }
    }

    internal static class AcroFieldsNames
    {
        // The RichText field flag, bit 26.
        private const int FF_RICHTEXT = 1 << 25;

        extension(AcroFields fields)
        {
            /// <summary>
            /// Stores the value as the field's rich value (/RV) when its flags carry the RichText
            /// bit, and returns true; otherwise leaves the field alone and returns false.
            /// </summary>
            public bool SetFieldRichValue(string name, string richValue)
            {
                AcroFields.Item item = fields.GetFieldItem(name);
                PdfNumber flags = item == null ? null : item.GetMerged(0).GetAsNumber(PdfName.Ff);
                if (flags == null || (flags.IntValue & FF_RICHTEXT) == 0)
                    return false;
                item.WriteToAll(PdfName.Rv, new PdfString(richValue, PdfObject.TEXT_UNICODE),
                    AcroFields.Item.WRITE_VALUE | AcroFields.Item.WRITE_MERGED);
                return true;
            }
        }
    }
}
