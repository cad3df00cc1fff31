/*
 * Tracks whether an owner is subscribed, raising BeginSubscription when that turns on and
 * EndSubscription when it turns off. It works in one of two modes that exclude each other:
 * reference counting through SubCounterUp and SubCounterDown, or an on/off switch through
 * SetSubscription, which a bound parent handler also drives. SubCounterInvalidate stops counter
 * mode for good, and DestroyEventListener detaches all listeners, including those placed on the
 * parent.
 */
using System;

namespace EldeNo.Tools
{
    public class SubscriptionsHandler
    {
        private readonly string _ownerClassName;

        /// <summary>
        /// These record which mode was used first, and the other mode's methods then throw. Only
        /// SubCounterUp sets _counterUsed, and only a SetSubscription call that changes the state
        /// sets _boolUsed.
        /// </summary>
        private bool _counterUsed = false;
        private bool _boolUsed = false;
        /// <summary>
        /// Reference count in counter mode, and 0 or 1 in switch mode.
        /// </summary>
        private int _counter = 0;

        /// <summary>
        /// The parent and the two lambdas registered on it are kept so that DestroyEventListener
        /// can unregister exactly those.
        /// </summary>
        private SubscriptionsHandler _boundParentHandler;
        private EventHandler<EventArgs> _parentBeginListener;
        private EventHandler<EventArgs> _parentEndListener;
        
        public bool IsInvalidated { get; private set; }
        public event EventHandler<EventArgs> BeginSubscription;
        public event EventHandler<EventArgs> EndSubscription;
        public bool IsSubscribed => _counter > 0;
        

        public SubscriptionsHandler(string owner = "")
        {
            _ownerClassName = owner;
        }
        
        
        /// <summary>
        /// Begin fires only on the change from 0 to 1. Example: Up, Up, Down, Down raises Begin on
        /// the first call and End on the last. Calls are ignored after invalidation.
        /// </summary>
        public void SubCounterUp()
        {
            if (IsInvalidated)
            {
                return;
            }
            
            if (_boolUsed)
            {
                throw new Exception("SubCounterUp but SetSubscription is already used");
            }
            _counterUsed = true;

            _counter++;

            if (_counter == 1)
            {
                BeginSubscription?.Invoke(this, EventArgs.Empty);
            }
        }


        public void SubCounterDown()
        {
            if (IsInvalidated)
            {
                return;
            }

            if (_boolUsed)
            {
                throw new Exception("SubCounterDown but SetSubscription is already used");
            }
            
            // The counter is decremented before the check, so a Down with no matching Up leaves it
            // at -1 and throws.
            _counter--;

            if (_counter == 0)
            {
                EndSubscription?.Invoke(this, EventArgs.Empty);
            }
            else if (_counter < 0)
            {
                throw new Exception("SubscriptionsHandler RefCounter < 0");
            }
        }


        public void SetSubscription(bool value)
        {
            if (_counterUsed)
            {
                throw new Exception("SetSubscription but SubCounter is already used");
            }
            
            // Asking for the state already held only logs a warning and does not mark switch mode
            // as used.
            if ((_counter > 0) == value)
            {
                DebugUtil.Log($"WARNING: Ignored Exception -> Subscription can't be set to a value already set {_ownerClassName}, value:{value}");
                return;
            }
            _boolUsed = true;
            _counter = value ? 1 : 0;
            
            if (value)
            {
                BeginSubscription?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                EndSubscription?.Invoke(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Makes this handler follow the parent: the parent's Begin and End call
        /// SetSubscription(true) and SetSubscription(false) here. Binding is allowed once, never to
        /// itself, and only before either mode is used. If the parent is already subscribed, this
        /// handler begins at once.
        /// </summary>
        public void BindToParentHandler(SubscriptionsHandler parentHandler)
        {
            if (_boundParentHandler != null)
            {
                throw new Exception($"Only one parent can be bound {_ownerClassName}");
            }
            if (parentHandler == this)
            {
                throw new Exception($"Can't bind SubscriptionHandler to itself");
            }
            if (_boolUsed || _counterUsed)
            {
                throw new Exception("SubscriptionHandler already used, can't be bound to ParentHandler");
            }

            _boundParentHandler = parentHandler;
            _parentBeginListener = (sender, args) => SetSubscription(true);
            _parentEndListener = (sender, args) => SetSubscription(false);
            _boundParentHandler.BeginSubscription += _parentBeginListener;
            _boundParentHandler.EndSubscription += _parentEndListener;
            if (parentHandler.IsSubscribed)
            {
                SetSubscription(true);
            }
        }


        /// <summary>
        /// Sets a one-way flag. If counting was active, the counter drops to 0 and End fires once.
        /// Later counter calls return without effect, while SetSubscription does not check the
        /// flag.
        /// </summary>
        public void SubCounterInvalidate()
        {
            if (IsInvalidated)
            {
                return;
            }

            IsInvalidated = true;

            if (_counter > 0)
            {
                _counter = 0;
                EndSubscription?.Invoke(this, EventArgs.Empty);
            }
        }
        
        
        /// <summary>
        /// Removes all listeners from this handler, then the listeners this handler added to the
        /// parent. The parent's other listeners are kept.
        /// </summary>
        public void DestroyEventListener()
        {
            try
            {
                if (BeginSubscription != null)
                {
                    // GetInvocationList returns a snapshot array, so removing each delegate inside
                    // the loop does not disturb the iteration.
                    foreach (var eventHandler in BeginSubscription.GetInvocationList())
                    {
                        try
                        {
                            var castedEventHandler = (EventHandler<EventArgs>)eventHandler;

                            BeginSubscription -= castedEventHandler;
                        }
                        catch (Exception e)
                        {
                            DebugUtil.LogError($"SubscriptionsHandler->DestroyEventListener->BeginSubscription, exception:{e.Message}, stack:{e.StackTrace}");
                        }
                    }                    
                }

                if (EndSubscription != null)
                {
                    foreach (var eventHandler in EndSubscription.GetInvocationList())
                    {
                        try
                        {
                            var castedEventHandler = (EventHandler<EventArgs>)eventHandler;

                            EndSubscription -= castedEventHandler;
                        }
                        catch (Exception e)
                        {
                            DebugUtil.LogError($"SubscriptionsHandler->DestroyEventListener->EndSubscription, exception:{e.Message}, stack:{e.StackTrace}");
                        }
                    }                    
                }
                
                // _boundParentHandler is not cleared here, so a later BindToParentHandler call
                // still throws.
                if (_boundParentHandler != null)
                {
                    _boundParentHandler.BeginSubscription -= _parentBeginListener;
                    _boundParentHandler.EndSubscription -= _parentEndListener;
                }
            }
            catch (Exception e)
            {
                DebugUtil.LogError($"SubscriptionsHandler->DestroyEventListener, exception:{e.Message}, stack:{e.StackTrace}");
            }
        }
    }
}
