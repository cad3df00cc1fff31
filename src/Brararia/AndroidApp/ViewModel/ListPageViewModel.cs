using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Brararia.AndroidApp.Extensions;
using Brararia.AndroidApp.Helper;
using EldeNo.ComplexDataTypes;
using EldeNo.Dal.Page;
using EldeNo.Model;
using EldeNo.Model.BrarariaPage;
using EldeNo.Model.BrarariaPage.ListPage;
using EldeNo.Model.Card.CardItems;
using EldeNo.Model.Filter;
using EldeNo.Queueing;

namespace Brararia.AndroidApp.ViewModel
{
    /// <summary>
    /// List page: row count and loading for the recycler, field selection, filter, sort and edit
    /// mode, with change notifications under the names the list screen binds.
    /// </summary>
    public class ListPageViewModel : OnlinePageViewModel
    {
        readonly ListPageModel _model;

        /// <summary>
        /// Notification names the model raises when its queue opens the sort or filter menu.
        /// </summary>
        public const string ListPageShowSort = nameof(QueueCommandType.ListPageShowSort);
        public const string ListPageShowFilter = nameof(QueueCommandType.ListPageShowFilter);

        /// <summary>
        /// Positions bound to a row view and not yet recycled; a row load for a position missing
        /// here is dropped.
        /// </summary>
        public readonly ConcurrentDictionary<int, int> VisibleRows = new ConcurrentDictionary<int, int>();

        public ListPageViewModel(ListPageModel model) : base(model)
        {
            _model = model;
        }

        public bool IsTableLayout => _model.IsTableLayout;

        /// <summary>
        /// Every row may be long-pressed: it runs the list's long-press script or opens the line
        /// menu.
        /// </summary>
        public bool HoldingClickEventEnabled => true;

        /// <summary>
        /// The rows' source table; its change is raised as "ItemsSource" by the model.
        /// </summary>
        public object ItemsSource => _model.PageTable;

        public CardItemModel SelectedField => _model.SelectedField;
        public QueueCommand.QueueParamsPageSelectField FocusedRow => _model.FocusedRow.Get();
        public ListPageModel.SelectAfterLoadRow SelectFieldAfterLoadRow => _model.SelectFieldAfterLoadRow;
        public Dictionary<string, FilterFieldBaseModel> FilterFieldModels => _model.FilterFieldModels;
        public bool PageTableIsDisposed => _model.PageTable == null || _model.PageTable.IsDisposed;

        public FocusedListPageControl CurrentControlWithFocusPosition { get; private set; }

        /// <summary>
        /// Lays the columns out for the screen (size in dp) at the current orientation and zoom.
        /// </summary>
        public void CollectAllControlsAndCalcMaxWidthValues(System.Drawing.Size screenSize, int spaceBetweenColumns, int rightMargin)
        {
            ListTableLayoutViewRowLayout.CollectAllControlsAndCalcMaxWidthValues(_model, screenSize,
                App.GetOrientation() == VirtualKeyboardChange.DeviceOrientation.Portrait,
                AndroidHelper.CalculateGlobalZoomFactor(), spaceBetweenColumns, rightMargin);
        }

        public ListTableLayoutViewRowLayout ListTableLayoutRowLayout() => _model.ListTableLayoutViewRowLayout;

        /// <summary>
        /// Width of one tile in dp: its widest line at the column layout's 30 dp per character.
        /// </summary>
        public int ItemWidth()
        {
            var widestLine = ListTableLayoutRowLayout()?.ListTableColumnLayout.Select(x => x.ListDalItemControls.Sum(y => y.Width)).DefaultIfEmpty(0).Max() ?? 0;
            return (int)(widestLine * 30 * AndroidHelper.CalculateGlobalZoomFactor());
        }

        public long FilterSetCount() => _model.PageTable.FilterSetCount;
        public int OnDemandPageTableCount() => _model.OnDemandPageTableCount;
        public ListPageRowModel2 LoadRowModel(int position) => _model.LoadRowModel(position);
        public void OnRowLoadReselectSelectedField(long rowId, string fieldId) => _model.OnRowLoadReselectSelectedField(rowId, fieldId, false);
        public IEnumerable<CardItemModel> GetAllLinkedItemModels() => _model.GetAllLinkedItemModels();
        public List<DalField> GetSortableDalFields() => _model.GetSortableDalFields();

        public void SelectFieldInDirection(ListPageModel.SelectFieldDirection direction) => _model.SelectFieldInDirectionUi(direction);
        public void DeselectField() => AppModel.Singleton.Queue.AddQueueCommands(_model.GetValidStateQueue(QueueCommand.BuildDeselectFieldCommand(_model.PageId)));
        public ElementFieldEnums.ListPageEditMode ToggleEditMode() => _model.ToggleEditMode.Get();
        public void ToggleEditableMode() => _model.ToggleEditableMode();
        public void ShowSortMenu() => _model.ShowSortMenu();
        public void ShowFilterMenu() => _model.ShowFilterMenu();
        public void GetFilterFieldModels() => _model.GetFilterFieldModels();
        public void ResetFilter() => _model.ResetFilter();

        /// <summary>
        /// Asks the table view to scroll the given field into sight.
        /// </summary>
        public void SetScrollControlToVisible(FocusedListPageControl control)
        {
            CurrentControlWithFocusPosition = control;
            NotifyPropertyChanged(nameof(CurrentControlWithFocusPosition));
        }
    }
}
