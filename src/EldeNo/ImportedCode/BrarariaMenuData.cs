/*
 * Carries one menu to whatever displays it: the item list plus display settings, with IsEmpty
 * telling a real menu from a placeholder. The full constructor sets IsEmpty to false. The
 * parameterless one sets only IsEmpty to true and leaves Items, Title and BackgroundColor null, so
 * callers should check IsEmpty before reading them.
 */
using System.Collections.Generic;

namespace EldeNo.ImportedCode
{
    public class BrarariaMenuData
    {
        /// <summary>
        /// Neither constructor sets this; LoadMainMenu fills it through an object initializer, so
        /// it is null everywhere else.
        /// </summary>
        public string MainMenuOnClosePageActionCode;
        public List<BrarariaMenuDataItem> Items
        {
            get;
            private set;
        }
        public bool IsEmpty
        {
            get;
            set;
        }
        public string BackgroundColor
        {
            get;
            private set;
        }
        public bool IsPageMenu
        {
            get;
            private set;
        }
        public bool LineChoiceRequired
        {
            get;
            private set;
        }
        public string Title
        {
            get;
            private set;
        }

        /// <summary>
        /// Stays 0 unless set through an initializer, as LoadMainMenu does.
        /// </summary>
        public int ThemeId { get; set; }

        public BrarariaMenuData(List<BrarariaMenuDataItem> items, string backgroundColor, bool isPageMenu, bool lineChoiceRequired, string title)
        {
            this.IsEmpty = false;
            this.Items = items;
            this.BackgroundColor = backgroundColor;
            this.IsPageMenu = isPageMenu;
            this.LineChoiceRequired = lineChoiceRequired;
            this.Title = title;
        }

        public BrarariaMenuData()
        {
            this.IsEmpty = true;
        }
    }
}
