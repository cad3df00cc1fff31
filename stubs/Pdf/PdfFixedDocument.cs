// Stand-in for the commercial PDF library that no registry serves, written from the app's calls and handing on to PDFsharp.
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Xfinium.Pdf.Forms;
using Xfinium.Pdf.Graphics;

namespace Xfinium.Pdf
{
    /// <summary>
    /// A PDF document built page by page; Save renders the recorded pages with PDFsharp.
    /// </summary>
    public class PdfFixedDocument
    {
        public PdfPageCollection Pages { get; } = new PdfPageCollection();

        public void Save(Stream stream)
        {
            var document = new PdfDocument();
            document.Options.CompressContentStreams = true;
            PdfDictionary acroForm = null;
            foreach (var page in Pages)
            {
                var pdfPage = document.AddPage();
                pdfPage.Width = XUnit.FromPoint(page.Width);
                pdfPage.Height = XUnit.FromPoint(page.Height);
                using (var gfx = XGraphics.FromPdfPage(pdfPage))
                    page.Graphics.Render(gfx);

                foreach (var field in page.Fields)
                {
                    acroForm ??= CreateAcroForm(document);
                    foreach (var widget in field.Widgets)
                        AddSignatureWidget(document, acroForm, pdfPage, field.Name, widget.VisualRectangle, page.Height);
                }
            }
            document.Save(stream, false);
        }

        private static PdfDictionary CreateAcroForm(PdfDocument document)
        {
            var acroForm = new PdfDictionary(document);
            acroForm.Elements["/Fields"] = new PdfArray(document);
            document.Internals.AddObject(acroForm);
            document.Internals.Catalog.Elements["/AcroForm"] = acroForm.Reference;
            return acroForm;
        }

        /// <summary>
        /// An unsigned signature field (/FT /Sig) whose widget covers the visual rectangle (top-left
        /// origin, turned into PDF's bottom-left one).
        /// </summary>
        private static void AddSignatureWidget(PdfDocument document, PdfDictionary acroForm, PdfSharp.Pdf.PdfPage pdfPage, string name, PdfVisualRectangle rect, double pageHeight)
        {
            var field = new PdfDictionary(document);
            field.Elements.SetName("/Type", "/Annot");
            field.Elements.SetName("/Subtype", "/Widget");
            field.Elements.SetName("/FT", "/Sig");
            field.Elements.SetString("/T", name ?? "");
            field.Elements.SetInteger("/F", 4);
            field.Elements.SetRectangle("/Rect", new PdfRectangle(new XPoint(rect.Left, pageHeight - rect.Top - rect.Height), new XPoint(rect.Left + rect.Width, pageHeight - rect.Top)));
            document.Internals.AddObject(field);
            field.Elements["/P"] = pdfPage.Reference;
            pdfPage.Annotations.Elements.Add(field.Reference);
            ((PdfArray)acroForm.Elements["/Fields"]).Elements.Add(field.Reference);
        }
    }

    public class PdfPageCollection : List<PdfPage>
    {
        /// <summary>
        /// Appends a new page and returns it.
        /// </summary>
        public new PdfPage Add()
        {
            var page = new PdfPage();
            base.Add(page);
            return page;
        }
    }

    /// <summary>
    /// One page: size in points (A4 unless set), its graphics and its form fields.
    /// </summary>
    public class PdfPage
    {
        public double Width { get; set; } = 595;

        public double Height { get; set; } = 842;

        public PdfPageGraphics Graphics { get; } = new PdfPageGraphics();

        public List<PdfSignatureField> Fields { get; } = new List<PdfSignatureField>();
    }
}
