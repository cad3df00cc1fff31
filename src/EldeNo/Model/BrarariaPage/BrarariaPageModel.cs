/*
 * Base model for pages built from a DalPage definition. The constructor copies the page flags and
 * promoted menu items, marks every item whose data source field is one of the page table's online
 * field names as online and read-only, and prepares the first element's after-get-record script
 * with a trailing ";". Init checks that the after-get-record action code exists for pages that are
 * not list pages. Subscribe and Unsubscribe attach the page to its table and to the application
 * queue. The queue handler runs record scripts and card section toggles once they reach the queue,
 * and closing enqueues the close-page script when triggers run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LannoVex;
using LannoVex.DAL;
using LannoVex.UI;
using EldeNo.Dal.Page;
using EldeNo.ImportedCode;
using EldeNo.Model.BrarariaPage.ListPage;
using EldeNo.Model.Card;
using EldeNo.Model.Card.CardItems;
using EldeNo.Queueing;
using EldeNo.Script;
using EldeNo.Tools;
using Newtonsoft.Json.Linq;

#pragma warning disable 1591

namespace EldeNo.Model.BrarariaPage
{
    public abstract class BrarariaPageModel : OnlinePageModel
    {
        public readonly UITable PageTable;
        public readonly UITable SourceTable;

        public readonly DalElement DalElement;
        public readonly DalPage Dal;

        public readonly List<string> PresentedOnlineFields;

        public readonly List<BrarariaMenuDataItem> PromotedMenuItems;

        internal readonly DalElement FirstDalElement;

        internal readonly byte[] OnAfterGetRecordScript;

        /// <summary>
        /// True only when the list is non-null and holds at least one entry.
        /// </summary>
        public bool HasPromotedMenuItems =>
            PromotedMenuItems != null && PromotedMenuItems.Any();

        public int PageTableId()
        {
            // Returns -1 when there is no page table.
            return PageTable?.GetTableId() ?? -1;
        }

        public readonly ModelDependencyProperty<ContentChangedEventArgs> PageTableContentChanged =
            new ModelDependencyProperty<ContentChangedEventArgs>("PageTableContentChanged");

        public long OpenWithRowId = -1;

        public BrarariaPageModel(AppModel parent, int pageId, string pageCode, DalPage dal, UITable pageTable,
            UITable sourceTable, PageOrientation orientation) : base(parent, pageId, pageCode, dal.Title, dal.ThemeId,
            orientation)
        {
            Dal = dal;
            PageTable = pageTable;
            // Null-conditional because pageTable may be null; the sorting snapshot is taken once,
            // at construction.
            PageTable?.CreateSortingSnapshot();
            SourceTable = sourceTable;
            PageCode = pageCode;

            HasPageSort = dal.HasPageSort;
            HasPageMenu = dal.HasPageMenu;
            HasPageFilter = dal.HasPageFilter;

            PromotedMenuItems = dal.PromotedMenuItems;

            // FirstOrDefault on an empty element map yields a default pair, so DalElement is null
            // for a page without elements.
            DalElement = dal.Elements.FirstOrDefault().Value;

            // page content property
            RegisterProperties(PageTableContentChanged);

            PresentedOnlineFields = new List<string>();

            // find table columns which should be presented online
            var onlineFields =
                dal.Elements.SelectMany(x => x.Value.Tabs.SelectMany(y => y.Value.DalLines.SelectMany(z =>
                    z.DalItems.Where(l => PageTable != null && PageTable.OnlineFieldNames.Contains(l.DataSourceFieldName)))));

            // Materialized once so that the flagging and the name list below work on the same
            // items instead of re-running the query.
            var presentedFields = onlineFields as DalItem[] ?? onlineFields.ToArray();
            if (presentedFields.Any())
            {
                // disable changes to columns (this will be also checked by parsing algorithm)
                if (presentedFields.All(x =>
                {
                    x.IsOnlineField = true;
                    x.IsReadOnly = true;
                    return x.IsOnlineField;
                }))
                {
                    PresentedOnlineFields.AddRange(presentedFields.Select(x => x.DataSourceFieldName));
                }
            }

            // Same first element as DalElement, but null-safe on Dal and Elements as well.
            FirstDalElement = Dal?.Elements?.FirstOrDefault().Value;

            if (FirstDalElement != null && !string.IsNullOrEmpty(FirstDalElement.OnAfterGetRecordActionCode))
            {
                // Stays null when the first element has no after-get-record action code; otherwise
                // holds the built script bytes followed by a UTF-8 ";".
                OnAfterGetRecordScript =
                    TableManagerHelper
                        .BuildCompleteScript(FirstDalElement.OnAfterGetRecordActionCode)
                        .Concat(System.Text.Encoding.UTF8.GetBytes(";"))
                        .ToArray();
            }
        }

        public int OnDemandPageTableCount
        {
            get
            {
                // Yields 0 for a missing or disposed table, so callers need no separate check.
                if (PageTable == null || PageTable.IsDisposed) return 0;

                return PageTable.COUNT();
            }
        }

        public override void Init(bool isCloneProcess)
        {
            base.Init(isCloneProcess);

            if (DalElement != null && !string.IsNullOrEmpty(DalElement.OnAfterGetRecordActionCode))
            {
                // List pages return before the action code lookup.
                if (Dal.PageType == DalPage.BrarariaPageType.ListPage) return;

                // The using declaration disposes the lookup table when Init returns.
                using var table = new UITable("ACF Action Code");
                var cand = table.GET(DalElement.OnAfterGetRecordActionCode);

                // A missing action code only shows an error during a clone process; otherwise the
                // exception aborts Init.
                if (!cand)
                {
                    if (isCloneProcess)
                    {
                        AppModel.Singleton.Dialogs.ShowSimpleError(
                            $"could not find OnAfterGetRecord ActionCode:'{DalElement.OnAfterGetRecordActionCode}'");
                    }
                    else
                    {
                        throw new System.Exception(
                            $"could not find OnAfterGetRecord ActionCode:'{DalElement.OnAfterGetRecordActionCode}'");
                    }
                }
            }
        }

        protected override List<QueueCommand> GetCloseCommands(bool runTriggers, bool isUserCommand)
        {
            // With triggers and a close action code, a single run-script command replaces the base
            // close commands; the base commands are not added.
            if (runTriggers && !string.IsNullOrEmpty(Dal.OnClosePageActionCode))
            {
                var cands = new List<QueueCommand>();
                cands.Insert(0, QueueCommand.BuildRunScriptOnPageCommand(PageId, Dal.OnClosePageActionCode));
                return cands;
            }
            else
            {
                return base.GetCloseCommands(runTriggers, isUserCommand);
            }
        }

        public override int ThemeId => Dal.ThemeId;
        
        protected override void Subscribe()
        {
            base.Subscribe();

            // PageTable is dereferenced without a null check, so a page table is required before
            // Subscribe runs.
            PageTable.TableContentChanged += PageTable_TableContentChanged;
            Parent.Queue.QueueChanged += OnApplicationQueueChanged;
            Parent.Queue.QueueFinished += ApplicationQueueFinished;
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();

            // Must remove exactly the handlers added in Subscribe, or the page keeps receiving
            // application queue events after it is detached.
            PageTable.TableContentChanged -= PageTable_TableContentChanged;
            Parent.Queue.QueueChanged -= OnApplicationQueueChanged;
            Parent.Queue.QueueFinished -= ApplicationQueueFinished;
        }

        private void ApplicationQueueFinished(object sender, EventArgs e)
        {
            // avoid multiple page closings
            if (!IsClosed.Get() && IsClosing.Get())
            {
                IsClosing.Set(false);
            }
        }

        private void PageTable_TableContentChanged(object sender, ContentChangedEventArgs e)
        {
            // Do nothing
        }

        public RecordDataModel CreateRecordDataModel(int position, BaseModel parentModel)
        {
            return new RecordDataModel(this, position, parentModel);
        }

        public static object RecordDataModelSemaphore = new();

        private void OnApplicationQueueChanged(object sender, QueueEventArgs e)
        {
            // The sender is cast to QueueManager; any other sender type throws here.
            var queue = (QueueManager)sender;

            // Commands that fail the check for this page id are ignored.
            if (!e.Command.CanCheckFurtherConditions(PageId)) return;

            switch (e.Command.Type)
            {
                case QueueCommandType.RunScriptOnRecord:
                {
                    var parameter = (QueueCommand.QueueParamsRunScriptOnRecord)e.Command.Parameter;
                    // The first callback runs the record's script; the completion callback shows a
                    // dialog only on Error, while Success and Cancelled are ignored.
                    queue.ExecuteQueueCommandAsync(e.Command,
                        queueResult => { parameter.Record.RunScriptOnRecord(parameter.ActionCode); },
                        result =>
                        {
                            switch (result.ExitedWith)
                            {
                                case QueueCommandResult.ExitWithEnum.Error:
                                    Parent.Dialogs.ShowSimpleError(result.Message);
                                    break;
                                case QueueCommandResult.ExitWithEnum.Success:
                                case QueueCommandResult.ExitWithEnum.Cancelled:
                                default:
                                    break;
                            }
                        }, true);
                }
                    break;
                case QueueCommandType.CardPageToggleGroupVisibility:
                {
                    var parameter = e.Command.Parameter;

                    queue.ExecuteQueueCommandAsync(e.Command,
                        queueResult =>
                        {
                            // Acts only on card pages with a string group id; an id that does not
                            // resolve to a CardSectionModel is ignored.
                            if (this is CardPageModel cardModel && parameter is string cardGroupId)
                            {
                                if (cardModel.GetItemModel(cardGroupId) is CardSectionModel cardSection)
                                {
                                    cardSection.IsCollapsed = !cardSection.IsCollapsed;
                                }
                            }
                        },
                        result =>
                        {
                            switch (result.ExitedWith)
                            {
                                case QueueCommandResult.ExitWithEnum.Error:
                                    Parent.Dialogs.ShowSimpleError(result.Message);
                                    break;
                                case QueueCommandResult.ExitWithEnum.Success:
                                case QueueCommandResult.ExitWithEnum.Cancelled:
                                default:
                                    break;
                            }
                        }, true);
                }
                    break;
            }
        }

        public void EnqueueScriptOnRecord(string actionCode, RecordDataModel record)
        {
            // The command is passed through GetValidStateQueue and added to the application queue;
            // it returns through OnApplicationQueueChanged, which executes the RunScriptOnRecord
            // case.
            AppModel.Singleton.Queue.AddQueueCommands(GetValidStateQueue(
                QueueCommand.BuildRunScriptOnRecordCommand(PageId, actionCode, record)
            ));
        }

        public List<DalField> GetSortableDalFields()
        {
            // Requires a non-null DalElement; keeps only DalField items that allow sorting, in
            // tab, line and item order.
            return DalElement.Tabs.SelectMany(tab => tab.Value.DalLines
                .SelectMany(line => line.DalItems.OfType<DalField>().Where(field => field.SortingAllowed))).ToList();
        }

        public IEnumerable<DalField> GetFilterableFields()
        {
            // Same walk as GetSortableDalFields but filtered on FilterAllowed; the result is
            // materialized into a list.
            return DalElement.Tabs.SelectMany(tab => tab.Value.DalLines
                .SelectMany(line => line.DalItems.OfType<DalField>().Where(field => field.FilterAllowed))).ToList();
        }

        public void RunOnOpenPageScript()
        {
            // open page script
            if (!string.IsNullOrEmpty(Dal.OnOpenPageActionCode))
            {
                // Does nothing when the page has no open-page action code.
                RunScriptOnPage(Dal.OnOpenPageActionCode);
            }
        }

        public override OnlinePageModel CreateUpdatedClone()
        {
            try
            {
                // Rebuilds the page through the factory with the same tables, current theme and
                // orientation, then copies SimplePageReqModel; any exception from the factory
                // yields null instead of a clone.
                var cand = PageModelFactory.CreateBrarariaPageModel(PageId, PageCode, Parent, PageTable, SourceTable,
                    ThemeId, Orientation);
                cand.SimplePageReqModel = SimplePageReqModel;
                return cand;
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
