namespace LannoVex.UI
{
    /// <summary>
    /// Option values of the field "Type" of table "ACF Text Constant".
    /// </summary>
    internal static class ACFText_TextConstantType
    {
        internal const int General = 0;
    }
}
