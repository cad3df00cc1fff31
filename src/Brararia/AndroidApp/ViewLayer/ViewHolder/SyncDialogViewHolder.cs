/*
 * Builds and drives an Android AlertDialog that mirrors the app-wide synchronisation view model.
 * The dialog has a last-sync row with start and cancel buttons, a status row with a go-offline
 * button and three icon-plus-percentage progress indicators, and a collapsible error list. Show
 * creates each widget and calls SetInitValue for it, which records the view-model property name
 * and applies its current value at once. Show then subscribes to PropertyChanged; the handler
 * ignores names that were never recorded and queues the rest to SetValue on the UI thread. Hide
 * removes the subscription and the registrations, then dismisses and disposes the dialog, while
 * the dialog's own DismissEvent resets IsBeingPresented.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.App;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.Extensions;
using Brararia.AndroidApp.Helper;
using Brararia.AppTranslation;
using LannoVex.UI;
using EldeNo;
using EldeNo.ComplexDataTypes;
using EldeNo.ImportedCode;

namespace Brararia.AndroidApp.ViewLayer.ViewHolder
{
    /// <summary>
    /// Widget fields stay null until Show builds them; SetValue is only reached for a name after
    /// its widget exists, either directly through SetInitValue or later through the PropertyChanged
    /// handler.
    /// </summary>
    public class SyncDialogViewHolder
    {
        // ==========================================
        // Row 1 widgets
        // ==========================================
        private AlertDialog _syncDialog;
        /// <summary>
        /// Shows LastSynchronisationText while idle and ProgressText while the progress indicators
        /// are visible.
        /// </summary>
        private TextView    _lastSyncTimeView;
        private Button      _syncButtonView;
        private Button      _cancelButton;

        // ==========================================
        // Row 2 widgets
        // ==========================================
        private TextView    _stateView;
        private Button      _goOfflineView;
        private ImageView   _sendingProgressImageView;
        private TextView    _sendingProgressTextView;
        private ImageView   _downloadingProgressImageView;
        private TextView    _downloadingProgressTextView;
        private ImageView   _processingProgressImageView;
        private TextView    _processingProgressTextView;

        // frames for icon+status
        private FrameLayout _sendingFrame;
        private FrameLayout _downloadingFrame;
        private FrameLayout _processingFrame;

        /// <summary>
        /// Edge length in pixels of the three progress icons, 32 dp converted once when the holder
        /// is created.
        /// </summary>
        private readonly int _iconSize = AndroidHelper.DpToPx(32);

        /// <summary>
        /// Property names registered by SetInitValue; the PropertyChanged handler drops any event
        /// whose name is not listed, and Hide empties it. A name registered twice does not change
        /// the Contains check.
        /// </summary>
        private readonly List<string> _bindingRegistration = new List<string>();

        /// <summary>
        /// Height of row 2 and of each progress frame: 48 dp plus 8 dp, each converted separately
        /// and recomputed on every read; the error scroll view is twice this height.
        /// </summary>
        private int _row2Height => AndroidHelper.DpToPx(48) + AndroidHelper.DpToPx(8);

        // ==========================================
        // Error section widgets
        // ==========================================
        private FrameLayout  _errorRow;
        private Button       _errorToggleButton;
        private ScrollView   _errorScrollView;
        /// <summary>
        /// Vertical list of error entries that the ErrorListItemsSourceOutput case clears and
        /// refills; it sits inside _errorScrollView.
        /// </summary>
        private LinearLayout _errorViewContainer;

        // Flag whether the dialog is currently visible
        public bool IsBeingPresented;

        // ==========================================
        // DIALOGUE VIEWS
        // ==========================================
        private LinearLayout      _viewLayout;
        /// <summary>
        /// Context for the error entry views created in SetValue; it stays null until the first
        /// Show, and the error-list case does nothing while it is null.
        /// </summary>
        private BindingActivity   _activity;
        /// <summary>
        /// Window id passed to Show; the handler detaches itself once the view model's SyncWindowId
        /// no longer matches it.
        /// </summary>
        private int _syncWindowId;
        
        /// <summary>
        /// Make the dialog invisible
        /// </summary>
        public void Hide()
        {
            // Unsubscribing and clearing the registrations come before the null check, so the
            // holder stops reacting to view-model changes even when no dialog is open.
            App.SynchronisationViewModel.PropertyChanged -= SynchronisationViewModelOnPropertyChanged;
            _bindingRegistration.Clear();

            if (_syncDialog == null)
                return;

            _syncDialog.Dismiss();
            _syncDialog.Dispose();
            // Nulling the field lets the next Show build a fresh dialog instead of taking its
            // early-dismiss branch.
            _syncDialog = null;
            
            IsBeingPresented = false;
        }

        // ==========================================
        // RESPONSE MAPPING
        // ==========================================
        private void SetInitValue(string propertyName)
        {
            // Registering first means that from here on, PropertyChanged events for this name
            // reach SetValue.
            _bindingRegistration.Add(propertyName);

            SetValue(propertyName);
        }

        /// <summary>
        /// Copies one view-model property onto its widget, chosen by the exact property-name string
        /// that PropertyChangedEventArgs carries; names without a case are ignored.
        /// </summary>
        private void SetValue(string propertyName)
        {
            switch (propertyName)
            {
                // Row 1
                case "LastSynchronisationText":
                    _lastSyncTimeView.Text = App.SynchronisationViewModel.LastSynchronisationText;
                    break;

                case "SynchronisationStartButtonIsVisible":
                    // Gone, not Invisible, removes the button's width, so the weighted last-sync
                    // text grows into the freed space.
                    _syncButtonView.Visibility =
                        App.SynchronisationViewModel.SynchronisationStartButtonIsVisible
                            ? ViewStates.Visible
                            : ViewStates.Gone;
                    break;

                case "SynchronisationCancelButtonText":
                    _cancelButton.Text = App.SynchronisationViewModel.SynchronisationCancelButtonText;
                    break;

                case "SynchronisationCancelButtonIsVisible":
                    _cancelButton.Visibility =
                        App.SynchronisationViewModel.SynchronisationCancelButtonIsVisible
                            ? ViewStates.Visible
                            : ViewStates.Gone;
                    break;

                // Row 2
                case "ConnectionStateText":
                    _stateView.Text = App.SynchronisationViewModel.ConnectionStateText;
                    break;

                case "ConnectionStateTextColor":
                    // Colour names are compared case-sensitively: "Red" and "Green" map to the app
                    // palette, and any other value, including null, falls back to black.
                    switch (App.SynchronisationViewModel.ConnectionStateTextColor)
                    {
                        case "Red":
                            _stateView.SetTextColor(new Color(BrarariaColor.ConstBrarariaRed.ArgbInt));
                            break;
                        case "Green":
                            _stateView.SetTextColor(new Color(BrarariaColor.ConstBrarariaGreen.ArgbInt));
                            break;
                        default:
                            _stateView.SetTextColor(Color.Black);
                            break;
                    }
                    break;

                case "SynchronisationGoOfflineButtonText":
                    _goOfflineView.Text = App.SynchronisationViewModel.SynchronisationGoOfflineButtonText;
                    break;

                case "SynchronisationGoOfflineButtonIsVisible":
                    _goOfflineView.Visibility =
                        App.SynchronisationViewModel.SynchronisationGoOfflineButtonIsVisible
                            ? ViewStates.Visible
                            : ViewStates.Gone;
                    break;

                // sending
                case "SendingIconColor":
                    // SrcAtop paints the view-model colour over the icon's opaque pixels only, so
                    // the black glyph built in Show takes the new colour while its transparent
                    // background stays clear.
                    _sendingProgressImageView.SetColorFilter(new PorterDuffColorFilter(
                        new Color(App.SynchronisationViewModel.SendingIconColor.ArgbInt),
                        PorterDuff.Mode.SrcAtop));
                    break;

                case "SendingPercentageText":
                    _sendingProgressTextView.Text = App.SynchronisationViewModel.SendingPercentageText;
                    break;

                // downloading
                case "DownloadingIconColor":
                    _downloadingProgressImageView.SetColorFilter(new PorterDuffColorFilter(
                        new Color(App.SynchronisationViewModel.DownloadingIconColor.ArgbInt),
                        PorterDuff.Mode.SrcAtop));
                    break;

                case "DownloadingPercentageText":
                    _downloadingProgressTextView.Text = App.SynchronisationViewModel.DownloadingPercentageText;
                    break;

                case "ProcessingIconColor":
                    _processingProgressImageView.SetColorFilter(new PorterDuffColorFilter(
                        new Color(App.SynchronisationViewModel.ProcessingIconColor.ArgbInt),
                        PorterDuff.Mode.SrcAtop));
                    break;

                case "ProcessingPercentageText":
                    _processingProgressTextView.Text = App.SynchronisationViewModel.ProcessingPercentageText;
                    break;

                // ProgressViewIsVisible
                case "ProgressViewIsVisible":
                    if (App.SynchronisationViewModel.ProgressViewIsVisible)
                    {
                        // ShowSendOnlySyncSendingIndicator is never registered, so its own change
                        // events are ignored and it only takes effect when ProgressViewIsVisible
                        // is applied.
                        if (App.SynchronisationViewModel.ShowSendOnlySyncSendingIndicator)
                        {
                            // SendOnly in Android: only the Sending indicator is shown
                            _sendingFrame.Visibility     = ViewStates.Visible;
                            _downloadingFrame.Visibility = ViewStates.Gone;
                            _processingFrame.Visibility  = ViewStates.Gone;

                        }
                        else
                        {
                            // Normal sync: show all three indicators
                            _sendingFrame.Visibility     = ViewStates.Visible;
                            _downloadingFrame.Visibility = ViewStates.Visible;
                            _processingFrame.Visibility  = ViewStates.Visible;
                        }
                        // Status-Text der aktiven Phase
                        _stateView.Visibility = ViewStates.Invisible;
                        // While progress runs, row 1 shows ProgressText instead of the last-sync
                        // time. The status text is made Invisible rather than Gone, so it keeps
                        // its weighted space in row 2.
                        _lastSyncTimeView.Text = App.SynchronisationViewModel.ProgressText;
                    }
                    else
                    {
                        // Neutral: show LastSyncText in row 1, status text in row 2
                        _lastSyncTimeView.Visibility = ViewStates.Visible;
                        // Restoring the text here is needed because the progress branch overwrote
                        // it with ProgressText.
                        _lastSyncTimeView.Text = App.SynchronisationViewModel.LastSynchronisationText;
                        _stateView.Text = App.SynchronisationViewModel.ConnectionStateText;
                        // StatusViewIsVisible is read only here and is not registered, so it
                        // refreshes only together with ProgressViewIsVisible.
                        _stateView.Visibility = App.SynchronisationViewModel.StatusViewIsVisible
                            ? ViewStates.Visible
                            : ViewStates.Invisible;
                        _sendingFrame.Visibility     = ViewStates.Gone;
                        _downloadingFrame.Visibility = ViewStates.Gone;
                        _processingFrame.Visibility  = ViewStates.Gone;
                    }
                    break;

                case "SynchronisationCloseButtonIsVisible":
                    // The dialog exists only after builder.Show() in Show, so these two names are
                    // skipped during the first build pass and applied again at the end of Show.
                    if (_syncDialog == null) break;
                    // Decides whether the user can cancel the dialog, which then raises
                    // CancelEvent and the hide command.
                    _syncDialog.SetCancelable(App.SynchronisationViewModel.SynchronisationCloseButtonIsVisible);
                    break;

                case "SynchronisationWindowText":
                    if (_syncDialog == null) break;
                    _syncDialog.SetTitle(App.SynchronisationViewModel.SynchronisationWindowText);
                    break;

                // Error section
                case "ErrorListItemsSourceOutput":
                {
                    // Entry views need a Context; before the first Show there is none, so the list
                    // is left untouched.
                    if (_activity == null) break;

                    // Only a List<UiReceivingErrorTaskDataOutput> is shown; null or any other
                    // collection type leaves the entries already on screen as they are.
                    if (!(App.SynchronisationViewModel.ErrorListItemsSourceOutput is List<UiReceivingErrorTaskDataOutput>
                            errorList)) break;

                    // An empty list clears the container; otherwise it is rebuilt from scratch, so
                    // applying the same list twice yields the same views, not duplicates.
                    if (errorList.Count == 0)
                    {
                        _errorViewContainer.RemoveAllViews();
                    }
                    else
                    {
                        _errorViewContainer.RemoveAllViews();

                        foreach (var item in errorList)
                        {
                            // Each error entry is a vertical block: headline above description
                            var errorRow = new LinearLayout(_activity)
                                { Orientation = Orientation.Vertical };

                            var headlineView = new TextView(_activity)
                                { Text = item.HeadLine };
                            var descView = new TextView(_activity)
                                { Text = item.Description1 };

                            // Headlines are red and descriptions keep the default style; only
                            // HeadLine and Description1 of each item are displayed.
                            headlineView.SetTextColor(Color.Red);

                            errorRow.AddView(headlineView);
                            errorRow.AddView(descView);
                            _errorViewContainer.AddView(errorRow);
                        }

                        // Requests a redraw of the scroll view after its content was replaced.
                        _errorScrollView.Invalidate();
                    }

                    break;
                }

                case "ErrorViewButtonIsVisible":
                    // Shows or removes the toggle and delete-all row as a whole.
                    _errorRow.Visibility = App.SynchronisationViewModel.ErrorViewButtonIsVisible
                        ? ViewStates.Visible
                        : ViewStates.Gone;
                    break;

                case "ShowErrorView":
                    _errorScrollView.Visibility = App.SynchronisationViewModel.ShowErrorView
                        ? ViewStates.Visible
                        : ViewStates.Gone;
                    // Opening the error view rebuilds the list from the view model's current value
                    // before it becomes visible.
                    if (_errorScrollView.Visibility == ViewStates.Visible)
                        SetValue("ErrorListItemsSourceOutput");
                    break;
            }
        }

        // ==========================================
        // SHOW
        // ==========================================
        /// <summary>
        /// Show the synchronisation dialog.
        /// </summary>
        public void Show(BindingActivity activity, int syncWindowId)
        {
            // Stored first so the handler compares against the id from the latest Show call.
            _syncWindowId = syncWindowId;
            // A dialog left over from an earlier Show is dismissed first. The DismissEvent handler
            // runs later, so IsBeingPresented is reset here and the rebuild below can go ahead.
            if (_syncDialog != null)
            {
                // Hide oder delete the window
                _syncDialog.Dismiss();
                _syncDialog = null;
                IsBeingPresented = false;
            }
            // Set after the cleanup so the error-list case in SetValue creates its views with this
            // activity.
            _activity = activity;
            if (IsBeingPresented)
                return;
            if (_syncDialog != null)
                return;
            
            // Set before building, so IsBeingPresented reads true during the whole build; the
            // DismissEvent handler or Hide clears it again.
            IsBeingPresented = true;
            
            AndroidHelper.HideSoftKeyboard(activity);

            // ==========================================
            // Root layout
            // ==========================================
            _viewLayout = new LinearLayout(activity)
                { Orientation = Orientation.Vertical };

            // 24 dp padding on all four sides of the root layout.
            var padding = AndroidHelper.DpToPx(24);
            _viewLayout.SetPadding(padding, padding, padding, padding);

            // ==========================================
            // Create dialog itself
            // ==========================================
            var builder = new AlertDialog.Builder(activity);
            builder.SetTitle(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.SYNCHRONIZATION));
            builder.SetView(_viewLayout);
            // Not cancelable at first; SynchronisationCloseButtonIsVisible, applied after the
            // dialog is shown, decides the final state.
            builder.SetCancelable(false);

            // ==========================================
            // ROW 1 — LastSynchronizedText | Synchronize | Cancel
            // ==========================================
            var row1 = new LinearLayout(activity)
                { Orientation = Orientation.Horizontal };

            // Row 1 has a fixed height of 48 dp and full width.
            _viewLayout.AddView(row1, new ViewGroup.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                AndroidHelper.DpToPx(48)));

            // Left: last sync time — takes all remaining space
            _lastSyncTimeView = new TextView(activity)
                { Gravity = GravityFlags.CenterVertical | GravityFlags.Left, Ellipsize = TextUtils.TruncateAt.End };
            // Values can be applied before the view is added to row1; it is attached further down.
            SetInitValue("LastSynchronisationText");

            // Synchronize button
            _syncButtonView = new Button(activity)
                { Text = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.SYNCHRONIZATION) };
            _syncButtonView.DeactivateTextWithAllCapitalLetters();
            SetInitValue("SynchronisationStartButtonIsVisible");

            // Cancel button
            _cancelButton = new Button(activity)
                { Text = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.CANCEL) };
            _cancelButton.DeactivateTextWithAllCapitalLetters();
            // The translated default text is replaced at once by the view model's cancel text.
            SetInitValue("SynchronisationCancelButtonText");
            SetInitValue("SynchronisationCancelButtonIsVisible");

            // WrapContent width plus weight 1 lets the text take whatever width the two buttons
            // leave, and Ellipsize End truncates long text instead of wrapping it.
            row1.AddView(_lastSyncTimeView,
                new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent, 1f));
            row1.AddView(_syncButtonView);
            row1.AddView(_cancelButton);

            // ==========================================
            // ROW 2 — State | OfflineButton | [●Sending 45%] [●Downloading] [●Processing]
            // ==========================================
            var row2 = new LinearLayout(activity)
                { Orientation = Orientation.Horizontal };

            // Row 2 uses _row2Height, 8 dp taller than row 1, which matches the progress frames'
            // height.
            _viewLayout.AddView(row2, new ViewGroup.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                _row2Height));

            // Left: ConnectionState
            _stateView = new TextView(activity)
            {
                Gravity = GravityFlags.CenterVertical | GravityFlags.Left,
            };
            SetInitValue("ConnectionStateText");
            SetInitValue("ConnectionStateTextColor");
            
            // Offline button
            _goOfflineView = new Button(activity)
                { Text = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.GO_OFFLINE) };
            _goOfflineView.DeactivateTextWithAllCapitalLetters();
            SetInitValue("SynchronisationGoOfflineButtonText");
            SetInitValue("SynchronisationGoOfflineButtonIsVisible");

            // Progress frames (Icon + Percentage) — three frames
            // (in SendOnly mode, the Downloading and Processing frames are hidden).
            int frameWidth  = AndroidHelper.DpToPx(64);
            int frameHeight = _row2Height;

            // Sending frame
            _sendingFrame = new FrameLayout(activity);
            _sendingProgressImageView = new ImageView(activity);
            // Icons are built black and tinted afterwards by SendingIconColor through a colour
            // filter, so the drawable itself is never rebuilt.
            _sendingProgressImageView.SetImageDrawable(AndroidHelper.GetIconDrawable(activity, new BrarariaIcon("upload", _iconSize, BrarariaColor.ConstBlack)));
            SetInitValue("SendingIconColor");
            // "status" is only a placeholder; the next call overwrites it with
            // SendingPercentageText.
            _sendingProgressTextView = new TextView(activity) { Text = "status" };
            SetInitValue("SendingPercentageText");
            // Within each frame the icon is anchored top-centre and the percentage text
            // bottom-centre.
            _sendingFrame.AddView(_sendingProgressImageView, 
                new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, 
                    ViewGroup.LayoutParams.WrapContent) { Gravity = GravityFlags.Center | GravityFlags.Top });
            _sendingFrame.AddView(_sendingProgressTextView, 
                new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, 
                    ViewGroup.LayoutParams.WrapContent) { Gravity = GravityFlags.Center | GravityFlags.Bottom });

            // Downloading frame
            _downloadingFrame = new FrameLayout(activity);
            _downloadingProgressImageView = new ImageView(activity);
            _downloadingProgressImageView.SetImageDrawable(AndroidHelper.GetIconDrawable(activity, new BrarariaIcon("download", _iconSize, BrarariaColor.ConstBlack)));
            SetInitValue("DownloadingIconColor");
            _downloadingProgressTextView = new TextView(activity) { Text = "status" };
            SetInitValue("DownloadingPercentageText");
            _downloadingFrame.AddView(_downloadingProgressImageView,
                new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                    ViewGroup.LayoutParams.WrapContent) { Gravity = GravityFlags.Center | GravityFlags.Top });
            _downloadingFrame.AddView(_downloadingProgressTextView,
                new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                    ViewGroup.LayoutParams.WrapContent) { Gravity = GravityFlags.Center | GravityFlags.Bottom });

            // Processing frame
            _processingFrame = new FrameLayout(activity);
            _processingProgressImageView = new ImageView(activity);
            _processingProgressImageView.SetImageDrawable(AndroidHelper.GetIconDrawable(activity, new BrarariaIcon("settings", _iconSize, BrarariaColor.ConstBlack)));
            SetInitValue("ProcessingIconColor");
            _processingProgressTextView = new TextView(activity);
            _processingFrame.AddView(_processingProgressImageView,
                new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                    ViewGroup.LayoutParams.WrapContent) { Gravity = GravityFlags.Center | GravityFlags.Top });
            _processingFrame.AddView(_processingProgressTextView,
                new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                    ViewGroup.LayoutParams.WrapContent) { Gravity = GravityFlags.Center | GravityFlags.Bottom });
            SetInitValue("ProcessingPercentageText");
            
            
            // The status text takes the leftover width, which pushes the offline button and the
            // frames to the right end.
            row2.AddView(_stateView,
                new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent, 1f));

            row2.AddView(_goOfflineView);
            // Each frame is 64 dp wide and as tall as row 2.
            row2.AddView(_sendingFrame, new FrameLayout.LayoutParams(frameWidth, frameHeight));
            // This runs before the downloading and processing frames are added to row 2; it only
            // needs the frames to exist, and all three were created above.
            SetInitValue("ProgressViewIsVisible");
            row2.AddView(_downloadingFrame, new FrameLayout.LayoutParams(frameWidth, frameHeight));
            row2.AddView(_processingFrame, new FrameLayout.LayoutParams(frameWidth, frameHeight));

            // The buttons only forward to view-model commands; the resulting state comes back
            // through PropertyChanged and SetValue.
            _syncButtonView.Click +=
                (s, a) => { App.SynchronisationViewModel.ExecuteStartSynchronisationCommand(); };
            _cancelButton.Click +=
                (s, a) => { App.SynchronisationViewModel.ExecuteCancelSynchronisationCommand(); };
            _goOfflineView.Click +=
                (s, a) => { App.SynchronisationViewModel.ExecuteGoOfflineSynchronisationCommand(); };
            
            // borderless flat button style
            AndroidHelper.SetItemBackgroundSelectable(_syncButtonView);
            AndroidHelper.SetItemBackgroundSelectable(_cancelButton);
            AndroidHelper.SetItemBackgroundSelectable(_goOfflineView);
            
            // ==========================================
            // ROW 3 — Error section
            // ==========================================
            _errorRow = new FrameLayout(activity);

            _viewLayout.AddView(_errorRow, new ViewGroup.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent));
            
            // The label is prefixed with three spaces, and its horizontal padding is zeroed below;
            // an arrow icon is placed at its start.
            _errorToggleButton = new Button(activity)
                { Text = "   "+StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.MESSAGES), LayoutParameters = Lp.WrapContentLayoutParam()};
            _errorToggleButton.DeactivateTextWithAllCapitalLetters();
            _errorToggleButton.SetPadding(0, _errorToggleButton.PaddingTop, 0, _errorToggleButton.PaddingBottom);
            _errorToggleButton.Click += (s, a) =>
            {
                App.SynchronisationViewModel.ExecuteHideShowErrorViewCommand();
            };
            
            // The relative variant places the arrow on the start side, which follows the layout
            // direction.
            _errorToggleButton.SetCompoundDrawablesRelativeWithIntrinsicBounds(activity.GetContentIcon("arrow_down", BrarariaColor.ConstBlack, 24), null,null,null);


            // Inside the FrameLayout the toggle is anchored left and the delete-all button right,
            // on the same line.
            _errorRow.AddView(_errorToggleButton,
                new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                    ViewGroup.LayoutParams.WrapContent, GravityFlags.Left));
            
            var deleteAllButton = new Button(activity)
                { Text = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.DELETE_ALL)};
            deleteAllButton.DeactivateTextWithAllCapitalLetters();
            _errorRow.AddView(deleteAllButton,
                new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                    ViewGroup.LayoutParams.WrapContent, GravityFlags.Right));

            deleteAllButton.Click += (s, a) =>
            {
                // Deletion goes through the view model; the displayed list then changes through
                // ErrorListItemsSourceOutput.
                App.SynchronisationViewModel.DeleteAllOpenReceivingErrorTask();
            };
            
            // borderless flat button style
            AndroidHelper.SetItemBackgroundSelectable(_errorToggleButton);
            AndroidHelper.SetItemBackgroundSelectable(deleteAllButton);
            
            
            _errorScrollView = new ScrollView(activity);

            // The error list scrolls within a fixed height of twice _row2Height.
            _viewLayout.AddView(_errorScrollView, new ViewGroup.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                _row2Height * 2));

            _errorViewContainer = new LinearLayout(activity)
                { Orientation = Orientation.Vertical };

            _errorScrollView.AddView(_errorViewContainer);
            
            // Order: first row visibility, then ShowErrorView, which may already rebuild the list,
            // then the list itself. Because each rebuild clears the container first, entries are
            // not doubled.
            SetInitValue("ErrorViewButtonIsVisible");
            SetInitValue("ShowErrorView");
            SetInitValue("ErrorListItemsSourceOutput");
            
            // ==========================================
            // Set binding
            // ==========================================
            // Unbind old, bind new
            App.SynchronisationViewModel.PropertyChanged -= SynchronisationViewModelOnPropertyChanged;
            // Removing first means a repeated Show never leaves two subscriptions; removing a
            // handler that is not attached does nothing.
            App.SynchronisationViewModel.PropertyChanged += SynchronisationViewModelOnPropertyChanged;

            // builder.Show() creates and displays the dialog; the field is non-null only from
            // here, which the close-button and title cases depend on.
            _syncDialog = builder.Show();

            // Raised only when the user cancels, which SynchronisationCloseButtonIsVisible must
            // have allowed; it passes true to the hide command.
            _syncDialog.CancelEvent += (s, a) =>
            {
                App.SynchronisationViewModel.ExecuteHideSynchronisationViewCommand(true);
            };

            // Clears the flag whenever the dialog goes away, including on cancel and through Hide.
            _syncDialog.DismissEvent += (sender, e) => { IsBeingPresented = false; };

            SetInitValue("SynchronisationCloseButtonIsVisible");
            // Replaces the translated title set on the builder with the view model's window text.
            SetInitValue("SynchronisationWindowText");
        }

        private void SynchronisationViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the view model's SyncWindowId differs from the id given to Show, the handler
            // detaches itself, so later events no longer reach this holder; the current event
            // still continues below.
            if (_syncWindowId != App.SynchronisationViewModel.SyncWindowId)
            {
                App.SynchronisationViewModel.PropertyChanged -= SynchronisationViewModelOnPropertyChanged;
            }
            
            // Events for properties this dialog never registered are ignored.
            if (!_bindingRegistration.Contains(e.PropertyName))
                return;

            // SetValue touches views, so it is queued through ThreadingUtil onto the UI thread
            // instead of running on the thread that raised the event. It reads the view model's
            // value when it runs, not the value at the time of the event.
            ThreadingUtil.RunOnUiThreadDelayed50Ms(() => { SetValue(e.PropertyName); });
        }
    }
}
