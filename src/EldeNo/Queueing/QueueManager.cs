/*
 * Runs queued UI commands one at a time through an event handshake. AddQueueCommands enqueues
 * under a lock and, when no chain is running, calls NotifyQueue, which raises QueueChanged with
 * the head command. The subscriber must pass that same command to ExecuteQueueCommandAsync or
 * ExecuteQueueCommandAsyncV2; these dequeue it, run the supplied action and then call NotifyQueue
 * again for the next command. _executeQueueCommandAsync is the busy flag that keeps a single
 * command in flight. When the queue drains, the flags reset and QueueFinished fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LannoVex;
using EldeNo.Model;
using EldeNo.Tools;

namespace EldeNo.Queueing
{
    public class QueueManager : BaseModel
    {
        /// <summary>
        /// QueueChanged carries the next command to run; its subscriber drives execution by passing
        /// that command to one of the Execute methods.
        /// </summary>
        public event EventHandler<QueueEventArgs> QueueChanged;
        public event EventHandler<EventArgs> QueueFinished;
        private readonly Queue<QueueCommand> _commandQueue = new Queue<QueueCommand>();
        private readonly Object _lockQueueReadWrite = new Object();

        public readonly ModelDependencyProperty<bool> BlockingActionRunning = new ModelDependencyProperty<bool>("BlockingActionRunning");

        /// <summary>
        /// Turns on when a ShowPageWindow command is added and stays on until the queue drains;
        /// meanwhile user commands are cancelled when they arrive or when they reach execution.
        /// </summary>
        private bool _ignoreUserCommands = false;
        private bool _pauseQueueUi;
        private bool _executeQueueCommandAsync;
        /// <summary>
        /// Becomes true when an Execute method starts and false only when NotifyQueue finds the
        /// queue empty; while it is true, AddQueueCommands does not notify and relies on the
        /// running chain to reach the new commands.
        /// </summary>
        private bool _running;
        private string _lastExecuteQueueCommandAsyncCommandType;
        private bool _pauseQueue;

        public QueueManager()
        {
            RegisterProperties(BlockingActionRunning);
        }
        public bool NewPageIsOpening
        {
            get
            {
                // Counts only commands still queued; a ShowPageWindow already dequeued for
                // execution no longer makes this true.
                return _commandQueue.Any(x => x.Type == QueueCommandType.ShowPageWindow);
            }
        }
        public bool CheckLastEntryIsReloadPageEnqueued(int pageId)
        {
            // Returns true when any queued PageReload targets pageId, not only when it is the last
            // entry, because LastOrDefault with a predicate returns null only if nothing matches.
            return _commandQueue?.LastOrDefault(x => x.Type == QueueCommandType.PageReload && x.ExecuteOnPageId == pageId) != null;
        }
        public bool IsEmpty
        {
            get
            {
                return !_running && _commandQueue.Count == 0;
            }
        }

        public bool PauseQueueUi
        {
            get { return _pauseQueueUi; }
            set
            {
                _pauseQueueUi = value;
                DebugUtil.Log("QueueManager->Queue Pause (ui) set to: " + value);
                NotifyQueue();
            }
        }
        public bool PauseQueue
        {
            // Either flag pauses the queue; the setter changes only the non-UI flag and returns
            // early when the value is unchanged, so no extra notification is sent.
            get { return _pauseQueue || _pauseQueueUi; }
            set
            {
                if (value == _pauseQueue)
                {
                    return;
                }

                _pauseQueue = value;
                DebugUtil.Log("QueueManager->Queue Pause set to: " + value);
                // Setting false resumes the queue by announcing the head command; setting true
                // also calls NotifyQueue, which simply returns because the queue is now paused.
                NotifyQueue();
            }
        }

        /// <summary>
        /// Variant for actions that finish later: the action receives a completion callback, and
        /// the busy flag stays set until that callback runs, so the queue does not advance before
        /// then.
        /// </summary>
        public async void ExecuteQueueCommandAsyncV2(QueueCommand command, Action<Action<QueueCommandResult>> action, Action<QueueCommandResult> handleResult)
        {
            _running = true;
            await TaskUtil.Run(() =>
            {
                var commandShouldStart = false;
                // ownsBusyFlag turns true only after this call takes the busy flag, so the throw
                // for a concurrent execution leaves the other execution's flag untouched in the
                // finally block.
                var ownsBusyFlag = false;
                try
                {
                    if (_executeQueueCommandAsync)
                    {
                        throw new Exception("Two ExecuteQueueCommandAsync running at the same time. Added: " + command.Type);
                    }
                    _executeQueueCommandAsync = true;
                    ownsBusyFlag = true;

                    var curCommand = DequeueCommand();
                    if (command != curCommand)
                    {
                        throw new Exception("QueueCommand thread conflict");
                    }

                    DebugUtil.Log($"{(command.Cancelled ? "Canceling " : "Executing")} Queue '{command.Type}' Command (Commands left: {_commandQueue.Count})");

                    if (command.Cancelled)
                    {
                        handleResult?.Invoke(new QueueCommandResult(QueueCommandResult.ExitWithEnum.Cancelled));
                    }
                    else
                    {
                        commandShouldStart = true;
                        action(obj =>
                         {
                            handleResult?.Invoke(obj);

                            if (obj.ExitedWith == QueueCommandResult.ExitWithEnum.Error)
                            {
                                DebugUtil.LogError($"Cancelling Queue, Error: {obj.Message}");
                                CancelQueue();
                            }

                            _executeQueueCommandAsync = false;
                             NotifyQueue();
                         });
                    }
                }
                finally
                {
                    // A cancelled command never starts, so the flag is released here; a started
                    // command releases it in its callback instead.
                    if (ownsBusyFlag && commandShouldStart == false)
                    {
                        _executeQueueCommandAsync = false;
                        NotifyQueue();
                    }
                }
            });
        }

        /// <summary>
        /// Synchronous variant: the action runs to completion and may call SetError on the result
        /// it is given. With handleExceptions, a thrown exception becomes an Error result carrying
        /// its message; without it, the finally block still releases the flag and notifies before
        /// the exception propagates.
        /// </summary>
        public async void ExecuteQueueCommandAsync(QueueCommand command, Action<QueueCommandResult> action, Action<QueueCommandResult> handleResult, bool handleExceptions = true)
        {
            _running = true;
            await TaskUtil.Run(() =>
            {
                var ownsBusyFlag = false;
                try
                {
                    _lastExecuteQueueCommandAsyncCommandType = command.Type.ToString();
                    // Unlike the V2 path, this check also cancels user commands that were queued
                    // before a ShowPageWindow command arrived.
                    if (_ignoreUserCommands && command.IsUserCommand)
                    {
                        command.Cancelled = true;
                    }

                    // Prevent two concurrent executions
                    if (_executeQueueCommandAsync)
                    {
                        throw new Exception("QueueManager, Two ExecuteQueueCommandAsync running at the same time. Added: " + command.Type);
                    }
                    _executeQueueCommandAsync = true;
                    ownsBusyFlag = true;

                    // The command passed in must be the head that NotifyQueue announced through
                    // QueueChanged; any other command throws.
                    var curCommand = DequeueCommand();
                    if (command != curCommand)
                    {
                        throw new Exception("QueueCommand thread conflict");
                    }

                    DebugUtil.Log($"QueueManager->{(command.Cancelled ? "Canceling " : "Executing")} Queue '{command.Type}' Command (Commands left: {_commandQueue.Count})");

                    // Check if the command is cancelled
                    if (command.Cancelled)
                    {
                        DebugUtil.Log("QueueManager->Command Cancelled, command:" + command.Type);
                        handleResult?.Invoke(new QueueCommandResult(QueueCommandResult.ExitWithEnum.Cancelled, null));
                        return; // Exit early if command is cancelled
                    }

                    var commandResult= new QueueCommandResult(QueueCommandResult.ExitWithEnum.Success, null);

                    // Execute the command action
                    if (handleExceptions)
                    {
                        try
                        {
                            action(commandResult);
                        }
                        catch (Exception e)
                        {
                            commandResult = new QueueCommandResult(QueueCommandResult.ExitWithEnum.Error, e.Message);
                            DebugUtil.LogError("QueueManager->ExecuteQueueCommandAsync, exception:" + e.Message + ",StackTrace:" + e.StackTrace);
                        }
                    }
                    else
                    {
                        action(commandResult);
                    }

                    // handleResult sees an error result before the rest of the queue is cancelled
                    // below.
                    handleResult?.Invoke(commandResult);

                    // Handle errors
                    if (commandResult.ExitedWith == QueueCommandResult.ExitWithEnum.Error)
                    {
                        DebugUtil.LogError("QueueManager->Cancelling Queue, Error: " + commandResult.Message);
                        CancelQueue();
                    }
                }
                finally
                {
                    if (ownsBusyFlag)
                    {
                        // Reset busy flag
                        _executeQueueCommandAsync = false;

                        // Notify the queue after the command finishes
                        NotifyQueue();
                    }
                }
            });
        }

        private void NotifyQueue()
        {
            // A command is still running, so exit early.
            if (_executeQueueCommandAsync)
            {
                return;
            }
            if (PauseQueue)
            {
                DebugUtil.Log("QueueManager->NotifyQueue skipped because Queue is paused");
                return;
            }

            DebugUtil.Log("QueueManager->NotifyQueue");
            // Remove any expired commands from the queue
            TrimQueueCommands();

            // If the queue is empty, finish the entire queue process
            if (_commandQueue.Count == 0)
            {
                _running = false;
                // Draining the queue is the only place where _running, _ignoreUserCommands and
                // BlockingActionRunning are cleared.
                _ignoreUserCommands = false;
                BlockingActionRunning.Set(false);

                DebugUtil.Log("QueueManager->Queue Finished");
                QueueFinished?.Invoke(this, new EventArgs());
                return;
            }

            // Otherwise, notify subscribers about the change, especially the next command
            var command = PeekQueueCommand();
            var queueEventArgs = new QueueEventArgs(command);

            // With no subscriber, the command is only written to the console; nothing runs it, so
            // the queue waits for the next notification.
            if (QueueChanged is null)
            {
                Console.WriteLine("QueueManager->Queue Command: " + command.Type);
            }

            QueueChanged?.Invoke(this, queueEventArgs);
        }

        private void InitQueueExecution()
        {
            // poll first entry (peek) for execution
            if (!_running)
            {
                NotifyQueue();
            }
        }

        private static bool CommandIsExpired(QueueCommand command)
        {
            if (command.ExecuteOnPageId == QueueCommand.APPLICATION_PAGE_ID)
            {
                return false;
            }

            return !Model.AppModel.Singleton.PageModels.PageExist(command.ExecuteOnPageId);
        }

        /// <summary>
        /// removes commands at the beginning of the queue which still points to a page which does not exist anymore
        /// </summary>
        private void TrimQueueCommands()
        {
            // The unlocked Count check is only a fast exit; the loop below checks the count again
            // under the lock.
            if (_commandQueue.Count == 0)
            {
                return;
            }

            lock (_lockQueueReadWrite)
            {
                // Only expired commands at the head are removed; an expired command behind a live
                // one stays until it reaches the head.
                while (_commandQueue.Count > 0 && CommandIsExpired(_commandQueue.Peek()))
                {
                    _commandQueue.Dequeue();
                }
            }
        }

        public void AddQueueCommands(params QueueCommand[] commands)
        {
            lock (_lockQueueReadWrite)
            {
                foreach (var command in commands)
                {
                    //cancel user commands which are nested in commands meant for background executation
                    if (command.IsUserCommand && command.ExecuteOnPageId != Model.AppModel.Singleton.PageModels.ActivePageId && command.ExecuteOnPageId != QueueCommand.APPLICATION_PAGE_ID)
                    {
                        // Example: with active page 5, a user command for page 7 is cancelled
                        // here, while one for page 5 or for the application page (-1) is kept.
                        command.Cancelled = true;
                    }

                    if (command.Type == QueueCommandType.ShowPageWindow)
                    {
                        // A page opening blocks user input: from here on, user commands in this
                        // batch and in later batches are cancelled and raise
                        // BlockingActionRunning.
                        _ignoreUserCommands = true;
                    }
                    if (_ignoreUserCommands && command.IsUserCommand)
                    {
                        command.Cancelled = true;
                        BlockingActionRunning.Set(true);
                        DebugUtil.Log("QueueManager->AddQueueCommand (instantly cancelled)" + command.Type);
                    }
                    else
                    {
                        DebugUtil.Log($"QueueManager->AddQueueCommand:{command.Type},  Commands left: {_commandQueue.Count}, is running:{_running}: last executed command type:{_lastExecuteQueueCommandAsyncCommandType}");
                    }

                    if (command.IsUiBlocking && !BlockingActionRunning.Get())
                    {
                        BlockingActionRunning.Set(true);
                    }

                    _commandQueue.Enqueue(command);
                }
                // Runs after the whole batch is enqueued, so the first notification already sees
                // every command added together.
                InitQueueExecution();
            }
        }

        private QueueCommand PeekQueueCommand()
        {
            lock (_lockQueueReadWrite)
            {
                return _commandQueue.Peek();
            }
        }

        private QueueCommand DequeueCommand()
        {
            lock (_lockQueueReadWrite)
            {
                return _commandQueue.Dequeue();
            }
        }

        public void CancelQueue()
        {
            DebugUtil.Log("QueueManager->CancelQueue called.");

            lock (_lockQueueReadWrite)
            {
                foreach (var command in _commandQueue)
                {
                    DebugUtil.Log("QueueManager->CancelQueueCommand: " + command.Type);
                    // Commands stay queued; the Execute methods still dequeue each one and report
                    // it as Cancelled instead of running it.
                    command.Cancelled = true;
                }
            }
        }

        public static QueueCommand[] FilterQueueList(IEnumerable<QueueCommand> commands, QueueCommandType removeType)
        {
            // Returns a new array without the commands of removeType; the queue itself is left
            // untouched.
            return commands.Where(cmd => cmd.Type != removeType).ToArray();
        }
    }
}
