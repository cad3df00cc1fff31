/*
 * Opens an RGB dialog for a card text value that holds a hex color, starts it from that value, and
 * writes the chosen color back as hex. Each of the red, green and blue channels pairs a slider
 * with a numeric field, and their handlers keep the two in step. Every text change redraws a
 * preview swatch through a shared delegate, which is filled in only after the channel handlers are
 * attached. Reset clears the value and Save builds a color from the three sliders; both then ask
 * the view model to revalidate, while Cancel only closes the dialog.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Brararia.AndroidApp.ViewModel.Card.Items;
using Brararia.AndroidApp.Extensions;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using EldeNo.ComplexDataTypes;
using AndroidX.AppCompat.App;

namespace Brararia.AndroidApp.ViewLayer.SpecialViews
{
    public class ColorPicker
    {
        /// <summary>
        /// Set when OpenColorPicker shows the dialog; the button handlers close the dialog through
        /// this field.
        /// </summary>
        private AlertDialog _dialog = null;
        private readonly Context _context;
        private readonly CardTextViewModel _cardTextViewModel;

        /// <summary>
        /// cardTextViewModel may be null: the dialog still opens at red, and Save then writes
        /// nothing.
        /// </summary>
        public ColorPicker(Context context, CardTextViewModel cardTextViewModel)
        {
            this._context = context;
            this._cardTextViewModel = cardTextViewModel;
        }

        public void OpenColorPicker()
        {
            //init color red
            var initColor = Color.Argb(255, 255, 0, 0);

            // Without a view model the sliders start at the red default. Otherwise the current
            // text value is parsed by BrarariaColor.FromHex with ConstRed passed alongside it, and
            // its ArgbInt becomes the starting color.
            if (this._cardTextViewModel != null)
            {
                //try to parse selected hex to RGB
                var anvColor = BrarariaColor.FromHex(this._cardTextViewModel.TextValue, BrarariaColor.ConstRed, false);
                initColor = new Color(anvColor.ArgbInt);
            }

            //build RGB Dialog
            var dialogBuilder = new AlertDialog.Builder(this._context);
            dialogBuilder.SetView(Resource.Layout.TickBoxDesignerCustomColorPicker);
            dialogBuilder.SetCancelable(true);
            // Views are looked up on the dialog returned by Show, after the layout given to
            // SetView has been attached. Each lookup is null-checked, so a view that is not found
            // just leaves that part unwired.
            this._dialog = dialogBuilder.Show();
            Button btnReset = this._dialog?.FindViewById<Button>(Resource.Id.btnReset);

            // Declared before the channel handlers but assigned only once the preview view is
            // found. The lambdas capture the variable, not its value, so they call whatever it
            // holds when text changes later, and do nothing while it is null.
            System.Action setPreviewColor = null;

            SeekBar seekBarRed = this._dialog?.FindViewById<SeekBar>(Resource.Id.seekBarRed);
            EditText editTextViewRed = this._dialog?.FindViewById<EditText>(Resource.Id.editTextViewRed);
            if(seekBarRed != null && editTextViewRed != null) {
                // Slider and field get their start value before any handler is attached, so
                // setting them fires none of the handlers.
                var baseVal = initColor.R;
                seekBarRed.Progress = baseVal;
                editTextViewRed.Text = baseVal.ToString();

                // gets called when user changes the red value with the slider, sets the text field
                seekBarRed.ProgressChanged += (s,e) => {
                    // Unlike the blue and green sliders, red leaves an empty field empty when the
                    // slider moves. The inequality check stops the text handler from bouncing the
                    // same value back.
                    if (!string.IsNullOrEmpty(editTextViewRed.Text)) {
                        if (editTextViewRed.Text != e.Progress.ToString()) {
                            editTextViewRed.Text = e.Progress.ToString();
                        }
                    }
                };

                // gets called when the text field get changed to set the slider
                editTextViewRed.SetFilters(new IInputFilter[] { new MinMaxInputFilter(0, 255) });
                editTextViewRed.AfterTextChanged += (s,e) => {
                    // TryParse leaves result at 0 when the text is empty or not a number, so
                    // clearing a field moves its slider to 0. Example: text '' gives 0, the slider
                    // drops to 0, and its ProgressChanged sees an empty field and leaves it alone.
                    int.TryParse((s as EditText)?.Text, out var result);
                    if (seekBarRed.Progress != result)
                    {
                        seekBarRed.Progress = result;
                    }
                    setPreviewColor?.Invoke();
                };
            }

            SeekBar seekBarBlue = this._dialog?.FindViewById<SeekBar>(Resource.Id.seekBarBlue);
            EditText editTextViewBlue = this._dialog?.FindViewById<EditText>(Resource.Id.editTextViewBlue);
            if (seekBarBlue != null && editTextViewBlue != null)
            {
                var baseVal = initColor.B;
                seekBarBlue.Progress = baseVal;
                editTextViewBlue.Text = baseVal.ToString();

                // Here an empty field is rewritten. Clearing it gives result 0 and the slider
                // fires with 0, so the text becomes '0'; the second AfterTextChanged then finds
                // the slider already at 0 and stops.
                seekBarBlue.ProgressChanged += (s,e) => {
                    if (editTextViewBlue.Text != e.Progress.ToString()) {
                        editTextViewBlue.Text = e.Progress.ToString();
                    }
                };

                editTextViewBlue.SetFilters(new IInputFilter[] { new MinMaxInputFilter(0, 255) });
                editTextViewBlue.AfterTextChanged += (s,e) => {
                    int.TryParse((s as EditText)?.Text, out var result);
                    if (seekBarBlue.Progress != result)
                    {
                        seekBarBlue.Progress = result;
                    }
                    setPreviewColor?.Invoke();
                };
            }

            SeekBar seekBarGreen = this._dialog?.FindViewById<SeekBar>(Resource.Id.seekBarGreen);
            EditText editTextViewGreen = this._dialog?.FindViewById<EditText>(Resource.Id.editTextViewGreen);
            if (seekBarGreen != null && editTextViewGreen != null)
            {
                var baseVal = initColor.G;
                seekBarGreen.Progress = baseVal;
                editTextViewGreen.Text = baseVal.ToString();

                seekBarGreen.ProgressChanged += (s,e) => {
                    if (editTextViewGreen.Text != e.Progress.ToString()) {
                        editTextViewGreen.Text = e.Progress.ToString();
                    }
                };

                editTextViewGreen.SetFilters(new IInputFilter[] { new MinMaxInputFilter(0, 255) });
                editTextViewGreen.AfterTextChanged += (s,e) => {
                    int.TryParse((s as EditText)?.Text, out var result);
                    if (seekBarGreen.Progress != result)
                    {
                        seekBarGreen.Progress = result;
                    }
                    setPreviewColor?.Invoke();
                };
            }

            //preview color

            View finalColorPreview = this._dialog?.FindViewById<View>(Resource.Id.finalColorPreview);
            // The preview is wired only if all three sliders exist, since it reads each one's
            // Progress.
            if (finalColorPreview != null && seekBarRed != null && seekBarBlue != null && seekBarGreen != null)
            {
                finalColorPreview.Background = new ColorDrawable(initColor);
                setPreviewColor = () =>
                {
                    // Argument order is alpha, red, green, blue, with alpha fixed fully opaque;
                    // each slider's Progress is used directly as its channel.
                    finalColorPreview.Background = new ColorDrawable(Color.Argb(255, seekBarRed.Progress, seekBarGreen.Progress, seekBarBlue.Progress));
                };
            }

            if (btnReset != null)
            {
                btnReset.Click += (s,e) => {
                    this._dialog.Dismiss();
                    // Reset stores an empty string rather than a color, then revalidates as Save
                    // does.
                    this._cardTextViewModel.TextValue = "";
                    this._cardTextViewModel.ValidateExplicitInQueueIfNecessary();
                };
            }

            Button btnCancel = this._dialog?.FindViewById<Button>(Resource.Id.btnCancle);
            if (btnCancel != null)
            {
                btnCancel.Click += (s, e) => {
                    this._dialog.Dismiss();
                };
            }

            Button btnSave = this._dialog?.FindViewById<Button>(Resource.Id.btnSave);
            if (btnSave != null)
            {
                btnSave.Click += (s,e) => {
                    this._dialog.Dismiss();
                    // Save closes the dialog first; the sliders still hold their values and are
                    // read afterwards. If the view model or any slider is missing, nothing is
                    // written.
                    if (this._cardTextViewModel != null && seekBarRed != null && seekBarBlue != null && seekBarGreen != null)
                    {
                        // Channels come from the sliders, not the text fields, in red, green, blue
                        // order after an opaque alpha. The RgbHex of the result replaces the text
                        // value before revalidation.
                        var rgbResult = new BrarariaColor(255, (byte)seekBarRed.Progress, (byte)seekBarGreen.Progress, (byte)seekBarBlue.Progress);
                        this._cardTextViewModel.TextValue = rgbResult.RgbHex;
                        this._cardTextViewModel.ValidateExplicitInQueueIfNecessary();
                    }
                };
            }
        }
    }
}
