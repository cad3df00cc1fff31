/*
 * Edits a single-value filter for one field of a ListPageModel. Construction copies the caption
 * and loads the currently applied filter into FilterFieldOneValue. SetFilter sends the edited
 * value back with a wildcard template and refreshes the list. ResetValue reloads the value from
 * the page model, which discards edits that were not applied.
 */
using EldeNo.Model.BrarariaPage;
using EldeNo.Model.Filter.Helper;
using EldeNo.Dal.Page;



namespace EldeNo.Model.Filter
{
    public class FilterOneValueBaseModel : FilterFieldBaseModel
    {
        private readonly ListPageModel _listPageModel;
        private int _maxLength;
        
        public FilterOneValueBaseModel(ListPageModel listPageModel, DalField dalField)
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
                // Zero means unset, so the getter falls back to 250; any other value, including a
                // negative one, is returned as stored.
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
            // A null value, or one that prints as empty, is passed on as null, while ApplyWildcard
            // still receives the raw value.
            var val = string.IsNullOrEmpty(FilterFieldOneValue?.ToString()) ? null : FilterFieldOneValue;
            _listPageModel.SetFilterAndRefreshItemsSource(DalField.NavFieldName, new FilterExtension().ApplyWildcard("%1", DalField, FilterFieldOneValue), val);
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
                // These checks run in order and later ones overwrite earlier ones: from "A" and to
                // "Z" give "A..Z"; from 5 with no to first gives "5", then the int check stores 5
                // itself.
                if (fieldValues.FromRange != null && fieldValues.ToRange == null)
                {
                    FilterFieldOneValue = $"{fieldValues.FromRange}";
                }

                if (fieldValues.FromRange is string && fieldValues.ToRange is string)
                {
                    FilterFieldOneValue = $"{fieldValues.FromRange}..{fieldValues.ToRange}";
                }

                if (fieldValues.FromRange is int)
                {
                    FilterFieldOneValue = fieldValues.FromRange;
                }
            }
            else
            {
                // With no applied filter the field becomes an empty string rather than null. If a
                // filter exists but has no from bound, no branch runs and the value is left
                // unchanged.
                FilterFieldOneValue = string.Empty;
            }
        }
    }
}
