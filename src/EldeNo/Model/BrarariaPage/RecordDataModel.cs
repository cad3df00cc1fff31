/*
 * Holds one row of the page table as a map of field names to values and keeps it in step with the
 * table. The constructor moves the table to the row and takes snapshots of its key hash and online
 * field state. It then loads the value of every field in the page's DAL layout and runs the page's
 * after-get-record script. Table change events, validation and script runs each move the table
 * back to this RowId through GetRow, which marks the record deleted when the row is gone or its
 * key hash changed. Every step locks the page table, and value changes are reported per column
 * through ColumnContentChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LannoVex.DAL;
using EldeNo.Dal.Page;
using EldeNo.Model.AppSynchronisation;
using EldeNo.Script;
using EldeNo.Tools;

namespace EldeNo.Model.BrarariaPage
{
    public class RecordDataModel : BaseModel
    {

        /// <summary>
        /// Row position used to find the row at construction; a negative value keeps the row the
        /// table already points at.
        /// </summary>
        public readonly int Position;
        /// <summary>
        /// Row identity that every later lookup moves the table to; it comes from the table's
        /// current row or from the page's OpenWithRowId.
        /// </summary>
        public readonly long RowId;

        /// <summary>
        /// Per-column up-to-date flags of online fields, captured once at construction and not
        /// refreshed afterwards.
        /// </summary>
        public readonly ReadOnlyDictionary<string, bool> InitialOnlineFieldColumnDataIsUpToDate;

        /// <summary>
        /// Field name to value map for this row; it is null until the first load succeeds and is
        /// set back to null once the record counts as deleted.
        /// </summary>
        public readonly ModelDependencyProperty<ReadOnlyDictionary<string, object>> Data = new ModelDependencyProperty<ReadOnlyDictionary<string, object>>(
            new[] {"Data"}).SetDefault(null);

        /// <summary>
        /// Hash of the row's key columns at construction; the value -1 makes
        /// CheckIsStillTheSameRecordPk skip the comparison.
        /// </summary>
        private readonly int _initialPkHash = -1;
        private string _initPkFilledDeveloperOutput;
        /// <summary>
        /// Field names read into Data, in layout order; a name can occur more than once.
        /// </summary>
        private readonly string[] _requiredFields;
        private readonly BrarariaPageModel _parentPageModel;
        public readonly BaseModel ParentModel;

        public event EventHandler<ContentChangedEventArgs> ColumnContentChanged;

        public bool IsDeleted { get; private set; }


        public RecordDataModel(BrarariaPageModel pageModel, int position, BaseModel parentModel)
        {
            this._parentPageModel = pageModel;
            this.ParentModel = parentModel;
            this.Position = position;
            // The table has one current-row pointer that each lookup moves, so reads happen under
            // a lock on it. C# locks are re-entrant, so UpdateData and OnAfterGetRecord below can
            // take the same lock again on this thread.
            lock (_parentPageModel.PageTable)
            {
                bool ok = true;
                // With a negative position, ok stays true and the table's current row is taken; if
                // the lookup fails, RowId keeps its default of 0.
                if (position >= 0)
                    ok = pageModel.PageTable.GetRowPerPosition(position);

                if (ok)
                {
                    RowId = pageModel.PageTable.RowId;
                }

                // An explicit open row id wins over the position: if position 3 gives RowId 10
                // while OpenWithRowId is 12, the table is moved to row 12 and RowId becomes 12.
                if (pageModel.OpenWithRowId != -1 && RowId != pageModel.OpenWithRowId)
                {
                    DebugUtil.Log($"RecordDataModel, table row pointer was different from opening, row id current:{RowId}, should open with:{pageModel.OpenWithRowId}");
                    pageModel.PageTable.GetRowPerRowId(pageModel.OpenWithRowId);
                    RowId = pageModel.OpenWithRowId;
                }

                // Both snapshots are taken while the lock holds the table on this row, so no other
                // lookup can move it in between.
                InitialOnlineFieldColumnDataIsUpToDate = pageModel.PageTable.GetOnlineColumnsDataIsUpToDateState();
                this._initialPkHash = StaticClassExtensions.BuildPkHash(pageModel.PageTable);
                GetCurrentPkColumnsWithValueAndRealColNameAndWithOptionTranslation(); //Need for developer

                // This must be set before UpdateData, which loads nothing while the field list is
                // null.
                _requiredFields = GetRequiredFields(_parentPageModel.FirstDalElement);

                IsDeleted = false;

                RegisterProperties(Data);

                // Loads Data without the script, then runs the script once with exception handling
                // off.
                UpdateData(runOnAfterGetRecordScript:false);
                OnAfterGetRecord(false);
            }

        }

        public int PageTableId()
        {
            return _parentPageModel.PageTableId();
        }

        private void GetCurrentPkColumnsWithValueAndRealColNameAndWithOptionTranslation()
        {
        }

        /// <summary>
        /// Returns all required Dal Fields from DalElement
        /// </summary>
        /// <param name="dalElement">Private Member _dalElement</param>
        /// <returns>a string array with all required Fields (MSService)</returns>
        private string[] GetRequiredFields(DalElement dalElement)
        {
            // Walks every line of every tab and takes the NavFieldName of each DalField item,
            // ignoring other item kinds; a field placed on several lines appears several times.
            var fields = new List<string>();

            foreach (var line in dalElement.Tabs.SelectMany(tab => tab.Value.DalLines))
            {
                fields.AddRange(line.DalItems.OfType<DalField>().Select(field => field.NavFieldName));
            }

            return fields.ToArray();
        }

        /// <summary>
        /// Triggers the OnAfterGetRecord Script, Running the Script inside this PullPage needed for Column Content Changes
        /// </summary>
        public void OnAfterGetRecord(bool hasExceptionHandling = false)
        {
            // Nothing runs when the page has no such script; RunScriptOnRecord first moves the
            // table back to this row.
            if (this._parentPageModel?.OnAfterGetRecordScript != null)
                RunScriptOnRecord(_parentPageModel.OnAfterGetRecordScript, ScriptType.OnAfterGetRecord, hasExceptionHandling);
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            Data.BeforePropertyChanged += Data_BeforePropertyChanged;
            Data.AfterPropertyChanged += Data_AfterPropertyChanged;
            _parentPageModel.PageTable.ColumnContentChanged += TableColumnContentChanged;
            
            // Online update requests for this row are registered only when the page presents
            // online fields, the same condition Unsubscribe checks.
            if (_parentPageModel.PresentedOnlineFields.Any())
                _parentPageModel.PageTable.RegisterRowIdForOnlineUpdateRequest(RowId, _parentPageModel.PresentedOnlineFields);
        }
        protected override void Unsubscribe()
        {
            base.Unsubscribe();

            // Unregistering is skipped once the table is disposed, as it is when the page closes;
            // the event handlers are still removed below.
            if (!_parentPageModel.PageTable.IsDisposed)
            {
                if (_parentPageModel.PresentedOnlineFields.Any())
                    _parentPageModel.PageTable.UnregisterRowIdForOnlineUpdateRequest(RowId);
            }

            Data.BeforePropertyChanged -= Data_BeforePropertyChanged;
            Data.AfterPropertyChanged -= Data_AfterPropertyChanged;
            _parentPageModel.PageTable.ColumnContentChanged -= TableColumnContentChanged;
        }

        public void UnRegisterOnlineFieldRequestForPageIsNotVisible()
        {
        }
        public void RegisterOnlineFieldRequestForPageReturnedToVisible()
        {
        }


        private void TableColumnContentChanged(object sender, ContentChangedEventArgs e)
        {
            // Each branch works inside TaskUtil.Run, because UpdateData asserts that it runs on a
            // background thread.
            switch (e.CurrentCallerMethod)
            {
                case CurrentCallerMethod.ONLINEFIELDUPDATE:
                    // Online field updates are handled only for this row, and only when the table
                    // reports dirty columns.
                    if (RowId == e.RowId && e.CurrentDirtyColumns.Count > 0)
                    {
                        TaskUtil.Run(() =>
                        {
                            try
                            {
                                // Checked again inside the task: before the first successful load
                                // Data is null, and then the reload is skipped.
                                if (Data.Get()==null || e.CurrentDirtyColumns.Count <= 0) 
                                    return;

                                // forceGetRow reads the row again so the new online values are
                                // included; if the row is gone, IsDeleted is set and the handler
                                // stops.
                                UpdateData(forceGetRow: true);
                                if (IsDeleted)
                                    return;
                                // Passes on the table's own event args, so listeners get the dirty
                                // column list, then runs the script again with exception handling
                                // on.
                                ColumnContentChanged?.Invoke(this, e);
                                OnAfterGetRecord(true);
                            }
                            catch (Exception ex)
                            {
                                DebugUtil.LogError("RecordDataModel->TableColumnContentChanged->ONLINEFIELDUPDATE, exception:" + ex.Message + ", stack:" + ex.StackTrace);
                            }
                        });
                    }

                    break;
                case CurrentCallerMethod.ONLINEFIELDINVALID:
                    // Invalid online fields arrive as a set of RowIds; the event is only passed on
                    // and Data is not reloaded.
                    if (e.RowIds != null && e.RowIds.Contains(RowId))
                    {
                        TaskUtil.Run(() =>
                        {
                            try
                            {
                                ColumnContentChanged?.Invoke(this, e);
                            }
                            catch (Exception ex)
                            {
                                DebugUtil.LogError("RecordDataModel->TableColumnContentChanged->ONLINEFIELDINVALID, exception:" + ex.Message + ", stack:" + ex.StackTrace);
                            }
                        });
                    }

                    break;
                case CurrentCallerMethod.VALIDATE_MODIFY:
                    // After a validated modify of this row, Data is reloaded from the current row
                    // and the script runs again, unless the row is gone.
                    if (RowId == e.RowId)
                    {
                        TaskUtil.Run(() =>
                        {
                            UpdateData(forceGetRow: false);
                            if (IsDeleted)
                                return;
                            OnAfterGetRecord();
                        });
                    }

                    break;
            }
        }

        private void CheckIsStillTheSameRecordPk()
        {
            // A different key hash means the row under this RowId no longer holds the same record,
            // so it counts as deleted; IsDeleted, once true, is not reset here.
            if(!IsDeleted && this._initialPkHash != -1) IsDeleted = this._initialPkHash != StaticClassExtensions.BuildPkHash(_parentPageModel.PageTable);
            if (!IsDeleted)
                GetCurrentPkColumnsWithValueAndRealColNameAndWithOptionTranslation();  //Need for developer
            else
                this._initPkFilledDeveloperOutput = "IsDeleted";
        }

        /// <summary>
        /// Returns if the record exists
        /// </summary>
        /// <param name="forceGetRow">Gets the current record from database, this is needed while running OnAfterGetRecordScript</param>
        /// <returns>false if the record cant be found.</returns>
        public bool GetRow(bool forceGetRow = false)
        {
            // Other code may have moved the table's current row, so it is moved back to this RowId
            // first; a failed lookup marks the record deleted.
            if (_parentPageModel.PageTable.RowId != RowId)
                IsDeleted |= !_parentPageModel.PageTable.GetRowPerRowId(RowId);

            // With forceGetRow the row is looked up again even when the pointer already matched,
            // so changes made in the table since the last read are picked up.
            if (!IsDeleted && forceGetRow)
                IsDeleted |= !_parentPageModel.PageTable.GetRowPerRowId(RowId);

            CheckIsStillTheSameRecordPk();

            // Setting Data to null passes Data_BeforePropertyChanged without comparison, and
            // Data_AfterPropertyChanged raises nothing for it.
            if (IsDeleted)
            {
                Data.Set(null);
                return false;
            }

            return true;
        }

        public void UpdateData(bool forceGetRow = false, bool runOnAfterGetRecordScript = false)
        {
            DebugUtil.AssertIsBackgroundThread("RecordDataModel::UpdateData");
            if (_requiredFields == null)
                return;

            lock (_parentPageModel.PageTable)
            {
                GetRow(forceGetRow);
                if (IsDeleted)
                    return;

                // GroupBy drops repeated names so ToDictionary does not throw: for the fields No,
                // Name, No the map holds No and Name, each read from the current row.
                // Data_BeforePropertyChanged cancels the set when no value differs.
                Data.Set(new ReadOnlyDictionary<string, object>(_requiredFields.GroupBy(x => x).ToDictionary(x => x.Key, x => _parentPageModel.PageTable.HotfixGetValue(x.Key))));

                if (runOnAfterGetRecordScript)
                    OnAfterGetRecord();
            }
        }

        public bool ValidateData(DalField dalField, object value)
        {
            // GetRow, the validation and the reload all need the table on this row, so they share
            // one lock.
            lock (_parentPageModel.PageTable)
            {
                if (!GetRow(false))
                    return false;
                var tableVars = new Dictionary<string, object>();
                try
                {
                    //Is Pk col?
                    if (_parentPageModel.PageTable.CheckColumnVirtualNameIsPkColumn(dalField.NavFieldName))
                        throw new Exception("Rename is not supported");

                    // The page field name reaches the validation as a quoted string variable named
                    // CurrPageFieldName.
                    tableVars.Add("CurrPageFieldName", "\"" + dalField.FieldName + "\"");
                    return _parentPageModel.PageTable.VALIDATE_MODIFY(dalField.NavFieldName, value, false, tableVars);
                }
                finally
                {
                    // This runs whether validation returns, fails or throws, as with the rename
                    // exception, so Data always shows what the table now holds.
                    UpdateData();
                    tableVars.Clear();
                }
            }
        }

        private void RunScriptOnRecord(byte[] actionScript, ScriptType scriptType = ScriptType.Undefined, bool hasExceptionHandling = false)
        {
            lock (_parentPageModel.PageTable)
            {
                // This overload passes the script as bytes with no action code and only logs a
                // missing record; the string overloads below can also show a dialog.
                if (GetRow())
                    AppModel.Singleton.RunScript(null, actionScript, _parentPageModel.PageTable, _parentPageModel.PageTable, _parentPageModel.SourceTable, false, scriptType, null, this, hasExceptionHandling);
                else
                    DebugUtil.LogError(
                        "RecordDataModel->RunScriptOnRecord, Record not found");
            }
        }

        /// <param name="showError">if <c>true</c> a missing record is also shown to the user as an error dialog</param>
        public void RunScriptOnRecord(string actionCode, ScriptType scriptType = ScriptType.Undefined, bool hasExceptionHandling = false, bool showError = false)
        {
            lock (_parentPageModel.PageTable)
            {
                // The script runs against this model, with the page table as both of the first two
                // table arguments, plus the page's source table.
                if (GetRow(false))
                    AppModel.Singleton.RunScript(actionCode, null, _parentPageModel.PageTable, _parentPageModel.PageTable, _parentPageModel.SourceTable, false, scriptType, null, this, hasExceptionHandling);
                else
                    RecordNotFound(showError);
            }
        }

        public void RunScriptOnRecordWithParameter(string actionCode, Dictionary<string,object> additionalScriptVars, bool hasExceptionHandling = false, bool showError = false)
        {
            lock (_parentPageModel.PageTable)
            {
                // Same as RunScriptOnRecord, but always with ScriptType.Undefined and with the
                // extra script variables.
                if (GetRow(false))
                    AppModel.Singleton.RunScript(actionCode, null, _parentPageModel.PageTable, _parentPageModel.PageTable, _parentPageModel.SourceTable, false, ScriptType.Undefined, null, this, hasExceptionHandling, additionalScriptVars);
                else
                    RecordNotFound(showError);
            }
        }

        private static void RecordNotFound(bool showError)
        {
            DebugUtil.LogError(
                "RecordDataModel->RunScriptOnRecord, Record not found");
            if (showError)
                AppModel.Singleton.Dialogs.ShowSimpleError("Record not found");
        }

        private void Data_BeforePropertyChanged(object sender, BeforeModelDependencyPropertyChangedEventArgs<ReadOnlyDictionary<string, object>> e)
        {
            // Setting null is always accepted.
            if (e.NewValue == null)
                return;

            // A set whose values all equal the current ones is cancelled, so no change reaches
            // listeners; when the current value is null, every required field counts as changed.
            if (GetChangedKeys(Data.Get(), e.NewValue).Length == 0)
                e.AcceptChanged = false;
        }

        private void Data_AfterPropertyChanged(object sender, AfterModelDependencyPropertyChangedEventArgs<ReadOnlyDictionary<string, object>> e)
        {
            var newValue = Data?.Get();
            if (newValue == null)
                return;

            // Raises one event per changed column, with only ColumnName filled; on the first load,
            // with no old value, every required field is reported.
            var changedKeys = GetChangedKeys(e.OldValue, newValue);
            if (changedKeys.Length > 0 && ColumnContentChanged != null)
                foreach (var changedKey in changedKeys)
                    ColumnContentChanged(this, new ContentChangedEventArgs { ColumnName = changedKey });
        }

        private bool CompareDictionaryValue(IDictionary<string, object> before, IDictionary<string, object> after, string key)
        {
            // Both maps come from the same field list, so each holds the key; a key present in
            // only one of them throws.
            if (after.ContainsKey(key) != before.ContainsKey(key))
                throw new NotImplementedException();

            // Values are compared with Equals, so boxed values compare by content: old 5 and new 5
            // are unchanged, null and null are unchanged, null and 5 count as changed.
            if (before[key] != null)
            {
                if (!before[key].Equals(after[key]))
                    return true;
            }
            else if (after[key] != null)
                return true;
            
            return false;
        }

        private string[] GetChangedKeys(IDictionary<string, object> oldValues, IDictionary<string, object> newValues)
        {
            if (oldValues == null)
                return _requiredFields;

            // Maps of different sizes throw; both are built from the same field names, so their
            // sizes match.
            if (oldValues.Count != newValues.Count)
                throw new NotImplementedException();

            return oldValues
                .Where(loop => CompareDictionaryValue(oldValues, newValues, loop.Key))
                .Select(loop => loop.Key).ToArray();
        }

        public override void Destroy()
        {
            base.Destroy();
            // Removes every remaining handler, so the model keeps no reference to its listeners
            // and raises nothing after Destroy.
            if (ColumnContentChanged == null)
                return;
            foreach (var del in this.ColumnContentChanged.GetInvocationList())
            {
                try
                {
                    var d = (EventHandler<ContentChangedEventArgs>)del;
                    this.ColumnContentChanged -= d;
                }
                catch (Exception ex)
                {
                    DebugUtil.LogError("BaseNotifyPropertyChanged->Destroy, exception:" + ex.Message + ", stack:" + ex.StackTrace);
                }
            }
        }
    }
}
