/*
 * Base class for objects that raise PropertyChanged. Each instance gets its own
 * SubscriptionsHandler, named after its runtime type, whose BeginSubscription and EndSubscription
 * events call the virtual Subscribe and Unsubscribe hooks that subclasses override. Destroy
 * detaches the handler's listener and then removes the PropertyChanged subscribers.
 */
using System.ComponentModel;

namespace EldeNo.Tools
{
    public class BaseNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public readonly SubscriptionsHandler Subscriptions;

        protected BaseNotifyPropertyChanged()
        {
            // GetType() returns the most-derived type, so the handler is named after the subclass,
            // not this base class.
            Subscriptions = new SubscriptionsHandler(GetType().Name);
            Subscriptions.BeginSubscription += (_1, _2) =>
            {
                Subscribe();
            };

            Subscriptions.EndSubscription += (_1, _2) =>
            {
                Unsubscribe();
            };
        }

        public virtual void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers this does nothing; the null-conditional reads the delegate once,
            // so a subscriber leaving between the check and the call can't cause a
            // NullReferenceException.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void Subscribe()
        {
        }

        protected virtual void Unsubscribe()
        {
        }

        public virtual void Destroy()
        {
            Subscriptions?.DestroyEventListener();
            if (PropertyChanged is null)
            {
                return;
            }

            // GetInvocationList returns a snapshot array, so removing handlers inside the loop
            // doesn't disturb it; a failure on one handler is logged and the loop goes on to the
            // rest.
            foreach (var sub in PropertyChanged.GetInvocationList())
                try
                {
                    var asEvFlow = (PropertyChangedEventHandler)sub;
                    PropertyChanged -= asEvFlow;
                }
                catch (System.Exception err)
                {
                    DebugUtil.LogError("BaseNotifyPropertyChanged->Destroy, exception:" + err.Message + ", stack:" + err.StackTrace);
                }
        }
    }
}
