using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Brararia.AndroidApp.Extensions;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewLayer.Presenter;
using Brararia.AndroidApp.ViewModel;
using Brararia.AppTranslation;
using LannoVex.UI;
using Java.IO;
using Java.Lang;
using Newtonsoft.Json;
using System;
using Task = System.Threading.Tasks.Task;
using System.Reflection;

namespace Brararia.AndroidApp.ViewLayer.LoginPage
{
    /// <summary>
    /// DialogFragment whose content is built entirely in code, with no layout resource; both
    /// dialogs and all views are created from the attached Activity.
    /// </summary>
    internal class AboutInfoDialogFragment : AndroidX.Fragment.App.DialogFragment
    {
        /// <summary>
        /// Builds the AlertDialog with GetView as its content. The OK button has an empty handler,
        /// so it only closes the dialog, while the neutral button opens the settings dialog on top.
        /// </summary>
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = new AlertDialog.Builder(Activity)
               .SetView(GetView(Activity))
               .SetCancelable(true)
               .SetPositiveButton(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.OK), new EventHandler<DialogClickEventArgs>((a, b) => { }))
                .SetNeutralButton(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.APP_SETTINGS), new EventHandler<DialogClickEventArgs>((a, b) => { AppSettingsClicked(); }))
               .Create();
            // Button styling waits for ShowEvent because the dialog's buttons exist only once it
            // has been shown; the settings dialog is styled right after Show instead.
            dialog.ShowEvent += (sender, e) => dialog.DeactivateAllButtonCapitalLetters();
            return dialog;
        }

        /// <summary>
        /// Gap added above and below each row. LinearLayout margins add up, so adjacent rows sit
        /// two spacings apart.
        /// </summary>
        readonly int _elementSpacing = AndroidHelper.DefaultGrid_0_2_5;
        /// <summary>
        /// Start and end margin of every row, also used to derive the first row's top margin.
        /// </summary>
        readonly int _sidesMargin = AndroidHelper.DefaultGrid_1_5;

        private View GetView(Context context)
        {
            // Each link is an HTML anchor whose href is a translated URL and whose text is a
            // translated label; LinkMovementMethod makes the anchor tappable inside the TextView.
            var linkFormat = "<a href=\"{0}\">{1}</a>";
            var learnMoreString = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.ProtectedConstants.BRARARIA_LEARNMORE);
            var learnMoreUrl = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.ProtectedConstants.BRARARIA_LEARNMORE_URL);
            var learnMoreHtml = string.Format(linkFormat, learnMoreUrl, learnMoreString);
            var learnMoreView = new TextView(context) { TextFormatted = Html.FromHtml(learnMoreHtml), MovementMethod = LinkMovementMethod.Instance };

            var feedbackLink = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.ProtectedConstants.BRARARIA_FEEDBACK);
            var feedbackUrl = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.ProtectedConstants.BRARARIA_FEEDBACK_URL);
            var feedbackHtml = string.Format(linkFormat, feedbackUrl, feedbackLink);
            var feedbackView = new TextView(context) { TextFormatted = Html.FromHtml(feedbackHtml), MovementMethod = LinkMovementMethod.Instance };

            // The extra first line and blank line are prefixed only when IsBrarariaDefaultApp is
            // true, the same condition that adds the link rows below.
            var copyRightTextView = new TextView(context) { Text = (App.IsBrarariaDefaultApp ? "vendor.example\n\n" : "") + "Copyright Sample Software Ltd\nExample Street 1\n00000 Sample City\nCountry" };
            // A long press reports the version of the assembly that defines UITable, not the
            // package version shown in the title.
            copyRightTextView.LongClick += (a, b) =>
            {
                var assembly = typeof(UITable).Assembly;
                string version = assembly.GetName().Version.ToString();
                Android.Widget.Toast.MakeText(context, "Core:" + version, ToastLength.Long)?.Show();
            };

            // The title joins the application label from the package manager and the package
            // VersionName, separated by one space.
            var title = new TextView(context) { Text = Android.App.Application.Context.ApplicationInfo.LoadLabel(Android.App.Application.Context.PackageManager) + " " + Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName, TextSize = 20 };
            // Tapping the title opens the crash-report confirmation prompt.
            title.Click += BrarariaMobileTitleView_Click;

            var versionView = new TextView(context) { Text = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.VERSION) };

            var layoutEnclosure = new LinearLayout(context) { Orientation = Orientation.Vertical };

            var firstLayoutParams = CreateLayoutParams();
            // The first row's top margin is sidesMargin minus elementSpacing instead of
            // elementSpacing.
            firstLayoutParams.TopMargin = _sidesMargin - _elementSpacing;

            var lastLayoutParams = CreateLayoutParams();
            lastLayoutParams.BottomMargin = _sidesMargin - _elementSpacing;

            layoutEnclosure.AddView(title, firstLayoutParams);
            if (App.IsBrarariaDefaultApp)
            {
                // learnMoreView reuses firstLayoutParams, so it gets the same reduced top margin
                // as the title.
                layoutEnclosure.AddView(learnMoreView, firstLayoutParams);
                layoutEnclosure.AddView(feedbackView, CreateLayoutParams());
            }
            layoutEnclosure.AddView(copyRightTextView, CreateLayoutParams());

            layoutEnclosure.LayoutParameters = new ViewGroup.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);

            return layoutEnclosure;
        }

        /// <summary>
        /// Asks for confirmation before starting CrashActivity. The Cancel button has an empty
        /// handler and only closes the prompt.
        /// </summary>
        private void BrarariaMobileTitleView_Click(object sender, EventArgs e)
        {
            new AlertDialog.Builder(Activity)
                .SetPositiveButton(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.OK), (a, b) =>
                {
                    StartActivity(new Intent(Activity, typeof(CrashActivity)));
                })
                .SetTitle("Create Crash report")
                .SetNeutralButton(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.WINDOWCANCELBUTTON), (a, b) =>
                {

                })
                .SetMessage("Click ok to crash the app.")
                .Show();
        }

        /// <summary>
        /// Returns a new full-width params object on each call, so margin changes made to one row
        /// do not affect the others.
        /// </summary>
        LinearLayout.LayoutParams CreateLayoutParams()
        {
            var result = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            {
                MarginStart = _sidesMargin,
                MarginEnd = _sidesMargin,
                TopMargin = _elementSpacing,
                BottomMargin = _elementSpacing
            };
            return result;
        }

        /// <summary>
        /// Builds and shows a second dialog for the crash-report contact details, send mode and
        /// file logging, saving them to EldeNoPrefs only when OK is pressed.
        /// </summary>
        private void AppSettingsClicked()
        {
            // Every field below is filled from these prefs before the dialog appears, and nothing
            // is written back unless OK is pressed.
            var prefs = EldeNoPrefs.GetInstance(this.Activity);
            // The 8 dp padding is converted to pixels for the current screen and applied on all
            // four sides of the form.
            var padding = AndroidHelper.DpToPx(8);

            var editLayout = new LinearLayout(this.Activity)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),
                Orientation = Orientation.Vertical
            };

            string name = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UNHANDLED_CONTACT_INFO_NAME);
            string company = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UNHANDLED_CONTACT_INFO_COMPANY);
            string email = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UNHANDLED_CONTACT_INFO_EMAIL);
            string phone = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UNHANDLED_CONTACT_INFO_PHONE);
            string sendLabel = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UNHANDLED_CONTACT_ME);
            var editTextName = new EditText(this.Activity)
            {
                Hint = name,
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),

            }.ExtendImeOptionsWithNoExtractUiAndNoFullscreen();
            var editTextCompany = new EditText(this.Activity)
            {
                Hint = company,
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),
            }.ExtendImeOptionsWithNoExtractUiAndNoFullscreen();
            var editTextEmail = new EditText(this.Activity)
            {
                Hint = email,
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),
            }.ExtendImeOptionsWithNoExtractUiAndNoFullscreen();
            var editTextPhone = new EditText(this.Activity)
            {
                Hint = phone,
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),
            }.ExtendImeOptionsWithNoExtractUiAndNoFullscreen();

            var layout = new LinearLayout(this.Activity)
            {
                Orientation = Orientation.Horizontal,
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            };
            var title = new TextView(this.Activity) { Text = sendLabel, LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) };
            AndroidHelper.SetTextAppearance(title, AndroidHelper.TextAppearance.medium, false);
            layout.AddView(title);
            // The spinner entries are ordered Once, Always, Never; the index mapping in both
            // switch statements below depends on this order.
            Spinner s = new Spinner(this.Activity);
            // A weight of 1 lets the spinner take the row width left over after the label.
            s.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) { Weight = 1f };
            s.Adapter = new ArrayAdapter(this.Activity, Android.Resource.Layout.SimpleListItem1, new[]
            {
                StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UNHANDLED_CONTACT_INFO_ONCE),
                StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UNHANDLED_CONTACT_INFO_ALWAYS),
                StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UNHANDLED_CONTACT_INFO_NEVER),
            });
            layout.AddView(s);

            var sendCrashReportsAutomaticallyCheckBox = new CheckBox(this.Activity) { Text = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.LOG_SEND_SETTINGS), LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) };
            var activatePermanentFileLog = new CheckBox(this.Activity) { Text = "Activate permanent file log", LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) };

            editLayout.SetPadding(padding, padding, padding, padding);
            // On-screen order: file-log box, auto-send box, send-mode row, then the name, company,
            // email and phone fields.
            editLayout.AddView(activatePermanentFileLog);
            editLayout.AddView(sendCrashReportsAutomaticallyCheckBox);
            editLayout.AddView(layout);
            editLayout.AddView(editTextName);
            editLayout.AddView(editTextCompany);
            editLayout.AddView(editTextEmail);
            editLayout.AddView(editTextPhone);

            editTextName.Text = prefs.Name;
            editTextCompany.Text = prefs.Company;
            editTextEmail.Text = prefs.Email;
            editTextPhone.Text = prefs.Phone;
            sendCrashReportsAutomaticallyCheckBox.Checked = prefs.AutoSend;
            activatePermanentFileLog.Checked = prefs.ActivatePermanentFileLog;

            // Maps the stored mode to a spinner index: Always goes to 1, Never to 2, and any other
            // value, including NotSet, goes to 0 (Once).
            switch (prefs.ContactInfoSendMode)
            {
                case EldeNoPrefs.SendMode.Always:
                    s.SetSelection(1);
                    break;

                case EldeNoPrefs.SendMode.Never:
                    s.SetSelection(2);
                    break;

                default:
                    s.SetSelection(0);
                    break;
            }

            var dp = new AlertDialog.Builder(Activity)
               .SetView(editLayout)
               .SetPositiveButton(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.OK), new EventHandler<DialogClickEventArgs>((a, b) =>
               {
                   // Starts as NotSet, so any index outside 0 to 2, such as -1 when nothing is
                   // selected, is saved as NotSet. For example, index 2 stores Never and index 0
                   // stores Once.
                   EldeNoPrefs.SendMode mode = EldeNoPrefs.SendMode.NotSet;
                   switch (s.SelectedItemPosition)
                   {
                       case 0:
                           mode = EldeNoPrefs.SendMode.Once;
                           break;

                       case 1:
                           mode = EldeNoPrefs.SendMode.Always;
                           break;

                       case 2:
                           mode = EldeNoPrefs.SendMode.Never;
                           break;
                   }

                   // The argument order is company, email, name, phone, which differs from the
                   // field order on screen; keep this order when changing the form.
                   prefs.SetContactInfo(editTextCompany.Text, editTextEmail.Text, editTextName.Text, editTextPhone.Text,
                       mode, sendCrashReportsAutomaticallyCheckBox.Checked, activatePermanentFileLog.Checked);
                   HideSoftKeyboardUsingView(editLayout.Context, editLayout);
               }))

                .SetNeutralButton(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.CANCEL), new EventHandler<DialogClickEventArgs>((a, b) =>
                {
                    HideSoftKeyboardUsingView(editLayout.Context, editLayout);
                }))
               .SetCancelable(true)
               .Show();
            // Show returns the dialog after its buttons exist, so they can be styled directly
            // here.
            dp?.DeactivateAllButtonCapitalLetters();
        }

        /// <summary>
        /// Hides the keyboard through the view's window token. Any exception is swallowed, so a
        /// failure here does not reach the dialog's button handler.
        /// </summary>
        private static void HideSoftKeyboardUsingView(Context context, View view)
        {
            try
            {
                var inputManager = (InputMethodManager)context.GetSystemService(Context.InputMethodService);
                inputManager?.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
            }
            catch { }
        }
    }
}
