/*
 * Maps string commands onto the Xfinium PDF object model, so a caller that holds only untyped
 * object handles can build a PDF step by step. Process uppercases the command and sends PDF_NEW to
 * a constructor switch, PDF_GET and PDF_SET to per-type attribute switches, and PDF_RUN to
 * per-type method switches. Each object handed back is meant to be passed in again as args[0] of a
 * later call. A typical chain creates a PdfFixedDocument, gets its Pages, runs Add to obtain a
 * page, gets that page's Graphics, runs draw calls on it and finally runs Export on the document
 * to get the saved bytes. Nothing is kept between calls; all state lives in the returned objects.
 */
namespace EldeNo
{
    using System.Reflection;
    using Xfinium.Pdf;
    using Xfinium.Pdf.Forms;
    using Xfinium.Pdf.Graphics;
    using System;
    using System.IO;
    using Android.Graphics;
    using static LannoVex.TL.PageScriptCallParameter;

    /// <summary>
    /// Holds no fields besides the string constants, which are matched case-sensitively against the
    /// names the caller passes, so "pdfimage" or "add" falls through to the not-supported
    /// exceptions.
    /// </summary>
    internal static class PdfPageCallUtil
    {
        //Class-Names
        private const string PdfClass_PdfFixedDocument = "PdfFixedDocument";
        private const string PdfClass_PdfStandardFont = "PdfStandardFont";
        private const string PdfClass_PdfRgbColor = "PdfRgbColor";
        private const string PdfClass_PdfBrush = "PdfBrush";
        private const string PdfClass_PdfImage = "PdfImage";

        private const string PdfClass_PdfCode39Barcode = "PdfCode39Barcode";
        private const string PdfClass_PdfCode128ABarcode = "PdfCode128ABarcode";
        private const string PdfClass_PdfCode128BBarcode = "PdfCode128BBarcode";
        private const string PdfClass_PdfEan128Barcode = "PdfEan128Barcode";
        private const string PdfClass_PdfEan13Barcode = "PdfEan13Barcode";
        private const string PdfClass_PdfEan8Barcode = "PdfEan8Barcode";
        private const string PdfClass_PdfIsbnBarcode = "PdfIsbnBarcode";
        private const string PdfClass_PdfIssnBarcode = "PdfIssnBarcode";
        private const string PdfClass_PdfUpcaBarcode = "PdfUpcaBarcode";
        private const string PdfClass_PdfUpceBarcode = "PdfUpceBarcode";
        private const string PdfClass_PdfQrBarcode = "PdfQrBarcode";
        private const string PdfClass_PdfSignatureField = "PdfSignatureField";

        //--PdfFixedDocument Attributes
        private const string PdfAttr_PdfFixedDocument_Pages = "Pages";

        //--PdfPage Attributes
        private const string PdfAttr_PdfPage_Graphics = "Graphics";
        /// <summary>
        /// Page and image share the strings "Width" and "Height", but they never clash because each
        /// is matched only in its own type's switch. Page width and height can only be set, image
        /// width and height can only be read.
        /// </summary>
        private const string PdfAttr_PdfPage_Height = "Height";
        private const string PdfAttr_PdfPage_Width = "Width";

        private const string PdfAttr_PdfImage_Width = "Width";
        private const string PdfAttr_PdfImage_Height = "Height";

        private const string PdfAttr_PdfBarcode_BarcodeTextPosition = "BarcodeTextPosition";

        //--PdfPageGraphics Attributes
        private const string PdfAttr_PdfPageGraphics_DrawString = "DrawString";
        private const string PdfAttr_PdfPageGraphics_DrawImage = "DrawImage";
        private const string PdfAttr_PdfPageGraphics_DrawBarcode = "DrawBarcode";
        private const string PdfAttr_PdfPageGraphics_CompressAndClose = "CompressAndClose";

        //--PdfPageCollection Attributes
        private const string PdfAttr_PdfPageCollection_Add = "Add";

        //--PdfFixedDocument Attributes
        private const string PdfAttr_PdfFixedDocument_Export = "Export";

        /// <summary>
        /// Returns the created or read object, the result of a run call, or null for PDF_SET and
        /// for any command that is not a member name of PageScriptCallParameter. A null command
        /// throws from ToUpper.
        /// </summary>
        public static object Process(string command, params object[] args)
        {
            // Uppercasing lets "pdf_new" and "PDF_NEW" both match, because Enum.IsDefined with a
            // string compares member names case-sensitively.
            command = command.ToUpper();

            //Object process
            if (Enum.IsDefined(typeof(LannoVex.TL.PageScriptCallParameter), command))
            {
                LannoVex.TL.PageScriptCallParameter sCommand =
                    (LannoVex.TL.PageScriptCallParameter)Enum.Parse(typeof(LannoVex.TL.PageScriptCallParameter), command);
                switch (sCommand)
                {
                    case LannoVex.TL.PageScriptCallParameter.PDF_NEW:
                        // For PDF_NEW, args[0] is the class name and the remaining elements are
                        // that class's constructor values.
                        object newObj = GetNewInstance(args);
                        // Each new 1D barcode gets its text placed below the bars by default; a
                        // later PDF_SET of BarcodeTextPosition can change it.
                        if (newObj is PdfBarcode barcode)
                            SetBarcodeTextPositionIfPossible(barcode, PdfBarcodeTextPosition.Bottom);
                        return newObj;
                    case LannoVex.TL.PageScriptCallParameter.PDF_GET:
                        // For PDF_GET, PDF_SET and PDF_RUN, args[0] is the target object and
                        // args[1] the attribute or method name; SET reads the value from args[2]
                        // and RUN reads its extra values from args[2] onward.
                        return GetAttribute(args);
                    case LannoVex.TL.PageScriptCallParameter.PDF_SET:
                        SetAttribute(args);
                        return null;
                    case LannoVex.TL.PageScriptCallParameter.PDF_RUN:
                        return RunOnObject(args);
                }
            }

            return null;
        }


        /// <summary>
        /// Positions the field's first widget with the given rectangle and registers the field in
        /// the page's Fields collection, so it is part of the page from then on. The page comes
        /// from args[1] and the name and the four numbers from args[2] to args[6] of PDF_NEW.
        /// </summary>
        private static PdfSignatureField CreateSignatureField(PdfPage page, string name, double top, double left, double width, double height)
        {
            PdfSignatureField signatureField = new PdfSignatureField(name);
            signatureField.Widgets[0].VisualRectangle = new PdfVisualRectangle(top, left, width, height);
            page.Fields.Add(signatureField);

            return null;
        }


        #region "Get/Set/Run - Attributes"

        /// <summary>
        /// Needs at least two elements in args; args[1] is turned into a string before the null
        /// check on the target, so a null name throws a NullReferenceException first.
        /// </summary>
        private static object GetAttribute(object[] args)
        {
            object dynamicObj = args[0];
            string attributeName = args[1].ToString();
            if (dynamicObj == null)
                throw new Exception("Target Object is null");
            // A name made only of spaces is rejected here, while a name with surrounding spaces
            // such as " Pages" passes this check and then fails in the type switch.
            if (attributeName.Trim() == "")
                throw new Exception("Attributename is empty, can't get it from Object");

            // Dispatch runs on the runtime type, tried in this order; any other type, such as a
            // PdfPageCollection, ends in the exception below.
            if (dynamicObj is PdfFixedDocument)
                return GetAttribute_PdfFixedDocument((PdfFixedDocument)dynamicObj, attributeName);

            if (dynamicObj is PdfPage)
                return GetAttribute_PdfPage((PdfPage)dynamicObj, attributeName);
            
            if (dynamicObj is PdfImage)
                return GetAttribute_PdfImage((PdfImage)dynamicObj, attributeName);

            throw new Exception("Can't load any Attribute, the Object-Type " + dynamicObj.GetType().Name + " is not supported.");
        }


        /// <summary>
        /// Same argument layout and checks as GetAttribute, plus args[2] as the new value. Only
        /// pages and barcodes accept writes.
        /// </summary>
        private static void SetAttribute(object[] args)
        {
            object dynamicObj = args[0];
            string attributeName = args[1].ToString();
            if (dynamicObj == null)
                throw new Exception("Target Object is null");
            if (attributeName.Trim() == "")
                throw new Exception("Attributename is empty, can't get it from Object");

            if (dynamicObj is PdfPage)
                SetAttribute_PdfPage((PdfPage)dynamicObj, attributeName, args[2]);
            else if (dynamicObj is PdfBarcode)
                SetAttribute_PdfBarcode((PdfBarcode)dynamicObj, attributeName, args[2]);
            else
                throw new Exception("Can't load any Attribute, the Object-Type " + dynamicObj.GetType().Name + " is not supported.");
        }


        /// <summary>
        /// Passes the whole args array on, so each handler reads its own values starting at
        /// args[2].
        /// </summary>
        private static object RunOnObject(object[] args)
        {
            object dynamicObj = args[0];
            string methodName = args[1].ToString();
            if (dynamicObj == null)
                throw new Exception("Target Object is null");
            if (methodName.Trim() == "")
                throw new Exception("Method-Name is empty. Can't Lo");

            if (dynamicObj is PdfFixedDocument)
                return RunOn_PdfFixedDocument((PdfFixedDocument)dynamicObj, methodName, args);

            if (dynamicObj is PdfPageGraphics)
                return RunOn_PdfPageGraphics((PdfPageGraphics)dynamicObj, methodName, args);

            if (dynamicObj is PdfPageCollection)
                return RunOn_PdfPageCollection((PdfPageCollection)dynamicObj, methodName, args);

            throw new Exception("Unknown Class");
        }

        /// <summary>
        /// An empty args array leaves the class name empty, which matches no case and ends in the
        /// Unsupported exception. Elements after args[0] are cast or converted without checks, so a
        /// missing element throws IndexOutOfRangeException and a wrong type throws
        /// InvalidCastException.
        /// </summary>
        private static object GetNewInstance(params object[] args)
        {
            string className = "";
            if (args.Length >= 1)
                className = args[0].ToString();

            switch (className)
            {
                case PdfClass_PdfFixedDocument:
                    return new PdfFixedDocument();
                case PdfClass_PdfStandardFont:
                    // args[1] picks the face (unknown names become Helvetica) and args[2] is the
                    // font size.
                    return new PdfStandardFont(ConvertFontName(args[1]), ConvertInt(args[2]));
                case PdfClass_PdfRgbColor:
                    // Each colour channel must convert to a byte from 0 to 255; a value such as
                    // 256 makes Convert.ToByte throw OverflowException.
                    return new PdfRgbColor(ConvertByte(args[1]), ConvertByte(args[2]), ConvertByte(args[3]));
                case PdfClass_PdfBrush:
                    return new PdfBrush((PdfRgbColor)args[1]);
                case PdfClass_PdfImage:
                    // args[1] must be a byte array or null; a null or too-short array yields a
                    // null image instead of an exception.
                    return CreatePdfImageObject((byte[])args[1]);
                case PdfClass_PdfSignatureField:
                    return CreateSignatureField(((PdfPage)args[1]),ConvertString(args[2]),ConvertDouble(args[3]),ConvertDouble(args[4]),ConvertDouble(args[5]), ConvertDouble(args[6]));
                case PdfClass_PdfCode39Barcode:
                    return new PdfCode39Barcode(args[1].ToString());
                case PdfClass_PdfCode128ABarcode:
                    return new PdfCode128ABarcode(args[1].ToString());
                case PdfClass_PdfCode128BBarcode:
                    return new PdfCode128BBarcode(args[1].ToString());
                case PdfClass_PdfEan128Barcode:
                    return new PdfEan128Barcode(args[1].ToString());
                case PdfClass_PdfEan13Barcode:
                    return new PdfEan13Barcode(args[1].ToString());
                case PdfClass_PdfEan8Barcode:
                    return new PdfEan8Barcode(args[1].ToString());
                case PdfClass_PdfIsbnBarcode:
                    return new PdfIsbnBarcode(args[1].ToString());
                case PdfClass_PdfIssnBarcode:
                    return new PdfIssnBarcode(args[1].ToString());
                case PdfClass_PdfUpcaBarcode:
                    return new PdfUpcaBarcode(args[1].ToString());
                case PdfClass_PdfUpceBarcode:
                    return new PdfUpceBarcode(args[1].ToString());
                // The QR barcode takes its content through Data rather than a constructor. It is
                // not a type that SetBarcodeTextPositionIfPossible handles, so the default Bottom
                // position leaves it unchanged.
                case PdfClass_PdfQrBarcode:
                    PdfQrBarcode qrBarcode = new PdfQrBarcode();
                    qrBarcode.Data = args[1].ToString();
                    return qrBarcode;
            }

            throw new Exception("Unsupported");
        }

        /// <summary>
        /// Returns null on null or very short input and on any decoding failure, so callers must
        /// expect a null image; DrawImage below silently skips one.
        /// </summary>
        private static PdfImage CreatePdfImageObject(byte[] byteData)
        {
            if (byteData == null || byteData.Length < 5)
                return null;

            //--Versuch, zu entscheiden ob png oder jpg
            try
            {
                // The first four bytes are the PNG signature, so PNG data goes straight to
                // PdfPngImage without re-encoding.
                if (byteData[0] == 0x89 && byteData[1] == 0x50 && byteData[2] == 0x4E && byteData[3] == 0x47)
                {
                    return new PdfPngImage(new MemoryStream(byteData));
                }

                // Any other format is decoded by Android and re-encoded as JPEG at quality 90. If
                // decoding fails, the null bitmap makes Compress throw, and the catch below moves
                // on to the PNG fallback.
                Bitmap bm = Android.Graphics.BitmapFactory.DecodeByteArray(byteData, 0, byteData.Length);
                using (MemoryStream msTemp = new MemoryStream())
                {
                    if (!bm.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 90, msTemp))
                        return null;
                    // Compress leaves the stream position at the end, so it is rewound before
                    // PdfJpegImage reads from it.
                    msTemp.Seek(0, System.IO.SeekOrigin.Begin);
                    return new PdfJpegImage(msTemp);
                }
            }
            catch (Exception)
            {
            }

            // Reached only after an exception in the block above. The raw bytes get one last
            // attempt as PNG, and null is returned if that also throws.
            MemoryStream memStream = new MemoryStream(byteData);
            try
            {
                return new PdfPngImage(memStream);
            }
            catch (Exception)
            { }

            return null;
        }

        private static object RunOn_PdfPageGraphics(PdfPageGraphics targetObject, string methodName, object[] args)
        {
            switch (methodName)
            {
                case PdfAttr_PdfPageGraphics_DrawString:
                    // Expects args[2] text, args[3] font, args[4] brush, args[5] and args[6] the x
                    // and y position, and args[7] and args[8] the horizontal and vertical
                    // alignment names.
                    targetObject.DrawString(ConvertString(args[2]), ConvertSAO(args[3], args[4]), ConvertSLO(args[5], args[6], args[7], args[8]));
                    return null;
                case PdfAttr_PdfPageGraphics_DrawImage:
                    PdfImage pdfImage = args[2] as PdfImage;
                    // A missing image or one with no size is skipped without error, which also
                    // avoids dividing by zero below.
                    if (pdfImage == null || pdfImage.Height <= 0 || pdfImage.Width <= 0)
                        return null;

                    // Fits the image into the box from args[5] and args[6] while keeping its
                    // aspect ratio, by shrinking the box side that has the larger scale. For a 200
                    // by 100 image in a 100 by 100 box, scaleW is 0.5 and scaleH is 1, so the
                    // height becomes 100 * 0.5 = 50 and the image is drawn 100 by 50. For a 100 by
                    // 200 image the width becomes 50. When both scales are equal, the box stays as
                    // it is.
                    var oriActW = pdfImage.Width;
                    var oriActH = pdfImage.Height;
                    var maxW = ConvertDouble(args[5]);
                    var maxH = ConvertDouble(args[6]);
                    var scaleW = maxW / oriActW;
                    var scaleH = maxH / oriActH;
                    if (scaleH > scaleW)
                    {
                        maxH = oriActH * scaleW;
                    }
                    else        //scaleW > scaleH
                    {
                        maxW = oriActW * scaleH;
                    }
                    // args[3] and args[4] are the x and y of the top-left corner; a null for any
                    // of the four numbers becomes 0.
                    targetObject.DrawImage(pdfImage, ConvertDouble(args[3]), ConvertDouble(args[4]), maxW, maxH);
                    return null;
                case PdfAttr_PdfPageGraphics_CompressAndClose:
                    targetObject.CompressAndClose();
                    return null;
                case PdfAttr_PdfPageGraphics_DrawBarcode:
                    // args[2] must be a PdfBarcode and args[3] and args[4] give its position.
                    targetObject.DrawBarcode((PdfBarcode)args[2], ConvertDouble(args[3]), ConvertDouble(args[4]));
                    return null;
            }

            return MethodNotFoundError(targetObject, methodName);
        }

        private static object RunOn_PdfFixedDocument(PdfFixedDocument targetObject, string methodName, object[] args)
        {
            // Export saves the whole document into memory and returns the bytes as a byte array;
            // ToArray copies them, so the array stays valid after the stream is disposed.
            if (methodName == PdfAttr_PdfFixedDocument_Export)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    targetObject.Save(ms);
                    return ms.ToArray();
                }
            }

            return MethodNotFoundError(targetObject, methodName);
        }

        private static object RunOn_PdfPageCollection(PdfPageCollection targetObject, string methodName, object[] args)
        {
            switch (methodName)
            {
                case PdfAttr_PdfPageCollection_Add:
                    // Returns the newly added page, which the caller then uses as the target for
                    // page attributes such as Graphics.
                    return targetObject.Add();
            }

            return MethodNotFoundError(targetObject, methodName);
        }

        private static object GetAttribute_PdfFixedDocument(PdfFixedDocument targetObject, string attributeName)
        {
            switch (attributeName)
            {
                case PdfAttr_PdfFixedDocument_Pages:
                    return targetObject.Pages;
            }

            return AttributeNotFoundError(targetObject, attributeName);
        }

        private static object GetAttribute_PdfPage(PdfPage targetObject, string attributeName)
        {
            switch (attributeName)
            {
                case PdfAttr_PdfPage_Graphics:
                    return targetObject.Graphics;
            }

            return AttributeNotFoundError(targetObject, attributeName);
        }

        private static object GetAttribute_PdfImage(PdfImage targetObject, string attributeName)
        {
            switch (attributeName)
            {
                case PdfAttr_PdfImage_Width:
                    return targetObject.Width;
                case PdfAttr_PdfImage_Height:
                    return targetObject.Height;
            }

            return AttributeNotFoundError(targetObject, attributeName);
        }

        private static void SetAttribute_PdfPage(PdfPage targetObject, string attributeName, object attributeValue)
        {
            switch (attributeName)
            {
                case PdfAttr_PdfPage_Height:
                    targetObject.Height = ConvertDouble(attributeValue);
                    return;
                case PdfAttr_PdfPage_Width:
                    targetObject.Width = ConvertDouble(attributeValue);
                    return;
            }

            AttributeNotFoundError(targetObject, attributeName);
        }

        private static void SetAttribute_PdfBarcode(PdfBarcode targetObject, string attributeName, object attributeValue)
        {
            switch (attributeName)
            {
                case PdfAttr_PdfBarcode_BarcodeTextPosition:
                    SetBarcodeTextPositionIfPossible(targetObject, ConvertBarcodeTextPosition(attributeValue));
                    return;
            }

            AttributeNotFoundError(targetObject, attributeName);
        }

        /// <summary>
        /// Always throws; the object return type only lets the get and run switches end with a
        /// return statement.
        /// </summary>
        private static object AttributeNotFoundError(object targetObject, string attributeName)
        {
            throw new Exception($"The Object {targetObject.GetType().Name} has no attribute named {attributeName} or it's not yet mapped.");
        }

        private static object MethodNotFoundError(object targetObject, string methodName)
        {
            throw new Exception($"The Object {targetObject.GetType().Name} has no method named {methodName} or it's not yet mapped.");
        }

        /// <summary>
        /// Only the ten listed 1D barcode types are changed; any other barcode, such as the QR
        /// barcode, is left as it is without error. The cast to Pdf1DBarcode is what gives access
        /// to BarcodeTextPosition.
        /// </summary>
        private static void SetBarcodeTextPositionIfPossible(PdfBarcode barcode, PdfBarcodeTextPosition textPosition)
        {
            if (barcode is PdfCode39Barcode)
                ((Pdf1DBarcode)(PdfCode39Barcode)barcode).BarcodeTextPosition = textPosition;

            if (barcode is PdfCode128ABarcode)
                ((Pdf1DBarcode)(PdfCode128ABarcode)barcode).BarcodeTextPosition = textPosition;

            if (barcode is PdfCode128BBarcode)
                ((Pdf1DBarcode)(PdfCode128BBarcode)barcode).BarcodeTextPosition = textPosition;

            if (barcode is PdfEan128Barcode)
                ((Pdf1DBarcode)(PdfEan128Barcode)barcode).BarcodeTextPosition = textPosition;

            if (barcode is PdfEan13Barcode)
                ((Pdf1DBarcode)(PdfEan13Barcode)barcode).BarcodeTextPosition = textPosition;

            if (barcode is PdfEan8Barcode)
                ((Pdf1DBarcode)(PdfEan8Barcode)barcode).BarcodeTextPosition = textPosition;

            if (barcode is PdfIsbnBarcode)
                ((Pdf1DBarcode)(PdfIsbnBarcode)barcode).BarcodeTextPosition = textPosition;

            if (barcode is PdfIssnBarcode)
                ((Pdf1DBarcode)(PdfIssnBarcode)barcode).BarcodeTextPosition = textPosition;

            if (barcode is PdfUpcaBarcode)
                ((Pdf1DBarcode)(PdfUpcaBarcode)barcode).BarcodeTextPosition = textPosition;

            if (barcode is PdfUpceBarcode)
                ((Pdf1DBarcode)(PdfUpceBarcode)barcode).BarcodeTextPosition = textPosition;
        }

        #endregion

        #region "Convert Methods"

        private static byte ConvertByte(object obj)
        {
            // Convert.ToByte returns 0 for null and throws for values outside 0 to 255 or for
            // strings that are not numbers.
            return Convert.ToByte(obj);
        }

        private static int ConvertInt(object obj)
        {
            // A fractional value is rounded to the nearest even number when exactly halfway, so
            // 2.5 gives 2 and 3.5 gives 4.
            return Convert.ToInt32(obj);
        }

        private static double ConvertDouble(object obj)
        {
            // Null becomes 0, so missing coordinates or sizes quietly place or size an element at
            // zero. Strings are parsed with the current culture.
            if (obj == null)
                return 0;
            else
                return Convert.ToDouble(obj);
        }

        private static string ConvertString(object obj)
        {
            // A null value throws a NullReferenceException here.
            return obj.ToString();
        }

        /// <summary>
        /// Direct casts: a null font or brush stays null, and an object of the wrong type throws
        /// InvalidCastException.
        /// </summary>
        private static PdfStringAppearanceOptions ConvertSAO(object font, object brush)
        {
            PdfStringAppearanceOptions sao = new PdfStringAppearanceOptions();
            sao.Font = (PdfFont)font;
            sao.Brush = (PdfBrush)brush;
            return sao;
        }

        /// <summary>
        /// Alignment names that are missing or unknown fall back to Left and Top.
        /// </summary>
        private static PdfStringLayoutOptions ConvertSLO(object x, object y, object horizontalAlign, object verticalAlign)
        {
            PdfStringLayoutOptions slo = new PdfStringLayoutOptions();
            slo.X = ConvertDouble(x);
            slo.Y = ConvertDouble(y);
            slo.HorizontalAlign = StringHorizontalAlign(horizontalAlign);
            slo.VerticalAlign = StringVerticalAlign(verticalAlign);

            return slo;
        }

        private static PdfStringHorizontalAlign StringHorizontalAlign(object alignName)
        {
            // Matching is case-sensitive; null, empty and unknown names all give Left.
            if (alignName == null) alignName = string.Empty;
            switch (alignName.ToString())
            {
                case "Center":
                    return PdfStringHorizontalAlign.Center;
                case "Right":
                    return PdfStringHorizontalAlign.Right;
                case "Justified":
                    return PdfStringHorizontalAlign.Justified;
                default:
                    return PdfStringHorizontalAlign.Left;
            }
        }

        private static PdfStringVerticalAlign StringVerticalAlign(object alignName)
        {
            // Both "Middle" and "Middlet" give Middle; null, empty and unknown names give Top.
            if (alignName == null) alignName = string.Empty;
            switch (alignName.ToString())
            {
                case "Bottom":
                    return PdfStringVerticalAlign.Bottom;
                case "Middle":
                case "Middlet":
                    return PdfStringVerticalAlign.Middle;
                default:
                    return PdfStringVerticalAlign.Top;
            }
        }

        private static PdfBarcodeTextPosition ConvertBarcodeTextPosition(object fontName)
        {
            // Unknown names give None, which hides the barcode text, while a null value throws
            // from ToString.
            switch (fontName.ToString())
            {
                case "Top":
                    return PdfBarcodeTextPosition.Top;
                case "TopEmbedded":
                    return PdfBarcodeTextPosition.TopEmbedded;
                case "Bottom":
                    return PdfBarcodeTextPosition.Bottom;
                case "BottomEmbedded":
                    return PdfBarcodeTextPosition.BottomEmbedded;
                default:
                    return PdfBarcodeTextPosition.None;
            }
        }

        private static PdfStandardFontFace ConvertFontName(object fontName)
        {
            // Null and unknown names both give Helvetica, so a misspelled face still gives a
            // usable font rather than an error.
            if (fontName != null)
            {
                switch (fontName.ToString())
                {
                    case "Helvetica":
                        return PdfStandardFontFace.Helvetica;
                    case "HelveticaBold":
                        return PdfStandardFontFace.HelveticaBold;
                    case "HelveticaItalic":
                        return PdfStandardFontFace.HelveticaItalic;
                    case "HelveticaBoldItalic":
                        return PdfStandardFontFace.HelveticaBoldItalic;
                    case "TimesRoman":
                        return PdfStandardFontFace.TimesRoman;
                    case "TimesRomanBold":
                        return PdfStandardFontFace.TimesRomanBold;
                    case "TimesRomanItalic":
                        return PdfStandardFontFace.TimesRomanItalic;
                    case "TimesRomanBoldItalic":
                        return PdfStandardFontFace.TimesRomanBoldItalic;
                    case "Courier":
                        return PdfStandardFontFace.Courier;
                    case "CourierBold":
                        return PdfStandardFontFace.CourierBold;
                    case "CourierItalic":
                        return PdfStandardFontFace.CourierItalic;
                    case "CourierBoldItalic":
                        return PdfStandardFontFace.CourierBoldItalic;
                    case "Symbol":
                        return PdfStandardFontFace.Symbol;
                    case "ZapfDingbats":
                        return PdfStandardFontFace.ZapfDingbats;
                }
            }

            return PdfStandardFontFace.Helvetica;
        }

        #endregion
    }

}
