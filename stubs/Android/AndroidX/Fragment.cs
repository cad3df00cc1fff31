// Stand-in for AndroidX.Fragment as the app calls it: fragments hosted by a FragmentActivity follow its lifecycle
// (create + view, start, resume, stop, destroy); dialog fragments show the dialog they create.
using Android.App;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        internal const int Initial = 0, Created = 1, Started = 2, Resumed = 3;
        internal int State;
        internal FragmentManager Manager;
        internal ViewGroup Container;
        internal Bundle SavedState;
        internal View CreatedView;

        public Bundle Arguments { get; set; }
        public FragmentActivity Activity => Manager?.Activity;

        public void StartActivity(Android.Content.Intent intent) => Activity.StartActivity(intent);

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnViewStateRestored(Bundle savedInstanceState) { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnStop() { }
        public virtual void OnDestroy() { }

        /// <summary>Steps the fragment up or down to the given state, one lifecycle call at a time.</summary>
        internal void MoveTo(int target)
        {
            if (State == Initial && target >= Created)
            {
                State = Created;
                OnCreate(SavedState);
                CreatedView = OnCreateView(LayoutInflater.From(Activity), Container, SavedState);
                if (CreatedView != null)
                    OnViewCreated(CreatedView, SavedState);
                OnViewStateRestored(SavedState);
            }
            if (State == Created && target >= Started) { State = Started; OnStart(); }
            if (State == Started && target >= Resumed) { State = Resumed; OnResume(); }
            // Stepping down from Resumed calls no OnPause in this stub, and the stub Fragment has
            // no OnPause to override; AndroidX calls Fragment.OnPause at this step.
            if (State == Resumed && target < Resumed) State = Started;
            if (State == Started && target < Started) { State = Created; OnStop(); }
            if (State == Created && target < Created)
            {
                // Teardown here only takes the view from its parent and calls OnDestroy; AndroidX
                // calls OnDestroyView before OnDestroy and OnDetach after it.
                State = Initial;
                (CreatedView?.Parent as ViewGroup)?.RemoveView(CreatedView);
                CreatedView = null;
                OnDestroy();
            }
        }
    }

    public class DialogFragment : Fragment
    {
        Dialog _dialog;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        /// <summary>Adds the fragment to the manager and shows its dialog; dismissing the dialog removes the fragment.</summary>
        public void Show(FragmentManager manager, string tag)
        {
            // The tag is ignored and the fragment is added at once in this stub; AndroidX commits
            // a transaction that records the tag, so FindFragmentByTag can find the dialog
            // fragment later.
            manager.Add(this, null);
            _dialog = OnCreateDialog(SavedState);
            _dialog.DismissEvent += (s, e) => manager.Remove(this);
            _dialog.Show();
        }
    }

    /// <summary>The fragments of one activity; each follows the activity's state.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        readonly List<Fragment> _fragments = new List<Fragment>();
        internal int State;

        internal FragmentManager(FragmentActivity activity) { Activity = activity; }

        internal FragmentActivity Activity { get; }

        internal void Add(Fragment fragment, ViewGroup container)
        {
            fragment.Manager = this;
            fragment.Container = container;
            _fragments.Add(fragment);
            fragment.MoveTo(State);
        }

        internal void Remove(Fragment fragment)
        {
            if (_fragments.Remove(fragment))
                fragment.MoveTo(Fragment.Initial);
        }

        internal void MoveTo(int state)
        {
            State = state;
            foreach (var fragment in _fragments.ToArray())
                fragment.MoveTo(state);
        }

        internal void SaveState()
        {
            foreach (var fragment in _fragments.ToArray())
                fragment.OnSaveInstanceState(fragment.SavedState = new Bundle());
        }
    }

    public class FragmentActivity : Activity
    {
        FragmentManager _fragmentManager;

        public FragmentManager SupportFragmentManager => _fragmentManager ??= new FragmentManager(this);

        protected override void OnCreate(Bundle savedInstanceState) { base.OnCreate(savedInstanceState); SupportFragmentManager.MoveTo(Fragment.Created); }
        protected override void OnStart() { base.OnStart(); SupportFragmentManager.MoveTo(Fragment.Started); }
        protected override void OnResume() { base.OnResume(); SupportFragmentManager.MoveTo(Fragment.Resumed); }
        protected override void OnPause() { SupportFragmentManager.MoveTo(Fragment.Started); base.OnPause(); }
        protected override void OnStop() { SupportFragmentManager.MoveTo(Fragment.Created); base.OnStop(); }
        protected override void OnDestroy() { SupportFragmentManager.MoveTo(Fragment.Initial); base.OnDestroy(); }
        protected override void OnSaveInstanceState(Bundle outState) { base.OnSaveInstanceState(outState); SupportFragmentManager.SaveState(); }
    }

    /// <summary>Pages are fragments made by GetItem; a page that leaves the kept range saves its state, which the
    /// next fragment made for that position gets back.</summary>
    public abstract class FragmentStatePagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        readonly FragmentManager _manager;
        readonly Dictionary<int, Fragment> _fragments = new Dictionary<int, Fragment>();
        readonly Dictionary<int, Bundle> _savedStates = new Dictionary<int, Bundle>();

        protected FragmentStatePagerAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }
        public FragmentStatePagerAdapter(FragmentManager fm) { _manager = fm; }

        public abstract Fragment GetItem(int position);

        internal override View InstantiateItem(ViewGroup container, int position)
        {
            if (!_fragments.TryGetValue(position, out var fragment))
            {
                fragment = GetItem(position);
                _savedStates.TryGetValue(position, out fragment.SavedState);
                _fragments[position] = fragment;
                _manager.Add(fragment, container);
            }
            return fragment.CreatedView;
        }

        internal override void DestroyItem(ViewGroup container, int position)
        {
            if (!_fragments.Remove(position, out var fragment))
                return;
            var state = new Bundle();
            fragment.OnSaveInstanceState(state);
            _savedStates[position] = state;
            _manager.Remove(fragment);
        }
    }
}
