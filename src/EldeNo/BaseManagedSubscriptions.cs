/*
 * Keeps a subscribed flag for each object and passes Subscribe and Unsubscribe on to the children
 * bound with BindSubscription, so calls on a parent drive the whole tree. Calls must alternate,
 * starting with Subscribe, or they throw.
 */
using System;
using System.Collections.Generic;
using LannoVex.BL;

namespace EldeNo
{


    public abstract class BaseManagedSubscriptions
    {
        private bool _isSubscribed = false;

        private readonly string _className;
        private List<BaseManagedSubscriptions> _managedChildren;

        protected BaseManagedSubscriptions()
        { 
            _className = this.GetType().Name;
        }


        public virtual void Subscribe()
        {
            if (_isSubscribed)
            {
                throw new Exception("Can't subscribe twice "+ _className);
            }
            else
            {
                // The flag is set before the children run, so if a child throws, this object stays
                // marked as subscribed.
                _isSubscribed = true;
            }

            if (_managedChildren !=null)
            foreach (var child in _managedChildren)
            {
                    child.Subscribe();
            }
        }

      

        public virtual void Unsubscribe()
        {
            if (_isSubscribed == false)
            {
                throw new Exception("Can't unsubscribe when not yet subscribed "+ _className);
            }
            else
            {
                _isSubscribed = false;
            }
            if (_managedChildren != null)
                foreach (var child in _managedChildren)
            {
                child.Unsubscribe();
            }
        }

        /// <summary>
        /// Bind each child only once, because a duplicate entry receives Subscribe twice and
        /// throws. A child bound after Subscribe is not subscribed until the next Subscribe call.
        /// Only direct self-binding is rejected, and children listed before it in the same call are
        /// already added.
        /// </summary>
        public void BindSubscription(params BaseManagedSubscriptions[] childs)
        {
            if(_managedChildren == null)
                _managedChildren =  new List<BaseManagedSubscriptions>();

            foreach (var newChild in childs)
            {
                if (newChild == this)
                {
                    throw new Exception("can't  bind to itself");
                }
                _managedChildren.Add(newChild);
            }
        }

        /// <summary>
        /// Empty overridable hook that does not touch the tracked flag or the children.
        /// </summary>
        public virtual void Subscribe(object sender)
        {

        }

        public virtual void Unsubscribe(object sender, EventArgs e)
        {

        }


    }
}
