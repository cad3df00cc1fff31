/*
 * Keeps at most 200 bitmaps in memory for the app. The dictionary finds a key's node in a linked
 * list that runs from most to least recently used, and both methods update the two collections
 * together under one lock.
 */
using System.Collections.Generic;
using Android.Graphics;

namespace Brararia.AndroidApp.Helper
{
    /// <summary>
    /// Drawn icons kept in memory by key; past the limit the least recently used one is dropped.
    /// </summary>
    public class BitmapCache
    {
        const int MaxEntries = 200;

        public static BitmapCache Singleton { get; } = new BitmapCache();

        /// <summary>
        /// Each key points at its own node in _usage, so a lookup can move that node without
        /// searching the list.
        /// </summary>
        readonly Dictionary<string, LinkedListNode<KeyValuePair<string, Bitmap>>> _entries = new Dictionary<string, LinkedListNode<KeyValuePair<string, Bitmap>>>();
        readonly LinkedList<KeyValuePair<string, Bitmap>> _usage = new LinkedList<KeyValuePair<string, Bitmap>>();

        BitmapCache()
        {
        }

        public Bitmap GetBitmapFromMemCache(string key)
        {
            lock (_entries)
            {
                if (!_entries.TryGetValue(key, out var node))
                    return null;

                // Moving the node to the front counts a read as a use, so icons read often are
                // evicted last.
                _usage.Remove(node);
                _usage.AddFirst(node);
                return node.Value.Value;
            }
        }

        public void AddBitmapToMemoryCache(string key, Bitmap bitmap)
        {
            lock (_entries)
            {
                // Dropping the old node first means a key never has two nodes in the list.
                if (_entries.TryGetValue(key, out var old))
                    _usage.Remove(old);

                _entries[key] = _usage.AddFirst(new KeyValuePair<string, Bitmap>(key, bitmap));
                // The count goes over the limit only at the 201st distinct key. The node at the
                // end of the list is the one that went longest without a read or a write, and it
                // is removed from both collections.
                if (_entries.Count > MaxEntries)
                {
                    _entries.Remove(_usage.Last.Value.Key);
                    _usage.RemoveLast();
                }
            }
        }
    }
}
