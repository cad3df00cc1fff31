/*
 * Ties one view-update action to one property of a view model. The constructor subscribes to the
 * source's PropertyChanged, and each matching change posts the update to the UI thread. Unbind
 * first runs the cleanup actions added through AddUnbind, then detaches from the source. A binding
 * is bound from construction and can be unbound once; a second Unbind only logs.
 */
using System;
using System.Collections.Generic;
using EldeNo;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewModel;

namespace Brararia.AndroidApp.Bindings
{
    public sealed class ViewBinding
    {
        #region singleton

        private AndroidBaseViewModel _source;
        private readonly string _propertyName;
        private readonly Action _updateView;
        private readonly List<Action> _unbindView = new List<Action>();

        private bool IsBound { get; set; }

        #endregion

        #region init

        public ViewBinding(AndroidBaseViewModel source, string propertyName, Action updateView)
        {
            this._source = source;
            this._propertyName = propertyName;
            this._updateView = updateView;

            this._source.PropertyChanged += Source_PropertyChanged;

            this.IsBound = true;
        }

        #endregion

        #region public

        /// <summary>
        /// Returns the same binding, so several cleanup actions can be chained onto the constructor
        /// call.
        /// </summary>
        public ViewBinding AddUnbind(Action unbindView)
        {
            this._unbindView.Add(unbindView);

            return this;
        }

        public void Unbind()
        {
            if (!this.IsBound)
            {
                DebugUtil.LogError("ViewBinding->Unbind, Already Unbound");
                return;
            }
            this.IsBound = false;

            // Cleanup actions run in the order they were added, before the source is detached.
            foreach (var action in this._unbindView)
            {
                action();
            }

            this._unbindView.Clear();

            this._source.PropertyChanged -= Source_PropertyChanged;
            this._source = null;
        }

        #endregion

        #region Event

        private void Source_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!this.IsBound)
                return;

            // A change matches when the names are equal, or when either the raised name or this
            // binding's name is empty. So an empty name on either side matches every change.
            if (e.PropertyName == this._propertyName || e.PropertyName == string.Empty || this._propertyName == string.Empty)
            {
                UpdateNow(e);
            }
        }

        #endregion Event

        #region private

        private void UpdateNow(System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The update is skipped unless the source's Subscriptions reports IsSubscribed at the
            // moment of the change.
            if (this.IsBound && this._source.Subscriptions.IsSubscribed)
            {
                ThreadingUtil.RunOnUiThread(() =>
                {
                    this._updateView();
                });
            }
        }

        #endregion private
    }
}
