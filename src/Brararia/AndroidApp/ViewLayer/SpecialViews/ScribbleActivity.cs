/*
 * Lets the user draw over an image stored in a table field, then writes the result back as JPEG.
 * OnCreate reads the table and the field name from the active page's script arguments. It loads
 * the stored bytes on a background task and hands the decoded bitmap to a ScribbleView on the UI
 * thread. Toolbar items choose a color from a fixed palette, choose a stroke thickness, undo the
 * last stroke or save, and every pen change reaches the view through UpdatePaint. Color and
 * thickness survive recreation through the instance-state bundle, while the view keeps the strokes
 * itself.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using LannoVex.TL;
using EldeNo.ComplexDataTypes;
using EldeNo.Model;
using EldeNo.Tools;
using Brararia.AndroidApp.Helper;
using Console = System.Console;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Brararia.AndroidApp.ViewLayer.SpecialViews
{
    [Activity]
    public class ScribbleActivity : AppCompatActivity
    {
        public const string IMAGE_DATA_KEY = "ImageData";

        /// <summary>
        /// Palette built from colorHex in OnCreate, one entry per string in the same order; the
        /// color picker lays out its buttons in this order.
        /// </summary>
        List<BrarariaColor> colors = new List<BrarariaColor>();
        /// <summary>
        /// Current stroke color as a packed ARGB int, the form stored in the state bundle and
        /// passed to ScribbleView.SetPaint.
        /// </summary>
        int _color = (int)Color.Black;
        /// <summary>
        /// Current stroke width; the thickness dialog keeps it between 0 and 20, and SetPaint turns
        /// 0 into 1.
        /// </summary>
        int _thickness = 3;

        /// <summary>
        /// Script arguments of the active page: Parm0 is read as the table and Parm1 as the field
        /// name holding the image bytes, used both to load and to save.
        /// </summary>
        private PageEventArgs _scriptArgs = null;
        private LannoVex.UI.UITable _table = null;
        private string _fieldName = null;
        private ScribbleView _scribbleView = null;

        /// <summary>
        /// The items are added without ids, so OnOptionsItemSelected tells them apart by reference;
        /// they stay null until OnCreateOptionsMenu runs.
        /// </summary>
        private IMenuItem _menuColor = null;
        private IMenuItem _menuThickness = null;
        private IMenuItem _menuSave = null;
        private IMenuItem _menuUndo = null;

        /// <summary>
        /// The open color picker, kept so that a color button can close it after a pick.
        /// </summary>
        private Dialog _currentDialog = null;

        /// <summary>
        /// 42 strings; with 3 columns the picker shows 14 rows, and with 4 columns on tablets it
        /// shows 11 rows, the last one half full.
        /// </summary>
        private static string[] colorHex = {
        "#22333b",
        "#b298dc",
        "#685765",
        "#c4d6c8",
        "#d6c4d2",
        "#e2d0bd",
        "#f2bfdf",
        "#f5f5f5",
        "#b4ccdb",
        "#0099cc",
        "#35c0b2",
        "#b8b7bb",
        "#b2adb8",
        "#533126",
        "#264853",
        "#433159",
        "#2f1b47",
        "#d46977",
        "#b4ccdb",
        "#e5a4ad",
        "#ff9f6a",
        "#1ffdc4",
        "#fd1f58",
        "#6a008e",
        "#5926c9",
        "#aa4fd0",
        "#253bbb",
        "#ba36d0",
        "#ad5aad",
        "#800080",
        "#ff9f6a",
        "#ff6a80",
        "#2faced",
        "#0ba6b0",
        "#052131",
        "#fef65b",
        "#bbbbee",
        "#7bcd8a",
        "#cfa5df",
        "#2d74b2",
        "#a8cff3",
        "#ab3456"
        };


        public static Intent CreateIntent(Context context)
        {
            var intent = new Intent(context, typeof(ScribbleActivity));
            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The palette must be filled before the color item can open the picker.
            foreach(string hex in colorHex)
            {
                colors.Add(BrarariaColor.FromHex(hex, BrarariaColor.ConstBlack, false));
            }

            // Restores the pen chosen before a rotation or other recreation; the keys must match
            // those written in OnSaveInstanceState.
            if (savedInstanceState != null)
            {
                _thickness = savedInstanceState.GetInt("thickness");
                _color = savedInstanceState.GetInt("color");
            }

            // The action bar is set up before the theme without one is set, as SignpadActivity does.
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SetTheme(Resource.Style.AppTheme_NoActionBar);

            // Table and field come from whichever page is active when this activity is created, so
            // that page's script arguments must already hold both values.
            PageModel pageModel = AppModel.Singleton.PageModels.GetPageModel(AppModel.Singleton.PageModels.ActivePageId);

            _scriptArgs = pageModel.SimplePageReqModel.ScriptArgs;
            _table = _scriptArgs.Parm0 as LannoVex.UI.UITable;
            _fieldName = _scriptArgs.Parm1 as string;

            int margin = AndroidHelper.Grid_2_0;
            var root = new FrameLayout(this);
            var mainParent = new LinearLayout(this)
            {
                Orientation = Orientation.Vertical,
                LayoutParameters =
                    new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                        ViewGroup.LayoutParams.WrapContent)
                    { Gravity = GravityFlags.Center, MarginStart = margin, MarginEnd = margin, TopMargin = margin, BottomMargin = margin }
            };
            root.AddView(mainParent);

            // A fixed id lets Android save and restore the view's own state, which holds the
            // strokes; height 0 with weight 1 gives it all the height left in the column.
            _scribbleView = new ScribbleView(this)
            {
                Id = 1337,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0, 1.0f) { Gravity = GravityFlags.Center }
            };
            // The view calls this with true on each path action and with false when it resets, so
            // undo and save are greyed and disabled while nothing is drawn; the null check covers
            // calls made before the menu exists.
            _scribbleView.HasDrawnChangesCallBack = new Action<bool>((hasBeenDrawn) => {
                if (_menuUndo == null) 
                    return;
                _menuUndo.Icon.SetColorFilter(hasBeenDrawn ? Color.White : Color.Gray, PorterDuff.Mode.SrcAtop);
                _menuUndo.SetEnabled(hasBeenDrawn);

                _menuSave.Icon.SetColorFilter(hasBeenDrawn ? Color.White : Color.Gray, PorterDuff.Mode.SrcAtop);
                _menuSave.SetEnabled(hasBeenDrawn);
            });
            // Decoding runs off the UI thread and only SetBitmap returns to it; a missing field
            // value, or one that is not a byte array, leaves the canvas blank.
            TaskUtil.Run(() => {
                byte[] bytes = _table.GETVALUE(_fieldName) as byte[];
                if (bytes == null)
                    return;
                var bitmap = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
                ThreadingUtil.RunOnUiThread(() => {
                    _scribbleView.SetBitmap(bitmap);
                });
            });
            mainParent.AddView(_scribbleView);

            SetContentView(root);

            // Pushes the default or restored color and thickness into the view, which otherwise
            // starts with black at width 6.
            UpdatePaint();
        }

        /// <summary>
        /// Pairs with the restore block in OnCreate.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            outState.PutInt("thickness", _thickness);
            outState.PutInt("color", _color);
        }

        /// <summary>
        /// Each item shows as an icon in the action bar when there is room, in the order color,
        /// thickness, undo, save.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            _menuColor = menu.Add("Color");
            _menuColor.SetIcon(Resource.Drawable.baseline_palette_white_18);
            _menuColor.SetShowAsAction(ShowAsAction.IfRoom);

            _menuThickness = menu.Add("Thickness");
            _menuThickness.SetIcon(Resource.Drawable.baseline_line_weight_white_18);
            _menuThickness.SetShowAsAction(ShowAsAction.IfRoom);

            _menuUndo = menu.Add("Undo");
            _menuUndo.SetIcon(Resource.Drawable.baseline_undo_white_18);
            _menuUndo.SetShowAsAction(ShowAsAction.IfRoom);

            _menuSave = menu.Add("Save");
            _menuSave.SetIcon(Resource.Drawable.baseline_save_white_18);
            _menuSave.SetShowAsAction(ShowAsAction.IfRoom);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The up arrow enabled in OnCreate behaves like the back key.
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;
            }

            if (item == _menuUndo)
            {
                _scribbleView.Undo();
            }

            if (item == _menuSave)
            {
                // The bitmap is rendered at the view's current size, so the stored image has the
                // on-screen pixel size, encoded at quality 100.
                byte[] data = BitmapUtil.ToJpegByteArray(_scribbleView.GetBitmap(), 100);

                // The image is written into the table and MODIFY is called before the activity
                // closes; no activity result is set.
                _table.SETVALUE(_fieldName, data);
                _table.MODIFY(true, false, true);
                Finish();
            }

            if(item == _menuColor)
            {
                var colorPicker = new AlertDialog.Builder(this);

                GridLayout gridLayout = new GridLayout(this)
                {
                    LayoutParameters = new FrameLayout.LayoutParams(
                        ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
                        { Gravity = GravityFlags.CenterHorizontal },
                    ColumnCount = AndroidHelper.IsTablet ? 4 : 3,
                };

                ScrollView scrollView = new ScrollView(this)
                {
                    LayoutParameters = new ViewGroup.LayoutParams(
                        ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
                };

                scrollView.AddView(gridLayout);

                foreach (BrarariaColor color in colors)
                {
                    gridLayout.AddView(CreateColorButton(new Color(color.ArgbInt)));
                }

                colorPicker.SetView(scrollView);
                _currentDialog = colorPicker.Show();

                // Window is used only after Show has created the dialog; its height is fixed at 20
                // grid units, and the scroll view scrolls through any rows beyond that.
                _currentDialog.Window?.SetLayout(ViewGroup.LayoutParams.WrapContent, AndroidHelper.Grid_1_0 * 20);
            }
            if(item == _menuThickness)
            {
                // Range 0 to 20, starting at the current thickness.
                var seekBar = new SeekBar(this)
                {
                    Progress = _thickness,
                    Max = 20
                };
                var thicknessPicker = new AlertDialog.Builder(this);
                thicknessPicker.SetView(seekBar);
                // The dialog has no buttons, so the value is read only when it is canceled by back
                // or by a tap outside; e.g. sliding to 8 and tapping outside gives strokes of
                // width 8.
                thicknessPicker.Show().CancelEvent += (a, b) =>
                {
                    _thickness = seekBar.Progress;
                    UpdatePaint();
                };
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Square button, twice Grid_3_0 on each side, filled with its color; a click stores the
        /// color, applies it and closes the picker.
        /// </summary>
        private ImageButton CreateColorButton(Color color)
        {
            ImageButton imageButton = new ImageButton(this);
            imageButton.SetImageDrawable(new ColorDrawable(color));
            imageButton.LayoutParameters = new ViewGroup.LayoutParams(
                    AndroidHelper.Grid_3_0 * 2, AndroidHelper.Grid_3_0 * 2);
            imageButton.Click += delegate { _color = (int)color; UpdatePaint(); _currentDialog?.Dismiss(); };

            return imageButton;
        }

        /// <summary>
        /// All pen changes reach the view only through this method.
        /// </summary>
        private void UpdatePaint()
        {
            _scribbleView.SetPaint(_color, _thickness);
        }
    }
}
