// Stand-in for Google.Android.Material.Tabs as the app calls it: one tab per page of a ViewPager (its page titles),
// shown as a row of tab texts; tapping a tab selects it and turns the pager to its page, and turning the pager
// selects the tab. No rendering.
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;

namespace Google.Android.Material.Tabs
{
    public class TabLayout : HorizontalScrollView
    {
        public const int ModeScrollable = 0;
        public const int ModeFixed = 1;

        readonly List<Tab> _tabs = new List<Tab>();
        readonly LinearLayout _strip;
        ViewPager _pager;

        public TabLayout(Context context) : base(context)
        {
            _strip = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            AddView(_strip);
        }

        public int TabMode { get; set; } = ModeFixed;
        public int SelectedTabPosition { get; private set; } = -1;
        public int TabTextColor { get; private set; }
        public int SelectedTabTextColor { get; private set; }
        public int SelectedTabIndicatorColor { get; private set; }

        public event EventHandler<TabSelectedEventArgs> TabSelected;

        public Tab GetTabAt(int index) => index >= 0 && index < _tabs.Count ? _tabs[index] : null;

        public void SetTabTextColors(int normalColor, int selectedColor)
        {
            TabTextColor = normalColor;
            SelectedTabTextColor = selectedColor;
        }

        public void SetSelectedTabIndicatorColor(int color) => SelectedTabIndicatorColor = color;

        /// <summary>Makes the tabs from the pager's page titles and keeps tab and page in step.</summary>
        public void SetupWithViewPager(ViewPager viewPager)
        {
            if (_pager != null)
                _pager.PageSelected -= OnPageSelected;
            _pager = viewPager;
            _tabs.Clear();
            _strip.RemoveAllViews();
            SelectedTabPosition = -1;
            if (viewPager?.Adapter == null)
                return;
            viewPager.PageSelected += OnPageSelected;
            for (int i = 0; i < viewPager.Adapter.Count; i++)
            {
                var tab = new Tab(this, i, new TextView(Context) { Text = viewPager.Adapter.GetPageTitleFormatted(i)?.ToString() ?? "" });
                tab.View.Click += (s, e) => tab.Select();
                _tabs.Add(tab);
                _strip.AddView(tab.View);
            }
            SelectTab(GetTabAt(viewPager.CurrentItem));
        }

        void OnPageSelected(int position) => SelectTab(GetTabAt(position));

        void SelectTab(Tab tab)
        {
            if (tab == null || tab.Position == SelectedTabPosition)
                return;
            SelectedTabPosition = tab.Position;
            if (_pager != null)
                _pager.CurrentItem = tab.Position;
            TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
        }

        public class Tab : Java.Lang.Object
        {
            readonly TabLayout _parent;

            internal Tab(TabLayout parent, int position, TextView view) { _parent = parent; Position = position; View = view; }

            public int Position { get; }
            /// <summary>The tab's view in the tab row (its text is the page title).</summary>
            public TextView View { get; }

            public void Select() => _parent.SelectTab(this);
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab) { Tab = tab; }
            public Tab Tab { get; }
        }
    }
}
