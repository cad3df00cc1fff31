using System;
using System.Collections.Generic;
using LannoVex;
using EldeNo.Model;
using EldeNo.Model.BrarariaPage;

namespace EldeNo.Queueing
{
    public class QueueCommand
    {
        #region StaticReadonlyVariables
        public static int APPLICATION_PAGE_ID = -1;
        
        #endregion

        public int Counter;
        public bool IsRunning;
        public bool IsFinished;
        public object Parameter;
        public bool Cancelled;
        public bool CanCheckFurtherConditions(int pageId)
        {
            return pageId == ExecuteOnPageId;
        }
        public QueueCommandType Type { get; }
        public bool IsUserCommand { get; }
        public bool IsUiBlocking { get; private set; }
        public int ExecuteOnPageId = APPLICATION_PAGE_ID;

        private static int counter = 0;

        private QueueCommand(QueueCommandType type, bool isUserCommand)
        {
            Type = type;
            IsUserCommand = isUserCommand;

            counter++;
            Counter = counter;
        }

        public QueueCommand EnableUiBlocking()
        {
            IsUiBlocking = true;
            return this;
        }

        public static QueueCommand BuildListPageSelectField(int pageId, int position, string fieldId)
        {
            return new QueueCommand(QueueCommandType.ListPageSelectField, true)
            {
                ExecuteOnPageId = pageId,
                Parameter = new QueueParamsPageSelectField() { Position = position, FieldId = fieldId }
            };
        }
        public static QueueCommand BuildShowFieldPicker(int pageId, Model.Card.CardItems.CardFieldModel fieldModel)
        {
            return new QueueCommand(QueueCommandType.ShowFieldPicker, true)
            {
                ExecuteOnPageId = pageId,
                Parameter = fieldModel
            };
        }
        public static QueueCommand BuildSyncCommand()
        {
            return new QueueCommand(QueueCommandType.Sync, true);
        }
        public static QueueCommand BuildListPageEditModeToggleCommand(int pageId)
        {
            return new QueueCommand(QueueCommandType.ListPageToggleEditMode, true)
            {
                ExecuteOnPageId = pageId
            };
        }
        public static QueueCommand BuildListPageShowSortCommand(int pageId)
        {
            return new QueueCommand(QueueCommandType.ListPageShowSort, true)
            {
                ExecuteOnPageId = pageId
            };
        }
        public static QueueCommand BuildListPageShowFilterCommand(int pageId)
        {
            return new QueueCommand(QueueCommandType.ListPageShowFilter, true)
            {
                ExecuteOnPageId = pageId
            };
        }
        public static QueueCommand BuildPageShowPageMenuCommand(int pageId)
        {
            return new QueueCommand(QueueCommandType.PageShowPageMenu, true)
            {
                ExecuteOnPageId = pageId
            };
        }
        public static QueueCommand BuildPageDirectSortMenuCommand(int pageId, string fieldName, bool isAscending)
        {
            return new QueueCommand(QueueCommandType.DirectSort, true)
            {
                ExecuteOnPageId = pageId,
                Parameter = new QueueParamsBuildListPageDirectSort() { FieldName = fieldName, IsAscending = isAscending }
            };
        }
        public static QueueCommand BuildListPageGoToRecCommand(int pageId, int position, long rowId, string fieldId)
        {
            return new QueueCommand(QueueCommandType.ListPageGoToRec, true)
            {
                ExecuteOnPageId = pageId,
                Parameter = new QueueParamsPageSelectField() { Position = position, RowId = rowId, FieldId = fieldId }
            };
        }
        public static QueueCommand BuildListPageDeselectAndCloseEditableMiniCardCommand(int pageId)
        {
            return new QueueCommand(QueueCommandType.ListPageDeselectAndCloseEditableMiniCard, true)
            {
                ExecuteOnPageId = pageId
            };
        }
        public static QueueCommand BuildListPageRunButtonScriptOnRecordCommand(int pageId, int position, long rowId, string scriptCode, Dictionary<string,object> extendedInfo = null)
        {
            return new QueueCommand(QueueCommandType.ListPageRunButtonScriptOnRecord, true)
            {
                ExecuteOnPageId = pageId,
                Parameter = new QueueParamsBuildListPageRunButtonScriptOnRecord() { Position = position, RowId = rowId, ScriptCode = scriptCode, ExtendedInfo = extendedInfo }
            };
        }
        public static QueueCommand BuildRefreshPageAfterScalingChangedPageCommand(int pageId, double scaleFactor)
        {
            return new QueueCommand(QueueCommandType.RefreshPageAfterScalingChanged, true)
            {
                ExecuteOnPageId = pageId,
                Parameter = scaleFactor
            };
        }
        public static QueueCommand BuildLogoutCommand()
        {
            return new QueueCommand(QueueCommandType.Logout, true);
        }
        public static QueueCommand BuildUpdateMainMenuBackgroundImageCommand(int pageId)
        {
            return new QueueCommand(QueueCommandType.UpdateMainMenuBackgroundImage, false)
            {
                ExecuteOnPageId = pageId
            };
        }
        public static QueueCommand BuildLogoutConfirmationCommand(int pageId, bool runTriggers, bool isUserCommand)
        {
            return new QueueCommand(QueueCommandType.LogoutConfirmation, isUserCommand)
            {
                ExecuteOnPageId = pageId,
                Parameter = runTriggers
            };
        }
        public static QueueCommand BuildValidateCardFieldCommand(int pageId, Model.Card.CardItems.CardFieldModel fieldModel)
        {
            return new QueueCommand(QueueCommandType.ValidateCardField, false)
            {
                ExecuteOnPageId = pageId,
                Parameter = fieldModel
            };
        }
        public static QueueCommand BuildLoadBrarariaPageModelCommand(int pageId, string pageCode, LannoVex.UI.UITable pageTable, LannoVex.UI.UITable sourceTable, string selectFieldIdOnOpen, int selectRowPosOnOpen, long selectRowIdOnOpen, int overridePageTheme, long openWithRowId, Model.PageModel.PageOrientation orientation)
        {
            return new QueueCommand(QueueCommandType.LoadBrarariaPageModel, false)
            {
                ExecuteOnPageId = APPLICATION_PAGE_ID,
                Parameter = new QueueParamsBuildBrarariaPageModel
                {
                    PageId = pageId,
                    PageCode = pageCode,
                    PageTable = pageTable,
                    SourceTable = sourceTable,
                    SelectOnOpen = new QueueParamsPageSelectField()
                    {
                        FieldId = selectFieldIdOnOpen,
                        Position = selectRowPosOnOpen,
                        RowId = selectRowIdOnOpen
                    },
                    OverridePageTheme = overridePageTheme,
                    OpenWithRowId = openWithRowId,
                    Orientation = orientation
                }
            };
        }
        public static QueueCommand BuildLoadMainMenuPageModelCommand(int pageId)
        {
            return new QueueCommand(QueueCommandType.LoadMainMenuModel, false)
            {
                ExecuteOnPageId = APPLICATION_PAGE_ID,
                Parameter = pageId
            };
        }
        public static QueueCommand BuildShowPageWindowCommand(int pageId)
        {
            return new QueueCommand(QueueCommandType.ShowPageWindow, false)
            {
                ExecuteOnPageId = APPLICATION_PAGE_ID,
                Parameter = pageId
            };
        }
        public static QueueCommand BuildClosePageCommand(int pageId, bool isUserCommand)
        {
            return new QueueCommand(QueueCommandType.ClosePage, isUserCommand)
            {
                ExecuteOnPageId = pageId
            };
        }
        public static QueueCommand BuildGoHomePageCommand(int pageId, bool isUserCommand)
        {
            return new QueueCommand(QueueCommandType.GoHome, isUserCommand)
            {
                ExecuteOnPageId = pageId
            };
        }
        public static QueueCommand BuildPageReloadCommand(int pageId, bool isUserCommand)
        {
            return new QueueCommand(QueueCommandType.PageReload, isUserCommand)
            {
                ExecuteOnPageId = pageId
            };
        }
        public static QueueCommand BuildRunScriptOnPageCommand(int executeOnPageId, string actionCode, object[] extendedInfo = null, bool isUserCommand = true)
        {
            if (string.IsNullOrEmpty(actionCode))
            {
                throw new Exception("No action code given");
            }

            DebugUtil.Log($"BuildRunScriptOnPageCommand:{actionCode}, onPageId:{executeOnPageId}");
            return new QueueCommand(QueueCommandType.RunScriptOnPage, isUserCommand)
            {
                ExecuteOnPageId = executeOnPageId,
                Parameter = new QueueParamsRunScriptOnPage
                {
                    ActionCode = actionCode,
                    ExtendedInfo = extendedInfo,
                }
            };
        }
        public static QueueCommand BuildRunScriptOnPageWithParameter(int executeOnPageId, string actionCode, Dictionary<string, object> data, bool isUserCommand = true)
        {

            return new QueueCommand(QueueCommandType.RunScriptOnRecordWithParameter, isUserCommand)
            {
                ExecuteOnPageId = executeOnPageId,
                Parameter = new QueueParamsRunScriptOnPageWithParameter
                {
                    ActionCode = actionCode,
                    Data = data,
                }
            };
        }

        public static QueueCommand BuildRunLaunchUriOnPageCommand(int executeOnPageId, Func<System.Uri> getUri, bool isUserCommand = true)
        {
            if (getUri == null)
            {
                throw new Exception("No action given");
            }

            DebugUtil.Log($"BuildRunLaunchUriOnPageCommand");
            return new QueueCommand(QueueCommandType.LaunchUriOnPage, isUserCommand)
            {
                ExecuteOnPageId = executeOnPageId,
                Parameter = getUri,
            };
        }
        public static QueueCommand BuildRunScriptOnRecordCommand(int executeOnPageId, string actionCode, RecordDataModel record)
        {
            if (actionCode == null)
            {
                throw new Exception("No action code given");
            }

            return new QueueCommand(QueueCommandType.RunScriptOnRecord, true)
            {
                ExecuteOnPageId = executeOnPageId,
                Parameter = new QueueParamsRunScriptOnRecord
                {
                    ActionCode = actionCode,
                    Record = record,
                }
            };
        }
        public static QueueCommand BuildDeselectFieldCommand(int executeOnPageId)
        {
            return new QueueCommand(QueueCommandType.ListPageDeselectField, true)
            {
                ExecuteOnPageId = executeOnPageId,
                Parameter = null
            };
        }
        public static QueueCommand BuildCardPageToggleGroupVisibilityCommand(int executeOnPageId, string groupFieldName)
        {
            return new QueueCommand(QueueCommandType.CardPageToggleGroupVisibility, true)
            {
                ExecuteOnPageId = executeOnPageId,
                Parameter = groupFieldName,
            };
        }

        public struct QueueParamsPageSelectField
        {
            public int Position;
            public string FieldId;
            public long RowId;
        }
        public struct QueueParamsBuildListPageDirectSort
        {
            public string FieldName;
            public bool IsAscending;
        }
        public struct QueueParamsBuildListPageRunButtonScriptOnRecord
        {
            public int Position;
            public string ScriptCode;
            public long RowId;
            public Dictionary<string, object> ExtendedInfo;
        }
        public struct QueueParamsBuildBrarariaPageModel
        {
            public int PageId;
            public string PageCode;
            public LannoVex.UI.UITable PageTable;
            public LannoVex.UI.UITable SourceTable;
            public QueueParamsPageSelectField SelectOnOpen;
            public int OverridePageTheme;
            public long OpenWithRowId;
            public Model.PageModel.PageOrientation Orientation;
        }

        public struct QueueParamsRunScriptOnPage
        {
            public string ActionCode;
            public object[] ExtendedInfo;
        }
        public struct QueueParamsRunScriptOnPageWithParameter
        {
            public string ActionCode;
            public Dictionary<String, object> Data;
        }

        public struct QueueParamsRunScriptOnRecord
        {
            public string ActionCode;
            public RecordDataModel Record;
        }
    }
}
