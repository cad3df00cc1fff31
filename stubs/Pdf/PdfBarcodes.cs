// Stand-in for the commercial PDF library that no registry serves, written from the app's calls and handing on to PDFsharp.
using System;
using System.Collections.Generic;
using System.Linq;
using PdfSharp.Drawing;
using ZXing;
using ZXing.Common;

namespace Xfinium.Pdf.Graphics
{
    /// <summary>
    /// A barcode; ZXing.Net encodes it and its dark modules are drawn as black rectangles.
    /// </summary>
    public abstract class PdfBarcode
    {
        /// <summary>
        /// Encodes the data now (so bad data fails at DrawBarcode) and returns the drawing at a
        /// top-left corner.
        /// </summary>
        internal abstract Action<XGraphics, double, double> Prepare();

        protected static BitMatrix Encode(string contents, BarcodeFormat format, IDictionary<EncodeHintType, object> hints = null)
        {
            hints = hints ?? new Dictionary<EncodeHintType, object>();
            hints[EncodeHintType.MARGIN] = 0;
            return new MultiFormatWriter().encode(contents, format, 0, 1, hints);
        }
    }

    public enum PdfBarcodeTextPosition
    {
        None,
        Top,
        TopEmbedded,
        Bottom,
        BottomEmbedded
    }

    /// <summary>
    /// A linear barcode: bars of BarWidth per module and BarHeight points; the data as text above
    /// or below (Embedded: inside the bar height).
    /// </summary>
    public abstract class Pdf1DBarcode : PdfBarcode
    {
        private readonly BarcodeFormat _format;
        private readonly IDictionary<EncodeHintType, object> _hints;

        protected Pdf1DBarcode(string data, BarcodeFormat format, IDictionary<EncodeHintType, object> hints = null)
        {
            Data = data;
            _format = format;
            _hints = hints;
        }

        public string Data { get; }

        public PdfBarcodeTextPosition BarcodeTextPosition { get; set; } = PdfBarcodeTextPosition.None;

        public double BarWidth { get; set; } = 1;

        public double BarHeight { get; set; } = 40;

        /// <summary>
        /// The digits or characters ZXing encodes for Data.
        /// </summary>
        protected virtual string EncodedData => Data;

        internal override Action<XGraphics, double, double> Prepare()
        {
            var matrix = Encode(EncodedData, _format, _hints);
            var position = BarcodeTextPosition;
            var font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10).ToXFont();
            var textHeight = position == PdfBarcodeTextPosition.None ? 0 : font.GetHeight();
            var barTop = position == PdfBarcodeTextPosition.Top || position == PdfBarcodeTextPosition.TopEmbedded ? textHeight : 0;
            var barHeight = position == PdfBarcodeTextPosition.TopEmbedded || position == PdfBarcodeTextPosition.BottomEmbedded ? BarHeight - textHeight : BarHeight;
            var textTop = barTop > 0 ? 0 : barHeight;
            var barWidth = BarWidth;
            return (gfx, x, y) =>
            {
                for (var start = 0; start < matrix.Width; start++)
                {
                    if (!matrix[start, 0])
                        continue;
                    var end = start;
                    while (end + 1 < matrix.Width && matrix[end + 1, 0])
                        end++;
                    gfx.DrawRectangle(XBrushes.Black, x + start * barWidth, y + barTop, (end - start + 1) * barWidth, barHeight);
                    start = end;
                }
                if (textHeight > 0)
                    gfx.DrawString(Data, font, XBrushes.Black, new XRect(x, y + textTop, matrix.Width * barWidth, textHeight), XStringFormats.TopCenter);
            };
        }
    }

    public class PdfCode39Barcode : Pdf1DBarcode
    {
        public PdfCode39Barcode(string data) : base(data, BarcodeFormat.CODE_39)
        {
        }
    }

    public class PdfCode128ABarcode : Pdf1DBarcode
    {
        public PdfCode128ABarcode(string data) : base(data, BarcodeFormat.CODE_128, new Dictionary<EncodeHintType, object> { [EncodeHintType.FORCE_CODE_SET] = "A" })
        {
        }
    }

    public class PdfCode128BBarcode : Pdf1DBarcode
    {
        public PdfCode128BBarcode(string data) : base(data, BarcodeFormat.CODE_128, new Dictionary<EncodeHintType, object> { [EncodeHintType.FORCE_CODE_SET] = "B" })
        {
        }
    }

    /// <summary>
    /// GS1-128: Code 128 led by FNC1; application identifiers in parentheses are shown, not encoded.
    /// </summary>
    public class PdfEan128Barcode : Pdf1DBarcode
    {
        public PdfEan128Barcode(string data) : base(data, BarcodeFormat.CODE_128, new Dictionary<EncodeHintType, object> { [EncodeHintType.GS1_FORMAT] = true })
        {
        }

        protected override string EncodedData => Data.Replace("(", "").Replace(")", "");
    }

    public class PdfEan13Barcode : Pdf1DBarcode
    {
        public PdfEan13Barcode(string data) : base(data, BarcodeFormat.EAN_13)
        {
        }
    }

    public class PdfEan8Barcode : Pdf1DBarcode
    {
        public PdfEan8Barcode(string data) : base(data, BarcodeFormat.EAN_8)
        {
        }
    }

    /// <summary>
    /// ISBN as EAN-13 (Bookland): an ISBN-10 becomes 978 + its first nine digits.
    /// </summary>
    public class PdfIsbnBarcode : Pdf1DBarcode
    {
        public PdfIsbnBarcode(string data) : base(data, BarcodeFormat.EAN_13)
        {
        }

        protected override string EncodedData
        {
            get
            {
                var digits = new string(Data.Where(char.IsDigit).ToArray());
                return digits.Length < 12 ? "978" + digits.Substring(0, Math.Min(9, digits.Length)) : digits;
            }
        }
    }

    /// <summary>
    /// ISSN as EAN-13: 977 + the seven ISSN digits without check digit + 00.
    /// </summary>
    public class PdfIssnBarcode : Pdf1DBarcode
    {
        public PdfIssnBarcode(string data) : base(data, BarcodeFormat.EAN_13)
        {
        }

        protected override string EncodedData
        {
            get
            {
                var digits = new string(Data.Where(char.IsDigit).ToArray());
                return digits.Length < 12 ? "977" + digits.Substring(0, Math.Min(7, digits.Length)) + "00" : digits;
            }
        }
    }

    public class PdfUpcaBarcode : Pdf1DBarcode
    {
        public PdfUpcaBarcode(string data) : base(data, BarcodeFormat.UPC_A)
        {
        }
    }

    public class PdfUpceBarcode : Pdf1DBarcode
    {
        public PdfUpceBarcode(string data) : base(data, BarcodeFormat.UPC_E)
        {
        }
    }

    /// <summary>
    /// A QR code of ModuleSize points per module; the data is set through Data.
    /// </summary>
    public class PdfQrBarcode : PdfBarcode
    {
        public string Data { get; set; }

        public double ModuleSize { get; set; } = 2;

        internal override Action<XGraphics, double, double> Prepare()
        {
            var matrix = Encode(Data ?? "", BarcodeFormat.QR_CODE);
            var size = ModuleSize;
            return (gfx, x, y) =>
            {
                for (var row = 0; row < matrix.Height; row++)
                    for (var column = 0; column < matrix.Width; column++)
                        if (matrix[column, row])
                            gfx.DrawRectangle(XBrushes.Black, x + column * size, y + row * size, size, size);
            };
        }
    }
}
