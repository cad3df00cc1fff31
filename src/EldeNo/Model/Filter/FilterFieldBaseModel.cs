/*
 * Base for one filter field on a list page: derived classes load the applied filter into one or
 * two editable values, write them back and reset them. Both value setters strip every "||" and
 * "&&" from string input before storing it and then raise a change notification, so text typed as
 * "a||b" is held as "ab".
 */
using System.Runtime.CompilerServices;
using EldeNo.Dal.Page;

namespace EldeNo.Model.Filter
{
    public abstract class FilterFieldBaseModel : BaseModel
    {
        /// <summary>
        /// Field description that derived classes read for the caption, navigation field name and
        /// layout; it must be assigned before InitializeProperties runs.
        /// </summary>
        public DalField DalField;

        private object _filterFieldOneValue;

        /// <summary>
        /// Сбросить примененный фильтр
        /// </summary>
        public abstract void ResetValue();

        /// <summary>
        /// Применить фильтр
        /// </summary>
        public abstract void SetFilter();

        /// <summary>
        /// Вытащить применненые фильтры
        /// </summary>
        public abstract void GetFilterValue();

        /// <summary>
        /// Both derived classes here call this from their constructors, after DalField is set.
        /// </summary>
        public abstract void InitializeProperties();
        /// <summary>
        /// Установить значение
        /// </summary>
        public object FilterFieldOneValue
        {
            get => _filterFieldOneValue;
            set
            {
                if (value is string)
                {
                    var valText = value as string;
                    if (valText.Contains("||") || valText.Contains("&&"))
                    {
                        value = ((string)value).Replace("||", string.Empty).Replace("&&", string.Empty);
                    }
                }

                _filterFieldOneValue = value;
                NotifyPropertyChanged(nameof(FilterFieldOneValue));
            }
        }

        private object _filterFieldTwoValue;

        public object FilterFieldTwoValue
        {
            get => _filterFieldTwoValue;
            set
            {
                if (value is string)
                {
                    var valText = value as string;
                    if (valText.Contains("||") || valText.Contains("&&"))
                    {
                        value = ((string)value).Replace("||", string.Empty).Replace("&&", string.Empty);
                    }
                }

                _filterFieldTwoValue = value;
                NotifyPropertyChanged(nameof(FilterFieldTwoValue));
            }
        }
    }
}
