/*
 * Runs queued callbacks one at a time on a single background thread that is started on demand.
 * Enqueue adds a callback and starts a worker only when none is running. Both methods guard the
 * running flag with the same lock, so an item enqueued while the worker is finishing is not
 * stranded. The first exception from any callback shows an error dialog, clears the queue and
 * disables the queue for the rest of its life.
 */
using EldeNo.Model;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace EldeNo.Tools
{
    public class BackgroundActionQueue
    {
        /// <summary>
        /// Pending callbacks in FIFO order; each is given the current Id when it runs, not the id
        /// it was enqueued with.
        /// </summary>
        private ConcurrentQueue<Action<int>> cq = new ConcurrentQueue<Action<int>>();
        public int Id { get; set; }

        private bool _running;
        private bool _disabled;

        public void Enqueue(Action<int> action, int id)
        {
            // Overwrites the shared Id on every call, including when disabled, so a callback
            // queued with id 1 runs with 2 if id 2 was enqueued before it ran.
            Id = id;

            if (_disabled)
                return;

            lock (this)
            {
                cq.Enqueue(action);

                // A worker is already looping and will pick up this item.
                if (_running)
                    return;

                _running = true;

                new Thread(CheckAndRun) { IsBackground = true}.Start();
            }
        }

        /// <summary>
        /// Worker loop. The empty check and the reset of _running happen under the lock, so Enqueue
        /// either sees _running true after its item was added or starts a new worker.
        /// </summary>
        private void CheckAndRun()
        {
            try
            {
                while (true)
                {
                    if (_disabled)
                        return;

                    lock (this)
                    {
                        if (cq.IsEmpty)
                        {
                            _running = false;
                            return;
                        }
                    }

                    Action<int> a;
                    if (cq.TryDequeue(out a))
                        a(Id);
                }
            }
            catch (Exception ex)
            {
                AppModel.Singleton.Dialogs.ShowSimpleError("Error in BackgroundActionQueue. Background Queue disabled. " + ex.Message);
                _running = false;
                _disabled = true;
                Clear();
            }
        }

        public void Clear(bool disable = false)
        {
            cq.Clear();
            // Clearing without disable leaves the queue usable; with disable, later Enqueue calls
            // are ignored.
            if (disable) _disabled = true;
        }
    }
}
