// Stand-in for AndroidX.AppCompat as the app calls it: the activity with its support action bar (a toolbar of the
// content, or the window's own bar), the AppCompat alert dialog and the toolbar. No rendering.
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        ActionBar _supportActionBar;

        /// <summary>The toolbar's bar once set; before that the window's own bar.</summary>
        public ActionBar SupportActionBar => _supportActionBar ??= new ActionBar(null);

        public void SetSupportActionBar(Toolbar toolbar) => _supportActionBar = new ActionBar(toolbar);
    }

    /// <summary>The home button is chosen through AndroidSystem.ChooseMenuItem(null) (item Android.Resource.Id.Home).</summary>
    public class ActionBar : Java.Lang.Object
    {
        readonly Toolbar _toolbar;

        internal ActionBar(Toolbar toolbar) { _toolbar = toolbar; }

        public bool DisplayHomeAsUp { get; private set; }

        /// <summary>Shows the "up" arrow: the toolbar gets it as navigation icon.</summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            DisplayHomeAsUp = showHomeAsUp;
            if (_toolbar != null)
                _toolbar.NavigationIcon = showHomeAsUp ? new UpArrow() : null;
        }

        public void SetDisplayShowHomeEnabled(bool showHome) { }

        sealed class UpArrow : Drawable
        {
            public override void Draw(Canvas canvas) { }
        }
    }

    /// <summary>The AppCompat dialog: the platform dialog's behaviour, built by its own builder.</summary>
    public class AlertDialog : Android.App.Dialog
    {
        AlertDialog(Context context) : base(context) { }

        /// <summary>The view set by SetCustomTitle (its text is also the title).</summary>
        public View CustomTitle { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _dialog;

            public Builder(Context context) { _dialog = new AlertDialog(context); }

            public Builder SetView(View view) { _dialog.SetView(view); return this; }
            public Builder SetView(int layoutResId) => SetView(LayoutInflater.From(_dialog.Context).Inflate(layoutResId, null, false));
            public Builder SetMessage(string message) { _dialog.SetMessage(message); return this; }
            public Builder SetCustomTitle(View customTitleView)
            {
                _dialog.CustomTitle = customTitleView;
                _dialog.SetTitle((customTitleView as TextView)?.Text);
                return this;
            }
            public Builder SetCancelable(bool cancelable) { _dialog.SetCancelable(cancelable); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.SetButton((int)DialogButtonType.Positive, text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.SetButton((int)DialogButtonType.Negative, text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.SetButton((int)DialogButtonType.Neutral, text, handler); return this; }

            /// <summary>The items as a list of radio buttons, the given one checked; a tap checks its item and calls the handler (the dialog stays).</summary>
            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                var list = new LinearLayout(_dialog.Context) { Orientation = Orientation.Vertical };
                var rows = items.Select((item, i) => new RadioButton(_dialog.Context) { Text = item, Checked = i == checkedItem }).ToList();
                foreach (var row in rows)
                {
                    row.Click += (s, e) =>
                    {
                        rows.ForEach(r => r.Checked = r == row);
                        handler?.Invoke(_dialog, new DialogClickEventArgs(rows.IndexOf(row)));
                    };
                    list.AddView(row);
                }
                return SetView(list);
            }
            public AlertDialog Show() { _dialog.Show(); return _dialog; }
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }

        public Drawable NavigationIcon { get; set; }
        public int TitleTextColor { get; private set; }

        public void SetTitleTextColor(Color color) => TitleTextColor = color.ToArgb();
    }
}
