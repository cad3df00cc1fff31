/*
 * Field item type that adds filter, sort and wildcard search settings, option caption mapping and
 * text input limits to a DalItem, always created with item type Field.
 */
using System.Collections.Generic;

namespace EldeNo.Dal.Page
{
    public class DalField : DalItem
    {
        public bool FilterAllowed;
        public bool SortingAllowed;
        public ElementFieldEnums.WildcardSearch WildcardSearch;
        public string FormatString;
        public bool IsOptionField;
        public Dictionary<int, string> OptionMapping;
        public int MaxFieldLength;
        public bool InputWithCapitalLetters;

        public DalField(DalLine dalLine) : base(dalLine, ElementFieldEnums.ItemType.Field) { }
    }
}
