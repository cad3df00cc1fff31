/*
 * Tracks a set of view models and switches their subscriptions on and off together; IsBound turns
 * repeated bind or unbind calls into logged no-ops. Owners add each view model once, then call
 * BindViewModels and UnbindViewModels as their screen resumes and pauses.
 */
using System.Collections.Generic;

namespace Brararia.AndroidApp.Bindings
{
    public class BindingLifeCycleManager
    {
        public bool IsBound { get; private set; }

        public void BindViewModels()
        {
            if (IsBound)
            {
                EldeNo.DebugUtil.Log("BindingLifeCycleManager->Already Bound");
                return;
            }

            // A view model added while bound is not subscribed until the next unbind and bind
            // cycle.
            IsBound = true;
            foreach (var viewModel in _managedViewModels)
            {
                viewModel.Subscriptions.SetSubscription(true);
            }
        }

        public void UnbindViewModels()
        {
            if (!IsBound)
            {
                EldeNo.DebugUtil.Log("BindingLifeCycleManager->Already Unound");
                return;
            }

            IsBound = false;
            foreach (var viewModel in _managedViewModels)
            {
                // Only view models that are currently subscribed are switched off.
                if (viewModel.Subscriptions.IsSubscribed)
                {
                    viewModel.Subscriptions.SetSubscription(false);
                }
            }
        }

        private readonly List<Brararia.AndroidApp.ViewModel.AndroidBaseViewModel> _managedViewModels = new List<Brararia.AndroidApp.ViewModel.AndroidBaseViewModel>();

        public void AddViewModels(params Brararia.AndroidApp.ViewModel.AndroidBaseViewModel[] viewModels)
        {
            foreach (Brararia.AndroidApp.ViewModel.AndroidBaseViewModel viewModel in viewModels)
            {
                // A duplicate throws, but models earlier in the same call stay added:
                // AddViewModels(a, b, a) keeps a and b and then throws.
                if (_managedViewModels.Contains(viewModel))
                {
                    throw new System.Exception("ViewModel already added");
                }
                _managedViewModels.Add(viewModel);
            }
        }

        public void NotifyAllViewModels()
        {
            foreach (Brararia.AndroidApp.ViewModel.AndroidBaseViewModel viewModel in _managedViewModels)
            {
                viewModel.NotifyAll();
            }
        }
    }
}
