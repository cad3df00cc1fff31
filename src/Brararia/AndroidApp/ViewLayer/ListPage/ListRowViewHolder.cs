/*
 * Builds a row's views once per holder and rebinds them to each row view model the recycler hands
 * over. Create walks the page's column layout and fills one control list, in the same order as the
 * views, which Bind and Unbind then walk. Each control looks up its field view model by field name
 * on every bind. Clicks go to whichever row view model is currently bound, so a recycled holder
 * forwards them to its new row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewLayer.ListPage.SubControls;
using Brararia.AndroidApp.ViewModel;
using EldeNo.Dal.Page;

namespace Brararia.AndroidApp.ViewLayer.ListPage
{
    /// <summary>
    /// One list row built from the page's column layout: in table layout one cell per column
    /// (tagged with its field name, sized like the header), otherwise one line per column. Each
    /// cell control is bound to the field view model of the same name.
    /// </summary>
    public class ListRowViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Holds every indicator and cell control of the row, in the order they were built. Only
        /// DestroyViewHolder clears the list.
        /// </summary>
        readonly List<IListControl> _controls;
        /// <summary>
        /// Null while the holder is unbound, which makes clicks and long presses do nothing.
        /// </summary>
        ListPageRowViewModel _rowViewModel;

        /// <summary>
        /// Marks the load the holder waits for; a new bind replaces it.
        /// </summary>
        public object LoadingTag { get; set; }

        public int RowPosition { get; set; }

        public bool IsBound { get; private set; }

        /// <summary>
        /// Private because holders come from Create, which builds the view tree and the matching
        /// control list together.
        /// </summary>
        ListRowViewHolder(View itemView, List<IListControl> controls) : base(itemView)
        {
            _controls = controls;
            itemView.Click += (s, e) => _rowViewModel?.RowShortPress();
            itemView.LongClick += (s, e) => _rowViewModel?.RowLongPress();
        }

        public static ListRowViewHolder Create(ViewGroup parent, ListPageViewModel listPageViewModel)
        {
            var context = parent.Context;
            var isTableLayout = listPageViewModel.IsTableLayout;
            var allowEditMode = listPageViewModel.ToggleEditMode() == ElementFieldEnums.ListPageEditMode.Edit;
            var controls = new List<IListControl>();
            var row = new LinearLayout(context) { Orientation = isTableLayout ? Orientation.Horizontal : Orientation.Vertical };
            if (!isTableLayout)
                row.SetPadding(AndroidHelper.Grid_0_2_5, AndroidHelper.Grid_0_2_5, AndroidHelper.Grid_0_2_5, AndroidHelper.Grid_0_2_5);

            // A missing row layout gives an empty row with no controls rather than an exception.
            foreach (var column in listPageViewModel.ListTableLayoutRowLayout()?.ListTableColumnLayout ?? Enumerable.Empty<EldeNo.ComplexDataTypes.ListTableLayoutViewRowLayout.TableColumnLayout>())
            {
                LinearLayout line = null;
                if (!isTableLayout)
                {
                    line = new LinearLayout(context) { Orientation = Orientation.Horizontal };
                    // -1 and -2 are the platform's MatchParent and WrapContent, so each column
                    // line spans the row's width.
                    row.AddView(line, new LinearLayout.LayoutParams(-1, -2));
                }

                foreach (var itemControl in column.ListDalItemControls)
                {
                    var dalItem = itemControl.ControlDalItem;
                    var width = (int)itemControl.OrientationWidth;
                    // The field name is stored as the cell's tag, so the cell can be found by its
                    // field.
                    var cell = new LinearLayout(context) { Orientation = Orientation.Horizontal, Tag = dalItem.FieldName };
                    if (isTableLayout)
                    {
                        // Table cells take the column width from the layout, so they line up with
                        // the header, and their height fills the row.
                        row.AddView(cell, new LinearLayout.LayoutParams(width, -1));
                        // A spacer on each side of the control pads the cell.
                        cell.AddView(new CellSpaceHolder(context) { LayoutParameters = new ViewGroup.MarginLayoutParams(AndroidHelper.TableLayoutCellSpaceHolderSize, AndroidHelper.TableLayoutCellSpaceHolderSize) });
                    }
                    else
                    {
                        // Width 0 with weight 1 shares the line's width equally among its cells;
                        // two fields on a line each get half.
                        line.AddView(cell, new LinearLayout.LayoutParams(0, -2, 1));
                    }

                    // An online field gets an indicator before its control, and the indicator is
                    // bound like any other control.
                    if (dalItem.IsOnlineField)
                    {
                        var indicator = new ListOnlineFieldIndicator(context, dalItem);
                        cell.AddView(indicator, new LinearLayout.LayoutParams(AndroidHelper.OnlineFieldUpdateIndicatorSize, -1));
                        controls.Add(indicator);
                    }

                    View control;
                    // A captioned button gets the cell width minus both spacers; a width of 120
                    // with 4-pixel spacers leaves 112. A button without a caption shows only an
                    // image.
                    if (dalItem is DalButton dalButton)
                        control = dalButton.AddCaption
                            ? new ListTextButtonView(context, dalItem, 0, isTableLayout, width - 2 * AndroidHelper.TableLayoutCellSpaceHolderSize)
                            : new ListImageButtonView(context, dalItem, isTableLayout);
                    else if (dalItem.FieldLayout == ElementFieldEnums.FieldLayout.Picture)
                        control = new ListImageView(context, dalItem, isTableLayout);
                    else
                        control = new ListTextView(context, dalItem, isTableLayout, allowEditMode);

                    // Controls that set their own layout parameters keep them. The others take an
                    // equal share of the cell.
                    if (control.LayoutParameters != null)
                        cell.AddView(control);
                    else
                        cell.AddView(control, new LinearLayout.LayoutParams(0, -2, 1));
                    // Every control type built here has to implement IListControl, or this cast
                    // throws.
                    controls.Add((IListControl)control);

                    if (isTableLayout)
                        cell.AddView(new CellSpaceHolder(context) { LayoutParameters = new ViewGroup.MarginLayoutParams(AndroidHelper.TableLayoutCellSpaceHolderSize, AndroidHelper.TableLayoutCellSpaceHolderSize) });
                }
            }

            // Table rows wrap their content, so a row can be as wide as all its columns together.
            // List rows fill the available width.
            row.LayoutParameters = new ViewGroup.LayoutParams(isTableLayout ? -2 : -1, -2);
            return new ListRowViewHolder(row, controls);
        }

        /// <summary>
        /// Binds every cell to its field (called off the UI thread); the cells' first values are
        /// applied together on the UI thread.
        /// </summary>
        public void Bind(ListPageRowViewModel rowViewModel)
        {
            // Set before the loop, so clicks made during binding already reach the new row.
            _rowViewModel = rowViewModel;
            var initActions = new List<Action>();
            foreach (var control in _controls)
            {
                var itemViewModel = rowViewModel.CardFieldViewModels.FirstOrDefault(x => x.FieldName == control.FieldName());
                if (itemViewModel == null)
                {
                    // A control whose field has no view model in this row is hidden and left
                    // unbound.
                    ThreadingUtil.RunOnUiThread(control.HideView);
                    continue;
                }

                // Controls queue their first-value updates into initActions instead of touching
                // views from this background thread.
                control.BindProperties(itemViewModel, initActions.Add);
            }

            IsBound = true;
            // A single UI-thread run applies all the first values together, so the row is filled
            // in one step.
            ThreadingUtil.RunOnUiThread(() => initActions.ForEach(x => x()));
        }

        public void Unbind()
        {
            foreach (var control in _controls)
                control.UnbindProperties();

            // Stops the row view model's own subscriptions as well as the controls' bindings.
            _rowViewModel?.SetSubscriptions(false);
            _rowViewModel = null;
            IsBound = false;
        }

        public void DestroyViewHolder()
        {
            if (IsBound)
                Unbind();
            // Unbinding first keeps the controls from staying subscribed to the last row before
            // the list is emptied.
            _controls.Clear();
        }
    }
}
