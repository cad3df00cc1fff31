/*
 * Edits a from/to range filter for one field of a ListPageModel. Construction sets the caption and
 * loads the applied range into the two values. SetFilter converts each side through
 * GetDefaultValue, which parses the value by field layout and fills a missing side with that
 * layout's open bound, then hands the pair to the page model and refreshes. ResetValue reloads the
 * applied range and drops edits that were not applied.
 */
using System;
using EldeNo.Model.BrarariaPage;
using EldeNo.Model.Filter.Helper;
using EldeNo.Dal.Page;



namespace EldeNo.Model.Filter
{
    public class FilterTwoValueBaseModel : FilterFieldBaseModel
    {
        private readonly ListPageModel _listPageModel;
        private int _maxLength;
        
        public FilterTwoValueBaseModel(ListPageModel listPageModel, DalField dalField)
        {
            this._listPageModel = listPageModel;
            DalField = dalField;
            InitializeProperties();
        }

        private string _caption;

        public sealed override void InitializeProperties()
        {
            Caption = DalField.Caption;
            GetFilterValue();
        }

        public int MaxLength
        {
            get
            {
                // As in the single-value model, zero means unset and reads back as 250.
                if (_maxLength == 0)
                {
                    return 250;
                }
                else
                {
                    return _maxLength;
                }
            }
            set => _maxLength = value;
        }


        public string Caption
        {
            get => _caption;
            set
            {
                _caption = value;
                NotifyPropertyChanged(nameof(Caption));
            }
        }

        public override void SetFilter()
        {
            // Only a missing side is replaced by an open bound: for an Integer field with From
            // null and To "10", the page receives int.MinValue and 10.
            if (FilterFieldOneValue != null && FilterFieldTwoValue != null)
            {
                _listPageModel.SetRangeAndRefreshItemsSource(DalField.NavFieldName, GetDefaultValue(FilterFieldOneValue, "from"), GetDefaultValue(FilterFieldTwoValue, "to"));
            }
            else if (FilterFieldOneValue == null && FilterFieldTwoValue != null)
            {
                _listPageModel.SetRangeAndRefreshItemsSource(DalField.NavFieldName, GetDefaultValue(null, "from"), GetDefaultValue(FilterFieldTwoValue, "to"));
            }
            else if (FilterFieldOneValue != null && FilterFieldTwoValue == null)
            {
                _listPageModel.SetRangeAndRefreshItemsSource(DalField.NavFieldName, GetDefaultValue(FilterFieldOneValue, "from"), GetDefaultValue(null, "to"));
            }
            else if (FilterFieldOneValue == null && FilterFieldTwoValue == null)
            {
                // When both sides are empty, the range is cleared by passing null for both, with
                // no defaults.
                _listPageModel.SetRangeAndRefreshItemsSource(DalField.NavFieldName, null, null);
            }
        }

        public override void ResetValue()
        {
            GetFilterValue();
        }

        public override void GetFilterValue()
        {
            var fieldValues = _listPageModel.GetFilterValue(DalField.NavFieldName);
            if (fieldValues != null)
            {
                // A from value with no to fills only the first field; the second is cleared.
                if (fieldValues.FromRange != null && fieldValues.ToRange == null)
                {
                    FilterFieldOneValue = $"{fieldValues.FromRange}";
                    FilterFieldTwoValue = null;
                }

                // Both bounds are shown as text, so 5 and 9 become "5" and "9". A range with only
                // a to bound matches neither branch and leaves both values as they were.
                if (fieldValues.FromRange != null && fieldValues.ToRange != null)
                {
                    FilterFieldOneValue = $"{fieldValues.FromRange}";
                    FilterFieldTwoValue = $"{fieldValues.ToRange}";
                }
            }
            else
            {
                // With no applied filter both values become null, which SetFilter treats as
                // clearing the range.
                FilterFieldOneValue = null;
                FilterFieldTwoValue = null;
            }
        }



        /// <summary>
        /// Converts one side of a range to a value of the field's type. rangeType is expected to be
        /// "from" or "to". Layouts not handled below return val unchanged, including null.
        /// </summary>
        private object GetDefaultValue(object val, string rangeType)
        {
            switch (DalField.FieldLayout)
            {
                case ElementFieldEnums.FieldLayout.Integer:
                    if (val == null && rangeType == "to")
                    {
                        return int.MaxValue;
                    }
                    else if (val == null && rangeType == "from")
                    {
                        return int.MinValue;
                    }
                    else
                    {
                        // Text that does not parse leaves 0, so "abc" or an empty string becomes 0
                        // rather than the open bound. Only null yields int.MinValue or
                        // int.MaxValue.
                        int intResult = 0;
                        if (val != null)
                        {
                            int.TryParse(val.ToString(), out intResult);
                        }
                        return intResult;
                    }
                case ElementFieldEnums.FieldLayout.Decimal:
                    if (val == null && rangeType == "to")
                    {
                        return decimal.MaxValue;
                    }
                    else if (val == null && rangeType == "from")
                    {
                        return decimal.MinValue;
                    }
                    else
                    {
                        // Same rule for decimals: unparsable text gives 0, and only null gives
                        // decimal.MinValue or decimal.MaxValue.
                        decimal decimalResult = 0;
                        if (val != null)
                        {
                            decimal.TryParse(val.ToString(), out decimalResult);
                        }
                        return decimalResult;
                    }
                case ElementFieldEnums.FieldLayout.Time:
                case ElementFieldEnums.FieldLayout.DateTime:
                    if (val != null && !DateTime.TryParse(val.ToString(), out _))
                    {
                        val = null;
                    }
                    if (rangeType == "from")
                    {
                        // An empty "from" on Time or DateTime starts at 1 Jan 1753, not
                        // DateTime.MinValue, unlike Date below. Text that DateTime.Parse cannot
                        // read is treated as empty.
                        return val == null ? new DateTime(1753, 1, 1, 0, 0, 0, DateTimeKind.Local) : new DateTime(DateTime.Parse(val.ToString()).Ticks, DateTimeKind.Local);
                    }
                    if (rangeType == "to")
                    {
                        // A parsed date keeps its ticks but is marked as local time, whatever kind
                        // the text implied.
                        return val == null ? new DateTime(DateTime.MaxValue.Ticks, DateTimeKind.Local) : new DateTime(DateTime.Parse(val.ToString()).Ticks, DateTimeKind.Local);
                    }
                    // A rangeType other than "from" or "to" ends here and returns val, which is
                    // null if the text was unreadable.
                    break;
                case ElementFieldEnums.FieldLayout.Date:
                    if (val != null && !DateTime.TryParse(val.ToString(), out _))
                    {
                        val = null;
                    }
                    if (rangeType == "from")
                    {
                        // For Date, an empty "from" starts at DateTime.MinValue, marked as local.
                        return val == null ? new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Local) : new DateTime(DateTime.Parse(val.ToString()).Ticks, DateTimeKind.Local);
                    }
                    if (rangeType == "to")
                    {
                        return val == null ? new DateTime(DateTime.MaxValue.Ticks, DateTimeKind.Local) : new DateTime(DateTime.Parse(val.ToString()).Ticks, DateTimeKind.Local);
                    }
                    break;
            }
            return val;
        }


    }
}
