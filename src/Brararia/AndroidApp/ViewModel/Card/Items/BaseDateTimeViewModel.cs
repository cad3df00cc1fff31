/*
 * Shared base for date, time and date-time card fields. It exposes the model's value as a
 * DateTime, a TimeSpan and a DateTimeOffset for pickers, and leaves the display text to
 * subclasses. When DateTime changes it also raises change notices for the derived properties, so
 * bound views refresh together.
 */
using EldeNo;
using EldeNo.Model.Card.CardItems;
using EldeNo.Tools;
using System;

namespace Brararia.AndroidApp.ViewModel.Card.Items
{
    public abstract class BaseDateTimeViewModel : CardFieldViewModel
    {
        protected readonly BaseCardDateTimeModel _model;
        public abstract string DisplayText { get; }

        public BaseDateTimeViewModel(BaseCardDateTimeModel model) : base(model)
        {
            _model = model;
        }

        public DateTime DateTime
        {
            get => _model.GetDateTime();
            set => _model.SetDateTime(value);
        }

        public TimeSpan TimeValue
        {
            get => _model.GetTime();
            set => _model.SetTime(value);
        }

        public DateTimeOffset DateValue
        {
            // An empty model value (PlatformVariables.EmptyDateTime) is reported as the current
            // local time, so a date picker opens on today instead of the empty marker.
            get => (_model.GetDateTime() == PlatformVariables.EmptyDateTime) ? DateTime.Now : _model.GetDateTime();
            // Only the date part is stored, with the time of day set to midnight, and the offset
            // is not passed on.
            set => _model.SetDateTime(value.Date);
        }

        public void EnqueuePicker() => _model.EnqueuePicker();

        public override void NotifyPropertyChanged(string propertyName)
        {
            base.NotifyPropertyChanged(propertyName);
            // The nested calls use other property names, so they do not enter this branch again
            // and cannot loop.
            if (propertyName == nameof(DateTime))
            {
                NotifyPropertyChanged(nameof(DisplayText));
                NotifyPropertyChanged(nameof(TimeValue));
                NotifyPropertyChanged(nameof(DateValue));
            }
        }

        public override string DisplayValueString => DisplayText;
    }
}
