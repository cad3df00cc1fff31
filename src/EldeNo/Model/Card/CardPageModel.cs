/*
 * Holds the state of a card page that shows one record across tabs, lines and items. The
 * constructor builds a tab model for each DAL tab and indexes every item by field name. Init then
 * loads the record model and hands it to each field. Closing and other queued work get validation
 * commands for dirty fields put ahead of them. Scripts run against the record, or at app level
 * once the record is deleted. During a reload, each item's Sfa attribute notifications are held
 * back and released together afterwards. Focus helpers move to the next field and switch the
 * selected tab to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LannoVex.UI;
using EldeNo.Dal;
using EldeNo.Dal.Page;
using EldeNo.Model.BrarariaPage;
using EldeNo.Model.Card.CardItems;
using EldeNo.Queueing;
using EldeNo.Script;
using EldeNo.Tools;

namespace EldeNo.Model.Card
{
    public class CardPageModel : BrarariaPageModel
    {
        /// <summary>
        /// Compared against each item's tab TabIndex when focus moves, and set to a tab's TabIndex
        /// when focus or a validation error moves to it.
        /// </summary>
        public readonly ModelDependencyProperty<int> SelectedTab = new ModelDependencyProperty<int>("SelectedTab");
        public RecordDataModel RecordModel;
        public readonly Dictionary<string, CardTabModel> TabModels;
        /// <summary>
        /// When set, OnReturned copies it into SelectOnOpen, so the field is selected again once
        /// the page finishes opening.
        /// </summary>
        public string LastInteractedItemModelFieldName;

        /// <summary>
        /// Filled only in the constructor, keyed by the item's DalItem.FieldName. The Sfa and
        /// web-view methods lock on this dictionary.
        /// </summary>
        private readonly Dictionary<string, CardItemModel> _cardItems = new Dictionary<string, CardItemModel>();

        public CardPageModel(
            AppModel parent,
            int pageId,
            string pageCode,
            DalPage dal,
            UITable pageTable,
            UITable sourceTable,
            PageOrientation orientation
        )
            : base(parent, pageId, pageCode, dal, pageTable, sourceTable, orientation)
        {
            DebugUtil.Log("Create new CardPageModel with paceCode:" + pageCode);

            // Running counter passed to each CardTabModel: 0 for the first tab enumerated, 1 for
            // the next, and so on.
            var i = 0;
            TabModels = new Dictionary<string, CardTabModel>();
            foreach (var item in DalElement.Tabs)
            {
                var cardTabModel = new CardTabModel(this, item.Value, i++);
                // Links the tab's subscriptions to the page's handler, as is done for RecordModel
                // in Init.
                cardTabModel.Subscriptions.BindToParentHandler(Subscriptions);
                TabModels[item.Key] = cardTabModel;
            }

            // Flattens tabs, lines and items in order. Dictionary.Add throws if two items anywhere
            // on the card share a field name.
            foreach (var item in from tab in TabModels from line in tab.Value.CardLineModels from item in line.ItemModels select item)
            {
                _cardItems.Add(item.DalItem.FieldName, item);
            }

            RegisterProperties(SelectedTab);
        }

        /// <summary>
        /// Linear search over all tabs. It throws instead of returning null when no tab has the
        /// index.
        /// </summary>
        public CardTabModel GetTabModelByTabIndex(int tabIndex)
        {
            foreach (var tabModel in TabModels.Values)
            {
                if (tabModel.TabIndex == tabIndex)
                {
                    return tabModel;
                }
            }

            throw new Exception("TabIndex " + tabIndex + " not found");
        }


        /// <summary>
        /// Runs base initialisation before the record model is created. Field models can only be
        /// initialised after RecordModel exists.
        /// </summary>
        public override void Init(bool isCloneProcess)
        {
            base.Init(isCloneProcess);

            RecordModel = CreateRecordDataModel(-1, this);

            // A card with no record to show fails here, before any field is bound.
            if (RecordModel.IsDeleted)
            {
                throw new Exception("No record found to display this card: " + PageCode);
            }

            RecordModel.Subscriptions.BindToParentHandler(Subscriptions);

            // Only CardFieldModel items take the record; other item kinds are left untouched.
            foreach (var item in _cardItems)
            {
                if (item.Value is CardFieldModel cardFieldModel)
                {
                    cardFieldModel.Init(RecordModel);
                }
            }
        }

        /// <summary>
        /// Each validation command is inserted at index 0, so all of them run before the base close
        /// commands, in reverse field order. Example: with A and B dirty, the result is [validate
        /// B, validate A, base commands...].
        /// </summary>
        protected override List<QueueCommand> GetCloseCommands(bool runTriggers, bool isUserCommand)
        {
            var cmds = base.GetCloseCommands(runTriggers, isUserCommand);

            // After a load error the card closes without revalidating. Validating again could
            // report the same error a second time.
            if (HasLoadDataFromRecordModelError)
            {
                return cmds;
            }

            foreach (var field in GetAllFields())
            {
                // Fields already validating are skipped, so a validation is not queued twice.
                if (field.IsDirty.Get() && !field.IsValidateInProgress.Get())
                {
                    cmds.Insert(0, field.GetValidateQueueCommand());
                }
            }

            return cmds;
        }

        /// <summary>
        /// Unlike the close path, validations stay in field order and go before the caller's
        /// commands. Example: with A and B dirty and command X, base receives [validate A, validate
        /// B, X].
        /// </summary>
        public override QueueCommand[] GetValidStateQueue(params QueueCommand[] commands)
        {
            var localCommands = GetAllFields()
                .Where(field => field.IsDirty.Get() && !field.IsValidateInProgress.Get())
                .Select(field => field.GetValidateQueueCommand())
                .ToList();

            if (commands != null)
            {
                localCommands.AddRange(commands);
            }

            return base.GetValidStateQueue(localCommands.ToArray());
        }

        /// <summary>
        /// Order follows tab dictionary enumeration, then lines, then items. Non-field items are
        /// dropped by OfType.
        /// </summary>
        private IEnumerable<CardFieldModel> GetAllFields()
        {
            var fields = new List<CardFieldModel>();
            foreach (var cardLineModel in TabModels.SelectMany(tab => tab.Value.CardLineModels))
            {
                fields.AddRange(cardLineModel.ItemModels.OfType<CardFieldModel>().Select(item => item));
            }

            return fields;
        }

        internal IEnumerable<CardItemModel>GetAllItemModels()
        {
            var cardItemModels = new List<CardItemModel>();
            foreach (var cardLineModel in TabModels.SelectMany(tab => tab.Value.CardLineModels))
            {
                // Null entries in a line are filtered out here, whereas GetItemModel does not
                // filter them.
                cardItemModels.AddRange(cardLineModel.ItemModels.Where(item => item != null));
            }

            return cardItemModels;
        }

        public override void RunScriptOnPage(string actionCode, object[] extendedInfo = null)
        {
            // Always routes through the handling variant with hasExceptionHandling left false.
            RunScriptOnPageWithExceptionHandling(actionCode, extendedInfo);
        }

        public override void RunScriptOnPageWithExceptionHandling(string actionCode, object[] extendedInfo = null, bool hasExceptionHandling = false)
        {
            if (!RecordModel.IsDeleted)
            {
                // Only a one-element array holding a dictionary is treated as script parameters.
                // Any other shape runs the script with no parameters.
                if (extendedInfo != null && extendedInfo.Length == 1 && extendedInfo[0] is Dictionary<string, object>)
                {
                    RecordModel.RunScriptOnRecordWithParameter(actionCode, extendedInfo[0] as Dictionary<string, object>, hasExceptionHandling);
                }
                else
                {
                    RecordModel.RunScriptOnRecord(actionCode, ScriptType.Undefined, hasExceptionHandling);
                }
            }
            else
            {
                // With the record deleted, the script runs at app level against the page and
                // source tables instead of the record.
                AppModel.Singleton.RunScript(actionCode, null, PageTable, null, SourceTable, true, ScriptType.Undefined, null, null, hasExceptionHandling);
            }

            // Refreshes record data after the script on both branches.
            RecordModel.UpdateData(false, false);
        }

        public override void RunScriptOnRecordWithParameter(string actionCode, Dictionary<string, object> additionalScriptVars)
        {
            // Same record-or-app dispatch as above, but with no UpdateData call afterwards.
            if (!RecordModel.IsDeleted)
            {
                RecordModel.RunScriptOnRecordWithParameter(actionCode, additionalScriptVars);
            }
            else
            {
                AppModel.Singleton.RunScript(actionCode, null, PageTable, null, SourceTable, false, ScriptType.Undefined, null, null, false, additionalScriptVars);
            }
        }

        public override void ReloadPage()
        {
            DebugUtil.Log("CardPageModel-> ReloadPage, begin");

            // Holds the lock on PageTable for the whole reload, so the data update and Sfa reset
            // happen together under one lock.
            lock (PageTable)
            {
                //Load the new data from the RecordModel
                DebugUtil.Log("CardPageModel-> ReloadPage, begin #1");
                RecordModel.UpdateData(true);
                DebugUtil.Log("CardPageModel-> ReloadPage, end #1");

                // Sets RetainNotifies before ResetValues, so the resets do not fire notifications
                // while OnAfterGetRecord changes item values.
                foreach (var item in _cardItems)
                {
                    item.Value.Sfa.RetainNotifies = true;
                    item.Value.Sfa.ResetValues();
                }

                DebugUtil.Log("CardPageModel-> ReloadPage, begin #2");
                RecordModel.OnAfterGetRecord(false);

                DebugUtil.Log("CardPageModel-> ReloadPage, end #2");

                // If we delay all Sfa-Notifies and handle them after all item models changed there values, we can prevent async notifies to be handled when they are unwanted.
                // As up until the Sfa-notifies have been handled we can reset their values without causing a sf trigger we are always free to do
                // what ever we want to the RecordModel without needing to worry about a alter script to trigger.
                if (!AppModel.Singleton.Queue.PauseQueue)
                {
                    SfaExecutePausedNotifies();
                }
            }

            DebugUtil.Log("CardPageModel-> ReloadPage, begin");
        }

        public void AndroidOnAfterResumeExecuteRetainNotifies()
        {
        }

        public override void OnReturned()
        {
            // Reloads after the base handling so the card shows current record data.
            base.OnReturned();

            ReloadPage();

            if (!string.IsNullOrEmpty(LastInteractedItemModelFieldName))
            {
                SelectOnOpen.FieldId = LastInteractedItemModelFieldName;
            }
        }

        /// <summary>
        /// Field ids not on the card are skipped. FirstOrDefault on the dictionary returns a
        /// default pair whose Value is null, which the check below catches.
        /// </summary>
        public void SfaResetValuesAndPauseNotifies(IEnumerable<string> fieldIds)
        {
            if (_cardItems == null)
            {
                return;
            }

            lock (_cardItems)
            {
                // Each id scans the whole dictionary rather than using a key lookup.
                foreach (var item in fieldIds.Select(x => _cardItems.FirstOrDefault(f => f.Key == x)))
                {
                    if (item.Value != null)
                    {
                        item.Value.Sfa.RetainNotifies = true;
                        item.Value.Sfa.ResetValues();
                    }
                }
            }
        }

        /// <summary>
        /// Releases the notifications that ReloadPage or SfaResetValuesAndPauseNotifies held back,
        /// by clearing RetainNotifies on each item.
        /// </summary>
        public void SfaExecutePausedNotifies()
        {
            DebugUtil.Log("CardPageModel-> SfaExecutePausedNotifies begin");

            if (_cardItems == null)
            {
                return;
            }

            var hasExecutedNotifies = false;

            lock (_cardItems)
            {
                if (!_cardItems.Any())
                {
                    return;
                }

                foreach (var item in _cardItems)
                {
                    // Checked before every item, so closing the page midway leaves the remaining
                    // items still retaining their notifications.
                    if (IsClosed.Get())
                    {
                        DebugUtil.Log("CardPageModel-> SfaExecutePausedNotifies RetainNotifies ignored because page is closed");
                        break;
                    }

                    // True once at least one item has been released. It stays false when the page
                    // was already closed at the first item.
                    hasExecutedNotifies = true;
                    item.Value.Sfa.RetainNotifies = false;
                }
            }

            DebugUtil.Log($"CardPageModel-> SfaExecutePausedNotifies: hastExecutedNotifies:{hasExecutedNotifies} end");
        }

        // This is normally called from sf.SetAttribute script functions when showing or hiding a field from the field modifications
        public void SetSfa(string itemName, string attributeName, object attributeValue, bool sfaValuePerScriptCall = false)
        {
            if (_cardItems == null)
            {
                return;
            }

            lock (_cardItems)
            {
                // Unknown item names are only logged, so a script that sets an attribute on a
                // missing field does not fail.
                if (_cardItems.ContainsKey(itemName))
                {
                    _cardItems[itemName].Sfa.SetValue(attributeName, attributeValue, sfaValuePerScriptCall);
                }
                else
                {
                    DebugUtil.Log("SetSfa for ItemName:" + itemName + ", AttributeName:" + attributeName + " was not found");
                }
            }
        }

        /// <summary>
        /// Stores raw web-view bytes on the named item. Unknown names are logged and ignored.
        /// </summary>
        public void SetWebViewData(string fieldName, byte[] webViewData)
        {
            if (_cardItems == null)
            {
                return;
            }

            lock (_cardItems)
            {
                if (_cardItems.ContainsKey(fieldName))
                {
                    _cardItems[fieldName].WebViewData.Set(webViewData);
                }
                else
                {
                    DebugUtil.Log("SetWebViewData for fieldName:" + fieldName + " was not found");
                }
            }
        }

        /// <summary>
        /// A load error always allows closing. Otherwise any dirty or still-validating field blocks
        /// the close before base rules are consulted.
        /// </summary>
        protected override bool CanClosePage()
        {
            if (HasLoadDataFromRecordModelError)
            {
                return true;
            }

            var hasPendingChanges = GetAllFields().Any(field => field.IsDirty.Get() || field.IsValidateInProgress.Get());

            return !hasPendingChanges && base.CanClosePage();
        }

        public override OnlinePageModel CreateUpdatedClone()
        {
            // Fetches the row again first, so a record deleted meanwhile gives a null clone
            // instead of a copy.
            RecordModel.GetRow(true);

            return RecordModel.IsDeleted ? null : base.CreateUpdatedClone();
        }

        /// <summary>
        /// Tries three steps in order: the field's OnEnterScript, queued after pending validations;
        /// the named next field; and finally the next enabled, visible field that follows it.
        /// </summary>
        public void SelectNextFieldOnEnter(CardFieldModel fieldModel)
        {
            if (!string.IsNullOrEmpty(fieldModel.DalItem.OnEnterScript))
            {
                AppModel.Singleton.Queue.AddQueueCommands(
                    GetValidStateQueue(QueueCommand.BuildRunScriptOnRecordCommand(PageId, fieldModel.DalItem.OnEnterScript, fieldModel.RecordModel))
                );

                return;
            }

            if (!string.IsNullOrEmpty(fieldModel.DalItem.OnEnterNextFieldName))
            {
                var result = GetAllFields().FirstOrDefault(x => x.DalField.FieldName == fieldModel.DalItem.OnEnterNextFieldName);
                if (result != null)
                {
                    // When the named next field is the current one, focus is cleared and set again
                    // so the change is signalled even though it was already focused.
                    if (result.DalField.FieldName.Equals(fieldModel.DalField.FieldName))
                    {
                        result.HasFocus.Set(false);
                        result.HasFocus.Set(true);
                    }
                    else
                    {
                        result.HasFocus.Set(true);
                        // Unlike the fallback path below, this path does not signal the tab's
                        // selected field name.
                        if (result.DalField.Parent.Parent.TabIndex != SelectedTab.Get())
                        {
                            SelectedTab.Set(result.DalField.Parent.Parent.TabIndex);
                        }
                    }

                    return;
                }
            }

            // SkipWhile keeps the current field and everything after it, and Where drops the
            // current field. Example: fields A, B, C, D with B current and C disabled gives [D].
            // Focus never wraps back to earlier fields.
            var allFields = GetAllFields().SkipWhile(x => x.DalField.FieldName != fieldModel.DalField.FieldName)
                .Where(x => x.IsEnabled && x.Sfa.Visible
                    && x.DalField.FieldName != fieldModel.DalField.FieldName).ToArray();

            if (!allFields.Any())
            {
                // When no field follows, Enter only queues the pending validations.
                AppModel.Singleton.Queue.AddQueueCommands(GetValidStateQueue());

                return;
            }

            var newFocusModel = allFields.FirstOrDefault();
            if (newFocusModel != null)
            {
                if (newFocusModel.DalField.Parent.Parent.TabIndex != SelectedTab.Get())
                {
                    SelectedTab.Set(newFocusModel.DalField.Parent.Parent.TabIndex);
                }

                newFocusModel.HasFocus.Set(true);
                SendSignalToTabForSelectName(newFocusModel);
            }
        }

        public void SelectField(string fieldId)
        {
            var item = GetItemModel(fieldId);
            if (item != null)
            {
                // Switches tabs unconditionally. Focus is set only if the item does not already
                // have it.
                SelectedTab.Set(item.DalItem.Parent.Parent.TabIndex);

                if (!item.HasFocus.Get())
                {
                    item.HasFocus.Set(true);
                }

                SendSignalToTabForSelectName(item);
            }
        }

        private void SendSignalToTabForSelectName(CardItemModel cardItemModel)
        {
            // Only items owned by a CardLineModel pass their field name to the line's parent;
            // other owners get no signal.
            if (cardItemModel.OwnerModel is CardLineModel cardLineModel)
            {
                cardLineModel.Parent?.SelectedFieldId.Set(cardItemModel.DalItem.FieldName);
            }
        }

        internal CardItemModel GetItemModel(string fieldId)
        {
            var itemModels = new List<CardItemModel>();
            foreach (var cardLineModel in TabModels.SelectMany(tab => tab.Value.CardLineModels))
            {
                itemModels.AddRange(cardLineModel.ItemModels);
            }

            // Returns the first item in tab and line order with the field name, or null if none
            // matches.
            return itemModels.FirstOrDefault(x => x.DalItem.FieldName == fieldId);
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            // Attaches both handlers to every field. Unsubscribe detaches the same set, so the two
            // methods must stay symmetric.
            foreach (var item in from x in TabModels from y in x.Value.CardLineModels from item in y.ItemModels.OfType<CardFieldModel>() select item)
            {
                item.ValidationError += FieldModel_ValidationError;
                item.LoadDataFromRecordModelError += FieldModelOnLoadDataFromRecordModelError;
            }
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();

            foreach (var item in from x in TabModels from y in x.Value.CardLineModels from item in y.ItemModels.OfType<CardFieldModel>() select item)
            {
                item.ValidationError -= FieldModel_ValidationError;
                item.LoadDataFromRecordModelError -= FieldModelOnLoadDataFromRecordModelError;
            }
        }

        private void FieldModel_ValidationError(object sender, CardFieldModel.FieldValidationErrorArgs e)
        {
            var fieldModel = (CardFieldModel)sender;

            // Discards edits on other dirty fields that are not already validating, then moves to
            // the failing field's tab.
            foreach (var field in GetAllFields())
            {
                if (field.IsDirty.Get() && !field.IsValidateInProgress.Get())
                {
                    field.Reset();
                }
            }

            // Selects each tab whose lines contain the failing field. If several match, the last
            // one stays selected.
            foreach (var tab in TabModels.Values.SelectMany(tab => tab.CardLineModels, (tab, lineModel) => new { tab, lineModel })
                         .Where(a => a.lineModel.ItemModels.Contains(fieldModel)).Select(a => a.tab))
            {
                SelectedTab.Set(tab.TabIndex);
            }
        }

        private void FieldModelOnLoadDataFromRecordModelError(object sender, CardFieldModel.FieldValidationErrorArgs e)
        {
            DebugUtil.Log($"CardPageModel->FieldModelOnLoadDataFromRecordModelError, message:{e.ErrorMessage}, send and process error with Ui:{!HasLoadDataFromRecordModelError}");

            // Only the first load error is shown; later ones return early until the flag is
            // cleared.
            if (HasLoadDataFromRecordModelError)
            {
                return;
            }

            //We have to cancel the Queue here immediately so it doesn't processing any other commands
            AppModel.Singleton.Queue.CancelQueue();

            //We want to progress the error to the UI only once.
            //Since we run a scripts only when the cursor leaves the field we will sometimes get some other UI manipulation commands in the queue (like the setfocus back into the error field),
            //but since the field cannot receive focus because the dialog is blocking it, the field itself will again loose the focus and produce a second error,
            //which we need to ignore. Make sure the flag is only cleared after the card gets closed!
            HasLoadDataFromRecordModelError = true;

            // Dismissing the error dialog closes the card via Close(false, false).
            AppModel.Singleton.Dialogs.AddDialog(DialogManager.Dialog.CreateError(e.ErrorMessage, _ => Close(false, false)));
        }

        public override void ReadyToProcessOnFinishOpenUiManipulation()
        {
            base.ReadyToProcessOnFinishOpenUiManipulation();

            // Applies a pending selection, then resets SelectOnOpen to an empty field id with row
            // and position -1, so it is not applied again on a later open.
            if (!string.IsNullOrEmpty(SelectOnOpen.FieldId))
            {
                SelectField(SelectOnOpen.FieldId);
                SelectOnOpen = new QueueCommand.QueueParamsPageSelectField { FieldId = null, RowId = -1, Position = -1 };
            }
        }

        public override void ReadyToProcessOnOpenUIManipulation()
        {
        }

        public void ValidateFieldAndToggleGroupVisibility(string fieldName)
        {
            // The toggle command is queued after the validations of all dirty fields.
            var cmdList = GetValidStateQueue(QueueCommand.BuildCardPageToggleGroupVisibilityCommand(PageId, fieldName));
            AppModel.Singleton.Queue.AddQueueCommands(cmdList);
        }

        public override void Destroy()
        {
            // Base teardown runs first, then each tab, then the record model. The null-conditional
            // covers a card whose Init never created RecordModel.
            base.Destroy();
            foreach (var cardTabModel in TabModels)
            {
                cardTabModel.Value.Destroy();
            }

            TabModels.Clear();

            RecordModel?.Destroy();
            RecordModel = null;
        }
    }
}
