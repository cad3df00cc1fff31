/*
 * Base fragment that collects pairs of bind and unbind actions. It runs the bind actions once on
 * resume, then runs the unbind actions and unbinds its view models on stop. Actions must be added
 * before OnViewCreated, after which adding throws, and OnCreate needs an InstanceStateName
 * argument to key the ViewManager's saved state.
 */
using System;
using System.Collections.Generic;
using AndroidX.Fragment.App;
using EldeNo.Tools;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.Helper;
using Android.OS;
using Android.Views;
using EldeNo;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace Brararia.AndroidApp.Bindings
{
    public abstract class BindingFragment : Fragment
    {
        /* Class structure
         * 1.) Extend class from BindingFragment
         * 2.) Call base methods OnCreate, OnViewCreated, OnSaveInstanceState, OnViewStateRestored, OnResume, OnStop
         * 3.) Call AddViewBindingActions before OnViewCreated to add binding actions (Optional if no binding actions needed)
         */

        protected const int MATCH_PARENT = ViewGroup.LayoutParams.MatchParent;
        protected const int WRAP_CONTENT = ViewGroup.LayoutParams.WrapContent;

        private readonly BindingLifeCycleManager _bindings = new BindingLifeCycleManager();
        private readonly List<Action> _viewBinderActions = new List<Action>();
        private readonly List<Action> _viewUnbindActions = new List<Action>();

        private string _instanceStateName;
        private bool _viewBinderLocked;
        private bool _viewBound;

        protected ViewManager ViewManager { get; private set; }

        /// <summary>
        /// Bind and unbind actions are stored at matching positions; after OnViewCreated the lists
        /// are locked and any further call throws.
        /// </summary>
        protected void AddViewBindingActions(Action binder, Action unbind)
        {
            if (_viewBinderLocked)
            {
                throw new Exception("Binding inconsistency");
            }
            _viewBinderActions.Add(binder);
            _viewUnbindActions.Add(unbind);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The Arguments bundle must carry InstanceStateName; it names the state that
            // ViewManager saves and restores.
            _instanceStateName = Arguments.GetString("InstanceStateName");
            ViewManager = new ViewManager(_instanceStateName, savedInstanceState);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            _viewBinderLocked = true;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            ViewManager.OnSaveInstanceState(outState);
        }

        public override void OnViewStateRestored(Bundle savedInstanceState)
        {
            base.OnViewStateRestored(savedInstanceState);
            // Restoring view state into a view that is already bound is treated as an error.
            if (_bindings.IsBound)
            {
                throw new Exception("ViewState restored after view is already bound");
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            DebugUtil.Log("BindingFragment->OnResume");
            // _viewBound keeps a second resume without an intervening stop from running the
            // binders again.
            if (_viewBound)
            {
                return;
            }
            _viewBound = true;
            foreach (var binder in _viewBinderActions)
            {
                binder.Invoke();
            }

            _bindings.BindViewModels();
        }

        public override void OnStop()
        {
            base.OnStop();
            DebugUtil.Log("BindingFragment->OnStop");
            // Reset so that the next OnResume binds again.
            _viewBound = false;
            foreach (var unbind in _viewUnbindActions)
            {
                unbind.Invoke();
            }

            _bindings.UnbindViewModels();
        }

        internal void SetUiValue(Action setValueAction)
        {
            // Goes through ThreadingUtil, so no activity reference is needed.
            ThreadingUtil.RunOnUiThread(setValueAction);
        }
    }
}
