/*
 * Runs a UI action script through the background processing queue and waits for it.
 * RunScriptAction takes a static lock, so callers run one script at a time, then blocks on
 * RunScript. RunScript queues a closure at medium priority and completes a TaskCompletionSource
 * with null on success or with the exception on failure. The closure builds the script bytes,
 * describes tables, variables and the runtime object as CurrentObj entries, and runs the script in
 * a main-database transaction.
 */
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using System;
using System.Collections.Generic;
using LannoVex.TL;
using System.Threading.Tasks;
using LannoVex.Helper;
using LannoVex.SQLite;

using System.Linq;
using LannoVex.DL;
using LannoVex.Package_Management.Sub_Processes;

namespace LannoVex.UI
{
    public static class UiScriptAction
    {
        static readonly object Locker = new object();

        public static void RunScriptAction( string actionCode, byte[] actionScript, UITable currentTbl, UITable currentSelectedRecTbl = null,
            UITable srcTblId = null, Dictionary<string, object> additionalScriptVars = null, object runtimeObject = null, Action runAfterScriptIsFinish = null, bool isOnAfterGetRecord = false)
        {
            lock (Locker)
            {
                var runTask = RunScript(actionCode, actionScript, currentTbl, currentSelectedRecTbl, srcTblId, additionalScriptVars, runtimeObject,isOnAfterGetRecord);
                // Wait blocks the calling thread until the queued closure has set the result. The
                // task carries a failure as its value rather than faulting.
                runTask.Wait();

                if (runTask.Result != null)
                {
                    Debugger.WriteLine("UIScriptAction->RunScriptAction, script exception:{0}, stack:{1}", runTask.Result.Message, runTask.Result.StackTrace);

                    // Throwing the stored exception restarts its stack trace, so the original
                    // trace survives only in the log line above.
                    throw runTask.Result;
                }
                if (runAfterScriptIsFinish!=null)
                {
                    runAfterScriptIsFinish();
                }

                Debugger.WriteLine("UIScriptAction->RunScriptAction, script finish");
            }
        }

        private static async Task<Exception> RunScript(
            string actionCode,
            byte[] actionScript,
            UITable currentTbl,
            UITable currentSelectedRecTbl = null,
            UITable srcTblId = null,
            Dictionary<string, object> additionalScriptVars = null,
            object runtimeObject = null,
            bool isOnAfterGetRecord = false)
        {
            TaskCompletionSource<Exception> tcs = new TaskCompletionSource<Exception>();
            TaskBackgroundSwitch.GetInstance(DatabaseType.Main).SaveProcessInQueue(() =>
            {
                byte[] acScript = new byte[0];

                string acCode = "";
                var currentObjs = new List<CurrentObj>();

                try
                {
                    // When the source table is the current table, the source is dropped so the
                    // same table is not registered twice, as CurrentUsing 0 and 2.
                    if (currentTbl != null && srcTblId != null)
                    {
                        if (currentTbl.GetTableId() == srcTblId.GetTableId())
                        {
                            srcTblId = null;
                        }
                    }


                    if (!string.IsNullOrEmpty(actionCode) && !string.IsNullOrWhiteSpace(actionCode))
                    {
                        Debugger.WriteLine(LoggingType.ScriptEngineRunScript,"Run Script ActionCode: " + actionCode);
                        acCode = actionCode;
                    }

                    // A script of 10 bytes or fewer is ignored and treated as empty.
                    if (actionScript != null && actionScript.Length > 10)
                    {
                        acScript = actionScript;
                    }


                    // This check tests only for emptiness, so a whitespace-only code passes it
                    // while acCode is still empty, and BuildCompleteScript then receives an empty
                    // string.
                    if (!string.IsNullOrEmpty(actionCode))
                    {
                        // The code's script comes first, then the single byte 59, then any
                        // supplied script bytes; for example, a code with a 20-byte script gives
                        // the code script length plus 21 bytes.
                        acScript = TableManagerHelper.BuildCompleteScript(acCode).Concat(new byte[] { 59 }).Concat(acScript).ToArray();
                    }

                    // With no code and a null or short script, acScript stays empty and this
                    // throws "Action Code  not found" after a 50 ms pause.
                    if (acScript.Length < 10)
                    {
                        System.Threading.Thread.Sleep(50);
                        throw new Exception("Action Code " + actionCode + " not found");
                    }


                    // Tables use Typ 0 with CurrentUsing 0 for current, 1 for selected record and
                    // 2 for source. Extra variables use Typ 1, the runtime object Typ 200 and the
                    // engine flag Typ 1000.
                    if (currentTbl != null)
                    {
                        currentObjs.Add(new CurrentObj { Id = currentTbl.GetTableId(), Typ = 0, CurrentUsing = 0 });
                    }


                    if (currentSelectedRecTbl != null)
                    {

                        currentObjs.Add(new CurrentObj { Id = currentSelectedRecTbl.GetTableId(), Typ = 0, CurrentUsing = 1 });
                    }



                    if (srcTblId != null)
                    {
                        currentObjs.Add(new CurrentObj { Id = srcTblId.GetTableId(), Typ = 0, CurrentUsing = 2 });
                    }


                    if (additionalScriptVars != null)
                    {
                        currentObjs.AddRange(additionalScriptVars.Select(x => new CurrentObj { Name = x.Key, Value = x.Value, Typ = 1 }));
                    }

                    if (runtimeObject != null)
                    {
                        currentObjs.Add(new CurrentObj { Name = "runtimeObj", Value = runtimeObject, Typ = 200 });
                    }

                    // The flag is added when the switch is on and either the script is not
                    // OnAfterGetRecord or suppression for OnAfterGetRecord is off.
                    if (ModifyLuaScriptExecuteBehavior.CreateNewLuaEngineForEachScriptAndExtendScriptWithCallGcCollect)
                    {
                        if (isOnAfterGetRecord==false)
                        {
                            currentObjs.Add(new CurrentObj { Name = "CreateNewLuaEngineForEachScriptAndExtendScriptWithCallGcCollect", Value = true, Typ = 1000 });
                        }
                        else
                        {
                            if (ModifyLuaScriptExecuteBehavior.SuppressCreateNewLuaEngineForEachScriptAndExtendScriptWithCallGcCollectForOnAfterGetRecord==false)
                            {
                                currentObjs.Add(new CurrentObj { Name = "CreateNewLuaEngineForEachScriptAndExtendScriptWithCallGcCollect", Value = true, Typ = 1000 });
                            }
                        }
                    }

                    // With nothing to pass, one default CurrentObj is still added, so the list is
                    // never empty.
                    if (currentObjs.Count == 0)
                    {
                        currentObjs.Add(new CurrentObj());
                    }

                    Debugger.WriteLine(LoggingType.ScriptEngineRunScript,$"Is OnAfterGetRecordScript:{isOnAfterGetRecord}");

                    try
                    {
                        // The script run and the package release share one main-database
                        // transaction. Any exception rolls it back and is rethrown to the outer
                        // catch.
                        LocalDatabaseSwitch.GetInstance(DatabaseType.Main).TransactionBegin();
                        ScriptController.RunTriggerScript(acScript, currentObjs);

                        new CreatePackage().ReleaseExplicitPackage(false);
                        LocalDatabaseSwitch.GetInstance(DatabaseType.Main).TransactionEnd();

                    }
                    catch (Exception)
                    {
                        LocalDatabaseSwitch.GetInstance(DatabaseType.Main).TransactionRollback();
                        throw;
                    }
                    
                    tcs.SetResult(null);
                }
                catch (Exception ex)
                {
                    // A message of exactly "Constraint" is replaced with a new exception reading
                    // "record already exist"; any other exception is returned as is.
                    Exception exception = ex.Message == "Constraint"?new Exception("record already exist") : ex;
                    
                    // If the runtime object is an IAppModel, its page is unlocked and reloaded on
                    // failure.
                    var appModel = runtimeObject as IAppModel;
                    appModel?.UnlockPage();
                    appModel?.PageReload();

                    tcs.SetResult(exception);
                }
                finally
                {
                    currentObjs.Clear();
                    actionScript = null;
                }
            }, PqMsgPriority.Medium);

            return await tcs.Task;
        }

        public static object GetCurrentRuntimeObject()
        {
            return ScriptController.GetRuntimeObject();
        }

        public static UITable GetCurrentRuntimeObjectTableAndKeepInMemory(int currentUsing)
        {
            return ScriptController.GetCurrentRuntimeObjectTableAndKeepInMemory(currentUsing);
        }
    }
}
