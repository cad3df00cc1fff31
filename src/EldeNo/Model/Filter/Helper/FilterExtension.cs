/*
 * Translates filters between a UITable and the filter models. GetTableFilters reads each current
 * table filter into a FilterRange keyed by field. ApplyWildcard wraps a filter template in "*"
 * according to the field's wildcard mode, and GetWildcardByNavFieldName decides that mode from the
 * field layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LannoVex.UI;
using EldeNo.Dal.Page;
using LannoVex.SQLite;


namespace EldeNo.Model.Filter.Helper
{
    public class FilterExtension
    {
  
        public Dictionary<string, object> GetTableFilters(UITable pageTable)
        {
            Dictionary<string, object> filters = new Dictionary<string, object>();
            foreach (var compositeValue in pageTable.getCurrentFilters())
            {
                // Only the first entry of each field's filter sequence is read.
                var firstValue = compositeValue.Value.First();
                if (firstValue.orgFilterSettedBySETRANGE)
                {
                    // Filters marked as set by SETRANGE hold their from and to bounds at indexes 0
                    // and 1.
                    filters[compositeValue.Key] = new FilterRange {FromRange = firstValue.orgFilterValues[0], ToRange = firstValue.orgFilterValues[1] };
                }
                else
                {
                    // Otherwise index 0 holds an expression template and index 1 its first
                    // argument, which becomes the from bound by default.
                    if (firstValue.orgFilterValues.Count() >= 2)
                    {
                        filters[compositeValue.Key] = new FilterRange {FromRange = firstValue.orgFilterValues[1]};
                    }

                    // A known range template replaces that default entry: ["%1..%2", 10, 20]
                    // yields from 10 to 20, and ["..%2", 3, 5] yields only to 5. Any other
                    // template keeps the default.
                    if (firstValue.orgFilterValues.Length >= 3 && firstValue.orgFilterValues[0] != null)
                    {
                        switch ((string)firstValue.orgFilterValues[0])
                        {
                            case "%1..":
                                filters[compositeValue.Key] = new FilterRange {FromRange = firstValue.orgFilterValues[1]};
                                break;
                            case "..%2":
                                filters[compositeValue.Key] = new FilterRange { ToRange = firstValue.orgFilterValues[2] };
                                break;
                            case "%1..%2":
                                filters[compositeValue.Key] = new FilterRange { FromRange = firstValue.orgFilterValues[1], ToRange = firstValue.orgFilterValues[2] };
                                break;
                        }
                    }
                }
            }
            return filters;
        }

        public string ApplyWildcard(string filterText, DalField dalField, object currentValue)
        {
            string result = filterText;
            // An empty-test value ("''") or not-empty test ("<>''") gets the template back
            // unchanged, as does a value that already contains "*".
            if(currentValue.ToString() == "''" || currentValue.ToString() == "<>''") { return result; }
            try
            {
                if (currentValue.ToString().Contains("*")) { return result; }
                var wildcardSearch = GetWildcardByNavFieldName(dalField);
                // Case sensitivity does not change the text, only the side of the wildcard does,
                // so "%1" with both wildcards becomes "*%1*". CaseSensitiveNoWildcard and any
                // unlisted mode fall to default.
                switch (wildcardSearch)
                {
                    case ElementFieldEnums.WildcardSearch.CaseInsensitiveBothWildcards:
                        result = "*" + filterText + "*";
                        break;
                    case ElementFieldEnums.WildcardSearch.CaseInsensitiveLeftWildcard:
                        result = "*" + filterText;
                        break;
                    case ElementFieldEnums.WildcardSearch.CaseInsensitiveRightWildcard:
                        result = filterText + "*";
                        break;
                    case ElementFieldEnums.WildcardSearch.CaseInsensitiveNoWildcard:
                        result = filterText;
                        break;
                    case ElementFieldEnums.WildcardSearch.CaseSensitiveBothWildcards:
                        result = "*" + filterText + "*";
                        break;
                    case ElementFieldEnums.WildcardSearch.CaseSensitiveLeftWildcard:
                        result = "*" + filterText;
                        break;
                    case ElementFieldEnums.WildcardSearch.CaseSensitiveRightWildcard:
                        result = filterText + "*";
                        break;
                    default:
                        result = filterText;
                        break;

                }
            }
            catch (Exception e)
            {
                // Any exception, including the ArgumentOutOfRangeException from
                // GetWildcardByNavFieldName for an unlisted layout, is logged, and the unwrapped
                // template is returned.
                DebugUtil.Log($"FilterExtension -> ApplyWildcard exception:{e.Message}");
            }

            return result;
        }
        public ElementFieldEnums.WildcardSearch GetWildcardByNavFieldName(DalField dalField)
        {
            // Non-text layouts always report no wildcard, so their values are matched exactly.
            // Text-like layouts use the field's own setting, and any other layout throws.
            switch (dalField.FieldLayout)
            {
                case ElementFieldEnums.FieldLayout.Decimal:
                case ElementFieldEnums.FieldLayout.DropDown:
                case ElementFieldEnums.FieldLayout.Checkbox:
                case ElementFieldEnums.FieldLayout.Picture:
                case ElementFieldEnums.FieldLayout.Date:
                case ElementFieldEnums.FieldLayout.Time:
                case ElementFieldEnums.FieldLayout.DateTime:
                case ElementFieldEnums.FieldLayout.Integer:
                    return ElementFieldEnums.WildcardSearch.CaseSensitiveNoWildcard;
                case ElementFieldEnums.FieldLayout.TextField:
                case ElementFieldEnums.FieldLayout.TextArea:
                case ElementFieldEnums.FieldLayout.LinkedDropDown:
                case ElementFieldEnums.FieldLayout.Phone:
                case ElementFieldEnums.FieldLayout.Barcode:
                case ElementFieldEnums.FieldLayout.Url:
                    return dalField.WildcardSearch;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }


}
