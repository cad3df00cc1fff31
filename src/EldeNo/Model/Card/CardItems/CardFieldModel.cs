using System;
using System.Collections.Generic;
using System.Linq;
using LannoVex.DAL;
using EldeNo.Dal.Page;
using EldeNo.Queueing;
using EldeNo.Tools;
using EldeNo.Model.BrarariaPage;

namespace EldeNo.Model.Card.CardItems {
    public abstract class CardFieldModel : CardItemModel {
        public class FieldValidationErrorArgs : EventArgs {
            public string ErrorMessage;
        }

        public readonly ModelDependencyProperty<bool> IsDirty = new ModelDependencyProperty<bool>(nameof(IsDirty));
        public readonly ModelDependencyProperty<bool> IsValidateInProgress = new ModelDependencyProperty<bool>(nameof(IsValidateInProgress), nameof(IsEnabled));
        public abstract object DirtyValue { get; }

        public DalField DalField { get; }
        public RecordDataModel RecordModel { get; private set; }

        public object Value;

        public event EventHandler<FieldValidationErrorArgs> ValidationError;
        public event EventHandler<FieldValidationErrorArgs> LoadDataFromRecordModelError;

        protected bool KeepsUserValueOnFailedValidate;

        public CardFieldModel(BrarariaPage.BrarariaPageModel parentPage, DalField dal) : base(parentPage, dal) {
            Value = null;
            DalField = dal;
            RegisterProperties(IsDirty, IsValidateInProgress);
        }

        public void Init(RecordDataModel recordModel) {
            RecordModel = recordModel;
            try {
                LoadDataFromRecordModel();
            } catch (InvalidCastException) {
                var dbType = Value == null ? "Null" : Value.GetType().Name;
                throw new Exception($"'{DalField.DataSourceFieldName}' ({DalField.FieldLayout}) is incompatible with '{DalField.NavFieldName}' ({dbType})");
            }
        }

        protected override void Subscribe() {
            base.Subscribe();
            HasFocus.AfterPropertyChanged += HasFocus_AfterPropertyChanged;
            RecordModel.ColumnContentChanged += RecordModel_ColumnContentChanged;
            AppModel.Singleton.Queue.QueueChanged += OnApplicationQueueChanged;
        }

        protected override void Unsubscribe() {
            base.Unsubscribe();

            if (ParentPage.HasLoadDataFromRecordModelError == false) {
                if (IsDirty.Get() || IsValidateInProgress.Get()) {
                    AppModel.Singleton.PageModels.SetCurrentPageHasNotValidatedFieldForUpdatePageModels();
                }
            }

            HasFocus.AfterPropertyChanged -= HasFocus_AfterPropertyChanged;
            RecordModel.ColumnContentChanged -= RecordModel_ColumnContentChanged;
            AppModel.Singleton.Queue.QueueChanged -= OnApplicationQueueChanged;
        }

        void OnApplicationQueueChanged(object sender, QueueEventArgs e) {
            var queue = (QueueManager)sender;
            var fieldModel = e.Command.Parameter as CardFieldModel;
            if (fieldModel != this) {
                return;
            }

            if (!e.Command.CanCheckFurtherConditions(ParentPage.PageId)) {
                return;
            }

            if (e.Command.Type == QueueCommandType.ValidateCardField) {
                //wait until the field actually sets IsDirty=true
                //needed because local webservice update from IsDirty=true won't happen unless the changes are observed in the field model (e.g. from ColumnContentChanged event). 
                var f = fieldModel.IsDirty.Get();

                queue.ExecuteQueueCommandAsync(e.Command,
                    result => {
                        if (!RecordModel.ValidateData(fieldModel.DalField, fieldModel.DirtyValue)) {
                            result.SetError("VALIDATE returned false");
                        }
                    }, result => {
                        switch (result.ExitedWith) {
                            case QueueCommandResult.ExitWithEnum.Success:
                                fieldModel.SetValidateSuccess();
                                break;
                            case QueueCommandResult.ExitWithEnum.Error:
                                ValidationError?.Invoke(fieldModel, new FieldValidationErrorArgs {
                                    ErrorMessage = result.Message
                                });
                                fieldModel.SetValidateError(result.Message);
                                break;
                            case QueueCommandResult.ExitWithEnum.Cancelled:
                                fieldModel.Reset();
                                break;
                        }
                    }, true);
            }
        }

        void RecordModel_ColumnContentChanged(object sender, ContentChangedEventArgs e) {
            if (e.ColumnName == DalField.NavFieldName && e.CurrentCallerMethod == CurrentCallerMethod.WINFORM) {
                if (IsValidateInProgress.Get() == false && IsDirty.Get() == false) {
                    LoadDataFromRecordModel();
                }
            } else if (e.CurrentCallerMethod == CurrentCallerMethod.ONLINEFIELDUPDATE || e.CurrentCallerMethod == CurrentCallerMethod.ONLINEFIELDINVALID) {
                if (e.CurrentDirtyColumns.Contains(DalField.DataSourceFieldName)) {
                    //whether to show the online field as up-to-date is handled by HasDepFieldMessage which specifies
                    //a message to be set from the web service. If it wasn't provided it doesn't make sense to show the field as up-to-date, since the
                    //message will contain that info. The listening from changes to IsPlausible though is still needed
                    DataIsUpToDate.Set(e.CurrentCallerMethod == CurrentCallerMethod.ONLINEFIELDUPDATE);
                }
            }
        }

        void HasFocus_AfterPropertyChanged(object sender, AfterModelDependencyPropertyChangedEventArgs<bool> e) {
            if (HasFocus.Get() == false && (this is CardCheckBoxModel) == false) {
                ValidateInQueueIfNecessary();
            }
        }

        public override bool IsEnabled {
            get {
                return base.IsEnabled && IsValidateInProgress.Get() == false;
            }
        }

        public virtual void LoadDataFromRecordModel() {
            //reject if validate is in progress, otherwise a race condition might occur 
            //where the we load the previous value for a value which is currently validating
            if (IsValidateInProgress.Get()) {
                DebugUtil.Log($"CardFieldModel->LoadDataFromRecordModel, stop loading because IsValidateInProgress == true, field type:{this.GetType().Name}");
                return;
            }

            var r = RecordModel.Data.Get();
            if (r == null) {
                LoadDataFromRecordModelError?.Invoke(this, new FieldValidationErrorArgs {
                    ErrorMessage = $"Dude, we're not getting anywhere here. The way the app is currently set up is not okay, so unfortunately we have to close this view. Please contact your developer for a solution. We are sorry for this inconvenience and will do our best to support you here. Field type:{this.GetType().Name}"
                });
                return;
            }

            Value = r[DalField.NavFieldName];
            IsDirty.Set(false);

            if (RecordModel.InitialOnlineFieldColumnDataIsUpToDate != null) {
                DataIsUpToDate.Set(RecordModel.InitialOnlineFieldColumnDataIsUpToDate
                    .FirstOrDefault(x => x.Key == DalField.DataSourceFieldName)
                    .Value);
            }
        }


        protected void ValidateInQueueIfNecessary() {
            if (IsValidateInProgress.Get()) {
                // skip validate if validate is in progress
                return;
            }

            if (!IsDirty.Get()) {
                Reset();
            } else {
                AppModel.Singleton.Queue.AddQueueCommands(GetValidateQueueCommand());
            }
        }

        public QueueCommand GetValidateQueueCommand() {
            DebugUtil.Log($"CardFieldModel->GetValidateQueueCommand, IsValidateInProgress = true, for type:{GetType().Name}, PageId:{ParentPage?.PageId ?? -1}");
            IsValidateInProgress.Set(true);
            return QueueCommand.BuildValidateCardFieldCommand(ParentPage.PageId, this);
        }

        void SetValidateSuccess() {
            DebugUtil.Log($"CardFieldModel->SetValidateSuccess, IsValidateInProgress = false, for type:{GetType().Name}");
            IsValidateInProgress.Set(false);
            LoadDataFromRecordModel();
        }

        protected virtual void SetValidateError(string message) {
            AppModel.Singleton.Queue.PauseQueue = true;
            AppModel.Singleton.Dialogs.AddDialog(
                DialogManager.Dialog.CreateError(message,
                    a => {
                        if (KeepsUserValueOnFailedValidate == false) {
                            Reset();
                        }
                        DebugUtil.Log($"CardFieldModel->SetValidateError, IsValidateInProgress = false, for type:{GetType().Name}");
                        IsValidateInProgress.Set(false);
                        HasFocus.Set(true);
                        AppModel.Singleton.Queue.CancelQueue();
                        AppModel.Singleton.Queue.PauseQueue = false;
                    })
            );
        }

        public void Reset() {
            DebugUtil.Log($"CardFieldModel->Reset, IsValidateInProgress = false, for type:{GetType().Name}");
            IsValidateInProgress.Set(false);
            LoadDataFromRecordModel();
        }

        public override void Destroy() {
            base.Destroy();
            RecordModel?.Destroy();
            RecordModel = null;
            IsValidateInProgress.Destroy();
            IsDirty.Destroy();
            if (ValidationError != null) {
                foreach (var d in ValidationError.GetInvocationList()) {
                    try {
                        var e = (EventHandler<FieldValidationErrorArgs>)d;
                        ValidationError -= e;
                    } catch (Exception e) {
                        DebugUtil.LogError($"CardFieldModel->Destroy, exception:{e.Message}, stack:{e.StackTrace}");
                    }
                }
            }
        }
    }
}
