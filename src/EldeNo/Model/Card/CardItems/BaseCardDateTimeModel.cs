/*
 * Holds the DateTime value of a card field that a picker edits. It loads that value from the
 * record, marks user edits as dirty, and opens the picker through the shared app queue.
 * EnqueuePicker adds a ShowFieldPicker command for this field. When the queue raises QueueChanged,
 * the handler that Subscribe attached finds its own command, runs it, then gives the field focus
 * and raises ShowPicker. Time edits rebuild the full date first, because SetDateTime is the one
 * place that changes the stored value and raises change notifications.
 */
using System;
using EldeNo.Dal.Page;
using EldeNo.Model.BrarariaPage;
using EldeNo.Queueing;

namespace EldeNo.Model.Card.CardItems
{
    public abstract class BaseCardDateTimeModel : CardFieldModel
    {
        /// <summary>
        /// Backing value. IsEmptyDate compares it with PlatformVariables.EmptyDateTime to decide
        /// whether the field counts as empty.
        /// </summary>
        private DateTime _dateTime;
        protected DateTime ClearDateTime = new DateTime(1753, 1, 1, 0, 0, 0, DateTimeKind.Local);

        public BaseCardDateTimeModel(BrarariaPageModel pageModel, DalField dal)
            : base(pageModel, dal)
        {

        }
        /// <summary>
        /// Ignores commands that fail CanCheckFurtherConditions for the parent page id. It reacts
        /// only to a ShowFieldPicker command whose Parameter is this very instance, so other date
        /// fields on the same page take no action.
        /// </summary>
        private void Queue_QueueChanged(Object sender, QueueEventArgs args)
        {
            var queue = (QueueManager)sender;

            if (!args.Command.CanCheckFurtherConditions(ParentPage.PageId))
                return;

            switch (args.Command.Type)
            {
                case QueueCommandType.ShowFieldPicker:
                    if (args.Command.Parameter as CardFieldModel == this)
                    {
                        // The callback runs after the queue has executed the command. It gives the
                        // field focus and raises ShowPicker so the view can open the picker.
                        queue.ExecuteQueueCommandAsync(args.Command, (result) =>
                       {
                           HasFocus.Set(true);
                           NotifyPropertyChanged("ShowPicker");
                       }, null, true);
                    }
                    break;
            }
        }

        /// <summary>
        /// An empty field returns the current time, so GetTime and SetTime start from now rather
        /// than from the empty marker. DirtyValue still returns the stored empty marker.
        /// </summary>
        public DateTime GetDateTime()
        {
            if (IsEmptyDate)
                return DateTime.Now;
            return _dateTime;
        }

        public bool IsEmptyDate
        {
            get
            {
                return _dateTime == PlatformVariables.EmptyDateTime;
            }
        }

        public void SetDateTime(DateTime value, bool setIsDirty = true)
        {
            // Loads (setIsDirty false) lift any value earlier than the empty marker up to that
            // marker, so IsEmptyDate holds for them. Edits keep the value exactly as given.
            if (!setIsDirty) //to avoid check for runtimescripts
            {
                if (value < PlatformVariables.EmptyDateTime)
                    value = PlatformVariables.EmptyDateTime;
            }

            // An equal value changes nothing and raises no notifications. Edits mark the field
            // dirty and may queue validation; loads do neither.
            if (_dateTime != value)
            {
                _dateTime = value;
                if (setIsDirty)
                {
                    IsDirty.Set(true);
                    ValidateInQueueIfNecessary();
                }
                NotifyPropertyChanged(nameof(DateTime));
                NotifyPropertyChanged("Date");
                NotifyPropertyChanged("Time");
            }
        }

        public TimeSpan GetTime()
        {
            return GetDateTime().TimeOfDay;
        }

        /// <summary>
        /// Keeps the day of GetDateTime (today for an empty field) and replaces hours, minutes and
        /// seconds. Milliseconds are dropped, so a stored time of 14:05:30.250 with a value of
        /// 09:15:00 gives the same day at 09:15:00.000.
        /// </summary>
        public void SetTime(TimeSpan value, bool setIsDirty = true)
        {
            var oldValue = GetDateTime();
            var result = new DateTime(oldValue.Year, oldValue.Month, oldValue.Day, value.Hours, value.Minutes, value.Seconds, DateTimeKind.Local);
            SetDateTime(result, true);
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            AppModel.Singleton.Queue.QueueChanged += Queue_QueueChanged;
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            AppModel.Singleton.Queue.QueueChanged -= Queue_QueueChanged;
        }

        public override object DirtyValue
        {
            get
            {
                return _dateTime;
            }
        }

        /// <summary>
        /// The base method loads Value first, and the cast requires it to be a DateTime. Passing
        /// false keeps a load from marking the field dirty.
        /// </summary>
        public override void LoadDataFromRecordModel()
        {
            base.LoadDataFromRecordModel();

            SetDateTime((DateTime)Value, false);
        }

        public void EnqueuePicker()
        {
            // GetValidStateQueue returns the picker command along with whatever commands the page
            // adds to it.
            var cmds = this.ParentPage.GetValidStateQueue(QueueCommand.BuildShowFieldPicker(ParentPage.PageId, this));

            // When this field is the selected field of a list page, the command list goes through
            // FilterQueueList with the ListPageDeselectAndCloseEditableMiniCard type before it is
            // queued.
            if (this.ParentPage is ListPageModel && ((ListPageModel)this.ParentPage).SelectedField == this)
                cmds = QueueManager.FilterQueueList(cmds, QueueCommandType.ListPageDeselectAndCloseEditableMiniCard);
            AppModel.Singleton.Queue.AddQueueCommands(cmds);
        }

        /// <summary>
        /// Also detaches the queue handler, so the app-wide queue keeps no reference to this field
        /// once it is destroyed.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            AppModel.Singleton.Queue.QueueChanged -= Queue_QueueChanged;
        }
    }
}
