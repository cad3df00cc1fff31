namespace LannoVex.NAVFilter
{
    /// <summary>
    /// Provides the ways to split a field name and field filter parts.
    /// </summary>
    internal enum ParsedNavFilterElementType
    {
        /// <summary>
        /// Not a Thing.
        /// </summary>
        Literal,

        /// <summary>
        /// Represent contained content between parentheses("(",")").
        /// Content is filled using parsedContent.
        /// </summary>
        Group,

        /// <summary>
        /// Contains comparison operator. Means content on left side
        /// to comparison operator is empty.
        /// </summary>
        RightSide,

        /// <summary>
        /// A logical relation with left and right side.
        /// Each side contains an literal or subcontent.
        /// </summary>
        TwoSides,

        /// <summary>
        /// Just a Logic that check if i know that string.
        /// </summary>
        Logic,

        /// <summary>
        /// Unparsed state to start.
        /// </summary>
        Unparsed,

        /// <summary>
        /// element has no content.
        /// </summary>
        Empty,
    }
}
