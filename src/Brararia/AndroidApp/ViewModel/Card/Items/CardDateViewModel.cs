/*
 * Display view models for the date, time and date-time card fields. Each checks IsEmptyDate first
 * and shows the FIELDVALUENODATEORTIME text. Otherwise it uses the DAL field's FormatString when
 * one is set, or falls back to a standard .NET format in DefaultThreadCurrentUICulture. The three
 * classes differ only in which standard format they use.
 */
using EldeNo.Model.Card.CardItems;
using Brararia.AppTranslation;
using System.Globalization;

namespace Brararia.AndroidApp.ViewModel.Card.Items
{
    public class CardDateViewModel : BaseDateTimeViewModel
    {
        public CardDateViewModel(BaseCardDateTimeModel model) : base(model)
        {
        }
        /// <summary>
        /// "d" is the short date pattern. ToString(formatString) uses the current thread culture,
        /// not DefaultThreadCurrentUICulture.
        /// </summary>
        public override string DisplayText
        {
            get
            {
                if (_model.IsEmptyDate)
                    return DataBaseTextConstant.FIELDVALUENODATEORTIME;

                var date = _model.GetDateTime();
                var formatString = _model.DalField.FormatString;
                return string.IsNullOrEmpty(formatString) == false
                    ? date.ToString(formatString)
                    : date.ToString("d", CultureInfo.DefaultThreadCurrentUICulture);
            }
        }

        public override string DisplayListValueString => DisplayText;
    }

    /// <summary>
    /// Holds a full date-time in the model; only the time of day is shown, unless FormatString says
    /// otherwise.
    /// </summary>
    public class CardTimeViewModel : BaseDateTimeViewModel
    {
        public CardTimeViewModel(BaseCardDateTimeModel model) : base(model)
        {
        }
        /// <summary>
        /// "t" is the short time pattern, typically hours and minutes without seconds.
        /// </summary>
        public override string DisplayText
        {
            get
            {
                if (_model.IsEmptyDate)
                    return DataBaseTextConstant.FIELDVALUENODATEORTIME;

                var time = _model.GetDateTime();
                var formatString = _model.DalField.FormatString;
                return string.IsNullOrEmpty(formatString) == false
                    ? time.ToString(formatString)
                    : time.ToString("t", CultureInfo.DefaultThreadCurrentUICulture);
            }
        }
        public override string DisplayListValueString => DisplayText;
    }

    /// <summary>
    /// Uses separate fallbacks for the detail view and list views; a non-empty FormatString
    /// overrides both.
    /// </summary>
    public class CardDateTimeViewModel : BaseDateTimeViewModel
    {
        public CardDateTimeViewModel(BaseCardDateTimeModel model) : base(model)
        {
        }
        /// <summary>
        /// "F" is the full pattern: long date plus long time, including weekday and seconds in most
        /// cultures.
        /// </summary>
        public override string DisplayText
        {
            get
            {
                if (_model.IsEmptyDate)
                    return DataBaseTextConstant.FIELDVALUENODATEORTIME;

                var date = _model.GetDateTime();
                var formatString = _model.DalField.FormatString;
                return string.IsNullOrEmpty(formatString) == false
                    ? date.ToString(formatString)
                    : date.ToString("F", CultureInfo.DefaultThreadCurrentUICulture);
            }
        }
        /// <summary>
        /// "G" is shorter than "F": short date plus long time, which suits list columns.
        /// </summary>
        public override string DisplayListValueString
        {
            get
            {
                if (_model.IsEmptyDate)
                    return DataBaseTextConstant.FIELDVALUENODATEORTIME;

                var date = _model.GetDateTime();
                var formatString = _model.DalField.FormatString;
                return string.IsNullOrEmpty(formatString) == false
                    ? date.ToString(formatString)
                    : date.ToString("G", CultureInfo.DefaultThreadCurrentUICulture);
            }
        }
    }
}
