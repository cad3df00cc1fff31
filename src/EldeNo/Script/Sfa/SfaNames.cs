/*
 * Lower-case string keys for style and state attributes such as colours, alignment, font,
 * visibility and height. Because they are const, the values are copied into every assembly that
 * uses them, so changing one means rebuilding those callers.
 */
namespace EldeNo.Script.Sfa
{
    public static class SfaNames
    {
        public const string TextColor = "textcolor";
        public const string BackgroundColor = "backgroundcolor";
        public const string TextAlign = "textalign";
        public const string HorizontalContentAlignment = "h_align";
        public const string VerticalContentAlignment = "v_align";
        public const string FontStyle = "fontstyle";
        public const string FontSize = "fontsize";
        public const string Visible = "visible";
        public const string Enabled = "enabled";
        public const string Height = "height";
        public const string IconColor = "iconcolor";
        public const string EditViewVisible = "editviewvisible";
        public const string LabelColor = "labelcolor";
    }
}
