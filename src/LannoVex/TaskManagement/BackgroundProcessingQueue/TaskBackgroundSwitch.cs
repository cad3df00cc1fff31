/*
 * Runs background jobs one at a time per worker, in priority order. TaskBackgroundSwitch hands out
 * lazily created TaskBackgroundBaseWorker instances, and each one owns a
 * BaseSerialisedWorkerQueue. SaveProcessInQueue wraps an Action in a PqMessage and adds it to that
 * queue. Add starts a thread-pool chain only when none is running, and each finished job schedules
 * the next until the queue is empty. PriorityQueue keeps one ConcurrentQueue per priority value
 * and always drains the lowest-numbered non-empty one first.
 */
using LannoVex.BL;
using System.Collections.Concurrent;
using System;
using System.Linq;
using System.Threading;
using LannoVex.DL;
using LannoVex.SQLite;

namespace LannoVex.TaskManagement.BackgroundProcessingQueue
{

    public static class TaskBackgroundSwitch
    {
        /// <summary>
        /// Any type other than Main reaches the Sync worker only while
        /// UpgradeDb.CanActivateProcessingWithSynchronisationDb is true. Otherwise every type, Sync
        /// and PermanentFileLog included, shares the Main worker and its one sequential queue.
        /// </summary>
        public static TaskBackgroundBaseWorker GetInstance(DatabaseType type)
        {
            if (UpgradeDb.CanActivateProcessingWithSynchronisationDb && type != SQLite.DatabaseType.Main) {
                return SyncTaskBackgroundWorker.GetInstance();
            }
            else {
                return MainTaskBackgroundWorker.GetInstance();
            }           
        }

        /// <summary>
        /// GetInstance(DatabaseType.PermanentFileLog) never returns this worker; only this method
        /// does.
        /// </summary>
        public static TaskBackgroundBaseWorker GetInstancePermanentFileLog()
        {
            return PermanentFileLogTaskBackgroundWorker.GetInstance();
        }
    }

    public class MainTaskBackgroundWorker : TaskBackgroundBaseWorker
    {
        /// <summary>
        /// Always throws. The shared worker is built by GetInstance through the internal base
        /// constructor, and GetInstance returns a plain TaskBackgroundBaseWorker, not this
        /// subclass. The same holds for the Sync and file-log holders below.
        /// </summary>
        public MainTaskBackgroundWorker() : base(DatabaseType.Unknown)
        {
            throw new NotImplementedException("you should not use the constructor");
        }
        private static TaskBackgroundBaseWorker _taskBackgroundBase;

        public static TaskBackgroundBaseWorker GetInstance()
        {
            if (_taskBackgroundBase == null) {
                _taskBackgroundBase = new TaskBackgroundBaseWorker(DatabaseType.Main);
            }
            return _taskBackgroundBase;
        }
    }

    public class SyncTaskBackgroundWorker : TaskBackgroundBaseWorker
    {
        public SyncTaskBackgroundWorker() : base(DatabaseType.Unknown)
        {
            throw new NotImplementedException("you should not use the constructor");
        }
        private static TaskBackgroundBaseWorker _taskBackgroundBase;

        public static TaskBackgroundBaseWorker GetInstance()
        {
            if (_taskBackgroundBase == null) {
                _taskBackgroundBase = new TaskBackgroundBaseWorker(DatabaseType.Sync);
            }
            return _taskBackgroundBase;
        }
    }

    public class PermanentFileLogTaskBackgroundWorker : TaskBackgroundBaseWorker
    {
        public PermanentFileLogTaskBackgroundWorker() : base(DatabaseType.Unknown)
        {
            throw new NotImplementedException("you should not use the constructor");
        }
        private static TaskBackgroundBaseWorker _taskBackgroundBase;

        public static TaskBackgroundBaseWorker GetInstance()
        {
            if (_taskBackgroundBase == null) {
                _taskBackgroundBase = new TaskBackgroundBaseWorker(DatabaseType.PermanentFileLog);
            }
            return _taskBackgroundBase;
        }
    }


    public class TaskBackgroundBaseWorker
    {
        private volatile BaseSerialisedWorkerQueue _mDerivedWorkerQueue;
        internal TaskBackgroundBaseWorker(DatabaseType type)
        {
            _mDerivedWorkerQueue = new BaseSerialisedWorkerQueue(type);

        }
        /// <summary>
        /// The action is dropped silently while the session's DoNotQueueNewBackgroundEntries is
        /// set. Exceptions from Add, such as a priority outside the enum's range, are logged and
        /// not rethrown to the caller.
        /// </summary>
        public void SaveProcessInQueue(Action todo, PqMsgPriority p = PqMsgPriority.Medium)
        {
            if (Session.GetInstance().DoNotQueueNewBackgroundEntries) {
                return;
            }
            try
            {
                this._mDerivedWorkerQueue.Add(new PqMessage(p, todo));
            }
            catch (Exception tc)
            {
                Debugger.WriteLine(LoggingType.TaskBackgroundService, "Exception:{0} Stack:{1}", tc.Message, tc.StackTrace);
            }
        }

        internal int GetCurrentWorkerQueueCount
        {
            get {
                return _mDerivedWorkerQueue.Count;
            }
        }

        internal bool CheckPriorityQueueIsEmpty
        {
            get {
                return _mDerivedWorkerQueue.Count == 0;
            }

        }

        internal float QueueCount
        {
            get {
                return _mDerivedWorkerQueue.Count;
            }
        }

        /// <summary>
        /// True from the first dequeue of a chain until SpawnWork finds the queue empty. So it is
        /// still true while the last job runs, even though CheckPriorityQueueIsEmpty already
        /// reports empty.
        /// </summary>
        internal bool CheckPriorityQueueIsInProgress
        {
            get {
                return _mDerivedWorkerQueue.IsProcessing;
            }
        }

        /// <summary>
        /// Removes only waiting items; a job already handed to the thread pool still runs.
        /// </summary>
        internal void ClearPriorityQueue()
        {
            _mDerivedWorkerQueue.ClearQueue();
        }

    }


    public class PqMessage
    {
        public PqMsgPriority MsgPriority { get; set; }
        private System.Action ToDo { get; set; }

        public PqMessage(PqMsgPriority msgPriority, Action todo)
        {
            this.MsgPriority = msgPriority;
            this.ToDo = todo;
        }

        /// <summary>
        /// Two messages are equal when they have the same priority and the same action, so a
        /// freshly built message finds one already queued.
        /// </summary>
        public override bool Equals(object obj) => obj is PqMessage other && other.MsgPriority == this.MsgPriority && Equals(other.ToDo, this.ToDo);

        /// <summary>
        /// The hash follows Equals. Delegates compare by target and method, so two lambdas with
        /// separate closure objects are not equal.
        /// </summary>
        public override int GetHashCode() => (this.MsgPriority, this.ToDo).GetHashCode();

        /// <summary>
        /// Runs the action of the message passed in, which PerformWork makes the message itself.
        /// With ChancelAllQueuedProcess set, the action is skipped but the item is still consumed.
        /// Exceptions are logged so the chain continues.
        /// </summary>
        internal void DoWork(PqMessage oPointlessTask)
        {
            try
            {
                if (!Session.GetInstance().ChancelAllQueuedProcess) {
                    oPointlessTask?.ToDo();
                }
            }
            catch (Exception tc)
            {
                Debugger.WriteLine("TaskBackgroundService Exception:{0} Stack:{1}", tc.Message, tc.StackTrace);
            }
        }

    }
    public class PqMsgPriorityQueue : PriorityQueue<PqMessage>
    {
        public PqMsgPriorityQueue() : base(x => x.MsgPriority)
        {
        }
    }

    public class PriorityQueue<TItem>
    {
        private readonly ConcurrentQueue<TItem>[] _priorityQueue;
        private readonly int _maxPriority;
        private readonly Func<TItem, PqMsgPriority> _extractKey;
        /// <summary>
        /// Changed with Interlocked after each enqueue and each successful dequeue, so it can
        /// briefly lag the sub-queues.
        /// </summary>
        private Int32 _count;

        public Int32 Count
        {
            get { return Thread.VolatileRead(ref _count); }
        }
        protected PriorityQueue(Func<TItem, PqMsgPriority> extractKey)
        {
            if (extractKey == null) {
                throw new ArgumentNullException("TaskBackgroundService: extractKey");
            }

            _extractKey = extractKey;

            // Array slots follow the enum's int values. For example, values 0, 1 and 2 give
            // _maxPriority 2 and three sub-queues; unused values in between still get a slot.
            _maxPriority = Enum.GetValues(typeof(PqMsgPriority)).Cast<int>().Max();

            _priorityQueue = new ConcurrentQueue<TItem>[_maxPriority + 1];

            for (var i = 0; i <= _maxPriority; i++) {
                _priorityQueue[i] = new ConcurrentQueue<TItem>();
            }
        }

        /// <summary>
        /// Null items are dropped. An out-of-range key throws before anything is queued or counted.
        /// </summary>
        protected void Enqueue(TItem item)
        {
            if (item == null) {
                return;
            }

            var key = (int)_extractKey(item);

            if (key < 0 || key > _maxPriority) {
                throw new ArgumentOutOfRangeException("TaskBackgroundService: item>key");
            }

            _priorityQueue[key].Enqueue(item);

            Interlocked.Increment(ref _count);
        }

        /// <summary>
        /// Looks only in the sub-queue for the item's own priority, so the same action waiting at
        /// another priority is not found.
        /// </summary>
        protected bool Exists(TItem item)
        {
            if (item == null) {
                return false;
            }

            var key = (int)_extractKey(item);

            if (key < 0 || key > _maxPriority) {
                throw new ArgumentOutOfRangeException("TaskBackgroundService: item>key");
            }

            // Contains compares messages by priority and action (PqMessage.Equals).
            return this._priorityQueue[key].Contains(item);
        }

        protected TItem Dequeue()
        {
            TItem item;
            TryDequeue(out item);

            return item;
        }

        /// <summary>
        /// Scans from index 0 upward and takes the first hit, so a lower number always wins and
        /// each priority is served in arrival order. For example, an item at 0 comes out before one
        /// at 2 even if it was added later.
        /// </summary>
        public bool TryDequeue(out TItem result)
        {
            for (var i = 0; i <= _maxPriority; i++) {
                if (_priorityQueue[i].TryDequeue(out result)) {
                    Interlocked.Decrement(ref _count);

                    return true;
                }
            }

            result = default(TItem);

            return false;
        }
    }
    public class BaseSerialisedWorkerQueue : PqMsgPriorityQueue
    {
        private readonly WaitCallback _waitCallback;
        public bool IsProcessing;
        private DatabaseType _type;

        internal BaseSerialisedWorkerQueue(DatabaseType type)
        {
            IsProcessing = false;
            this._waitCallback = PerformWork_Internal;
            this._type = type;
        }
        public void Add(PqMessage workerItem)
        {
            // The item is enqueued before the lock, so a running chain may take it first. Then
            // either IsProcessing is still true or SpawnWork finds the queue empty, so the item is
            // not run twice.
            Enqueue(workerItem);

            // IsProcessing is read under the same lock SpawnWork uses, so only one chain runs
            // and a chain that is finishing cannot miss this item.
            lock (this)
            {
                if (!IsProcessing) {
                    SpawnWork(null);
                }
            }
        }

        public void ClearQueue()
        {
            lock (this)
            {
                while (Count > 0)
                {
                    Dequeue();
                }

            }
        }

        /// <summary>
        /// Under the lock it either dequeues one item and schedules it with a follow-up call to
        /// itself, or clears IsProcessing when the queue is empty. This keeps at most one job per
        /// queue in flight. Re-entry from Add's lock is allowed because Monitor locks are
        /// re-entrant.
        /// </summary>
        private void SpawnWork(IAsyncResult asyncResult)
        {

            lock (this)
            {
                if (asyncResult != null) {
                    this._waitCallback.EndInvoke(asyncResult);
                }

                if (this.Count > 0) {
                    this.IsProcessing = true;
                    PqMessage workerItem = base.Dequeue();
                    // Delegate BeginInvoke is not supported on .NET (Core): the job runs on a pool thread and then starts the next.
                    ThreadPool.QueueUserWorkItem(_ => { this._waitCallback(workerItem); SpawnWork(null); }); //* Force a sequential continuiation
                }
                else {
                    this.IsProcessing = false;
                }
            }
        }

        /// <summary>
        /// Swallows every exception so the closure in SpawnWork always reaches its next SpawnWork
        /// call.
        /// </summary>
        private void PerformWork_Internal(object workerItem)
        {
            try {
                PerformWork(workerItem);
            }
            catch {
            }
        }


        private static void PerformWork(object workerItem)
        {
            var x = (PqMessage)workerItem;
            x.DoWork(x);
        }

        /// <summary>
        /// True only if an equal message is still waiting at that priority; an action already
        /// dequeued or running is not found.
        /// </summary>
        public bool CheckIsAlreadyEnqueue(Action todo, PqMsgPriority p)
        {
            return base.Exists(new PqMessage(p, todo));
        }
    }
}
