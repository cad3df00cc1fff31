/*
 * Shows a non-cancellable dialog that reports the progress of an emergency file upload, bound to
 * an upload view model. Show builds the layout, opens the dialog, and then binds the status text
 * and the close button's enabled state to view model properties. Close runs the view model's hide
 * request, removes those two bindings by property name and disposes the dialog. Close is called
 * only from the close button's click handler, so it runs after Show has set the dialog.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.Extensions;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewModel.EmergencyFileUpload;
using EldeNo.Tools;

namespace Brararia.AndroidApp.ViewLayer.EmergencyFileUploadDialog
{
    public class EmergencyFileUploadDialogAlertDialog
    {
        private AlertDialog _dialog;

        private Button _closeBtn;

        private TextView _outputMessageTextView;

        private LinearLayout _viewLayout;

        private EmergencyFileUploadViewModel _emergencyFileUploadViewModel;

        private ScrollView _scrollView;

        /// <summary>
        /// Height unit for the status area: a 48 dp conversion plus a second 8 dp conversion. If
        /// those come to 48 and 8 pixels, the scroll area below is 4 × 56 = 224 pixels tall.
        /// </summary>
        private int _height => AndroidHelper.DpToPx(48) + AndroidHelper.DpToPx(8, false);

        public void Show(BindingActivity activity, EmergencyFileUploadViewModel emergencyFileUploadViewModel)
        {
            _emergencyFileUploadViewModel = emergencyFileUploadViewModel;

            // A dialog left from an earlier call is dismissed first, so that only one is on
            // screen.
            if (_dialog != null)
            {
                _dialog.Dismiss();
                _dialog = null;
            }

            AndroidHelper.HideSoftKeyboard(activity);

            _viewLayout = new LinearLayout(activity)
            {
                Orientation = Orientation.Vertical
            };
            var padding = AndroidHelper.DpToPx(24);
            _viewLayout.SetPadding(padding, padding, padding, padding);

            var builder = new AlertDialog.Builder(activity);
            builder.SetTitle(emergencyFileUploadViewModel.EmergencyFileUploadGridViewWindowText);
            builder.SetView(_viewLayout);
            builder.SetCancelable(false);

            _scrollView = new ScrollView(activity);
            // The scroll view gets a fixed height of four units, so long status text scrolls
            // inside it instead of pushing the close button down.
            _viewLayout.AddView(_scrollView, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, _height * 4));

            _outputMessageTextView = new TextView(activity)
            {
                Ellipsize = Android.Text.TextUtils.TruncateAt.End,
            };

            _scrollView.AddView(_outputMessageTextView);

            _closeBtn = new Button(activity)
            {
                Text = _emergencyFileUploadViewModel.EmergencyFileUploadGridViewCloseButtonText
            };
            _closeBtn.DeactivateTextWithAllCapitalLetters();
            _closeBtn.Click += (s, a) =>
            {
                Close();
            };

            _viewLayout.AddView(_closeBtn, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));

            // The bindings are set after Show, once the dialog and its views exist; both UI
            // callbacks update a view and return null.
            _dialog = builder.Show();

            _outputMessageTextView.SetBinding(nameof(_emergencyFileUploadViewModel.UploadStatusText), new Binding
            {
                Path = _emergencyFileUploadViewModel.GetName(x => x.UploadStatusText),
                SourceValue = () =>
                {
                    return _emergencyFileUploadViewModel.UploadStatusText;
                },
                Source = _emergencyFileUploadViewModel,
                CompareValues = false,
                ExecuteValueChangeInUiThread = true,
                UIValue = (arg1, arg2) =>
                {
                    // The text is applied only when the second callback argument is true and the
                    // value is a string; otherwise the view keeps its current text.
                    if (arg2)
                    {
                        if (arg1 is string text)
                        {
                            _outputMessageTextView.Text = text;
                        }
                    }

                    return null;
                }
            });

            _closeBtn.SetBinding(nameof(_emergencyFileUploadViewModel.EmergencyFileUploadGridViewCloseButtonVisibility), new Binding
            {
                Path = _emergencyFileUploadViewModel.GetName(x => x.EmergencyFileUploadGridViewCloseButtonVisibility),
                SourceValue = () =>
                {
                    return _emergencyFileUploadViewModel.EmergencyFileUploadGridViewCloseButtonVisibility;
                },
                Source = _emergencyFileUploadViewModel,
                CompareValues = false,
                ExecuteValueChangeInUiThread = true,
                UIValue = (arg1, arg2) =>
                {
                    if (arg2)
                    {
                        if (arg1 is bool isVisible)
                        {
                            // The bound boolean sets whether the button is enabled; the button
                            // itself stays visible either way.
                            _closeBtn.Enabled = isVisible;
                        }
                    }

                    return null;
                }
            });
        }

        private void Close()
        {
            // The hide request runs before the bindings are removed. The names passed must match
            // the ones used in SetBinding in Show, or the registrations stay in place.
            _emergencyFileUploadViewModel?.HideUploadViewRequest?.Execute(null);

            _emergencyFileUploadViewModel?.UnRegisterSingleProperty(nameof(_emergencyFileUploadViewModel.UploadStatusText));
            _emergencyFileUploadViewModel?.UnRegisterSingleProperty(nameof(_emergencyFileUploadViewModel.EmergencyFileUploadGridViewCloseButtonVisibility));

            // Dismissing and then disposing releases the dialog; clearing the field lets a later
            // Show start afresh.
            _dialog.Dismiss();
            _dialog.Dispose();
            _dialog = null;
        }
    }
}
