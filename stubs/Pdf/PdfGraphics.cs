// Stand-in for the commercial PDF library that no registry serves, written from the app's calls and handing on to PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace Xfinium.Pdf.Graphics
{
    /// <summary>
    /// Records the drawing calls of a page (top-left origin, points); PdfFixedDocument.Save replays
    /// them on a PDFsharp XGraphics. CompressAndClose ends the drawing.
    /// </summary>
    public class PdfGraphics
    {
        private readonly List<Action<XGraphics>> _operations = new List<Action<XGraphics>>();
        private bool _closed;

        /// <summary>
        /// Draws one line of text per '\n' at (X, Y); the alignments say which side of the text
        /// lies at X and Y.
        /// </summary>
        public void DrawString(string text, PdfStringAppearanceOptions appearance, PdfStringLayoutOptions layout)
        {
            var font = appearance.Font.ToXFont();
            var brush = appearance.Brush.ToXBrush();
            var format = new XStringFormat
            {
                Alignment = layout.HorizontalAlign == PdfStringHorizontalAlign.Center ? XStringAlignment.Center
                    : layout.HorizontalAlign == PdfStringHorizontalAlign.Right ? XStringAlignment.Far : XStringAlignment.Near,
                LineAlignment = layout.VerticalAlign == PdfStringVerticalAlign.Middle ? XLineAlignment.Center
                    : layout.VerticalAlign == PdfStringVerticalAlign.Bottom ? XLineAlignment.Far : XLineAlignment.Near
            };
            var lines = (text ?? "").Replace("\r", "").Split('\n');
            var lineHeight = font.GetHeight();
            var firstY = layout.Y - (lines.Length - 1) * lineHeight * (layout.VerticalAlign == PdfStringVerticalAlign.Bottom ? 1 : layout.VerticalAlign == PdfStringVerticalAlign.Middle ? 0.5 : 0);
            Add(gfx =>
            {
                for (var i = 0; i < lines.Length; i++)
                    gfx.DrawString(lines[i], font, brush, new XRect(layout.X, firstY + i * lineHeight, 0, 0), format);
            });
        }

        public void DrawImage(PdfImage image, double x, double y, double width, double height)
        {
            var xImage = image.ToXImage();
            Add(gfx => gfx.DrawImage(xImage, x, y, width, height));
        }

        /// <summary>
        /// Draws the barcode with its top-left corner at (x, y).
        /// </summary>
        public void DrawBarcode(PdfBarcode barcode, double x, double y)
        {
            var draw = barcode.Prepare();
            Add(gfx => draw(gfx, x, y));
        }

        public void CompressAndClose()
        {
            _closed = true;
        }

        internal void Render(XGraphics gfx)
        {
            foreach (var operation in _operations)
                operation(gfx);
        }

        private void Add(Action<XGraphics> operation)
        {
            if (_closed)
                throw new InvalidOperationException("The page graphics are closed (CompressAndClose).");
            _operations.Add(operation);
        }
    }

    public class PdfPageGraphics : PdfGraphics
    {
    }

    public class PdfStringAppearanceOptions
    {
        public PdfFont Font { get; set; }

        public PdfBrush Brush { get; set; }
    }

    public class PdfStringLayoutOptions
    {
        public double X { get; set; }

        public double Y { get; set; }

        public PdfStringHorizontalAlign HorizontalAlign { get; set; }

        public PdfStringVerticalAlign VerticalAlign { get; set; }
    }

    /// <summary>
    /// Justified text is one line here, so it is drawn like Left.
    /// </summary>
    public enum PdfStringHorizontalAlign
    {
        Left,
        Center,
        Right,
        Justified
    }

    public enum PdfStringVerticalAlign
    {
        Top,
        Middle,
        Bottom
    }

    public class PdfRgbColor
    {
        public PdfRgbColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }
    }

    public class PdfBrush
    {
        public PdfBrush(PdfRgbColor color)
        {
            Color = color;
        }

        public PdfRgbColor Color { get; }

        internal XBrush ToXBrush()
        {
            return new XSolidBrush(XColor.FromArgb(Color.R, Color.G, Color.B));
        }
    }

    public abstract class PdfFont
    {
        public double Size { get; protected set; }

        internal abstract XFont ToXFont();
    }

    public enum PdfStandardFontFace
    {
        Helvetica,
        HelveticaBold,
        HelveticaItalic,
        HelveticaBoldItalic,
        TimesRoman,
        TimesRomanBold,
        TimesRomanItalic,
        TimesRomanBoldItalic,
        Courier,
        CourierBold,
        CourierItalic,
        CourierBoldItalic,
        Symbol,
        ZapfDingbats
    }

    /// <summary>
    /// One of the 14 standard PDF faces; PDFsharp embeds a metric-alike font found on the machine
    /// (Liberation, DejaVu, Roboto/Noto/Droid on Android, MS core fonts), else Segoe WP.
    /// </summary>
    public class PdfStandardFont : PdfFont
    {
        static PdfStandardFont()
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new StandardFontResolver();
        }

        public PdfStandardFont(PdfStandardFontFace face, double size)
        {
            Face = face;
            Size = size;
        }

        public PdfStandardFontFace Face { get; }

        internal override XFont ToXFont()
        {
            var name = Face.ToString();
            // Symbol and ZapfDingbats fall through to Arial here, so their codes are drawn as
            // ordinary Arial characters. In a PDF, by contrast, these two standard faces draw
            // their own symbol and dingbat glyphs.
            var family = name.StartsWith("Times") ? "Times New Roman" : name.StartsWith("Courier") ? "Courier New" : "Arial";
            var style = (name.Contains("Bold") ? XFontStyleEx.Bold : XFontStyleEx.Regular) | (name.Contains("Italic") ? XFontStyleEx.Italic : XFontStyleEx.Regular);
            return new XFont(family, Size, style);
        }

        private class StandardFontResolver : IFontResolver
        {
            private static readonly Dictionary<string, string[]> Candidates = new Dictionary<string, string[]>
            {
                // Per family the file names of regular, bold, italic and bold italic, best first.
                ["Arial"] = new[] { "LiberationSans-Regular|LiberationSans-Bold|LiberationSans-Italic|LiberationSans-BoldItalic", "arial|arialbd|ariali|arialbi", "DejaVuSans|DejaVuSans-Bold|DejaVuSans-Oblique|DejaVuSans-BoldOblique", "Roboto-Regular|Roboto-Bold|Roboto-Italic|Roboto-BoldItalic", "DroidSans|DroidSans-Bold||" },
                ["Times New Roman"] = new[] { "LiberationSerif-Regular|LiberationSerif-Bold|LiberationSerif-Italic|LiberationSerif-BoldItalic", "times|timesbd|timesi|timesbi", "DejaVuSerif|DejaVuSerif-Bold|DejaVuSerif-Italic|DejaVuSerif-BoldItalic", "NotoSerif-Regular|NotoSerif-Bold|NotoSerif-Italic|NotoSerif-BoldItalic", "DroidSerif-Regular|DroidSerif-Bold|DroidSerif-Italic|DroidSerif-BoldItalic" },
                ["Courier New"] = new[] { "LiberationMono-Regular|LiberationMono-Bold|LiberationMono-Italic|LiberationMono-BoldItalic", "cour|courbd|couri|courbi", "DejaVuSansMono|DejaVuSansMono-Bold|DejaVuSansMono-Oblique|DejaVuSansMono-BoldOblique", "DroidSansMono|||", "CutiveMono-Regular|||" }
            };

            private static readonly Lazy<Dictionary<string, string>> FontFiles = new Lazy<Dictionary<string, string>>(() =>
                new[] { "/usr/share/fonts", "/usr/local/share/fonts", "/system/fonts", "/Library/Fonts", Environment.GetFolderPath(Environment.SpecialFolder.Fonts) }
                    .Where(dir => !string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                    .SelectMany(dir => Directory.EnumerateFiles(dir, "*.ttf", SearchOption.AllDirectories))
                    .GroupBy(file => Path.GetFileNameWithoutExtension(file).ToLowerInvariant())
                    .ToDictionary(group => group.Key, group => group.First()));

            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
            {
                var style = (bold ? 1 : 0) + (italic ? 2 : 0);
                Candidates.TryGetValue(familyName, out var sets);
                foreach (var files in (sets ?? Candidates["Arial"]).Select(set => set.Split('|')))
                {
                    // A missing style is simulated from the regular face.
                    if (files[style].Length > 0 && FontFiles.Value.ContainsKey(files[style].ToLowerInvariant()))
                        return new FontResolverInfo(files[style].ToLowerInvariant());
                    if (FontFiles.Value.ContainsKey(files[0].ToLowerInvariant()))
                        return new FontResolverInfo(files[0].ToLowerInvariant(), bold, italic);
                }
                return new FontResolverInfo(bold ? "segoewpbold" : "segoewp", false, italic);
            }

            public byte[] GetFont(string faceName)
            {
                if (faceName == "segoewp")
                    return PdfSharp.WPFonts.FontDataHelper.SegoeWP;
                if (faceName == "segoewpbold")
                    return PdfSharp.WPFonts.FontDataHelper.SegoeWPBold;
                return File.ReadAllBytes(FontFiles.Value[faceName]);
            }
        }
    }

    /// <summary>
    /// A bitmap image; Width and Height in pixels.
    /// </summary>
    public abstract class PdfImage
    {
        private readonly byte[] _data;

        protected PdfImage(Stream stream)
        {
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                _data = buffer.ToArray();
            }
            // Decoding here rejects data that is no image of the kind at once.
            var image = ToXImage();
            Width = image.PixelWidth;
            Height = image.PixelHeight;
        }

        public int Width { get; }

        public int Height { get; }

        internal XImage ToXImage()
        {
            return XImage.FromStream(new MemoryStream(_data, false));
        }
    }

    public class PdfPngImage : PdfImage
    {
        public PdfPngImage(Stream stream) : base(stream)
        {
        }
    }

    public class PdfJpegImage : PdfImage
    {
        public PdfJpegImage(Stream stream) : base(stream)
        {
        }
    }
}
