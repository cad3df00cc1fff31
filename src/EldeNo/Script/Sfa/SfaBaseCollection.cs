/*
 * Collects property-change notifications for attribute sets and passes them by name to an optional
 * BaseNotifyPropertyChanged callback. While RetainNotifies is true, NotifyModel buffers each name
 * once, in the order first seen. Switching it back to false sends the buffered names in that order
 * and empties the buffer.
 */
using System.Collections.Generic;
using EldeNo.Tools;

namespace EldeNo.Script.Sfa
{
    public abstract class SfaBaseCollection
    {
        private readonly List<string> _retainedPropertyNameNotifies = new List<string>();

        private bool _retainNotifies;

        protected SfaBaseCollection(BaseNotifyPropertyChanged notifyCallback = null)
        {
            _notifyCallback = notifyCallback;
        }

        public bool RetainNotifies
        {
            get => _retainNotifies;
            set
            {
                if (_retainNotifies == value)
                    return;

                _retainNotifies = value;

                if (!_retainNotifies)
                    ExecutePendingNotifies();
            }
        }

        private readonly BaseNotifyPropertyChanged _notifyCallback;

        public abstract void InitValues();

        public abstract void ResetValues();

        public abstract void SetValue(string attributeName, object value = null, bool calledFromSetSfaPerScript = false);

        /// <summary>
        /// With no callback the buffered names are dropped, because the list is cleared either way.
        /// </summary>
        private void ExecutePendingNotifies()
        {
            if (_notifyCallback != null)
                foreach (var propName in _retainedPropertyNameNotifies)
                    _notifyCallback.NotifyPropertyChanged(propName);

            _retainedPropertyNameNotifies.Clear();
        }

        internal void NotifyModel(string propertyName)
        {
            if (RetainNotifies)
            {
                // Duplicate names collapse, so setting one attribute three times while retained
                // yields a single notification on flush.
                if (!_retainedPropertyNameNotifies.Contains(propertyName))
                    _retainedPropertyNameNotifies.Add(propertyName);
            }
            else
            {
                _notifyCallback?.NotifyPropertyChanged(propertyName);
            }
        }
    }
}
