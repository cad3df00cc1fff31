namespace EldeNo.ComplexDataTypes
{
    public enum BrarariaFontStyle
    {
        /// <summary>
        /// Bold is 0, so default(BrarariaFontStyle) is Bold rather than Normal.
        /// </summary>
        Bold = 0,
        Normal = 1,
        Italic = 2,
        BoldItalic = 3,
    }
}
