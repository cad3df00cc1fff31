// Stand-in for AndroidX.ViewPager as the app calls it: the adapter's pages around the current one are kept made
// (OffscreenPageLimit on each side); only the current page's view is the pager's child.
using System.Linq;
using Android.Content;
using Android.Views;

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        /// <summary>Makes the page (if not yet made) and returns its view.</summary>
        internal abstract View InstantiateItem(ViewGroup container, int position);
        internal abstract void DestroyItem(ViewGroup container, int position);
    }

    public class ViewPager : ViewGroup
    {
        PagerAdapter _adapter;
        int _currentItem, _offscreenPageLimit = 1;
        readonly HashSet<int> _made = new HashSet<int>();
        bool _populatePosted;

        public ViewPager(Context context) : base(context) { }

        /// <summary>Raised with the new position when the current page changes.</summary>
        internal event Action<int> PageSelected;

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null)
                    foreach (var position in _made)
                        _adapter.DestroyItem(this, position);
                _made.Clear();
                RemoveAllViews();
                _adapter = value;
                _currentItem = 0;
                RequestPopulate();
            }
        }

        public int OffscreenPageLimit
        {
            get => _offscreenPageLimit;
            set { _offscreenPageLimit = Math.Max(1, value); RequestPopulate(); }
        }

        public int CurrentItem
        {
            get => _currentItem;
            set
            {
                // With no adapter, or an empty one, this stub still clamps the value to 0 and
                // stores it, unlike AndroidX, which ignores the call in that case.
                int position = Math.Max(0, Math.Min(value, (_adapter?.Count ?? 1) - 1));
                if (position == _currentItem)
                    return;
                _currentItem = position;
                Populate();
                PageSelected?.Invoke(position);
            }
        }

        /// <summary>Pages are made on the UI queue, after the activity's create/start/resume, as the platform does.</summary>
        void RequestPopulate()
        {
            if (_populatePosted)
                return;
            _populatePosted = true;
            Post(Populate);
        }

        void Populate()
        {
            _populatePosted = false;
            if (_adapter == null)
                return;
            int count = _adapter.Count;
            foreach (var position in _made.ToArray())
                if (position >= count || Math.Abs(position - _currentItem) > _offscreenPageLimit)
                {
                    _made.Remove(position);
                    _adapter.DestroyItem(this, position);
                }
            View current = null;
            for (int position = Math.Max(0, _currentItem - _offscreenPageLimit); position < count && position <= _currentItem + _offscreenPageLimit; position++)
            {
                _made.Add(position);
                var view = _adapter.InstantiateItem(this, position);
                if (position == _currentItem)
                    current = view;
            }
            if (ChildCount == 1 && GetChildAt(0) == current)
                return;
            RemoveAllViews();
            if (current != null)
            {
                (current.Parent as ViewGroup)?.RemoveView(current);
                AddView(current, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));
            }
        }
    }
}
