/*
 * Builds and shows a scrollable alert dialog of menu sections for one page, and picks the menu
 * kind from an issue string. ShowChooser loads the page model, builds a SubMenuModel and calls
 * AddSection for each top-level section. AddSection adds every row to one vertical layout,
 * registers one show/hide action per section in _viewUpdates, and recurses depth-first into
 * submenus, so a section's id is its index in that list. Navigation changes visibility instead of
 * opening new dialogs: ShowSection shows the rows of one id and hides all others. Clicking a leaf
 * entry enqueues a script or sets a sort, then hides the dialog.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using EldeNo;
using EldeNo.Dal.Menu;
using EldeNo.ImportedCode;
using EldeNo.Model;
using EldeNo.Model.BrarariaPage;
using EldeNo.Model.SubMenu;
using Brararia.AndroidApp.Helper;
using Brararia.AppTranslation;
using Android.App;
using Brararia.AndroidApp.ViewLayer.StartScreen;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Brararia.AndroidApp.ViewLayer.AlertDialogMenuChooser
{
    public class PageLineMenuPresenter
    {
        #region Attributes
        private readonly Context _context;
        private readonly int _pageId;
        /// <summary>
        /// Zero when built with the two-argument constructor; it is read only for the list line
        /// menu.
        /// </summary>
        private readonly int _recordId;
        /// <summary>
        /// Replaced on each ShowChooser call; leaf click handlers hide whichever dialog is current.
        /// </summary>
        private AlertDialog _alertDialog;
        private AlertDialog.Builder _builder;
        /// <summary>
        /// Set only for LISTPAGELINEMENU; while it is null, entry clicks skip the record script.
        /// </summary>
        private RecordDataModel _recordModel;
        /// <summary>
        /// 24 dp converted to pixels once per instance and used for both the left icon and the
        /// group arrow.
        /// </summary>
        private readonly int _iconSize = AndroidHelper.DpToPx(24);
        /// <summary>
        /// Section ids in the order they were navigated to: ShowChooser pushes 0 and each submenu
        /// click pushes the id it shows.
        /// </summary>
        private readonly Stack<int> _shownSections = new Stack<int>();
        /// <summary>
        /// One action per section, indexed by section id; true shows that section's caption and
        /// entries, false hides them.
        /// </summary>
        private readonly List<Action<bool>> _viewUpdates = new List<Action<bool>>();
        #endregion

        #region Constructor
        /// <summary>
        /// Used for page-level menus; the record id stays 0.
        /// </summary>
        public PageLineMenuPresenter(Context context, int pageId)
        {
            _context = context;
            _pageId = pageId;
        }

        /// <summary>
        /// The record id is used to load the row model for LISTPAGELINEMENU.
        /// </summary>
        public PageLineMenuPresenter(Context context, int pageId, int recordId) : this(context, pageId)
        {
            _recordId = recordId;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Expects LISTPAGELINEMENU, APPLICATIONMENU, APPLICATIONMENUEXTENDED, PAGEMENU or SORTING;
        /// any other value produces no SubMenuModel and ends in the no-definition toast. The method
        /// can run again on the same instance, because both lists are cleared and the previous
        /// builder is disposed.
        /// </summary>
        public void ShowChooser(string issue)
        {
            // The direct cast throws if the page model has another type; a null model returns
            // without showing anything.
            var onlinePageModel = (OnlinePageModel)AppModel.Singleton.PageModels.GetPageModel(_pageId);
            if (onlinePageModel == null)
            {
                return;
            }
            if (_context is Activity)
            {
                AndroidHelper.HideSoftKeyboard(_context as Activity);
            }

            SubMenuModel subMenuModel = null;
            // Computed before the switch rewrites issue, because the extended form is folded into
            // APPLICATIONMENU for the click handlers.
            var isExtended = issue == "APPLICATIONMENUEXTENDED";
            switch (issue)
            {
                case "LISTPAGELINEMENU":
                    // Casts to ListPageModel, so this issue works only on list pages; the row's
                    // RecordModel is kept for later entry clicks.
                    var recordModel = ((ListPageModel)onlinePageModel).LoadRowModel(_recordId);
                    _recordModel = recordModel.RecordModel;
                    subMenuModel = new SubMenuModel("LISTPAGELINEMENU", recordModel);
                    break;

                case "APPLICATIONMENU":
                case "APPLICATIONMENUEXTENDED":
                    // Normalised because the click handler switch has no extended case, so these
                    // entries still run page scripts.
                    issue = "APPLICATIONMENU";
                    // The extended form passes an empty object array where the plain form passes
                    // null.
                    subMenuModel = new SubMenuModel(
                        "APPLICATIONMENU",
                        onlinePageModel,
                        isExtended
                            ? new object[] {
                            }
                            : null);
                    break;

                case "PAGEMENU":
                    subMenuModel = new SubMenuModel("PAGEMENU", onlinePageModel);
                    break;

                case "SORTING":
                    subMenuModel = new SubMenuModel("SORTING", onlinePageModel);
                    break;
            }

            var dialogView = new LinearLayout(_context)
            {
                Orientation = Orientation.Vertical,
                LayoutParameters = new ViewGroup.LayoutParams(
                    LinearLayout.LayoutParams.MatchParent,
                    LinearLayout.LayoutParams.WrapContent)
            };

            // Section ids restart at 0 for each dialog, so entries from an earlier call must be
            // dropped before rebuilding.
            _viewUpdates.Clear();
            _shownSections.Clear();
            var rootSections = new List<int>();
            if (subMenuModel != null)
            {
                foreach (var section in subMenuModel.DalMenu.Sections)
                {
                    // Records the id this root section will get, since AddSection registers its
                    // own action before it recurses. With root A holding submenu S, then root B, A
                    // gets 0, S gets 1 and B gets 2, so rootSections is [0, 2].
                    rootSections.Add(_viewUpdates.Count);
                    AddSection(issue, onlinePageModel, dialogView, section);
                }
            }

            // Zero children means no section produced a caption or an entry, which includes an
            // issue that matched no menu.
            if (dialogView.ChildCount == 0)
            {
                Toast.MakeText(
                        _context,
                        DataBaseTextConstant.NO_DEFINITION_FROUND,
                        ToastLength.Long)
                    .Show();
                return;
            }

            // Every row was added hidden; this reveals the top-level sections and records the first
            // as the start of the navigation stack.
            ShowSection(0);
            // ShowSection(0) alone would hide every root except the first; this loop turns the
            // other roots back on, so only submenu sections stay hidden.
            foreach (var rootSection in rootSections)
            {
                _viewUpdates[rootSection]?.Invoke(true);
            }
            _shownSections.Push(0);
            var scrollView = new ScrollView(_context);
            scrollView.AddView(
                dialogView,
                new ViewGroup.LayoutParams(
                    LinearLayout.LayoutParams.MatchParent,
                    LinearLayout.LayoutParams.MatchParent));

            scrollView.SetBackgroundColor(new Color(onlinePageModel.Sfa.MenuBackgroundColor.ArgbInt));

            // ReSharper disable once ConditionalAccessQualifierIsNonNullableAccordingToAPIContract
            _builder?.Dispose();
            // Wraps the layout in the scroll view so long menus scroll inside the dialog.
            _builder = new AlertDialog.Builder(_context)
                .SetView(scrollView);

            // Show builds and displays the dialog in one call; AdjustResize lets the window shrink
            // when the soft keyboard opens.
            _alertDialog = _builder.Show();
            _alertDialog?.Window?.SetSoftInputMode(SoftInput.AdjustResize);
        }

        /// <summary>
        /// Appends one section's caption and entry rows to dialogView, registers exactly one
        /// visibility action for the section, then recurses into the submenu of each group entry.
        /// The action is registered even when the section or its entries are null, with an empty
        /// view list, so ids stay aligned with rootSections.
        /// </summary>
        private void AddSection(
            string issue,
            OnlinePageModel onlinePageModel,
            LinearLayout dialogView,
            DalMenuGroup section)
        {
            var subMenus = new List<DalMenuGroup>();
            var subMenuSectionIds = new List<int[]>();
            var views = new List<View>();
            if (section?.Entries != null)
            {
                var sectionCaption = section.Caption;
                // A section without a caption gets no header row; the caption row has no icon, no
                // click handler and no selectable background.
                if (!string.IsNullOrEmpty(sectionCaption))
                {
                    var captionView = AddMenuEntryView(sectionCaption, null, onlinePageModel, true);
                    captionView.SetBackgroundColor(new Color(onlinePageModel.Sfa.MenuHeaderBackgroundColor.ArgbInt));
                    dialogView.AddView(
                        captionView,
                        new LinearLayout.LayoutParams(
                                LinearLayout.LayoutParams.MatchParent,
                                LinearLayout.LayoutParams.WrapContent)
                            { Gravity = GravityFlags.CenterVertical });
                    views.Add(captionView);
                }

                foreach (var entry in section.Entries)
                {
                    var menuEntryView = AddMenuEntryView(entry.Caption, entry.Icon, onlinePageModel, false, entry.IsGroupEntry);
                    dialogView.AddView(
                        menuEntryView,
                        new LinearLayout.LayoutParams(
                                LinearLayout.LayoutParams.MatchParent,
                                LinearLayout.LayoutParams.WrapContent)
                            { Gravity = GravityFlags.CenterVertical });
                    // Entries start hidden; the section's registered action or ShowSection makes
                    // them visible.
                    menuEntryView.Visibility = ViewStates.Gone;

                    if (entry.SubMenu == null)
                    {
                        // Leaf entry: the handler switches on the normalised issue captured here.
                        menuEntryView.Click += (a, b) =>
                        {
                            switch (issue)
                            {
                                case "LISTPAGELINEMENU":
                                    if (_recordModel == null)
                                    {
                                        // This break only leaves the switch, so the dialog is
                                        // still hidden below even when no record was loaded.
                                        break;
                                    }
                                    (onlinePageModel as ListPageModel)?.EnqueueScriptOnRecord(entry.ClickActionCode, _recordModel);
                                    break;
                                
                                case "APPLICATIONMENU":
                                case "PAGEMENU":
                                    onlinePageModel.EnqueueScriptOnPage(entry.ClickActionCode, entry.ExtendedEntryInfo);
                                    break;

                                case "SORTING":
                                    // An entry that is not a DalSortEntry, or a page that is not a
                                    // list page, changes nothing but still closes the dialog.
                                    if (entry is DalSortEntry sortEntry)
                                    {
                                        (onlinePageModel as ListPageModel)?.SetSort(sortEntry.NavFieldName, sortEntry.IsAscending);
                                    }
                                    break;
                            }

                            // Each leaf click ends here, whichever branch ran.
                            _alertDialog?.Hide();
                        };
                    }
                    else
                    {
                        // Only the first group in SubMenu becomes this entry's submenu.
                        subMenus.Add(entry.SubMenu[0]);
                        // Held in a local so each click handler reads its own id, filled in once
                        // the submenu's section is registered.
                        var nextSectionId = new int[1];
                        subMenuSectionIds.Add(nextSectionId);
                        menuEntryView.Click += (a, b) =>
                        {
                            // Pushing before showing keeps the top of the stack equal to the
                            // visible section.
                            _shownSections.Push(nextSectionId[0]);
                            ShowSection(nextSectionId[0]);
                        };
                    }

                    views.Add(menuEntryView);
                }
            }

            // Registered before the submenus recurse, so this section's id equals the list count
            // from before the call.
            _viewUpdates.Add(visible =>
            {
                foreach (var view in views)
                {
                    view.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
                }
            });

            // Ids are assigned depth-first. If this section is id 0 and has group entries X and Y,
            // and X's submenu holds one more group entry, X's submenu gets 1, its nested submenu
            // gets 2 and Y's submenu gets 3.
            for (var i = 0; i < subMenus.Count; i++)
            {
                // The submenu registers first in its own call, so its id is the next free position.
                subMenuSectionIds[i][0] = _viewUpdates.Count;
                AddSection(issue, onlinePageModel, dialogView, subMenus[i]);
            }
        }

        /// <summary>
        /// Shows only the section at index and hides every other section, roots included; an index
        /// out of range hides all sections.
        /// </summary>
        private void ShowSection(int index)
        {
            for (int i = 0; i < _viewUpdates.Count; i++)
            {
                _viewUpdates[i]?.Invoke(i == index);
            }
        }

        /// <summary>
        /// Builds one TextView row and leaves adding it to the layout to the caller. Captions use
        /// the submenu heading appearance and header text colour, with no icons. Entries use the
        /// main menu appearance, an optional left icon from iconName, a right arrow when
        /// isGroupEntry is true, 16 dp icon spacing and a selectable background. Every row gets 24
        /// dp horizontal and 16 dp vertical padding.
        /// </summary>
        private View AddMenuEntryView(
            string text,
            string iconName,
            OnlinePageModel onlinePageModel,
            bool isSectionCaptionEntry,
            bool isGroupEntry = false)
        {
            var textView = new TextView(_context)
            {
                Text = text
            };
            AndroidHelper.SetTextAppearance(textView, isSectionCaptionEntry
                ? AndroidHelper.TextAppearance.SubMenuHeading
                : AndroidHelper.TextAppearance.MainMenu);
            textView.SetTextColor(new Color(
                isSectionCaptionEntry
                    ? onlinePageModel.Sfa.MenuHeaderTextColor.ArgbInt
                    : onlinePageModel.Sfa.MenuTextColor.ArgbInt));
            if (!isSectionCaptionEntry)
            {
                Drawable groupEntryIconDrawable = null;
                if (isGroupEntry)
                {
                    groupEntryIconDrawable = AndroidHelper.GetIconDrawable(
                        _context,
                        new BrarariaIcon(
                            "arrow_right",
                            _iconSize,
                            onlinePageModel.Sfa.MenuIconColor),
                        PlatformVariables.ForegroundColor);
                }

                Drawable iconDrawable = null;
                if (!string.IsNullOrEmpty(iconName))
                {
                    iconDrawable = AndroidHelper.GetIconDrawable(
                        _context,
                        new BrarariaIcon(
                            iconName,
                            _iconSize,
                            onlinePageModel.Sfa.MenuIconColor),
                        PlatformVariables.ForegroundColor);
                }

                // The left slot holds the entry icon and the right slot the group arrow; a null
                // slot stays empty.
                textView.SetCompoundDrawablesWithIntrinsicBounds(iconDrawable, null, groupEntryIconDrawable, null);
                textView.CompoundDrawablePadding = AndroidHelper.DpToPx(16);
                AndroidHelper.SetItemBackgroundSelectable(textView);
            }
            textView.SetPadding(AndroidHelper.DpToPx(24), AndroidHelper.DpToPx(16), AndroidHelper.DpToPx(24), AndroidHelper.DpToPx(16));

            return textView;
        }
		#endregion
    }
}
