/*
 * Holds one menu entry as public fields: its text, action code, icon, three colors, nesting level
 * and dotted sort key. The constructor fills only these core fields. ExtendedEntryInfo,
 * PromotedOptionValue and FillFitIcon keep their defaults (null, 0, false) unless a builder sets
 * them afterwards.
 */
using System;
using EldeNo.ComplexDataTypes;

namespace EldeNo.ImportedCode
{
    public class BrarariaMenuDataItem
    {

        public int Level;
        public string Description;
        public string Icon;
        public string ActionCode;
        public BrarariaColor BackgroundColor;
        public BrarariaColor TextColor;
        public BrarariaColor IconColor;

        public string[] SortingText; //2.5.20.3.0 --> array:"2.5.20.3.0".Split('.');
        /// <summary>
        /// Extra argument for the entry's action, such as a company, a language, a file path or an
        /// export channel in the application menu.
        /// </summary>
        public object[] ExtendedEntryInfo;

        public int PromotedOptionValue;

        public bool FillFitIcon;

        public BrarariaMenuDataItem(string description, string actionCode, string icon, BrarariaColor iconColor, BrarariaColor textColor, BrarariaColor backgroundColor, int level, string[] sortingText)
        {
            this.Description = description;
            this.ActionCode = actionCode;
            this.Icon = icon;
            this.IconColor = iconColor;
            this.TextColor = textColor;
            this.BackgroundColor = backgroundColor;
            this.Level = level;
            this.SortingText = sortingText;
        }

    }
}
