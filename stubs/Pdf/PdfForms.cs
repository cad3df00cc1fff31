// Stand-in for the commercial PDF library that no registry serves, written from the app's calls and handing on to PDFsharp.
using System.Collections.Generic;

namespace Xfinium.Pdf.Forms
{
    /// <summary>
    /// An empty signature field with one widget; PdfFixedDocument.Save writes it into the PDF.
    /// </summary>
    public class PdfSignatureField
    {
        public PdfSignatureField(string name)
        {
            Name = name;
            Widgets.Add(new PdfSignatureWidget());
        }

        public string Name { get; }

        public List<PdfSignatureWidget> Widgets { get; } = new List<PdfSignatureWidget>();
    }

    public class PdfSignatureWidget
    {
        public PdfVisualRectangle VisualRectangle { get; set; } = new PdfVisualRectangle(0, 0, 0, 0);
    }

    /// <summary>
    /// Position and size in points, measured from the page's top-left corner; the argument order
    /// is the one PdfPageCallUtil passes (top, left, width, height).
    /// </summary>
    public class PdfVisualRectangle
    {
        public PdfVisualRectangle(double top, double left, double width, double height)
        {
            Top = top;
            Left = left;
            Width = width;
            Height = height;
        }

        public double Top { get; }

        public double Left { get; }

        public double Width { get; }

        public double Height { get; }
    }
}
