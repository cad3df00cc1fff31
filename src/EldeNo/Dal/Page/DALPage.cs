using System.Collections.Generic;
using EldeNo.ImportedCode;

namespace EldeNo.Dal.Page
{
    /// <summary>
    ///  stores all values of a page: all text-captions, position of all fields, extended attributes...
    ///  DAL-model is optimized for better handling over network connection, data-base persistence and JSON-interpreting
    ///  Not suitable, feasible or fast enough for FORM-classes (Page.cs), Fields.cs,...
    /// </summary>
    public class DalPage
    {
        /// <summary>
        /// The numeric values are explicit for CardPage only; the others follow in declaration
        /// order (1, 2).
        /// </summary>
        public enum BrarariaPageType
        {
            CardPage = 0,
            ListPage,
            WebViewPage
        }

        public readonly string Code;
        /// <summary>
        /// Keyed by an integer id; stays the same instance for the page's lifetime because the
        /// field is readonly.
        /// </summary>
        public readonly Dictionary<int, DalElement> Elements = new Dictionary<int, DalElement>();
        public string OnOpenPageActionCode;
        public string OnClosePageActionCode;
        public BrarariaPageType PageType;
        public string Title;
        public bool HasPageMenu;
        public bool HasPageSort;
        public bool HasPageFilter;
        public string WebViewActionCode { get; set; }
        public int ThemeId;
        /// <summary>
        /// May stay null; the constructor does not create it.
        /// </summary>
        public List<BrarariaMenuDataItem> PromotedMenuItems;

        public DalPage(string code)
        {
            Code = code;
        }
    }
}
