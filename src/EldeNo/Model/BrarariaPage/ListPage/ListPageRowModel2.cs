/*
 * Models one row of a list page. The constructor builds a CardItemModel for each item on the first
 * tab of the parent's DalElement, binds the models to the record at the given position, and then
 * records the editable fields in navigation order. The tab checks, NextPrimaryFieldId and the
 * selectable-field queries all read that ordered list. Subscribe and Unsubscribe add the row to
 * the parent's Cache and remove it, and they hook the item events so that focus changes and
 * validation errors become field selections on the parent. The Sfa methods reset or set attribute
 * values on items found by FieldName.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EldeNo.Dal.Page;
using EldeNo.Model.Card;
using EldeNo.Model.Card.CardItems;

namespace EldeNo.Model.BrarariaPage.ListPage
{
    public class ListPageRowModel2 : BaseModel
    {
        public readonly int Position;
        public readonly ListPageModel ParentListPageModel;
        public readonly RecordDataModel RecordModel;
        private readonly DalElement _dalElement;
        private List<List<CardItemModel>> _groupedItemModels;
        /// <summary>
        /// Filled only while the grouped models are built, in definition order. Primary entries
        /// have IsPrimary set, and the linked entries that follow them name their primary in
        /// LinkedWithFieldName.
        /// </summary>
        private readonly List<EditableField> _editableBaseDefinition = new List<EditableField>(); 

        /// <summary>
        /// Returns true when any entry comes after the current one. For [A,B,C] with current B,
        /// SkipWhile leaves [B,C] and C gives true. Current C leaves [C], which gives false. An
        /// unknown id leaves nothing, which also gives false.
        /// </summary>
        public bool CheckNextFieldForForwardTabKeyHandling(string currentFieldId)
        {
            return _editableBaseDefinition
                .SkipWhile(x => x.FieldName != currentFieldId)
                .Any(x => x.FieldName != currentFieldId);
        }

        /// <summary>
        /// Returns true when any entry comes before the current one. For [A,B,C] with current A the
        /// result is false, and with current C it is true because of [A,B]. An unknown id keeps
        /// every entry, so the result is true whenever the list is not empty.
        /// </summary>
        public bool CheckNextFieldForBackwardsTabKeyHandling(string currentFieldId)
        {
            return _editableBaseDefinition
                .TakeWhile(x => x.FieldName != currentFieldId)
                .Any(x => x.FieldName != currentFieldId);
        }

        /// <summary>
        /// Keyed by DataSourceFieldName plus FieldName. Dictionary.Add throws if an equal
        /// ModelIdentifier is already present.
        /// </summary>
        public readonly Dictionary<ModelIdentifier, CardItemModel> ItemModels = new Dictionary<ModelIdentifier, CardItemModel>();

        public ListPageRowModel2(ListPageModel parentListPageModel, int position)
        {
            ParentListPageModel = parentListPageModel;
            _dalElement = ParentListPageModel.DalElement;

            // Only the first tab supplies items. First throws if Tabs is empty.
            var valueTabModelLines = _dalElement.Tabs.First();

            // build fields
            var allDalItems = valueTabModelLines.Value.DalLines.SelectMany(line => line.DalItems).Where(i => i != null);
            foreach (var dalItem in allDalItems)
            {
                var model = CardItemHelper.GetModel(ParentListPageModel, dalItem);
                if (model == null)
                {
                    // Any item that CardItemHelper cannot map stops the whole row from being
                    // built.
                    throw new Exception(" not supported field layout, field name: \"" + dalItem.FieldName + "\"");
                }
                model.OwnerModel = this;
                ItemModels.Add(new ModelIdentifier()
                {
                    DataSourceFieldName = dalItem.DataSourceFieldName,
                    FieldName = dalItem.FieldName
                }, model);

                var fieldModel = model as CardFieldModel;
                if (fieldModel != null)
                {
                    // Chains each field's subscriptions to this row's Subscriptions, and the
                    // record is chained the same way below.
                    fieldModel.Subscriptions.BindToParentHandler(Subscriptions);
                }
            }

            // The record is created only after the item models exist, because it is given this
            // row. A deleted record throws IndexOutOfRangeException, so callers must treat a
            // deleted position as out of range.
            RecordModel = ParentListPageModel.CreateRecordDataModel(position, this);
            if (RecordModel.IsDeleted)
            {
                throw new IndexOutOfRangeException("Tried to access ListPage-Record on Position: " + position);
            }

            // Fields and buttons are bound to the record only after the deleted-record check has
            // passed.
            foreach (var fieldModel in ItemModels.Values.OfType<CardFieldModel>())
            {
                fieldModel.Init(RecordModel);
            }

            foreach (var buttonModel in ItemModels.Values.OfType<CardButtonModel>())
            {
                buttonModel.Init(RecordModel);
            }

            Position = position;

            RecordModel.Subscriptions.BindToParentHandler(Subscriptions);

            // Runs last, once all item models exist and are initialized, because it looks them up
            // and reads their Sfa.EditViewVisible.
            BuildGroupedItemModels(parentListPageModel.EditableDalLineBaseDefinitions);
        }

        private void FieldModel_ValidationError(object sender, CardFieldModel.FieldValidationErrorArgs e)
        {
            var fieldModel = (CardFieldModel) sender;
            ParentListPageModel.SetSelectedField(fieldModel, true);
        }

        /// <summary>
        /// Reacts only to HasFocus changes. When a field, launch button or button gains focus and
        /// is not already the parent's SelectedField, the parent queues a selection by record
        /// position and field name. For a plain button this happens only when it has a record.
        /// </summary>
        private void FieldModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HasFocus")
            {
                if (sender is CardFieldModel)
                {
                    var fieldModel = (CardFieldModel)sender;
                    if (fieldModel.HasFocus.Get() && !ReferenceEquals(ParentListPageModel.SelectedField, fieldModel))
                    {
                        ParentListPageModel.QueueSelectField(fieldModel.RecordModel.Position, fieldModel.DalField.FieldName);
                    }
                }

                if (sender is CardLaunchButtonModel)
                {
                    var reportLaunchModel = (CardLaunchButtonModel)sender;
                    if (reportLaunchModel.HasFocus.Get() && !ReferenceEquals(ParentListPageModel.SelectedField, reportLaunchModel))
                    {
                        ParentListPageModel.QueueSelectField(reportLaunchModel.RecordModel.Position, reportLaunchModel.DalItem.FieldName);
                    }
                }

                if (sender is CardButtonModel)
                {
                    var cardButtonModel = (CardButtonModel)sender;
                    if (cardButtonModel.HasFocus.Get() && cardButtonModel.RecordModel != null && !ReferenceEquals(ParentListPageModel.SelectedField, cardButtonModel))
                    {
                        ParentListPageModel.QueueSelectField(cardButtonModel.RecordModel.Position, cardButtonModel.DalItem.FieldName);
                    }
                }
            }
        }
        
        /// <summary>
        /// Matches by FieldName alone and takes the first match. An unknown id gives a default pair
        /// with a null Value and is skipped. The paused notifies are released by
        /// SfaExecutePausedNotifies, which clears RetainNotifies on every item and not only on
        /// those reset here.
        /// </summary>
        public void SfaResetValuesAndPauseNotifies(IEnumerable<string> fieldIds)
        {
            if (ItemModels == null || ItemModels.Any() == false)
            {
                return; 
            }

            foreach (var keyValue in fieldIds.Select(x => ItemModels.FirstOrDefault(f => f.Key.FieldName == x)))
            {
                if (keyValue.Value != null)
                {
                    keyValue.Value.Sfa.RetainNotifies = true;
                    keyValue.Value.Sfa.ResetValues();
                }
            }
        }

        public void SfaExecutePausedNotifies()
        {
            if (ItemModels == null || ItemModels.Any() == false)
            {
                return;
            }

            foreach (var keyValue in ItemModels)
            {
                keyValue.Value.Sfa.RetainNotifies = false;
            }
        }

        /// <summary>
        /// Sets the attribute only on the first item with that FieldName and does nothing if there
        /// is none.
        /// </summary>
        public void SetSfa(string fieldName, string attributeName, object attributeValue, bool sfaValuePerScriptCall = false)
        {
            if (ItemModels != null && ItemModels.Any(x => x.Key.FieldName == fieldName))
            {
                ItemModels.FirstOrDefault(x => x.Key.FieldName == fieldName).Value.Sfa.SetValue(attributeName, attributeValue, sfaValuePerScriptCall);
            }
        }

        /// <summary>
        /// Does nothing when the element has no short-press action. Otherwise RowRunActionClick
        /// first makes this row the focused row and then queues the script.
        /// </summary>
        public void ShortClick()
        {
            if (!string.IsNullOrEmpty(_dalElement.ShortPressAction))
            {
                RowRunActionClick(_dalElement.ShortPressAction);
            }
        }

        /// <summary>
        /// Unlike ShortClick, this queues the script without changing the focused row.
        /// </summary>
        public void DirectLinkClick()
        {
            if (!string.IsNullOrEmpty(_dalElement.DirectLinkScriptAction))
            {
                ParentListPageModel.EnqueueScriptOnRecord(_dalElement.DirectLinkScriptAction, RecordModel);
            }
        }

        /// <summary>
        /// Unsubscribe must mirror these registrations exactly, otherwise handlers stay attached
        /// and the row stays in the Cache.
        /// </summary>
        protected override void Subscribe()
        {
            base.Subscribe();
            ParentListPageModel.Cache.Add(this);
            foreach (var keyValue in ItemModels)
            {
                keyValue.Value.PropertyChanged += FieldModel_PropertyChanged;
                var fieldModel = keyValue.Value as CardFieldModel;
                if (fieldModel != null)
                {
                    fieldModel.ValidationError += FieldModel_ValidationError;
                }
            }
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            ParentListPageModel.Cache.Remove(this);
            foreach (var keyValue in ItemModels)
            {
                keyValue.Value.PropertyChanged -= FieldModel_PropertyChanged;
                var fieldModel = keyValue.Value as CardFieldModel;
                if (fieldModel != null)
                {
                    fieldModel.ValidationError -= FieldModel_ValidationError;
                }
            }
        }

        public void RowRunActionClick(string actionCode)
        {
            ParentListPageModel?.SetFocusedRowId(RecordModel.RowId);
            ParentListPageModel?.EnqueueScriptOnRecord(actionCode, RecordModel);
        }

        /// <summary>
        /// Flattens the editable line definitions. Each item that is not linked to the previous one
        /// starts a group made of that item and the linked items right after it. For [A, A1 linked,
        /// B button, C linked], the result is one group [A, A1], because the button B returns null
        /// and C only belongs to B's group.
        /// </summary>
        private void BuildGroupedItemModels(IEnumerable<IEnumerable<DalItem>> editableDalLineDefinitions)
        {
            var definitions = editableDalLineDefinitions.SelectMany(x => x).ToList();
            _groupedItemModels = new List<List<CardItemModel>>();
            foreach (var currentLineDefinition in definitions.Where(y => y.LinkWithPreviousField == false))
            {
                List<CardItemModel> linkedModels = new List<CardItemModel>();
                var currentModels = GetAllLinkedModels(definitions, currentLineDefinition);

                if (currentModels != null)
                {
                    linkedModels.AddRange(currentModels);
                }

                if (linkedModels.Any())
                {
                    _groupedItemModels.Add(linkedModels);
                }
            }
        }

        public List<List<CardItemModel>> GetGroupedItemModels => _groupedItemModels;

        /// <summary>
        /// Returns null for items that cannot be shown in the edit view and for main models whose
        /// EditViewVisible is false, and in that case the items linked to it are left out too. Also
        /// adds to _editableBaseDefinition as a side effect.
        /// </summary>
        private List<CardItemModel> GetAllLinkedModels(IEnumerable<DalItem> editableDalLineDefinitions, DalItem currentDalItem)
        {
            if (CheckCanBeSelectedAsVisibleInEditView(currentDalItem) == false)
            {
                return null;
            }

            var linkedModels = new List<CardItemModel>();

            var mainModel = GetItemModel(currentDalItem);

            if (mainModel.Sfa.EditViewVisible == false)
            {
                return null;
            }

            _editableBaseDefinition.Add(
                new EditableField
                {
                    IsPrimary = true,
                    FieldName = currentDalItem.FieldName
                });
            linkedModels.Add(mainModel);

            // get following fields to check if they are linked
            var enumerable = editableDalLineDefinitions.ToList();
            // Starts right after the current item, found with IndexOf, and stops at the first item
            // that is not linked to the previous one.
            foreach (var languageField in enumerable.Skip(enumerable.ToList().IndexOf(currentDalItem) + 1))
            {
                if (languageField.LinkWithPreviousField == false)
                {
                    break;
                }

                var subModel = GetItemModel(languageField);
                // The main model is set on every linked model, even when that model is hidden and
                // so left out of the group.
                subModel.EditableListMainModelForLinkedWithPreviousModel = mainModel;
                if (subModel.Sfa.EditViewVisible)
                {
                    linkedModels.Add(subModel);
                    _editableBaseDefinition.Add(new EditableField
                    {
                        FieldName = languageField.FieldName,
                        LinkedWithFieldName = currentDalItem.FieldName
                    });
                }
            }

            return linkedModels;
        }

        private bool CheckCanBeSelectedAsVisibleInEditView(DalItem dalItem)
        {
            var fieldLayout = dalItem.FieldLayout;
            if (fieldLayout == ElementFieldEnums.FieldLayout.TextArea ||
                fieldLayout == ElementFieldEnums.FieldLayout.Picture)
            {
                return false;
            }

            if (dalItem is DalButton)
            {
                return false;
            }

            if (dalItem is DalLaunchButton)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the model whose DalItem is == to the given item, or returns null if there is none.
        /// </summary>
        private CardItemModel GetItemModel(DalItem dalItem)
        {
            return ItemModels.FirstOrDefault(x => x.Value.DalItem == dalItem).Value;
        }


        public IEnumerable<string> EditableFieldIds => _editableBaseDefinition.Select(x => x.FieldName);

        /// <summary>
        /// Looks only at primary fields, and applies the enabled check only when onlyEnabledFields
        /// is true. For primaries [A,B,C] with B disabled and onlyEnabledFields true, Left from C
        /// gives A and Right from A gives C. Up and Down keep the current field if it is primary.
        /// Other cases, and a search that finds nothing, return "".
        /// </summary>
        public string NextPrimaryFieldId(string currentFieldName, ListPageModel.SelectFieldDirection direction, bool onlyEnabledFields = false)
        {
            switch (direction)
            {
                case ListPageModel.SelectFieldDirection.Left:
                {
                    var fieldId = PrimaryEditableFieldIds
                        .TakeWhile(x => x != currentFieldName)
                        .Where(x => CheckPrimaryFieldIsEnabled(x, !onlyEnabledFields))
                        .LastOrDefault(x => x != currentFieldName);
                    if (!string.IsNullOrEmpty(fieldId))
                    {
                        return fieldId;
                    }
                    break;
                }
                case ListPageModel.SelectFieldDirection.Right:
                {
                    var fieldId = PrimaryEditableFieldIds
                        .SkipWhile(x => x != currentFieldName)
                        .Where(x => CheckPrimaryFieldIsEnabled(x, !onlyEnabledFields))
                        .FirstOrDefault(x => x != currentFieldName);
                    if (!string.IsNullOrEmpty(fieldId))
                    {
                        return fieldId;
                    }
                    break;
                }
                case ListPageModel.SelectFieldDirection.Up:
                case ListPageModel.SelectFieldDirection.Down:
                    if (PrimaryEditableFieldIds.Any(x => x == currentFieldName))
                    {
                        return currentFieldName;
                    }
                    break;
                case ListPageModel.SelectFieldDirection.FirstAndDown:
                    // Can return null instead of "" when no primary field passes the check.
                    return PrimaryEditableFieldIds.FirstOrDefault(x => CheckPrimaryFieldIsEnabled(x, !onlyEnabledFields));
            }

            return "";
        }

        /// <summary>
        /// When disableCheck is true every field passes. Otherwise the field must have an item
        /// model, and that model must be enabled.
        /// </summary>
        private bool CheckPrimaryFieldIsEnabled(string fieldName, bool disableCheck)
        {
            if (disableCheck)
            {
                return true;
            }

            var model = ItemModels.FirstOrDefault(x => x.Value.DalItem.FieldName == fieldName);
            return model.Value != null && model.Value.IsEnabled;
        }

        /// <summary>
        /// Returns the item models linked to a main field, with null for any linked name that has
        /// no model.
        /// </summary>
        public IEnumerable<CardItemModel> GetAllLinkedItemModels(string mainFieldName)
        {
            return _editableBaseDefinition.Where(x => x.LinkedWithFieldName == mainFieldName)
                .Select(x => ItemModels.FirstOrDefault(y => y.Value.DalItem.FieldName == x.FieldName).Value);
        }

        public IEnumerable<string> PrimaryEditableFieldIds =>
            _editableBaseDefinition.Where(x => x.IsPrimary).Select(y => y.FieldName);

        public bool FieldIsSelectable(string fieldName)
        {
            return EditableFieldIds.Any(x => x == fieldName);
        }

        /// <summary>
        /// Null when the row has no editable fields.
        /// </summary>
        public string GetFallBackFirstSelectableFieldId => EditableFieldIds.FirstOrDefault();

        public bool CheckHasEditableAndShowFieldNames => EditableFieldIds.Any();
    }

    /// <summary>
    /// One entry per field in the row's keyboard navigation order.
    /// </summary>
    internal class EditableField
    {
        public string FieldName { get; set; }
        public bool IsPrimary { get; set; }
        public string LinkedWithFieldName { get; set; }
    }
}
