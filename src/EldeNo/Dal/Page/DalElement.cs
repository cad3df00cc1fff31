/*
 * Holds one page element: the table it reads, its actions, readonly and edit-mode settings, width
 * and its tabs. The owning page is set once in the constructor.
 */
using System.Collections.Generic;

namespace EldeNo.Dal.Page
{
    public class DalElement
    {
        public readonly DalPage Parent;
        public int LineNo;
        public bool Readyonly;
        public string TableName;
        /// <summary>
        /// Tabs are keyed by tab code, so two tabs with the same code cannot both be added.
        /// </summary>
        public readonly Dictionary<string, DalTab> Tabs;
        public string DirectLinkScriptAction;
        public string ShortPressAction;
        public string LongPressAction;
        public string OnAfterGetRecordActionCode;
        public bool IsTableLayout;
        public ElementFieldEnums.ListPageEditMode ListPageEditMode;
        public int Width;

        public DalElement(DalPage dalPage)
        {
            Parent = dalPage;
            Tabs = new Dictionary<string, DalTab>();
        }
    }
    
}
