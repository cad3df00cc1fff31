/*
 * RecyclerView adapter that shows the rows of a ListPageViewModel's page table and loads each
 * row's model outside OnBindViewHolder. ItemCount returns a cached count and refreshes it, either
 * synchronously when the filter set count changes or with a background recount, calling
 * NotifyDataSetChanged when it differs. Binding tags the holder, records its position in
 * VisibleRows and enqueues work stamped with the current _executorServiceId. That work rechecks
 * the id, tag, position, visibility and closed state between each costly step before loading,
 * subscribing and binding the row. Raising the id cancels pending work; recycling and
 * DestroyAdapter undo the binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Android.Widget;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewModel;
using EldeNo;
using EldeNo.Dal.Page;
using EldeNo.Model.BrarariaPage.ListPage;
using EldeNo.Tools;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace Brararia.AndroidApp.ViewLayer.ListPage
{
    public class ListPageAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Set only by DestroyAdapter; ItemCount, binding and the queued work all check it to stop
        /// early.
        /// </summary>
        public bool IsDestroyed = false;
        private readonly BackgroundActionQueue _backgroundActionQueue;

        /// <summary>
        /// Never waits for a count: every path returns _lastCount, and a fresher value reaches
        /// RecyclerView through NotifyDataSetChanged on a later call.
        /// </summary>
        public override int ItemCount
        {
            get
            {
                // Once the page is closing, closed or the adapter destroyed, the count stays
                // frozen at its last value.
                if (_listPageViewModel.IsClosing || _listPageViewModel.IsClosed || IsDestroyed)
                {
                    return _lastCount;
                }
                
                if (_listPageViewModel.PageTableIsDisposed)
                {
                    return _lastCount;
                }

                // A changed filter set count means the table was refiltered, so the count is read
                // synchronously; for example cached 2 and current 3 gives a recount, a stored 3
                // and a notify.
                if (_listPageViewModel.FilterSetCount() != _pageTableFilterSetCount)
                {
                    _pageTableFilterSetCount = _listPageViewModel.FilterSetCount();
                    _lastCount = _listPageViewModel.OnDemandPageTableCount();
                    // NotifyDataSetChanged is raised from inside the ItemCount getter, so any
                    // exception is logged and the new count is still returned.
                    try
                    {
                        NotifyDataSetChanged();
                    }
                    catch (System.Exception e)
                    {
                        DebugUtil.LogError("ListPageAdapter->ItemCount, filter set count has changed fire NotifyDataSetChanged, exception:" + e.Message);
                    }

                    return _lastCount;
                }
                
                // Allows at most one background recount in flight; further calls return the cached
                // count until it finishes.
                if (_calculatingCount)
                {
                    return _lastCount;
                }

                _calculatingCount = true;

                // The recount runs off the calling thread, and its result is applied on the UI
                // thread only when it differs from _lastCount.
                TaskUtil.Run(() =>
                {
                    if (IsDestroyed)
                    {
                        return;
                    }

                    var tableCount = _listPageViewModel.OnDemandPageTableCount();
                    if (tableCount != _lastCount && !_listPageViewModel.IsClosing && !_listPageViewModel.IsClosed && !IsDestroyed)
                    {
                        ThreadingUtil.RunOnUiThread(() =>
                        {
                            // Cleared before the checks below, so a later ItemCount can start a
                            // new recount even when this result is dropped.
                            _calculatingCount = false;

                            if (_listPageViewModel.PageTableIsDisposed || _listPageViewModel.IsClosing || _listPageViewModel.IsClosed || IsDestroyed)
                            {
                                return;
                            }

                            _lastCount = tableCount;
                            NotifyDataSetChanged();
                        });
                    }
                    else
                    {
                        // Count unchanged or page closing: nothing to apply, so the flag is
                        // cleared here on the background thread.
                        _calculatingCount = false;
                    }

                });

                return _lastCount;
            }
        }

        /// <summary>
        /// Generation counter for queued bind work: each action carries the id from enqueue time
        /// and quits once the id has been raised by UpdateItemCountAndSetNewExecutorServiceId,
        /// SetNewExecutorServiceIdForCancelListedEntries or DestroyAdapter.
        /// </summary>
        private volatile int _executorServiceId = 0; 

        /// <summary>
        /// Cancels pending bind work and sets the cached count synchronously, yielding 0 when there
        /// is no view model; it does not notify RecyclerView.
        /// </summary>
        public int UpdateItemCountAndSetNewExecutorServiceId()
        {
            _executorServiceId += 1;
            var newCount = _listPageViewModel?.OnDemandPageTableCount() ?? 0;
            _lastCount = newCount;

            return newCount;
        }

        /// <summary>
        /// Last filter set count seen by ItemCount; -1 when the table was disposed at construction,
        /// so the first live value that differs triggers a recount.
        /// </summary>
        private long _pageTableFilterSetCount = 0;

        /// <summary>
        /// Holders bound by queued work, kept so DestroyAdapter can tear them down; recycling
        /// removes them.
        /// </summary>
        private readonly List<ListRowViewHolder> _boundViewHolders = new List<ListRowViewHolder>();

        public ListPageAdapter(ListPageViewModel listPageViewModel)
        {
            _backgroundActionQueue = new BackgroundActionQueue();
            _pageTableFilterSetCount = listPageViewModel.PageTableIsDisposed ? -1 : listPageViewModel.FilterSetCount();
            _listPageViewModel = listPageViewModel;
            _lastCount = _listPageViewModel.OnDemandPageTableCount();
        }
        #region create and bind viewholder
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return ListRowViewHolder.Create(parent, _listPageViewModel);
        }
        #endregion


        
        /// <summary>
        /// Every row gets the same view type: 1 when ToggleEditMode returns Edit, otherwise 0.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            return _listPageViewModel.ToggleEditMode() == ElementFieldEnums.ListPageEditMode.Edit ? 1 : 0;
        }

        /// <summary>
        /// Raises the generation so all queued bind work returns without running, leaving the count
        /// untouched.
        /// </summary>
        public void SetNewExecutorServiceIdForCancelListedEntries()
        {
            _executorServiceId += 1;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (_listPageViewModel.IsClosing || _listPageViewModel.IsClosed || IsDestroyed)
            {
                return;
            }

            var viewHolder = (holder as ListRowViewHolder)!;


            // A fresh object per bind; a later bind of the same holder replaces it, so older
            // queued work sees a different tag and stops.
            var loadTag = new object();
            viewHolder.LoadingTag = loadTag;

            // Returns if the holder's adapter position no longer matches the position being bound.
            if (_listPageViewModel.IsClosed || IsDestroyed || (viewHolder.LoadingTag != loadTag || viewHolder.AdapterPosition != position))
            {
                return;
            }

            if (_listPageViewModel.PageTableIsDisposed)
            {
                return;
            }

            try
            {
                viewHolder.RowPosition = position;
                // Only the key matters: OnViewRecycled removes it, and the queued work quits once
                // its position is gone.
                _listPageViewModel.VisibleRows.TryAdd(position, 0);

                // The current id is passed along with the action so the action can compare it with
                // the live value.
                _backgroundActionQueue.Enqueue(new Action<int>(executorServiceId =>
                {
                    
                    // Cancelled: the generation changed after this work was queued.
                    if (!(executorServiceId == _executorServiceId))
                    {
                        return;
                    }

                    if (_listPageViewModel.PageTableIsDisposed || _listPageViewModel.IsClosed || IsDestroyed || (viewHolder.LoadingTag != loadTag || viewHolder.AdapterPosition != position))
                    {
                        return;
                    }

                    // The row was recycled before the work started.
                    if (_listPageViewModel.VisibleRows.All(arg => arg.Key != position))
                    {
                        return;
                    }

                    try
                    {
                        // The row model is loaded here inside the queued action, so
                        // OnBindViewHolder itself never waits on it.
                        var rowModel = _listPageViewModel.LoadRowModel(position);
                        //cancel
                        if (!(executorServiceId == _executorServiceId))
                        {
                            return;
                        }

                        if (_listPageViewModel.PageTableIsDisposed || _listPageViewModel.IsClosed ||
                            IsDestroyed || (viewHolder.LoadingTag != loadTag ||
                                           viewHolder.AdapterPosition != position))
                        {
                            return;
                        }

                        var rowModelView = new ListPageRowViewModel(rowModel, _listPageViewModel);

                        //has been removed meanwhile, cancel
                        if (_listPageViewModel.VisibleRows.All(arg => arg.Key != position))
                        {
                            return;
                        }

                        //cancel
                        if (!(executorServiceId == _executorServiceId))
                        {
                            return;
                        }

                        if (IsDestroyed)
                        {
                            return;
                        }

                        // Subscriptions are switched on before the final checks; if the row went
                        // away meanwhile, the checks below skip binding.
                        rowModelView.SetSubscriptions(true);

                        try
                        {
                            //has been removed since execute SetSubscriptions, cancel execution
                            if (_listPageViewModel.VisibleRows.All(arg => arg.Key != position))
                            {
                                return;
                            }

                            if (_listPageViewModel.PageTableIsDisposed || _listPageViewModel.IsClosed ||
                                IsDestroyed || (viewHolder.LoadingTag != loadTag ||
                                               viewHolder.AdapterPosition != position))
                            {
                                return;
                            }

                            // Invalidated subscriptions mean the row model is stale, so the holder
                            // stays unbound.
                            if (rowModel.Subscriptions.IsInvalidated)
                            {
                                return;
                            }

                            //cancel
                            if (!(executorServiceId == _executorServiceId))
                            {
                                return;
                            }

                            // Rows without card field view models are not bound, and the holder
                            // keeps whatever it showed.
                            if (rowModelView.CardFieldViewModels != null && rowModelView.CardFieldViewModels.Any())
                            {
                                viewHolder.Bind(rowModelView);
                                // Recorded for DestroyAdapter; OnViewRecycled removes it again.
                                _boundViewHolders.Add(viewHolder);

                                // A field selection waiting for this row is restored once the row
                                // finishes loading.
                                if (_listPageViewModel.SelectFieldAfterLoadRow != null && _listPageViewModel.SelectFieldAfterLoadRow.RowId == rowModelView.RowId)
                                {
                                    _listPageViewModel.OnRowLoadReselectSelectedField(_listPageViewModel.SelectFieldAfterLoadRow.RowId, _listPageViewModel.SelectFieldAfterLoadRow.FieldId);
                                }
                            }
                        }
                        catch (System.Exception e)
                        {
                            DebugUtil.LogError("ListPageAdapter->OnBindViewHolder, exception:" + e.Message + ", stack:" +
                                               e.StackTrace);
                        }
                    }
                    catch (System.Exception e)
                    {
                        // Failures are logged only for positions still inside the table; positions
                        // past its end are dropped silently.
                        if (position < _listPageViewModel.OnDemandPageTableCount())
                        {
                            DebugUtil.LogError("ListPageAdapter->OnBindViewHolder, exception:" + e.Message +
                                               ", stack:" + e.StackTrace);
                        }
                    }

                }), _executorServiceId);
                
            }
            catch (System.Exception e)
            {
                if (position < _listPageViewModel.OnDemandPageTableCount())
                {
                    DebugUtil.LogError("ListPageAdapter->OnBindViewHolder, exception:" + e.Message + ", stack:" + e.StackTrace);
                }
            }
        }
        

        #region OnViewRecycled
        public override void OnViewRecycled(Java.Lang.Object holder)
        {
            base.OnViewRecycled(holder);

            var viewHolder = holder as ListRowViewHolder;
            
            // Removing the position makes any queued work for this holder return at its next
            // visibility check.
            if (_listPageViewModel != null &&!_listPageViewModel.VisibleRows.TryRemove(viewHolder.RowPosition, out var _))
            {
                DebugUtil.Log($"could not remove row:{viewHolder.RowPosition} from internal dic for visible rows");
            }

            // Nothing was bound yet, for example when the queued work was cancelled, so there is
            // nothing to unbind.
            if (!viewHolder.IsBound)
            {
                return;
            }

            try
            {
                viewHolder?.Unbind();
                _boundViewHolders?.Remove(viewHolder);
            }
            catch (System.Exception e)
            {
                DebugUtil.LogError("ListPageAdapter->OnViewRecycled, exception:" + e.Message + ", stack:" + e.StackTrace);
            }
        }

        #endregion

        /// <summary>
        /// Guarded by IsDestroyed, so repeated calls do nothing. Clearing VisibleRows and raising
        /// the id stop work already running at its next check, and clearing the queue drops work
        /// not yet started.
        /// </summary>
        public void DestroyAdapter()
        {
            try
            {
                if (IsDestroyed)
                {
                    return;
                }

                IsDestroyed = true;
                _listPageViewModel?.VisibleRows?.Clear();

                _executorServiceId += 1;
                _backgroundActionQueue.Clear(true);

                // Iterates a copy while unbinding each holder that is still bound.
                foreach (var viewHolder in _boundViewHolders.ToArray())
                {
                    if (viewHolder.IsBound)
                    {
                        viewHolder.Unbind();
                    }
                }
                
                // Then every recorded holder is destroyed and disposed, bound or not, before the
                // list is emptied.
                foreach (var viewHolder in _boundViewHolders)
                {
                    viewHolder.DestroyViewHolder();
                    viewHolder.Dispose();
                }

                _boundViewHolders.Clear();

            }
            catch (System.Exception e)
            {
                DebugUtil.LogError("ListPageAdapter->DestroyAdapter, exception:" + e.Message);
            }
        }

        /// <summary>
        /// Cached count returned by ItemCount; set by the constructor, a filter change, a
        /// background recount and UpdateItemCountAndSetNewExecutorServiceId.
        /// </summary>
        private int _lastCount;
        /// <summary>
        /// True while a background recount is in flight; cleared when it ends.
        /// </summary>
        private bool _calculatingCount;
        private readonly ListPageViewModel _listPageViewModel;
    }
}
