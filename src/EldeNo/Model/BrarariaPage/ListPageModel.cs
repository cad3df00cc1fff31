/*
 * Drives a list page: it holds the single list element's definition, caches one row model per row
 * position, tracks the selected field and the focused row, and sends user actions through the
 * application's command queue. Public action methods enqueue commands through GetValidStateQueue,
 * which puts a validation of a dirty selected field in front of them. Queue_QueueChanged, attached
 * in Subscribe, picks up commands for this page and runs them asynchronously, calling back into
 * SetSelectedField, SetSort, ReloadPage and the row cache. Sort and filter changes edit PageTable
 * while RecordLoadingSemaphore is held. ReloadPage then empties the cache and raises "ItemsSource"
 * and FocusedRow, so the view fetches rows again and reselects the field stored in
 * SelectFieldAfterLoadRow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using LannoVex.UI;
using EldeNo.ComplexDataTypes;
using EldeNo.Dal.Page;
using EldeNo.Model.BrarariaPage.ListPage;
using EldeNo.Model.Card.CardItems;
using EldeNo.Model.Filter;
using EldeNo.Model.Filter.Helper;
using EldeNo.Queueing;
using EldeNo.Script;
using EldeNo.Tools;

namespace EldeNo.Model.BrarariaPage
{
    /// <summary>
    /// Page model for one list element. Rows are built on demand by LoadRowModel, and selection
    /// moves between row items with SetSelectedField.
    /// </summary>
    public class ListPageModel : BrarariaPageModel
    {
        /// <summary>
        /// Last page index as set from outside this class. NotifyPagingControls shows the next-page
        /// button whenever this differs from TableLayoutPagingCurrentPage.
        /// </summary>
        public int TableLayoutPagingAvailablePages;
        /// <summary>
        /// Fixed at 25 rows per page by the constructor. It sets the initial next-button visibility
        /// and divides a row position into a page index.
        /// </summary>
        public readonly int TableLayoutPagingSize;
        /// <summary>
        /// Zero-based page index. It is reset to 0 before every reload caused by a sort change, a
        /// filter change or a range change.
        /// </summary>
        public int TableLayoutPagingCurrentPage;
        /// <summary>
        /// Definition of the list element, taken from the first entry of the page's elements. The
        /// action codes, the read-only marking and the edit-line queries all read it.
        /// </summary>
        private readonly DalElement _dalListElement;
        
        /// <summary>
        /// Filter models keyed by data source field name. The field is null until
        /// GetFilterFieldModels runs, and ResetFilter iterates it.
        /// </summary>
        public Dictionary<string, FilterFieldBaseModel> FilterFieldModels;

        /// <summary>
        /// Script action codes read from the list element. An empty or null value becomes NoScript.
        /// </summary>
        public string DirectLinkScriptActionCode { get; }
        public string ShortPressActionCode { get; }
        public string LongPressActionCode { get; }
        public bool IsTableLayout { get; }
        /// <summary>
        /// Set once by the constructor for table layouts, and recomputed by NotifyPagingControls.
        /// </summary>
        public bool PagingNextPageBtnIsVisible { get; set; }
        public bool PagingPreviousPageBtnIsVisible { get; set; }

        
        /// <summary>
        /// Current edit mode of the list. Its default comes from the element, or is Deactivated
        /// when no item is shown in the edit view. Queue commands toggle it between View and Edit.
        /// </summary>
        public readonly ModelDependencyProperty<ElementFieldEnums.ListPageEditMode> ToggleEditMode = new ModelDependencyProperty<ElementFieldEnums.ListPageEditMode>(nameof(ToggleEditMode));
        /// <summary>
        /// Row the view should focus. Position and RowId both at -1 mean no row, and
        /// Queue_QueueChanged sets it only when both are real values.
        /// </summary>
        public readonly ModelDependencyProperty<QueueCommand.QueueParamsPageSelectField> FocusedRow = new ModelDependencyProperty<QueueCommand.QueueParamsPageSelectField>(nameof(FocusedRow)).SetDefault(new QueueCommand.QueueParamsPageSelectField{RowId = -1, Position = -1});

        /// <summary>
        /// Row models keyed by row position. LoadRowModel fills it, and ReloadPage or
        /// InvalidateCachedListPageItems empties it, because positions change after sorting or
        /// filtering.
        /// </summary>
        public readonly ListCache Cache = new ListCache(); //cache for the rows

        /// <summary>
        /// Tick count of the last navigation click that was accepted by CheckForToFastClick.
        /// </summary>
        private long _selectFieldInDirectionLastClickTime;
        
        /// <summary>
        /// One-shot timer that delays the reload after filter or range changes. It is disposed and
        /// replaced on every change, disposed by ResetFilter, and disposed again on Unsubscribe.
        /// </summary>
        private Timer _delayReloadDataSourceTimer = null;
        /// <summary>
        /// Serialises LoadRowModel. Without it, two callers asking for the same uncached position
        /// could each build a row model and add both to the cache.
        /// </summary>
        private readonly object _loadRowModelLock = new object();
        
        /// <summary>
        /// Within this class, SetSort, SetFilterAndRefreshItemsSource,
        /// SetRangeAndRefreshItemsSource, the delayed reload callback and ResetFilter hold it while
        /// they change PageTable and reload.
        /// </summary>
        public readonly object RecordLoadingSemaphore = new object(); //Should only be used in ListPageRowModel2, so no other "activated locking" (deadlock danger) in ListPageModel is using that RecordLoadingSemaphore 

        public ListPageModel(AppModel parent, int pageId, string pageCode, DalPage dal, UITable pageTable, UITable sourceTable, PageOrientation orientation)
                : base(parent, pageId, pageCode, dal, pageTable, sourceTable, orientation)
        {
            // Takes the first element's value. An empty element dictionary leaves this null, and
            // the next statement then throws.
            _dalListElement = Dal.Elements.FirstOrDefault().Value; // There should only be one list element    
            
            DirectLinkScriptActionCode = string.IsNullOrEmpty(_dalListElement.DirectLinkScriptAction)
                ? NoScript
                : _dalListElement.DirectLinkScriptAction;

            LongPressActionCode = string.IsNullOrEmpty(_dalListElement.LongPressAction)
                ? NoScript
                : _dalListElement.LongPressAction;

            ShortPressActionCode = string.IsNullOrEmpty(_dalListElement.ShortPressAction)
                ? NoScript
                : _dalListElement.ShortPressAction;

            // Read from the first element with First(), so the constructor needs at least one
            // element.
            IsTableLayout = dal.Elements.Values.First().IsTableLayout;
            TableLayoutPagingCurrentPage = 0;
            TableLayoutPagingSize = 25;

            if (IsTableLayout)
            {
                // The next-page button starts visible only when the table has more rows than one
                // page. For example, 30 rows is more than 25, so it is visible; 25 rows leaves it
                // hidden.
                PagingNextPageBtnIsVisible = PageTable.COUNT() > TableLayoutPagingSize;
            }
            
            // If the List Element is not explicitly marked as a readonly, set all of its fields to Readonly except for primary columns
            if (!_dalListElement.Readyonly)
            {
                // Only lines of the first tab are examined. A field that is already read-only is
                // never made writable again.
                foreach (var field in _dalListElement.Tabs.FirstOrDefault().Value.DalLines.SelectMany(x => x.DalItems.OfType<DalField>()))
                {
                    if (!field.IsReadOnly)
                        field.IsReadOnly = pageTable.TechnicalColumnNameIsNotPkColumn(field.DataSourceFieldName);
                }
            }
            
            // HasEditableFields looks at ShowInEditView items, not at the IsReadOnly flags set
            // above. The element's configured mode is used only when at least one such item
            // exists.
            ToggleEditMode.SetDefault(HasEditableFields
                ? dal.Elements.Values.First().ListPageEditMode
                : ElementFieldEnums.ListPageEditMode.Deactivated);
            
            RegisterProperties(ToggleEditMode, FocusedRow);
        }

        /// <summary>
        /// Consumes SelectOnOpen once. The go-to-record command is queued only when both row and
        /// position are known, and the value is then reset to the -1 sentinels so that a later call
        /// queues nothing.
        /// </summary>
        public override void ReadyToProcessOnOpenUIManipulation()
        {
            if (SelectOnOpen.RowId != -1 && SelectOnOpen.Position != -1)
            {    
                AddQueueGoToRecCommand(SelectOnOpen.Position, SelectOnOpen.RowId, SelectOnOpen.FieldId);
                SelectOnOpen = new QueueCommand.QueueParamsPageSelectField {FieldId = null, RowId = -1, Position = -1};

            }
        }

        /// <summary>
        /// Queues a ListPageGoToRec command behind any pending validation. Queue_QueueChanged later
        /// loads the row, may switch to Edit mode, stores the field to reselect and moves
        /// FocusedRow.
        /// </summary>
        public void AddQueueGoToRecCommand(int pos, long rowId, string fieldId)
        {   
            AppModel.Singleton.Queue.AddQueueCommands(GetValidStateQueue(new[]
            {   
                QueueCommand.BuildListPageGoToRecCommand(PageId, pos, rowId, fieldId)
            }));
        }

        /// <summary>
        /// True when any line of the first tab keeps at least one ShowInEditView item.
        /// </summary>
        public bool HasEditableFields => EditableDalLineBaseDefinitions.Any();
        /// <summary>
        /// For each line of the first tab, keeps only its ShowInEditView items and drops lines left
        /// empty. For example, lines [A shown, B hidden] and [C hidden] give [[A]].
        /// </summary>
        public IEnumerable<IEnumerable<DalItem>> EditableDalLineBaseDefinitions => _dalListElement.Tabs.FirstOrDefault().Value.DalLines.Select(x => x.DalItems.Where(y => y.ShowInEditView)).Where(x => x.Any());
        public CardItemModel SelectedField { get; private set; }

        /// <summary>
        /// Moves focus and border from the old item to the new one and updates the subscription
        /// counters of the owner models. When asked, it also moves FocusedRow to the new item's
        /// record. Passing null deselects. Every exception is caught and logged, so callers never
        /// see a failure.
        /// </summary>
        public void SetSelectedField(CardItemModel itemModel, bool setFocusedRowId = true)
        {
            try
            {
                DebugUtil.Log($@"{nameof(ListPageModel)}->{nameof(SetSelectedField)}, {nameof(SetSelectedField)}:{itemModel?.DalItem?.FieldName}, {nameof(setFocusedRowId)}:{setFocusedRowId}");
                // The old owner's counter goes down only at the end, after the new item's owner
                // has been counted up. When both items share an owner, its counter therefore goes
                // up before it goes down.
                SubscriptionsHandler lastOwnerModelSubscriptions = null;

                if (SelectedField != null)
                {
                    // Reselecting the current item returns before NotifyPropertyChanged, so no
                    // change event is raised.
                    if (itemModel == SelectedField)
                    {
                        return; // Quit without changing something, is.equal with last.
                    }
                    
                    SelectedField.HasFocus.Set(false);
                    
                    // An item linked to a main model shows its border on that main model, so the
                    // border is cleared there instead of on the item itself.
                    if (SelectedField.EditableListMainModelForLinkedWithPreviousModel != null)
                    {
                        SelectedField.EditableListMainModelForLinkedWithPreviousModel.DrawBorder.Set(false);
                    }
                    else
                    {
                        SelectedField.DrawBorder.Set(false);
                    }

                    // A field that is dirty or still validating blocks the change. The exception
                    // is caught below and logged, and SelectedField keeps the old item, whose
                    // HasFocus was already set to false.
                    if (SelectedField is CardFieldModel cfm && (cfm.IsValidateInProgress.Get() || cfm.IsDirty.Get()))
                    {
                        throw new Exception("SetSelectedField can't be called now");
                    }

                    lastOwnerModelSubscriptions = SelectedField.OwnerModel.Subscriptions;
                    // Remove Subscriptions on detach event. Neccessary for garbagecollection
                    SelectedField = null;
                }

                if (itemModel != null && SelectedField != itemModel)
                {
                    SelectedField = itemModel;
                    // Counts the new owner's subscriptions up. The matching decrement happens when
                    // this item is replaced in a later call.
                    SelectedField.OwnerModel.Subscriptions.SubCounterUp();

                    SelectedField.HasFocus.Set(true);
                    
                    if (SelectedField.EditableListMainModelForLinkedWithPreviousModel != null)
                    {
                        SelectedField.EditableListMainModelForLinkedWithPreviousModel.DrawBorder.Set(true);
                    }
                    else
                    {
                        SelectedField.DrawBorder.Set(true);
                    }
                    
                    // A field has now been selected, so any pending reselect after a row load is
                    // discarded.
                    SelectFieldAfterLoadRow = null;

                    // Only field and button items carry a record, so only they move FocusedRow.
                    // Other item kinds leave it unchanged.
                    if (setFocusedRowId)
                    {
                        if (SelectedField is CardFieldModel field)
                            SetFocusedRowId(field.RecordModel.RowId);
                        
                        if (SelectedField is CardButtonModel button)
                            SetFocusedRowId(button.RecordModel.RowId);
                    }
                }
                
                // An owner whose subscriptions are already invalidated is not counted down.
                if (lastOwnerModelSubscriptions != null && !lastOwnerModelSubscriptions.IsInvalidated)
                {
                    lastOwnerModelSubscriptions.SubCounterDown();
                }

                // Raised for deselection as well as for a new selection. It is not raised for the
                // early return above.
                NotifyPropertyChanged(nameof(SelectedField));
            }
            catch (Exception e)
            {
                DebugUtil.LogError($@"ListPageModel->{nameof(SetSelectedField)}, exception:{e.Message} stack:{e.StackTrace}");
            }
        }

        /// <summary>
        /// Queues a ListPageSelectField command behind any pending validation. The handler in
        /// Queue_QueueChanged resolves the field by position and field name when it runs.
        /// </summary>
        public void QueueSelectField(int pos, string fieldId)
        {
            AppModel.Singleton.Queue.AddQueueCommands(GetValidStateQueue(new[]
            {
                QueueCommand.BuildListPageSelectField(PageId, pos, fieldId),
            }));
        }

        /// <summary>
        /// Goes through SetSelectedField, so a dirty or validating field prevents deselection.
        /// </summary>
        public void DeselectField()
        {
            SetSelectedField(null);
        }

        /// <summary>
        /// Remembers the selected field and its row id in SelectFieldAfterLoadRow for the next row
        /// load, then clears SelectedField. The clearing assigns the property directly, so no
        /// focus, border or subscription counter is changed.
        /// </summary>
        public void PageIsUnloadedClearSelectedFieldAndSetSelectedFieldForPageReload()
        {
            try
            {
                if (SelectedField != null && !IsClosed.Get())//we can have SelectedField still opened for the edit page
                {
                    switch (SelectedField.EditableListMainModelForLinkedWithPreviousModel)
                    {
                        // When the selection is linked to a main field, that main field's name and
                        // row are stored. Otherwise the selected field's own name and row are
                        // stored. Selected items that are neither leave the previous value in
                        // place.
                        case CardFieldModel linkedInstance when linkedInstance.RecordModel is { } recordModel:
                            SelectFieldAfterLoadRow = new SelectAfterLoadRow
                                { FieldId = SelectedField.EditableListMainModelForLinkedWithPreviousModelFieldName, RowId = recordModel.RowId };
                            break;
                        case var _ when SelectedField is CardFieldModel selectedField && selectedField.RecordModel is { } recordModel:
                            SelectFieldAfterLoadRow = new SelectAfterLoadRow
                                { FieldId = SelectedField.DalItem.FieldName, RowId = recordModel.RowId };
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                DebugUtil.LogError($"ListPageModel->{nameof(PageIsUnloadedClearSelectedFieldAndSetSelectedFieldForPageReload)}, exception:{e.Message}, stack:{e.StackTrace}");
            }

            SelectedField = null;
        }
        
        /// <summary>
        /// Finds the row's current position from its id, loads or reuses that row model, and
        /// selects the item whose field name matches. The setFocusedRowId argument is evaluated
        /// before the call, while a reselect is still pending, because SetSelectedField clears
        /// SelectFieldAfterLoadRow.
        /// </summary>
        public void OnRowLoadReselectSelectedField(long rowId, string fieldId, bool onlyPrimaryFields)
        {
            try
            {   
                var positionOfSelectFieldAfterLoad = PageTable.FindRowPosPerRowId(rowId);
                
                var rowModel = LoadRowModel(positionOfSelectFieldAfterLoad);

                // No match leaves the selection unchanged and raises nothing.
                var lastStateSavedFocusedCardItem = rowModel.ItemModels.FirstOrDefault(x => x.Key.FieldName == fieldId).Value;

                if (lastStateSavedFocusedCardItem != null)
                {
                    // In primary-only navigation a linked item is replaced by its main model. This
                    // matches where the border is drawn in SetSelectedField.
                    if (onlyPrimaryFields && lastStateSavedFocusedCardItem.EditableListMainModelForLinkedWithPreviousModel != null)
                    {
                        SetSelectedField(lastStateSavedFocusedCardItem.EditableListMainModelForLinkedWithPreviousModel, SelectFieldAfterLoadRow != null);
                    }
                    else
                    {
                        SetSelectedField(lastStateSavedFocusedCardItem, SelectFieldAfterLoadRow != null);
                    }
                    
                    NotifyPropertyChanged(nameof(FocusedRow));
                }
            }
            catch (Exception e)
            {
                DebugUtil.LogError($"ListPageModel->{nameof(OnRowLoadReselectSelectedField)}, exception:{e.Message}, stack:{e.StackTrace}");
                
                // Unlike most handlers here, this one logs and then rethrows.
                throw;
            }
        }

        /// <summary>
        /// Pending reselect target, as a row id plus a field name, applied after rows are loaded
        /// again. Page unload, ReloadPage and the go-to-record command set it, and a successful
        /// SetSelectedField clears it.
        /// </summary>
        public SelectAfterLoadRow SelectFieldAfterLoadRow { get; set; }
        
        /// <summary>
        /// Resolves the row's current position, which depends on the active sort and filter, and
        /// publishes it together with the id. The call does nothing when the table is gone or
        /// disposed.
        /// </summary>
        public void SetFocusedRowId(long rowId)
        {
            if(PageTable == null || PageTable.IsDisposed) return;
            var rowPos = PageTable.FindRowPosPerRowId(rowId);
            FocusedRow.Set(new QueueCommand.QueueParamsPageSelectField
            {
                Position = rowPos,
                RowId = rowId
            });
        }

        public int FindRowPosition(long rowId)
        {
            return PageTable.FindRowPosPerRowId(rowId);
        }
        
        #region BindingWithAdapter

        /// <summary>
        /// Raises FocusedRow early only when a reselect is pending. ReloadPage raises it again
        /// after rebuilding.
        /// </summary>
        public override void OnReturned()
        {
            base.OnReturned();
            
            if (SelectFieldAfterLoadRow != null)
                NotifyPropertyChanged(nameof(FocusedRow));
            
            ReloadPage();
        }
        /// <summary>
        /// Computes the page that holds the pending reselect row. For example, position 60 divided
        /// by 25 is 2.4, and the cast truncates it to page 2, the third page counting from zero.
        /// </summary>
        private void SetCurrentPageBeforeReload()
        {
            if (SelectFieldAfterLoadRow != null)
                TableLayoutPagingCurrentPage = (int) (Decimal.Divide(PageTable.FindRowPosPerRowId(SelectFieldAfterLoadRow.RowId), TableLayoutPagingSize));
        }

        /// <summary>
        /// Returns the cached row model for a position, or builds and caches a new one, all inside
        /// _loadRowModelLock. Loading from a closed page throws instead of creating models for a
        /// disposed table.
        /// </summary>
        public ListPageRowModel2 LoadRowModel(int pos)
        {
            lock (_loadRowModelLock)
            {
                if (IsClosed.Get())
                    throw new Exception("Try to load records while ListPage is closed");
                
                var rowModelCached = Cache.TryGetItem(pos);
                if (rowModelCached == null)
                {
                    rowModelCached = new ListPageRowModel2(
                        this,
                        pos);
                    Cache.Add(rowModelCached);
                }
                return rowModelCached;
            }
        }

        /// <summary>
        /// Never builds a row model. It returns null when the position is not cached.
        /// </summary>
        public ListPageRowModel2 GetOnlyCachedModel(int pos)
        {
            return Cache.TryGetItem(pos);
        }

        /// <summary>
        /// Keyboard directions. Up and Down keep the column in the adjacent row. Left and Right
        /// move within the row and wrap to LastAndUp or FirstAndDown. ForEnter follows the field's
        /// Enter settings.
        /// </summary>
        public enum SelectFieldDirection
        {
            Up,
            Down,
            Left,
            Right,
            FirstAndDown,
            FirstAndUp,
            LastAndDown,
            LastAndUp,
            ForEnter
        }

        public bool CanSelectFieldUp => SelectedField != null && GetRecordPos(SelectedField) != 0;
        /// <summary>
        /// Example: with 10 rows and the selection in row 9, 10 &gt; 10 is false, so moving down is
        /// not possible.
        /// </summary>
        public bool CanSelectFieldDown => SelectedField != null && OnDemandPageTableCount > GetRecordPos(SelectedField)+1;

        /// <summary>
        /// Without onlyPrimaryFields, the next field is found by walking the editable ids from the
        /// end until the current one. For [A,B,C] with B current, the reversed list [C,B,A] gives
        /// [C] and so C. With C current, nothing is taken and the result is false.
        /// onlyEnabledFields matters only in the primary branch.
        /// </summary>
        private bool CanSelectFieldRight(bool onlyPrimaryFields = false, bool onlyEnabledFields = false)
        {
            if (SelectedField?.DalItem == null)
                return false;

            var recordPosition = GetListPageRowModel(SelectedField);//listpageRowModel2

            if (recordPosition == null)
                return false;

            if (onlyPrimaryFields)
                return !String.IsNullOrEmpty(recordPosition.NextPrimaryFieldId(SelectedField.DalItem.FieldName, SelectFieldDirection.Right, onlyEnabledFields));

            // A field name that is not in the list gives index -1, so the first check passes, and
            // the walk takes the whole reversed list and ends on the first id.
            return recordPosition.EditableFieldIds.ToList().IndexOf(SelectedField.DalItem.FieldName)+1 < recordPosition.EditableFieldIds.Count() 
                   && !String.IsNullOrEmpty(recordPosition.EditableFieldIds.Reverse().TakeWhile((x) => x != SelectedField.DalItem.FieldName).LastOrDefault());
        }
        
        /// <summary>
        /// Mirror of CanSelectFieldRight. TakeWhile over the ids in order ends on the id just
        /// before the current one: for [A,B,C] with B current, [A] gives A. An index of 0 or -1
        /// fails.
        /// </summary>
        private bool CanSelectFieldLeft(bool onlyPrimaryFields = false)
        {
            if (SelectedField == null)
                return false;

            var listPageRowModel = GetListPageRowModel(SelectedField);//listpageRowModel2
            
            if(listPageRowModel == null)
                return false;

            if (onlyPrimaryFields)
                return !String.IsNullOrEmpty(listPageRowModel.NextPrimaryFieldId(SelectedField.DalItem.FieldName, SelectFieldDirection.Left));

            return listPageRowModel.EditableFieldIds.ToList().IndexOf(SelectedField.DalItem.FieldName) > 0 
                   && !String.IsNullOrEmpty(listPageRowModel.EditableFieldIds.TakeWhile((x) => x != SelectedField.DalItem.FieldName).LastOrDefault());
        }
        
        /// <summary>
        /// Finds the row model that holds an item. Cases are tested in order, so a field uses its
        /// own record, and any other item linked to a main field uses that field's record before
        /// the button case is tried. The result is null for other items or when the parent is not a
        /// ListPageRowModel2.
        /// </summary>
        private static ListPageRowModel2 GetListPageRowModel(CardItemModel cardItemModel)
        {
            switch (cardItemModel)
            {
                case CardFieldModel field:
                    return field.RecordModel.ParentModel as ListPageRowModel2;
                case var _ when cardItemModel.EditableListMainModelForLinkedWithPreviousModel is CardFieldModel linkedField:
                    return linkedField.RecordModel.ParentModel as ListPageRowModel2;
                case CardButtonModel button:
                    return button.RecordModel.ParentModel as ListPageRowModel2;
            }
            
            return null;
        }
        
        /// <summary>
        /// Same case order as GetListPageRowModel, returning the record's row position. Null or an
        /// unmatched item gives -1.
        /// </summary>
        private static int GetRecordPos(CardItemModel cardItemModel)
        {
            switch (cardItemModel)
            {
                case CardFieldModel field:
                    return field.RecordModel.Position;
                case var _ when cardItemModel?.EditableListMainModelForLinkedWithPreviousModel is CardFieldModel linkedField:
                    return linkedField.RecordModel.Position;
                case CardButtonModel button:
                    return button.RecordModel.Position;
            }
            
            return -1;
        }
        
        /// <summary>
        /// Entry point for UI navigation. A click arriving too soon after the last accepted one is
        /// ignored.
        /// </summary>
        public void SelectFieldInDirectionUi(SelectFieldDirection direction, bool onlyPrimaryFields = false, bool onlyEnabledFields = false)
        {
            if (CheckForToFastClick())
            {
                SelectFieldInDirection(direction, onlyPrimaryFields, onlyEnabledFields);
            }
        }

        /// <summary>
        /// 2,500,000 ticks at 100 ns per tick is 250 ms. A rejected click does not update the
        /// stored time, so the interval is always measured from the last accepted click.
        /// </summary>
        private bool CheckForToFastClick()
        {
            var currentTicks = DateTime.Now.Ticks;
            var lastTicks = _selectFieldInDirectionLastClickTime;
            
            if (currentTicks - lastTicks < 2500000L)
            {
                return false;
            }
            
            _selectFieldInDirectionLastClickTime = DateTime.Now.Ticks;
            return true;
        }
        /// <summary>
        /// Works out the target row and field for a direction and queues a select command. When no
        /// move is possible, it queues only the validation of the current field. The row model of
        /// the target row is loaded first, so its field list decides what can be selected.
        /// </summary>
        private void SelectFieldInDirection(SelectFieldDirection direction, bool onlyPrimaryFields = false, bool onlyEnabledFields = false)
        {
            DebugUtil.Log($"{nameof(ListPageModel)}->{nameof(SelectFieldInDirection)} called, with direction:{direction}");
            var selectedItemModel = SelectedField;
            if(selectedItemModel == null) return;
            var listPageRowModel = GetListPageRowModel(SelectedField);
            if(listPageRowModel == null) return;
            
            var currentPosition = GetRecordPos(selectedItemModel);
            
            switch (direction)
            {
                case SelectFieldDirection.Up:
                {
                    // Row 0 has no row above, so only the pending edit is validated.
                    if (currentPosition == 0)
                    {
                        JustValidateFieldDoNothingElse();
                        return;
                    }

                    listPageRowModel = LoadRowModel(currentPosition - 1);

                    if (onlyPrimaryFields)
                    {
                        // In primary-only mode the next primary id serves only as a check. If one
                        // exists the same column is kept, otherwise the row's first selectable
                        // field is used.
                        var nextPrimaryId = listPageRowModel.NextPrimaryFieldId(SelectedField.DalItem.FieldName, SelectFieldDirection.Up);
                        QueueSelectField(currentPosition - 1, !String.IsNullOrEmpty(nextPrimaryId) ? selectedItemModel.DalItem.FieldName : listPageRowModel.GetFallBackFirstSelectableFieldId);
                        return;
                    }
                
                    // Keeps the same column when the row above can select it, and otherwise falls
                    // back to that row's first selectable field.
                    QueueSelectField(currentPosition - 1, listPageRowModel.FieldIsSelectable(selectedItemModel.DalItem.FieldName) ? selectedItemModel.DalItem.FieldName : listPageRowModel.GetFallBackFirstSelectableFieldId);
                    break;
                }
                case SelectFieldDirection.Down:
                {
                    // Example: with 5 rows and the selection in row 4, 5 > 5 is false, so only
                    // validation happens.
                    if (OnDemandPageTableCount > currentPosition + 1)
                    {
                        listPageRowModel = LoadRowModel(currentPosition + 1);

                        if (onlyPrimaryFields)
                        {
                            var nextPrimaryId = listPageRowModel.NextPrimaryFieldId(SelectedField.DalItem.FieldName, SelectFieldDirection.Down);
                            QueueSelectField(currentPosition + 1, !String.IsNullOrEmpty(nextPrimaryId) ? selectedItemModel.DalItem.FieldName : listPageRowModel.GetFallBackFirstSelectableFieldId);
                            return;
                        }

                        QueueSelectField(currentPosition + 1, listPageRowModel.FieldIsSelectable(selectedItemModel.DalItem.FieldName) ? selectedItemModel.DalItem.FieldName : listPageRowModel.GetFallBackFirstSelectableFieldId);
                    }
                    else
                    {
                        JustValidateFieldDoNothingElse();
                    }

                    break;
                }
                case SelectFieldDirection.Left:
                {
                    // Leaving the first field of a row wraps to the last field of the row above.
                    // The recursive call does not pass onlyEnabledFields, so it uses the default
                    // false.
                    if (!CanSelectFieldLeft(onlyPrimaryFields))
                    {
                        SelectFieldInDirection(SelectFieldDirection.LastAndUp, onlyPrimaryFields);
                        return;
                    }

                    if (onlyPrimaryFields)
                    {
                        var nextPrimaryId = listPageRowModel.NextPrimaryFieldId(SelectedField.DalItem.FieldName, SelectFieldDirection.Left);
                        if (!String.IsNullOrEmpty(nextPrimaryId))
                            QueueSelectField(currentPosition, nextPrimaryId);
                        return;
                    }
                    
                    // Same walk as CanSelectFieldLeft. The guards repeat its checks on the ids
                    // before the id just before the current field is selected.
                    var indexInSequence = listPageRowModel.EditableFieldIds.ToList().IndexOf(selectedItemModel.DalItem.FieldName);
                    if (indexInSequence <= 0)
                        return;
                    
                    var itemId = listPageRowModel.EditableFieldIds.TakeWhile(x => x != selectedItemModel.DalItem.FieldName).LastOrDefault();
                    if (!String.IsNullOrEmpty(itemId))
                        QueueSelectField(currentPosition, itemId);
                    
                    break;
                }
                case SelectFieldDirection.Right:
                {
                    // Leaving the last field of a row wraps to the first field of the next row.
                    // onlyEnabledFields is not passed on here either.
                    if (!CanSelectFieldRight(onlyPrimaryFields))
                    {
                        SelectFieldInDirection(SelectFieldDirection.FirstAndDown, onlyPrimaryFields);
                        return; //last field/row selected, select first field and row or do nothing
                    }

                    if (onlyPrimaryFields)
                    {
                        var nextPrimaryId = listPageRowModel.NextPrimaryFieldId(SelectedField.DalItem.FieldName, SelectFieldDirection.Right);
                        if (!String.IsNullOrEmpty(nextPrimaryId))
                            QueueSelectField(currentPosition, nextPrimaryId);
                        return;
                    }
                    
                    var indexInSequence = listPageRowModel.EditableFieldIds.ToList().IndexOf(selectedItemModel.DalItem.FieldName);
                    if (indexInSequence+1 >= listPageRowModel.EditableFieldIds.Count())
                        return;
                    
                    // Same reversed walk as CanSelectFieldRight. It yields the id directly after
                    // the current field.
                    var itemId = listPageRowModel.EditableFieldIds.Reverse().TakeWhile(x => x != selectedItemModel.DalItem.FieldName).LastOrDefault();
                    if (!String.IsNullOrEmpty(itemId))
                        QueueSelectField(currentPosition, itemId);

                    break;
                }
                // Moves to the next row and selects its first field, or its first primary field in
                // primary-only mode. On the last row it only validates.
                case SelectFieldDirection.FirstAndDown:
                {
                    if (OnDemandPageTableCount > currentPosition + 1)
                    {
                        listPageRowModel = LoadRowModel(currentPosition + 1);

                        if (onlyPrimaryFields)
                        {
                            // In this direction the field id argument is a placeholder string.
                            // Only a null result stops the move.
                            var nextPrimaryId = listPageRowModel.NextPrimaryFieldId("not used in sub function", direction, onlyEnabledFields);
                            if (nextPrimaryId == null)
                                return;
                            QueueSelectField(currentPosition + 1, nextPrimaryId);
                            return;
                        }

                        var firstField = listPageRowModel.EditableFieldIds.FirstOrDefault();
                        if (firstField == null)
                            return;
                        QueueSelectField(currentPosition + 1, firstField);
                    }
                    else
                    {
                        JustValidateFieldDoNothingElse();
                    }

                    break;
                }
                // Ignores onlyPrimaryFields and takes the first editable field of the row above.
                case SelectFieldDirection.FirstAndUp:
                {
                    if (currentPosition == 0)
                    {
                        JustValidateFieldDoNothingElse();
                        return;
                    }

                    listPageRowModel = LoadRowModel(currentPosition - 1);
                    
                    var firstField = listPageRowModel.EditableFieldIds.FirstOrDefault();
                    if(firstField == null)
                        return;
                    QueueSelectField(currentPosition - 1, firstField);

                    break;
                }
                // At the last row this case queues nothing at all, not even a validation.
                case SelectFieldDirection.LastAndDown:
                {
                    if (OnDemandPageTableCount > currentPosition + 1)
                    {
                        listPageRowModel = LoadRowModel(currentPosition + 1);

                        var lastField = onlyPrimaryFields ? listPageRowModel.PrimaryEditableFieldIds.LastOrDefault() : listPageRowModel.EditableFieldIds.LastOrDefault();
                        if(lastField == null)
                            return;
                        QueueSelectField(currentPosition + 1, lastField);
                    }

                    break;
                }
                // Reached from Left when a row has no earlier field. Both the top row and a row
                // above with no last field result in validation only.
                case SelectFieldDirection.LastAndUp:
                {
                    if (currentPosition == 0)
                    {
                        JustValidateFieldDoNothingElse();
                        return;
                    }

                    listPageRowModel = LoadRowModel(currentPosition - 1);
                    
                    var lastField = onlyPrimaryFields ? listPageRowModel.PrimaryEditableFieldIds.LastOrDefault() : listPageRowModel.EditableFieldIds.LastOrDefault();
                    if(lastField == null)
                    {
                        JustValidateFieldDoNothingElse();
                        return;
                    }
                    
                    QueueSelectField(currentPosition - 1, lastField);
                    break;
                }
                // Priority order. First, a field with an OnEnterScript deselects and runs the
                // script on its record. Next, an OnEnterNextFieldName that is editable in this row
                // is jumped to. Otherwise the next enabled primary field to the right is chosen,
                // wrapping to the first one in the next row. A button with only a script falls
                // through to the later branches.
                case SelectFieldDirection.ForEnter:
                {
                    if (!String.IsNullOrEmpty(selectedItemModel.DalItem.OnEnterScript) 
                        && SelectedField is CardFieldModel cardFieldModel)
                    {
                        AppModel.Singleton.Queue.AddQueueCommands(GetValidStateQueue(new[]
                        {
                            QueueCommand.BuildDeselectFieldCommand(PageId),
                            QueueCommand.BuildRunScriptOnRecordCommand(PageId, selectedItemModel.DalItem.OnEnterScript, cardFieldModel.RecordModel)
                        }));
                    }
                    else if (!String.IsNullOrEmpty(selectedItemModel.DalItem.OnEnterNextFieldName) 
                             && listPageRowModel.EditableFieldIds.Any(x => x == selectedItemModel.DalItem.OnEnterNextFieldName))
                    {
                        var oldIndex = listPageRowModel.EditableFieldIds.ToList().IndexOf(selectedItemModel.DalItem.FieldName);
                        // Example: ids [A,B,C], current C, next field A. Index 0 is not greater
                        // than 2, so A is selected in the next row, or in this row when C's row is
                        // the last one.
                        if (listPageRowModel.EditableFieldIds.ToList().IndexOf(selectedItemModel.DalItem.OnEnterNextFieldName) > oldIndex)
                        {
                            QueueSelectField(currentPosition, selectedItemModel.DalItem.OnEnterNextFieldName);
                        }
                        else if (OnDemandPageTableCount > currentPosition + 1)
                        {
                            QueueSelectField(currentPosition + 1, selectedItemModel.DalItem.OnEnterNextFieldName);
                        }
                        else
                        {
                            QueueSelectField(currentPosition, selectedItemModel.DalItem.OnEnterNextFieldName);
                        }
                    }
                    else
                    {
                        // Both the check and the wrap use primary and enabled fields only.
                        if (!CanSelectFieldRight(true, true))
                        {
                            SelectFieldInDirection(SelectFieldDirection.FirstAndDown, true, true);
                            return;
                        }
                            
                        var nextPrimaryId = listPageRowModel.NextPrimaryFieldId(SelectedField.DalItem.FieldName, SelectFieldDirection.Right, true);
                        if (!String.IsNullOrEmpty(nextPrimaryId))
                            QueueSelectField(currentPosition, nextPrimaryId);
                    }
                    
                    break;
                }
                default:
                    return;
            }
        }
        
        /// <summary>
        /// Close commands start with any pending validation, so an edited value is validated before
        /// the page closes.
        /// </summary>
        protected override List<QueueCommand> GetCloseCommands(bool runTriggers, bool isUserCommand)
        {
            var commands = new List<QueueCommand>(GetValidStateQueue());
            commands.AddRange(base.GetCloseCommands(runTriggers, isUserCommand));
            return commands;
        }

        /// <summary>
        /// Puts a validate command in front of the given commands when the selected field is dirty
        /// and no validation is already running, so the same field is not validated twice. The base
        /// class then processes the combined array.
        /// </summary>
        public override QueueCommand[] GetValidStateQueue(params QueueCommand[] commands)
        {
            var newCommands = new List<QueueCommand>();
            
            if (SelectedField is CardFieldModel cardFieldModel && cardFieldModel.IsDirty.Get() && !cardFieldModel.IsValidateInProgress.Get())
                newCommands.Add(cardFieldModel.GetValidateQueueCommand());

            newCommands.AddRange(commands);
            return base.GetValidStateQueue(newCommands.ToArray());
        }

        /// <summary>
        /// Queues only what GetValidStateQueue produces with no extra commands.
        /// </summary>
        private void JustValidateFieldDoNothingElse()
        {
            AppModel.Singleton.Queue.AddQueueCommands(GetValidStateQueue());
        }

        /// <summary>
        /// The queue handler deselects, and on success raises "CloseEditableMiniCard".
        /// </summary>
        public void ValidateAndDeselectAndCloseEditableMiniCard()
        {
            AppModel.Singleton.Queue.AddQueueCommands(GetValidStateQueue(new[]
            {
                QueueCommand.BuildListPageDeselectAndCloseEditableMiniCardCommand(PageId)
            }));
        }

        /// <summary>
        /// The handler reloads the row at the given position and runs the script only while that
        /// row still has the given row id.
        /// </summary>
        public void ListPageRunButtonScriptOnRecordWithValidStateQueue(int position, long rowId, string scriptCode, Dictionary<string, object> extendedInfo = null)
        {
            AppModel.Singleton.Queue.AddQueueCommands(GetValidStateQueue(new[]
            {
                QueueCommand.BuildListPageRunButtonScriptOnRecordCommand(PageId, position, rowId, scriptCode, 
                    extendedInfo)
            }));
        }
#endregion
        
        /// <summary>
        /// Uses only the cached row model of the selected field. It returns null when that row is
        /// not cached.
        /// </summary>
        public IEnumerable<CardItemModel> GetAllLinkedItemModels() => Cache.TryGetItem(GetRecordPos(SelectedField))?.GetAllLinkedItemModels(SelectedField.DalItem.FieldName);

        public override void RunScriptOnPage(string actionCode, object[] extendedInfo = null)
        {
            RunScriptOnPageWithExceptionHandling(actionCode, extendedInfo);
        }
        
        public override void RunScriptOnPageWithExceptionHandling(string actionCode, object[] extendedInfo = null, bool hasExceptionHandling = false)
        {
            // Page-level script: a new script engine each time and no record context. Exception
            // handling is off unless the caller asks for it.
            AppModel.Singleton.RunScript(actionCode: actionCode, actionScript: null, pageTable: PageTable, selectedRecordTable: null, sourceTable: SourceTable, createNewLuaEngine: true, scriptType: ScriptType.Undefined, runAfterScriptFinished: null, recordDataModel: null, hasExceptionHandling:hasExceptionHandling);
        }
        
        public override void RunScriptOnRecordWithParameter(string actionCode, Dictionary<string, object> additionalScriptVars)
        {   
            // Reuses the existing engine and passes the extra variables, with exception handling
            // off.
            AppModel.Singleton.RunScript(
                actionCode: actionCode, actionScript: null, pageTable: PageTable, selectedRecordTable: null, sourceTable: SourceTable,
                createNewLuaEngine: false, scriptType: ScriptType.Undefined, runAfterScriptFinished: null,
                recordDataModel: null, hasExceptionHandling: false,
                additionalScriptVars
            );
        }
        
        #region Sorting
        /// <summary>
        /// Updated by SetSort only after the reload. Only CurrentSortAsc raises a change event.
        /// </summary>
        public string CurrentSortFieldName { get; set; }

        public bool CurrentSortAsc { get; set; }
        public ListTableLayoutViewRowLayout ListTableLayoutViewRowLayout { get; set; }

        public void SetSort(string fieldName, bool isAscending)
        {
            // VERY IMPORTANT: lock the "list information", otherwise there will be a crash because ItemsSource will call things like "count" which makes a "fetch" and would like to "(re)open" tables/queries
            lock (RecordLoadingSemaphore)
            {
                // Testing showed that one could open this page and right after go back to the previous page
                // This lead to a crash because the Table was already disposed, therefor NAV threw an exception on SETVIEW.
                // Now there is a null check whether or not the Table was disposed and simply return if that’s the case:
                if(PageTable == null || PageTable.IsDisposed) return;
                
                // Order matters: sort key and direction go on the table before the page is reset
                // to 0 and reloaded, so the rebuilt rows come out in the new order.
                PageTable.SetSortBySingleColumnName(fieldName);
                PageTable.ASCENDING(isAscending);
                ResetTableLayoutPagingCurrentPage();
                ReloadPage();
                CurrentSortFieldName = fieldName;
                CurrentSortAsc = isAscending;
                NotifyPropertyChanged(nameof(CurrentSortAsc));
            }
        }

        #endregion

        
        public void SetFilterAndRefreshItemsSource(string fieldName, string filter, object value)
        {
            // VERY IMPORTANT: lock the "list information", otherwise there will be a crash because ItemsSource will call things like "count" which makes a "fetch" and would like to "(re)open" tables/queries
            lock (RecordLoadingSemaphore)
            {
                // Disposal check as in SetSort. The reload itself is deferred by the debounce
                // timer rather than run here.
                if(PageTable == null || PageTable.IsDisposed) return;
                PageTable.SETFILTER(fieldName, filter, value);
                // Lets the table pick an index to match the new filter before the delayed reload
                // reads rows.
                PageTable.SetAutoBestIndexForCurrentFilter();
                
                InitializeOrChangeDelayedReloadPage(); // Important to update Filter while "click on OK Button" or "enter RETURN"
            }
        }

        public void SetRangeAndRefreshItemsSource(string fieldName, object value = null, object value2 = null)
        {
            // VERY IMPORTANT: lock the "list information", otherwise there will be a crash because ItemsSource will call things like "count" which makes a "fetch" and would like to "(re)open" tables/queries
            lock (RecordLoadingSemaphore)
            {
                if(PageTable == null || PageTable.IsDisposed) return;
                // Same flow as SetFilterAndRefreshItemsSource, but with a from/to range instead of
                // a filter expression.
                PageTable.SETRANGE(fieldName, value, value2);
                PageTable.SetAutoBestIndexForCurrentFilter();
                
                InitializeOrChangeDelayedReloadPage(); // Important to update Filter while "click on OK Button" or "enter RETURN"
            }
        }
        
        /// <summary>
        /// Debounces reloads. Each call disposes the previous timer and starts a new one-shot
        /// timer, with due time 500 ms and period 0. For example, changes at 0, 200 and 400 ms give
        /// a single reload at about 900 ms.
        /// </summary>
        private void InitializeOrChangeDelayedReloadPage()
        {
            _delayReloadDataSourceTimer?.Dispose(); // Stop Timer if running
            _delayReloadDataSourceTimer = new Timer(o =>
            {
                // The callback runs on a timer thread and may fire while the page closes, so it
                // stops in that case.
                if (IsClosing.Get())
                {
                    return;
                }

                // The callback takes the lock itself, because it runs outside the lock held by the
                // setter that started it.
                lock (RecordLoadingSemaphore)
                {
                    ResetTableLayoutPagingCurrentPage();
                    ReloadPage();
                }
            }, null, 500, 0); // Restart Timer (after 500 Milliseconds)
        }
        
        private void ResetTableLayoutPagingCurrentPage()
        {
            TableLayoutPagingCurrentPage = 0;
        }
        
        public void NotifyPagingControls()
        {
            // Uses inequality, not less-than. For example, with 3 available pages, current page 3
            // hides the button, while current page 2 shows it.
            PagingNextPageBtnIsVisible = TableLayoutPagingAvailablePages != TableLayoutPagingCurrentPage;
            PagingPreviousPageBtnIsVisible = TableLayoutPagingCurrentPage > 0;
            NotifyPropertyChanged(nameof(PagingNextPageBtnIsVisible));
            NotifyPropertyChanged(nameof(PagingPreviousPageBtnIsVisible));
        }
        
        /// <summary>
        /// Rebuilds the rows. It records the selected field and its row, deselects, empties the
        /// cache and raises "ItemsSource" so the view asks for rows again. The recorded field
        /// becomes the reselect target only when none is pending, so a target set earlier, for
        /// example by a go-to-record command, wins.
        /// </summary>
        public override void ReloadPage()
        {
            SelectAfterLoadRow selectedFieldId = null;
            if (SelectedField != null)
            {
                // Both cases store the selected item's own field name. They differ only in which
                // record supplies the row id.
                switch (SelectedField.EditableListMainModelForLinkedWithPreviousModel)
                {
                    case CardFieldModel linkedInstance when linkedInstance.RecordModel is { } recordModel:
                        selectedFieldId = new SelectAfterLoadRow
                            { FieldId = SelectedField.DalItem.FieldName, RowId = recordModel.RowId };
                        break;
                    case var _ when SelectedField is CardFieldModel selectedField && selectedField.RecordModel is { } recordModel:
                        selectedFieldId = new SelectAfterLoadRow
                            { FieldId = SelectedField.DalItem.FieldName, RowId = recordModel.RowId };
                        break;
                }
                
                // Deselection goes through SetSelectedField, so a dirty field stays selected, but
                // the cache is still invalidated below.
                DeselectField();
            }

            Cache.InvalidateCache();

            NotifyPropertyChanged("ItemsSource");

            if (selectedFieldId != null && SelectFieldAfterLoadRow == null)
            {
                SelectFieldAfterLoadRow = selectedFieldId;
            }
            
            // Raised last, after the reselect target is in place, so the view can scroll to and
            // reselect it.
            NotifyPropertyChanged(nameof(FocusedRow));
        }

        /// <summary>
        /// Empties the cache without raising "ItemsSource", so the view is not told to reload.
        /// </summary>
        public void InvalidateCachedListPageItems()
        {
            Cache.InvalidateCache();
        }

        #region dataBackedView
        // ResetFilter(): remove all filters set by the default filters and from normal/direct sort
        public void ResetFilter()
        {
            // Stops a pending delayed reload so it cannot run after the reset with stale state.
            _delayReloadDataSourceTimer?.Dispose();

            lock (RecordLoadingSemaphore)
            {
                // Only filter models that have a data field with a non-empty NavFieldName are
                // cleared. Each such range is removed from the table and the model's value is
                // reset.
                foreach (var filterModel in
                    FilterFieldModels.Where(filterModel => !string.IsNullOrEmpty(filterModel.Value?.DalField?.NavFieldName)))
                {
                    PageTable?.SETRANGE(filterModel.Value.DalField.NavFieldName, null, null);
                    filterModel.Value.ResetValue();
                }

                // Attempts to restore the table's saved sorting, then reloads and updates the
                // paging buttons.
                PageTable?.TryToRestoreSortingSnapshot();
                ReloadPage();
                NotifyPagingControls();
            }
        }
        
        /// <summary>
        /// Rebuilds the filter models. Subscriptions of the old models are switched off before the
        /// dictionary is replaced, and switched on only for the new models after the dictionary is
        /// complete.
        /// </summary>
        public void GetFilterFieldModels()
        {
            if (FilterFieldModels != null)
            {
                foreach (var filterFieldModel in FilterFieldModels)
                    filterFieldModel.Value.Subscriptions.SetSubscription(false);
            }

            FilterFieldModels = new Dictionary<string, FilterFieldBaseModel>();

            // TryAdd keeps the first model when two filterable fields share a data source field
            // name.
            foreach (var filterFieldModel in GetFilterableFields().Select(GetFieldViewModel).Where(x => x.Value != null))
                FilterFieldModels.TryAdd(filterFieldModel.Key, filterFieldModel.Value);

            foreach (var filterFieldModel in FilterFieldModels)
                filterFieldModel.Value.Subscriptions.SetSubscription(true);
        }

        /// <summary>
        /// Picks the filter model by field layout. Decimal, date, time, date-time and integer
        /// fields get a two-value model. Drop-down and every other layout get a one-value model.
        /// The key is the data source field name.
        /// </summary>
        private KeyValuePair<string, FilterFieldBaseModel> GetFieldViewModel(DalField dalField)
        {
            DebugUtil.Log($"{nameof(ListPageModel)}:{dalField.FieldLayout}");
            
            switch (dalField.FieldLayout)
            {
                case ElementFieldEnums.FieldLayout.Decimal:
                case ElementFieldEnums.FieldLayout.Date:
                case ElementFieldEnums.FieldLayout.Time:
                case ElementFieldEnums.FieldLayout.DateTime:
                case ElementFieldEnums.FieldLayout.Integer:
                    return new KeyValuePair<string, FilterFieldBaseModel>(dalField.DataSourceFieldName,
                        new FilterTwoValueBaseModel(this, dalField));
                case ElementFieldEnums.FieldLayout.DropDown:
                    return new KeyValuePair<string, FilterFieldBaseModel>(dalField.DataSourceFieldName,
                        new FilterOneValueBaseModel(this, dalField));
                default:
                    return new KeyValuePair<string, FilterFieldBaseModel>(dalField.DataSourceFieldName,
                        new FilterOneValueBaseModel(this, dalField));
            }
        }

        /// <summary>
        /// Reads the current filters from the table. It returns null when the field has no filter
        /// or when its filter is not a FilterRange.
        /// </summary>
        public FilterRange GetFilterValue(string fieldName)
        {
            return new FilterExtension().GetTableFilters(PageTable)
                .FirstOrDefault(z => z.Key == fieldName).Value as FilterRange;
        }
        #endregion
        
        protected override void Subscribe()
        {
            base.Subscribe();
            // Attaches the queue handler so that commands addressed to this page get executed.
            AppModel.Singleton.Queue.QueueChanged += Queue_QueueChanged;
        }
        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            AppModel.Singleton.Queue.QueueChanged -= Queue_QueueChanged;
            // Disposes the debounce timer so no reload runs after the page has unsubscribed.
            _delayReloadDataSourceTimer?.Dispose();
        }
        
        #region ListPage QueueChanged Event Handler
        /// <summary>
        /// Central handler for queued commands. Commands that do not pass CanCheckFurtherConditions
        /// for this page are ignored. Each handled type is run through ExecuteQueueCommandAsync
        /// with an action and a result callback, and most result callbacks act only on success.
        /// </summary>
        private void Queue_QueueChanged(object sender, QueueEventArgs e)
        {
            var queueManager = (QueueManager) sender;
            
            if (!e.Command.CanCheckFurtherConditions(PageId))
                return;

            switch (e.Command.Type)
            {
                case QueueCommandType.ListPageSelectField:
                {
                    var cmdParams = (QueueCommand.QueueParamsPageSelectField)e.Command.Parameter;
                    queueManager.ExecuteQueueCommandAsync(e.Command,
                        a =>
                        {
                            try
                            {
                                // Resolves the item by position and field name in the row model,
                                // loading it if needed. A field name the row does not contain
                                // selects nothing.
                                var itemModel = LoadRowModel(cmdParams.Position).ItemModels
                                    .FirstOrDefault(x => x.Key.FieldName == cmdParams.FieldId).Value;
                                
                                if (itemModel != null)
                                {   
                                    SetSelectedField(itemModel);
                                }
                            }
                            catch (Exception ex)
                            {
                                DebugUtil.LogError($"{nameof(ListPageModel)}->{nameof(Queue_QueueChanged)}->{nameof(QueueCommandType.ListPageSelectField)}, exception:{ex.Message}");
                            }
                        },
                        result =>
                        {
                            // On cancel the focus flag of the target field is cleared, and only if
                            // its row is still cached.
                            if (result.ExitedWith == QueueCommandResult.ExitWithEnum.Cancelled)
                            {
                                (Cache.TryGetItem(cmdParams.Position)?.ItemModels
                                    .FirstOrDefault(x => x.Key.FieldName == cmdParams.FieldId).Value as CardFieldModel)?.HasFocus?.Set(false);
                            }
                        }, true);
                    break;
                }
                case QueueCommandType.ListPageToggleEditMode:
                    queueManager.ExecuteQueueCommandAsync(e.Command,
                        result =>
                        {
                            // Leaving Edit mode deselects first, so the mode never toggles while a
                            // field is selected.
                            if (ToggleEditMode.Get() == ElementFieldEnums.ListPageEditMode.Edit)
                            {
                                DeselectField();
                            }
                        },
                        result =>
                        {
                            // The toggle only happens when the command succeeded; a cancel
                            // keeps the current mode.
                            if (result.ExitedWith != QueueCommandResult.ExitWithEnum.Success) return;
                            ToggleEditMode.Set(ToggleEditMode.Get() == ElementFieldEnums.ListPageEditMode.Edit
                                ? ElementFieldEnums.ListPageEditMode.View
                                : ElementFieldEnums.ListPageEditMode.Edit);
                        }, true);
                    break;
                
                case QueueCommandType.ListPageShowSort:
                case QueueCommandType.ListPageShowFilter:
                    queueManager.ExecuteQueueCommandAsync(e.Command,
                        obj => { DeselectField(); },
                        result =>
                        {
                            if (result.ExitedWith != QueueCommandResult.ExitWithEnum.Success) return;
                            // Raises a property change named after the command type, for example
                            // "ListPageShowSort".
                            NotifyPropertyChanged(e.Command.Type.ToString());  
                        }, true);
                    break;
                
                case QueueCommandType.DirectSort:
                {
                    var parameter = (QueueCommand.QueueParamsBuildListPageDirectSort) e.Command.Parameter;
                    queueManager.ExecuteQueueCommandAsync(e.Command,
                        result =>
                        {
                            // Deselects before sorting, because SetSort reloads and invalidates
                            // the row models.
                            DeselectField();
                        },
                        result =>
                        {
                            if (result.ExitedWith != QueueCommandResult.ExitWithEnum.Success) return;
                            SetSort(parameter.FieldName, parameter.IsAscending);
                        }, true);
                    break;
                }
                
                case QueueCommandType.ListPageDeselectField:
                case QueueCommandType.ListPageDeselectAndCloseEditableMiniCard:
                    queueManager.ExecuteQueueCommandAsync(e.Command,
                        obj =>
                        {
                            DeselectField();
                        },
                        result =>
                        {
                            // Both deselect commands deselect. Only the close variant also raises
                            // "CloseEditableMiniCard", and only on success.
                            if (result.ExitedWith != QueueCommandResult.ExitWithEnum.Success) return;
                            
                            if (e.Command.Type == QueueCommandType.ListPageDeselectAndCloseEditableMiniCard)
                                NotifyPropertyChanged("CloseEditableMiniCard");
                        }, true);
                    break;
                    
                case QueueCommandType.ListPageGoToRec:
                {
                    var cmdParams = (QueueCommand.QueueParamsPageSelectField)e.Command.Parameter;
                    queueManager.ExecuteQueueCommandAsync(e.Command, obj =>
                    {
                        
                        // Field selection happens only when editing is possible and a field was
                        // named. FocusedRow is set below in any case.
                        if(ToggleEditMode.Get() != ElementFieldEnums.ListPageEditMode.Deactivated && !String.IsNullOrEmpty(cmdParams.FieldId))
                        {   
                            var listPageRowModel = LoadRowModel(cmdParams.Position);

                            if (listPageRowModel == null)
                            {
                                AppModel.Singleton.Dialogs.ShowSimpleError("could not load row");
                                return;
                            }

                            if (!listPageRowModel.CheckHasEditableAndShowFieldNames)
                            {
                                AppModel.Singleton.Dialogs.ShowSimpleError("Page has not editable field definition");
                                return;
                            }

                            // Going to a record switches View mode into Edit so the requested
                            // field can be selected.
                            if (ToggleEditMode.Get() == ElementFieldEnums.ListPageEditMode.View)
                                ToggleEditMode.Set(ElementFieldEnums.ListPageEditMode.Edit);
                            
                            // A field that cannot be selected falls back to the row's first
                            // selectable field, with an error shown.
                            if (listPageRowModel.FieldIsSelectable(cmdParams.FieldId))
                                SelectFieldAfterLoadRow = new SelectAfterLoadRow { RowId = cmdParams.RowId, FieldId = cmdParams.FieldId };
                            else
                            {
                                AppModel.Singleton.Dialogs.ShowSimpleError("cannot select field:" + cmdParams.FieldId + ", fallback to field:" + listPageRowModel.GetFallBackFirstSelectableFieldId);
                                SelectFieldAfterLoadRow = new SelectAfterLoadRow { RowId = cmdParams.RowId, FieldId = listPageRowModel.GetFallBackFirstSelectableFieldId };
                            }
                        }
                        
                        // The -1 sentinels from SelectOnOpen resets leave FocusedRow unchanged.
                        if(cmdParams.Position != -1 && cmdParams.RowId != -1)
                            FocusedRow.Set(new QueueCommand.QueueParamsPageSelectField() {Position = cmdParams.Position, RowId = cmdParams.RowId});

                    }, result => { }, true);
                    break;
                }

                case QueueCommandType.ListPageRunButtonScriptOnRecord:
                {
                    var cmdParams = (QueueCommand.QueueParamsBuildListPageRunButtonScriptOnRecord)e.Command.Parameter;
                    queueManager.ExecuteQueueCommandAsync(e.Command, result =>
                    {
                        var listPageRowModel = LoadRowModel(cmdParams.Position);
                        // Positions shift after sorting or filtering, so the row at that position
                        // must still carry the requested row id before the script runs.
                        if (listPageRowModel?.RecordModel != null && listPageRowModel.RecordModel.RowId == cmdParams.RowId)
                        {
                            if (cmdParams.ExtendedInfo != null)
                            {
                                listPageRowModel.RecordModel.RunScriptOnRecordWithParameter(cmdParams.ScriptCode, cmdParams.ExtendedInfo, showError:true);
                            }
                            else
                            {
                                listPageRowModel.RecordModel.RunScriptOnRecord(cmdParams.ScriptCode, showError:true);
                            }
                        }
                        else
                        {
                            AppModel.Singleton.Dialogs.ShowSimpleError("Could not find Row for your action");
                        }
                    }, result =>
                    {
                        // Script errors surface through the result callback and are shown to the
                        // user.
                        if (result.ExitedWith == QueueCommandResult.ExitWithEnum.Error)
                        {
                            AppModel.Singleton.Dialogs.ShowSimpleError(result.Message);
                        }
                    }, true);
                    break;
                }
            }
        }
        #endregion

        /// <summary>
        /// The toggle command is queued behind any pending validation. The handler deselects and
        /// switches between View and Edit.
        /// </summary>
        public void ToggleEditableMode()
        {
            AppModel.Singleton.Queue.AddQueueCommands(GetValidStateQueue(new []{QueueCommand.BuildListPageEditModeToggleCommand(PageId)}));
        }
        
        public void ShowFilterMenu()
        {
            AppModel.Singleton.Queue.AddQueueCommands(GetValidStateQueue(new []{QueueCommand.BuildListPageShowFilterCommand(PageId)}));
        }

        public void ShowSortMenu()
        {
            AppModel.Singleton.Queue.AddQueueCommands(GetValidStateQueue(new []{QueueCommand.BuildListPageShowSortCommand(PageId)}));
        }
        
        /// <summary>
        /// The queue handler deselects and on success calls SetSort with these values.
        /// </summary>
        public void SetDirectSort(string fieldName, bool isAscending)
        {
            AppModel.Singleton.Queue.AddQueueCommands(GetValidStateQueue(new []{QueueCommand.BuildPageDirectSortMenuCommand(PageId, fieldName, isAscending)}));
        }
        
        /// <summary>
        /// Row id plus field name that identify the field to reselect once the row is loaded again.
        /// </summary>
        public class SelectAfterLoadRow
        {
            public string FieldId { get; set; }
            public long RowId { get; set; }
        }

    }

}
