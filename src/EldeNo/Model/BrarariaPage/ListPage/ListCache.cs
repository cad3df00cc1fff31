/*
 * Caches list row models by position, with a used flag per entry and a short history of recently
 * added positions. Add marks an entry used and recent, and Remove clears the flag and calls Trim
 * once the count exceeds target size plus threshold, which is above 1 here. Trim drops entries
 * that are neither used nor recent until the count falls to the target. InvalidateCache destroys
 * every model and empties both collections, and Remove does nothing while that runs. Add, Remove,
 * Trim and InvalidateCache lock the dictionary, while TryGetItem and IsRowModelCached read it
 * without the lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using LannoVex;
using EldeNo.Model.Card;
using MoonSharp.Interpreter;

namespace EldeNo.Model.BrarariaPage.ListPage
{
    public class ListCache
    {
        private class CacheObject
        {
            public ListPageRowModel2 Model;
            public bool used;
        }

        private readonly int _targetSize;
        private readonly int _threshold;

        private readonly Dictionary<int, CacheObject> _cache = new Dictionary<int, CacheObject>();
        /// <summary>
        /// Positions recently passed to Add, oldest first, never longer than _targetSize; Trim
        /// never evicts these.
        /// </summary>
        private readonly List<int> _usingHistory = new List<int>();


        public int Count => _cache.Count;

        public bool IsInvalidating { get; private set; }


        public ListCache()
        {
            _targetSize = 1;
            _threshold = 0; // trigger cleanup when cachesize will be above
        }

        private void PosUsed(int pos)
        {
            // A repeated position moves to the end. With a target size of 1, adding 5 and then 7
            // leaves the history as [7].
            if (_usingHistory.Contains(pos))
            {
                _usingHistory.Remove(pos);
            }

            _usingHistory.Add(pos);
            if (_usingHistory.Count > _targetSize)
            {
                _usingHistory.RemoveAt(0);
            }
        }

        public void Add(ListPageRowModel2 rowModel)
        {
            lock (_cache)
            {
                PosUsed(rowModel.Position);
                // Re-adding the same instance only marks it used; a different instance at an
                // occupied position throws.
                if (IsRowModelCached(rowModel.Position))
                {
                    CacheObject model = _cache[rowModel.Position];
                    if (model.Model != rowModel) throw new Exception("RowModel already exists");
                    model.used = true;
                    return;
                }
                
                _cache.Add(rowModel.Position, new CacheObject
                {
                    Model = rowModel,
                    used = true
                });
            }
        }

        public void Remove(ListPageRowModel2 rowModel)
        {
            lock (_cache)
            {
                if (IsInvalidating) return;   // do not remove items in invalidation process
                if (rowModel.Subscriptions.IsInvalidated)   // do not remove invalidated models from cache
                {
                    return;
                }
                
                // Positions that are not cached are ignored.
                if (!_cache.TryGetValue(rowModel.Position, out var item)) return;
                

                item.used = false;

                // Example: positions 3 and 4 are cached, the history is [4] and 3 is removed; the
                // count of 2 exceeds 1, so Trim drops 3 and leaves 4.
                if (Count > _targetSize + _threshold)
                {
                    Trim();
                }
            }
        }

        public ListPageRowModel2 TryGetItem(int pos)
        {
            if (!_cache.TryGetValue(pos, out var item)) return null;

            return item.Model;
        }

        public bool IsRowModelCached(int pos)
        {
            try
            {
                return _cache.ContainsKey(pos);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }
        
        public void Trim()
        {
            lock (_cache)
            {
                List<int> removeCacheObjects = new List<int>();

                foreach (var cache in _cache)
                {
                    if (!cache.Value.used && !_usingHistory.Contains(cache.Key))
                    {
                        removeCacheObjects.Add(cache.Key);
                    }
                }

                foreach (var r in removeCacheObjects)
                {
                    // An unused entry whose model still reports subscriptions throws, and removals
                    // already made in this loop stay in effect.
                    if (_cache[r].Model.Subscriptions.IsSubscribed)
                        throw new Exception("Model is still subscribed");
                    
                    _cache.Remove(r);
                    // Stops once the count reaches the target, so some candidates may stay cached.
                    if (Count <= _targetSize) return;
                }
            }
        }

        public void InvalidateCache()
        {
            lock (_cache)
            {
                IsInvalidating = true;
                // Iterates a copy of the values, so the loop does not run over the live dictionary
                // while models are destroyed.
                foreach (var p in _cache.Values.ToArray())
                {
                    p.Model.Subscriptions.SubCounterInvalidate();
                    p.Model.Destroy();
                }

                _cache.Clear();
                _usingHistory.Clear();
                IsInvalidating = false;
            }
        }

        /// <summary>
        /// Returns a new list of keys taken at call time.
        /// </summary>
        public IList<int> GetAllCachedPositions => _cache.Select(x => x.Key).ToList();
    }
}
