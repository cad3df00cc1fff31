/*
 * Forwards a view's clicks to an action, dropping any click that comes within 200 milliseconds of
 * the last accepted one.
 */
using System;
using Android.OS;
using Android.Views;

namespace Brararia.AndroidApp.Bindings
{
    public class ViewClickCommandBindingWithAvoidDoubleClick
    {
        #region singelton

        private long _mLastClickTime;
        private readonly Action _delegateClickEvent;

        #endregion

        #region init

        public ViewClickCommandBindingWithAvoidDoubleClick(View view, Action delegateClickEvent)
        {
            view.Click -= View_Click;
            view.Click += View_Click;

            this._delegateClickEvent = delegateClickEvent;
        }

        #endregion

        #region public

        public void Unbind(View view)
        {
            if (view != null)
                view.Click -= View_Click;
        }

        #endregion

        #region Event

        private void View_Click(object sender, EventArgs e)
        {
            // Dropped clicks do not move the timestamp. With a click accepted at 1000 ms, a click
            // at 1150 is dropped (150 < 200) and one at 1250 passes (250 since 1000).
            if (SystemClock.ElapsedRealtime() - this._mLastClickTime < 200)
            {
                return;
            }

            this._mLastClickTime = SystemClock.ElapsedRealtime();
            this._delegateClickEvent?.Invoke();
        }

        #endregion
    }
}
