/*
 * Keeps the open page models and the order they were opened in: a dictionary maps each page id to
 * its model, and a stack of ids tracks which page is on top. Pages enter through Init or
 * AddPageModel and leave through PageModelClose or OnPageOpenCanceled, while ActivePageId drops
 * stack ids whose model is gone. UpdatePageModels swaps reloadable online models for fresh clones
 * under the same id and reports the outcome through three events. The go-home flow flags pages and
 * closes the top one, and OnPageUiClosed then closes or resumes whichever page becomes active.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LannoVex.UI;

using EldeNo.Dal;
using EldeNo.Dal.Page;
using EldeNo.Model;
using EldeNo.Model.LoginPage;
using EldeNo.Model.BrarariaPage;
using EldeNo.Model.Card;
using EldeNo.Model.MainMenuPage;
using EldeNo.Model.WebView;
using System.Threading.Tasks;

namespace EldeNo.Tools
{
    public class PageManager
    {


        /// <summary>
        /// Shown in an error dialog at the end of an UpdatePageModels run that replaced at least
        /// one model, and only if SetCurrentPageHasNotValidatedFieldForUpdatePageModels was called
        /// before that run.
        /// </summary>
        private const string CurrentPageHasNotValidatedFieldForUpdatePageModels = "Sorry, the current page must be closed because the synchronization was not properly set up. The last data change may not have been processed, please check and repeat if necessary. We will be happy to assist you with a solution, please contact support.";


        /// <summary>
        /// The following field provides PageModels that are currently displayed or designed to be displayed in the future.
        /// The Stack Object can be seen as an extended navigation flow.
        /// New UI-Pages are stacked on the stack (see method AddPageModel).
        /// </summary>
        private readonly Stack<int> _activePages = new Stack<int>();


        /// <summary>
        /// The following field provides an entire list of all PageModels which are currently loaded and used.
        /// The Dictionary contains KEY (int) PageId and VALUE PageModel.
        /// </summary>
        private readonly Dictionary<int, PageModel> _pageModels = new Dictionary<int, PageModel>();


        /// <summary>
        /// Init moves this past the start page's id so that generated ids do not collide with it.
        /// If GenerateUniquePageId ran before Init, it would hand out 0.
        /// </summary>
        private int _nextPageId = 0;
        /// <summary>
        /// UpdatePageModels reads this flag once and clears it in its finally block, even when the
        /// run is cancelled for lack of work. In that case no dialog is shown.
        /// </summary>
        private bool _currentPageHasNotValidatedFieldForUpdatePageModels = false;


        public event EventHandler<EventArgs> PageModelsUpdated;


        /// <summary>
        /// Raised at the start of every UpdatePageModels call, before it is known whether anything
        /// needs a reload; PageModelsUpdated or PageModelUpdateCancelled follows unless an
        /// exception escapes.
        /// </summary>
        public event EventHandler<EventArgs> PageModelUpdateInProgress;


        public event EventHandler<EventArgs> PageModelUpdateCancelled;


        /// <summary>
        /// Pops only when pageId is on top. A lower pageId stays in the stack until ActivePageId
        /// drops it after its model has been removed.
        /// </summary>
        private void PopActivePage(int pageId)
        {
            lock (_activePages)
            {
                if (_activePages.Peek() != pageId)
                {
                    return;
                }

                _activePages.Pop();
            }
        }


        /// <summary>
        /// Walks down from the top, popping ids that have no dictionary entry or whose entry
        /// UpdatePageModels set to null, and returns the first id that has a live model. Example:
        /// for stack 7, 4, 0 with page 7 removed, it pops 7 and returns 4. Throws when the stack is
        /// or becomes empty.
        /// </summary>
        public int ActivePageId
        {
            get
            {
                if (_activePages.Count == 0)
                {
                    throw new Exception("There is no active Page.");
                }

                var currentActivePageId = _activePages.Peek();

                while (!(_pageModels.ContainsKey(currentActivePageId) && _pageModels[currentActivePageId] != null))
                {
                    DebugUtil.Log("PageManager->Removes Id from ActivePages Stack: " + currentActivePageId);
                    PopActivePage(currentActivePageId);

                    if (_activePages.Count == 0)
                    {
                        throw new Exception("There is no active Page.");
                    }

                    currentActivePageId = _activePages.Peek();
                }

                return currentActivePageId;
            }
        }


        /// <summary>
        /// A start page with id 0 makes the first generated id 1.
        /// </summary>
        public void Init(PageModel startPage)
        {
            AddPageModel(startPage);
            _nextPageId = startPage.PageId + 1;
        }


        /// <summary>
        /// Flags every page except the main menu and login pages, then closes the top page
        /// directly. Within this class, the flag is read only by OnPageUiClosed for the page that
        /// becomes active, so pages unwind one by one until an unflagged page is on top. Any
        /// exception, including ActivePageId finding no page, is only logged.
        /// </summary>
        public void SetAllExistingPagesAreClosedByGoHomeCallAndCloseTopPageModel()
        {
            try
            {
                lock (_activePages)
                {
                    foreach (var pageModel in _pageModels)
                    {
                        if (pageModel.Value != null && !(pageModel.Value is MainMenuPageModel) && !(pageModel.Value is LoginPageModel))
                        {
                            pageModel.Value.IsClosedByGoHomeCall = true;
                        }
                    }

                    var currentTopPageModel = GetPageModel(ActivePageId);
                    if (currentTopPageModel != null && !(currentTopPageModel is MainMenuPageModel))
                    {
                        // The top page is closed right here, so its own flag is cleared; a page
                        // that is already closing is not closed a second time.
                        currentTopPageModel.IsClosedByGoHomeCall = false;

                        if (!currentTopPageModel.IsClosing.Get())
                        {
                            currentTopPageModel.Close(false, false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugUtil.LogError($"PageManager->SetAllExistingPagesAreClosedByGoHomeCallAndCloseTopPageModel, exception:{e.Message}, stack:{e.StackTrace}");
            }
        }

        /// <summary>
        /// Returns null both for an unknown id and for an id whose model was replaced by null.
        /// </summary>
        public PageModel GetPageModel(int pageId)
        {
            return _pageModels.ContainsKey(pageId) ? _pageModels[pageId] : null;
        }


        public PageModel GetActivePageModel()
        {
            return GetPageModel(this.ActivePageId);
        }


        /// <summary>
        /// Returns the first LoginPageModel in the dictionary's enumeration order, or null if none
        /// is loaded.
        /// </summary>
        public LoginPageModel GetLoginPageModel()
        {
            var dic = _pageModels;
            if (dic == null) return null;

            var coll = dic.Values;
            if (coll == null) return null;

            return coll.OfType<LoginPageModel>().FirstOrDefault();
        }


        public bool PageExist(int pageId)
        {
            return _pageModels.ContainsKey(pageId);
        }


        /// <summary>
        /// A duplicate PageId throws before anything changes. Otherwise the model is stored, pushed
        /// so it becomes the active page, initialised with false and subscribed; UpdatePageModels
        /// passes true for its clones instead.
        /// </summary>
        public void AddPageModel(PageModel model)
        {
            lock (_pageModels)
            {
                DebugUtil.Log("AddPageModel: " + model.PageId);

                if (_pageModels.ContainsKey(model.PageId))
                {
                    throw new Exception("Tried to add a duplicated PageId: " + model.PageId);
                }

                _pageModels[model.PageId] = model;
                _activePages.Push(model.PageId);
                model.Init(false);
                model.Subscriptions.SetSubscription(true);
            }
        }


        public void OnPageShown(int pageId)
        {
            DebugUtil.Log("OnPageShown: " + pageId);
        }


        /// <summary>
        /// Only the top page may be closed; any other id throws. The model is unsubscribed, a list
        /// page's cache is invalidated, and Destroy runs on the thread pool with its errors only
        /// logged, so Destroy may still be running after the entry is gone.
        /// </summary>
        public void PageModelClose(int pageId)
        {
            lock (_pageModels)
            {
                DebugUtil.Log("PageManager->PageModelClosed begin: " + pageId);

                if (ActivePageId != pageId)
                {
                    string pageModelNamesClosing = "";
                    // For an unknown id this lookup throws; the exception is swallowed, so the
                    // message simply lacks the type name.
                    try
                    {
                        pageModelNamesClosing = ", tried to close page model:" + _pageModels[pageId].GetType().Name;
                    }
                    catch (Exception) { }
                    throw new Exception("Only the active Page can be closed" + pageModelNamesClosing);
                }

                var removingPageModel = _pageModels[pageId];
                removingPageModel.Subscriptions.SetSubscription(false);

                if(removingPageModel is ListPageModel listPageModel)
                {
                    listPageModel.Cache.InvalidateCache();
                }

                Task.Run(() =>
                {
                    try
                    {
                        removingPageModel.Destroy();
                    }
                    catch (Exception e)
                    {
                        DebugUtil.Log($"PageManager->Destroy, exception:{e.Message}, stack:{e.StackTrace}");
                    }
                });
               
                // Once pageId is missing from the dictionary, the next read of ActivePageId pops
                // it from the stack along with any other ids that have no model.
                _pageModels.Remove(pageId);

                // When no page is left, the stack is not read, because ActivePageId would find no
                // model and throw.
                if (_pageModels.Count > 0)
                {
                    if (ActivePageId == pageId)
                    {
                        PopActivePage(pageId);
                    }
                }

                DebugUtil.Log("PageManager->PageModelClosed end: " + pageId);
            }
        }


        /// <summary>
        /// Runs on a background task and acts on the page that is active after the close, not on
        /// model. A page flagged by the go-home flow is closed as well, and any other page gets
        /// OnReturned. Nothing happens when no model is loaded.
        /// </summary>
        public void OnPageUiClosed(PageModel model)
        {
            DebugUtil.Log($"PageManager->OnPageUiClosed, pageId:{model.PageId}, pageCode:{model.PageCode}");
            TaskUtil.Run(() =>
            {
                DebugUtil.Log($"PageManager->OnPageUiClosed, begin #1");

                lock (_pageModels)
                {
                    DebugUtil.Log($"PageManager->OnPageUiClosed, begin #2");

                    if (_pageModels.Count > 0 && _pageModels.ContainsKey(ActivePageId) && _pageModels[ActivePageId] != null)
                    {
                        if (_pageModels[ActivePageId].IsClosedByGoHomeCall)
                        {
                            DebugUtil.Log("PageManager->OnPageUiClosed, IsClosedByGoHomeCall: true, execute Close(false, false) begin");
                            _pageModels[ActivePageId].Close(false, false);
                            DebugUtil.Log("PageManager->OnPageUiClosed, IsClosedByGoHomeCall: true, execute Close(false, false) end");
                        }
                        else
                        {
                            DebugUtil.Log("PageManager->OnPageUiClosed, execute OnReturned begin");
                            _pageModels[ActivePageId].OnReturned();
                            DebugUtil.Log("PageManager->OnPageUiClosed, execute OnReturned end");
                        }
                    }

                    DebugUtil.Log("PageManager->OnPageUiClosed, end #2");
                }

                DebugUtil.Log("PageManager->OnPageUiClosed, end #1");
            });
        }
        

        /// <summary>
        /// Under the models lock, each OnlinePageModel with NeedsModelReload set is replaced by its
        /// CreateUpdatedClone under the same id. The old model is unsubscribed and marked
        /// NewModelAvailable, and the new one is initialised with true and subscribed. A null clone
        /// leaves a null entry, which GetPageModel returns as null and ActivePageId skips.
        /// </summary>
        public void UpdatePageModels()
        {
            lock (_pageModels)
            {
                try
                {
                    DebugUtil.Log("PageManager->UpdatePageModels end");

                    PageModelUpdateInProgress?.Invoke(this, EventArgs.Empty);


                    var pageModelIds = new List<int>();

                    // Iterates over a copy of the values. Insert(0) reverses the order, so matches
                    // 2, 5, 9 are processed as 9, 5, 2.
                    foreach (var onlinePageModel in new List<PageModel>(_pageModels.Values).OfType<OnlinePageModel>().Where(x => x.NeedsModelReload))
                    {
                        pageModelIds.Insert(0, onlinePageModel.PageId);
                    }

                    if (pageModelIds.Count == 0)
                    {
                        PageModelUpdateCancelled?.Invoke(this, EventArgs.Empty);
                        return;
                    }

                    foreach (int pageId in pageModelIds)
                    {
                        var oldOnlinePageModel = (OnlinePageModel)_pageModels[pageId];
                        var newOnlinePageModel = oldOnlinePageModel.CreateUpdatedClone();

                        DebugUtil.Log("PageManager->OldPageModel Id: " + oldOnlinePageModel.PageId + " (Instance Id: " + oldOnlinePageModel.PageModelInstanceId + ")");
                        if (newOnlinePageModel != null)
                        {
                            DebugUtil.Log("PageManager->NewPageModel Id: " + newOnlinePageModel.PageId + " (Instance Id: " + newOnlinePageModel.PageModelInstanceId + ")");
                        }

                        _pageModels[pageId] = newOnlinePageModel;

                        if (newOnlinePageModel != null)
                        {
                            // The old model is unsubscribed before the new one subscribes, so the
                            // two are never subscribed at once.
                            if (oldOnlinePageModel.Subscriptions.IsSubscribed)
                            {
                                oldOnlinePageModel.Subscriptions.SetSubscription(false);
                            }

                            newOnlinePageModel.Init(true);
                            newOnlinePageModel.Subscriptions.SetSubscription(true);
                            oldOnlinePageModel.NewModelAvailable = true;
                        }
                        else
                        {
                            DebugUtil.Log("PageManager->PageModel set to null: " + pageId);
                        }
                    }

                    PageModelsUpdated?.Invoke(this, EventArgs.Empty);

                    // Reached only when at least one model needed a reload.
                    if (_currentPageHasNotValidatedFieldForUpdatePageModels)
                    {
                        AppModel.Singleton.Dialogs.ShowSimpleError(CurrentPageHasNotValidatedFieldForUpdatePageModels);
                        DebugUtil.Log("PageManager->Sorry, the current page must be closed because the synchronization was not properly set up. The last data change may not have been processed, please check and repeat if necessary. We will be happy to assist you with a solution, please contact support.");

                        DebugUtil.Log("PageManager->UpdatePageModels end");
                    }
                }
                finally
                {
                    _currentPageHasNotValidatedFieldForUpdatePageModels = false;
                }
            }
        }


        public void SetCurrentPageHasNotValidatedFieldForUpdatePageModels()
        {
            _currentPageHasNotValidatedFieldForUpdatePageModels = true;
        }


        /// <summary>
        /// Undoes AddPageModel for a page whose opening was cancelled. An unknown id does nothing;
        /// otherwise the entry is removed, and the id is popped only if it is on top.
        /// </summary>
        public void OnPageOpenCanceled(int pageId)
        {
            lock (_pageModels)
            {
                DebugUtil.Log("PageManager->OnPageOpenCanceled: " + pageId);

                if (!_pageModels.ContainsKey(pageId))
                {
                    return;
                }

                _pageModels.Remove(pageId);
                PopActivePage(pageId);
            }
        }


        /// <summary>
        /// Returns the counter, then bumps it, so after Init with start id 0 the calls return 1, 2,
        /// 3.
        /// </summary>
        public int GenerateUniquePageId()
        {
            var id = _nextPageId++;

            DebugUtil.Log("PageManager->GenerateUniquePageId: " + id);

            return id;
        }
    }
}
