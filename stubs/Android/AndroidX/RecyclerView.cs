// Stand-in for AndroidX.RecyclerView as the app calls it: the layout manager fills the children with view holders
// for one screen of positions (from the first shown one), bound by the adapter; holders that leave go through
// OnViewRecycled to a pool per view type and are bound again. Layout passes run on the UI queue.
using System.Linq;
using Android.Content;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;
        /// <summary>Rows one screen shows (the device stand-in has no real heights).</summary>
        public static int RowsPerScreen = 20;

        Adapter _adapter;
        LayoutManager _layoutManager;
        readonly List<ItemDecoration> _decorations = new List<ItemDecoration>();
        readonly RecycledViewPool _pool = new RecycledViewPool();
        readonly Recycler _recycler;
        readonly State _state = new State();
        List<ViewHolder> _holders = new List<ViewHolder>();
        int _first;
        bool _layoutPosted, _layoutFrozen, _layoutSkipped;

        public RecyclerView(Context context) : base(context) { _recycler = new Recycler(this); }

        /// <summary>While frozen, layout passes wait; unfreezing runs the one that waited.</summary>
        public bool LayoutFrozen
        {
            get => _layoutFrozen;
            set
            {
                _layoutFrozen = value;
                if (!value && _layoutSkipped)
                    RequestItemLayout();
            }
        }

        /// <summary>The first position shown (the device program scrolls with ScrollToPosition).</summary>
        public int FirstVisiblePosition => _first;

        public void SetAdapter(Adapter adapter)
        {
            if (_adapter != null)
            {
                _adapter.Owner = null;
                Fill(0);
            }
            _adapter = adapter;
            _pool.Clear();
            if (adapter != null)
                adapter.Owner = this;
            RequestItemLayout();
        }

        public void SetLayoutManager(LayoutManager layout)
        {
            _layoutManager = layout;
            RequestItemLayout();
        }

        /// <summary>
        /// Decorations are only kept in this stub and nothing is asked of them; AndroidX gets item
        /// offsets from each one and lets it draw on every layout and draw pass.
        /// </summary>
        public void AddItemDecoration(ItemDecoration decor) => _decorations.Add(decor);

        public ViewHolder GetChildViewHolder(View child) => _holders.FirstOrDefault(h => h.ItemView == child);

        public RecycledViewPool GetRecycledViewPool() => _pool;

        public void ScrollToPosition(int position)
        {
            int shown = _layoutManager?.ItemsPerScreen ?? RowsPerScreen;
            if (position < _first)
                _first = Math.Max(0, position);
            else if (position >= _first + shown)
                _first = position - shown + 1;
            else
                return;
            RequestItemLayout();
        }

        /// <summary>
        /// Does nothing in this stub; AndroidX stops a fling or smooth scroll in progress.
        /// ScrollToPosition here jumps straight to the new first position, so there is no motion to
        /// stop.
        /// </summary>
        public void StopScroll() { }

        internal void RequestItemLayout()
        {
            if (_layoutPosted)
                return;
            _layoutPosted = true;
            Post(() =>
            {
                _layoutPosted = false;
                _layoutSkipped = _layoutFrozen;
                if (!_layoutFrozen)
                    _layoutManager?.OnLayoutChildren(_recycler, _state);
            });
        }

        /// <summary>Shows the positions from the first shown one on (at most shown), rebinding the holders it can keep.</summary>
        internal void Fill(int shown)
        {
            int itemCount = shown > 0 && _adapter != null ? _adapter.ItemCount : 0;
            _first = Math.Max(0, Math.Min(_first, itemCount - shown));
            var kept = new List<ViewHolder>();
            foreach (var holder in _holders)
            {
                int position = holder.AdapterPosition;
                if (position >= _first && position < Math.Min(itemCount, _first + shown) && _adapter.GetItemViewType(position) == holder.ItemViewType)
                    kept.Add(holder);
                else
                {
                    holder.AdapterPosition = NoPosition;
                    holder.Owner?.OnViewRecycled(holder);
                    _pool.Put(holder);
                }
            }
            _holders = new List<ViewHolder>();
            RemoveAllViews();
            for (int position = _first; position < itemCount && position < _first + shown; position++)
            {
                int viewType = _adapter.GetItemViewType(position);
                var holder = kept.FirstOrDefault(h => h.AdapterPosition == position) ?? _pool.Take(viewType) ?? _adapter.OnCreateViewHolder(this, viewType);
                holder.ItemViewType = viewType;
                holder.AdapterPosition = position;
                holder.Owner = _adapter;
                _holders.Add(holder);
                AddView(holder.ItemView);
                _adapter.OnBindViewHolder(holder, position);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal RecyclerView Owner;

            public abstract int ItemCount { get; }
            public virtual int GetItemViewType(int position) => 0;
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual void OnViewRecycled(Java.Lang.Object holder) { }

            /// <summary>The shown positions are laid out and bound again on the next pass.</summary>
            public void NotifyDataSetChanged() => Owner?.RequestItemLayout();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }

            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = NoPosition;
            internal int ItemViewType;
            internal Adapter Owner;
        }

        public class RecycledViewPool : Java.Lang.Object
        {
            readonly List<ViewHolder> _holders = new List<ViewHolder>();

            public void Clear() => _holders.Clear();

            internal void Put(ViewHolder holder) => _holders.Add(holder);

            internal ViewHolder Take(int viewType)
            {
                var holder = _holders.FirstOrDefault(h => h.ItemViewType == viewType);
                _holders.Remove(holder);
                return holder;
            }
        }

        public class Recycler : Java.Lang.Object
        {
            readonly RecyclerView _owner;
            internal Recycler(RecyclerView owner) { _owner = owner; }
            internal void Fill(int shown) => _owner.Fill(shown);
        }

        public class State : Java.Lang.Object
        {
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal virtual int ItemsPerScreen => RowsPerScreen;

            public virtual void OnLayoutChildren(Recycler recycler, State state) => recycler?.Fill(ItemsPerScreen);
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        readonly int _spanCount;

        public GridLayoutManager(Context context, int spanCount) : base(context) { _spanCount = Math.Max(1, spanCount); }

        internal override int ItemsPerScreen => RecyclerView.RowsPerScreen * _spanCount;
    }

    /// <summary>Lines between the items; nothing is drawn by the stand-in.</summary>
    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public DividerItemDecoration(Context context, int orientation) { }
    }
}
