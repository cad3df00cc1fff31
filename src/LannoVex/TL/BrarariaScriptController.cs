/*
 * Runs trigger scripts in a shared Lua engine and offers scripts an email builder.
 * RunTriggerScript copies the supplied runtime objects into the single BrarariaScriptRegisterObj
 * registry. RunScriptExecutor turns those entries into Lua local declarations, and
 * BuildFinalJScript wraps them with the script body in one function call. DisposeRuntimeVars then
 * releases the tables and empties the registry. A script started while another is in progress runs
 * at once in the same engine without touching the registry, and queued page commands are cleared
 * before a top-level run and executed only after it succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LannoVex.TL
{
    /// <summary>
    /// Builder whose uppercase methods forward to private ones and return the same instance, so
    /// calls can be chained; duplicate addresses and file names are ignored, as are empty values.
    /// </summary>
    public class BrarariaEmail
    {
        private readonly List<string> _recipients = new List<string>();
        private readonly List<string> _bccs = new List<string>();
        private readonly List<string> _ccs = new List<string>();
        private readonly Dictionary<string, byte[]> _attachments = new Dictionary<string, byte[]>();

        private readonly string _subject;
        private readonly string _body;
        private readonly IAppModel _appModel;

        /// <summary>
        /// Null or empty constructor addresses are skipped, so any of the lists may start empty.
        /// </summary>
        public BrarariaEmail(string recipient, string cc, string bcc, string subject, string body, IAppModel appModel)
        {
            if (!string.IsNullOrEmpty(recipient))
                _recipients.Add(recipient);
            if (!string.IsNullOrEmpty(cc))
                _ccs.Add(cc);
            if (!string.IsNullOrEmpty(bcc))
                _bccs.Add(bcc);
            _subject = subject;
            _body = body;
            _appModel = appModel;
        }

        public BrarariaEmail ADDRECIPIENT(string recipient)
        {
            return AddRecipient(recipient);
        }

        public BrarariaEmail ADDCC(string cc)
        {
            return AddCc(cc);
        }

        public BrarariaEmail ADDBCC(string bcc)
        {
            return AddBcc(bcc);
        }

        public BrarariaEmail ADDATTACHMENT(string fileName, byte[] fileContent)
        {
            return AddAttachment(fileName, fileContent);
        }

        /// <summary>
        /// Returns the app model's callback value; if that value is an Exception, it is thrown here
        /// instead.
        /// </summary>
        public object SEND()
        {
            return Send();
        }

        private BrarariaEmail AddRecipient(string recipient)
        {
            if (!string.IsNullOrEmpty(recipient) && !_recipients.Contains(recipient))
                _recipients.Add(recipient);
            return this;
        }

        private BrarariaEmail AddCc(string cc)
        {
            if (!string.IsNullOrEmpty(cc) && !_ccs.Contains(cc))
                _ccs.Add(cc);
            return this;
        }

        private BrarariaEmail AddBcc(string bcc)
        {
            if (!string.IsNullOrEmpty(bcc) && !_bccs.Contains(bcc))
                _bccs.Add(bcc);
            return this;
        }

        /// <summary>
        /// Attachments without a name or with empty content are ignored; when a name repeats, the
        /// first content is kept.
        /// </summary>
        private BrarariaEmail AddAttachment(string fileName, byte[] fileContent)
        {
            if (string.IsNullOrEmpty(fileName))
                return this;
            if (fileContent == null || fileContent.Length == 0)
                return this;
            if (!_attachments.ContainsKey(fileName))
                _attachments.Add(fileName, fileContent);
            return this;
        }

        /// <summary>
        /// Blocks the calling thread until the app model invokes the callback, since Wait runs
        /// before Result is read. A null app model throws before any attachment is written to disk.
        /// </summary>
        private object Send()
        {
            if (_appModel == null)
                throw new Exception("could not find required app model for EMAIL_EXTENDED");

            var task = SendEmail();
            task.Wait();
            var taskResult = task.Result;
            if (taskResult is Exception e)
                throw e;

            return taskResult;
        }

        /// <summary>
        /// Bridges the callback-based SendEmail to a task: the first callback value completes the
        /// TaskCompletionSource, and any later call fails TrySetResult and is only logged. Address
        /// lists are joined with semicolons, e.g. recipients a and b become "a;b"; a null subject
        /// or body is sent as an empty string.
        /// </summary>
        private async System.Threading.Tasks.Task<object> SendEmail()
        {
            var tcs = new System.Threading.Tasks.TaskCompletionSource<object>();
            var recipients = String.Join(";", _recipients);

            _appModel?.SendEmail(recipients,
                String.Join(";", _ccs), String.Join(";", _bccs),
                string.IsNullOrEmpty(_subject) ? "" : _subject,
                string.IsNullOrEmpty(_body) ? "" : _body,
                                o =>
                                    {
                                        if (!tcs.TrySetResult(o))
                                        {
                                            Debugger.WriteLine(LoggingType.ScriptEngineRunScript, "SetResult for SendEmail Command was not successful because the state is:{0} and not WaitingForActivation", tcs.Task.Status);
                                        }
                                    }, ExtractAllAttachmentsToLocalTempPath()?.ToArray());

            return await tcs.Task;
        }

        /// <summary>
        /// Writes each attachment to the system temp folder under its bare file name, with the
        /// directory part stripped by GetFileName, and returns the written paths. A write that
        /// throws is logged and that file is left out, so the result can be shorter than the
        /// attachment count; an existing temp file with the same name is overwritten.
        /// </summary>
        private List<string> ExtractAllAttachmentsToLocalTempPath()
        {
            var path = System.IO.Path.GetTempPath();
            var extractedAttachments = new List<string>();
            foreach (var attachment in _attachments)
            {
                try
                {
                    var filePath = System.IO.Path.Combine(path, System.IO.Path.GetFileName(attachment.Key));
                    System.IO.File.WriteAllBytes(filePath, attachment.Value);
                    extractedAttachments.Add(filePath);
                }
                catch (Exception e)
                {

                    EldeNo.DebugUtil.LogError("BrarariaEmail->Send, exception:" + e.Message + ", stack:" + e.StackTrace);
                }
            }
            return extractedAttachments;
        }
    }

    internal static class ScriptController
    {

        /// <summary>
        /// Finds the first current-table entry for the given slot and flags it KeepInMem, so
        /// DisposeRuntimeVars removes it from the list without disposing the UITable. Returns null
        /// when the registry is empty or no entry matches.
        /// </summary>
        internal static LannoVex.UI.UITable GetCurrentRuntimeObjectTableAndKeepInMemory(int currentUsing)
        {
            if (BrarariaScriptInstance.BrarariaScriptRegisteredObjects.RuntimeVars == null)
                return null;

            var ddCuSelectedTable = BrarariaScriptInstance.BrarariaScriptRegisteredObjects.RuntimeVars.FirstOrDefault(x => x.Typ == ObjType.CuSTbl && x.CurrentUsing == currentUsing);
            if (ddCuSelectedTable == null)
                return null;

            ddCuSelectedTable.KeepInMem = true;
            return ddCuSelectedTable.Value as LannoVex.UI.UITable;
        }

        internal static object GetRuntimeObject()
        {
            // Looks up the entry named runtimeObj; null when the registry is empty or holds no
            // such entry.
            return BrarariaScriptInstance.BrarariaScriptRegisteredObjects.RuntimeVars?.FirstOrDefault(x => x.Typ == ObjType.RuntimeObjOnCache && x.Name == "runtimeObj")?.Value;
        }




        /// <summary>
        /// A call made while TriggerScriptIsInProgress is true is treated as a nested run and
        /// returns after that script. Otherwise the registry is filled, the script runs, and
        /// TriggerScriptIsInProgress is reset in every case. On success finalAction runs and
        /// pending page commands are executed; on failure the pending commands are dropped and the
        /// error is rethrown as a ScriptException carrying only the message.
        /// </summary>
        public static void RunTriggerScript(byte[] currentTriggerScript,
                                 IEnumerable<SQLite.CurrentObj> currentRuntimeObjects,
                                 Action finalAction = null)
        {

            if (BrarariaScriptInstance.BrarariaScriptRegisteredObjects == null)
                throw new Exception("cannot find any registered active UIViewInstance");

            var wvReObj = BrarariaScriptInstance.BrarariaScriptRegisteredObjects;


            if (wvReObj.TriggerScriptIsInProgress)
            {

                // Nested runs pass only the slot-0 table: a CuSTbl object with Id 42 yields
                // "RTObj.CurrSTblId=42;", prefixed by the RTObj table declaration.
                var s1Preparation = String.Join("", currentRuntimeObjects.Where(x => x.CurrentUsing == 0 && x.Typ == ObjType.CuSTbl).Select(x => $"{BuildScriptGetterId(x.CurrentUsing)}={x.Id};").ToArray());
                if (!string.IsNullOrEmpty(s1Preparation))
                    s1Preparation = "local RTObj={};" + s1Preparation;

                var s1Prep = System.Text.Encoding.UTF8.GetBytes(s1Preparation);
                // isMainScript false means no collectgarbage call is appended, whatever the
                // long-time flag says.
                wvReObj.LuaEngine.RunBrarariaScript(BuildFinalJScript(ref s1Prep, ref currentTriggerScript, isMainScript: false, false));

                return;
            }

            // Drops page commands left over from earlier runs, so at the end only commands queued
            // by this script are executed.
            TL.LuaCore.NativePage.PageTask("InternalClearPendingPageCommands").Wait();
            // DisposeRuntimeVars sets the list to null after each run, so it is recreated here.
            if (wvReObj.RuntimeVars == null)
                wvReObj.RuntimeVars = new List<SQLite.RuntimeVars>();

            var c1ScriptIsALongTimeScript = false;
            foreach (var currRObj in currentRuntimeObjects)
            {
                if (currRObj != null)
                    switch (currRObj.Typ)
                    {
                        case ObjType.CuSTbl:
                            // An Id of 0 is skipped, so no UITable is built for it.
                            if (currRObj.Id == 0)
                                continue;

                            var utb1 = new SQLite.RuntimeVars();
                            var uitb1 = new LannoVex.UI.UITable(currRObj.Id);
                            utb1.Id = currRObj.Id;
                            utb1.Value = uitb1;
                            utb1.Typ = currRObj.Typ;
                            utb1.Name = uitb1.GetTableName();
                            utb1.CurrentUsing = currRObj.CurrentUsing;
                            wvReObj.RuntimeVars.Add(utb1);

                            break;
                        case ObjType.ObjectOnCache:
                            // An existing entry with the same name and type is kept, so the first
                            // value wins.
                            if (wvReObj.RuntimeVars.Any(x => x.Name == currRObj.Name && x.Typ == currRObj.Typ))
                                continue;

                            wvReObj.RuntimeVars.Add(new SQLite.RuntimeVars()
                            {
                                Name = currRObj.Name,
                                Value = currRObj.Value,
                                Typ = currRObj.Typ
                            });
                            break;
                        case ObjType.RuntimeObjOnCache:
                            // Only one runtimeObj entry is kept; GetRuntimeObject looks it up by
                            // that name.
                            if (wvReObj.RuntimeVars.Any(x => x.Name == "runtimeObj" && x.Typ == currRObj.Typ))
                                continue;

                            wvReObj.RuntimeVars.Add(new SQLite.RuntimeVars()
                            {
                                Name = currRObj.Name,
                                Value = currRObj.Value,
                                Typ = currRObj.Typ
                            });
                            break;
                        case ObjType.ScriptIsALongTimeScriptValue:
                            // Value must hold a boxed bool or the cast throws; the last such
                            // object decides whether the engine is recreated.
                            c1ScriptIsALongTimeScript = (bool)currRObj.Value;
                            break;
                    }
            }

            Exception thr = null;
            wvReObj.ScriptErrorMessage = "";

            try
            {
                RunScriptExecutor(wvReObj, ref currentTriggerScript, createNewLuaEngineForEachScriptAndExtendScriptWithCallGcCollect: c1ScriptIsALongTimeScript);
            }
            catch (Exception e)
            {
                thr = e;
            }
            finally
            {
                // Reset even on failure, so the next RunTriggerScript call is treated as top-level
                // again.
                wvReObj.TriggerScriptIsInProgress = false;
            }

            if (thr == null)
            {
                finalAction?.Invoke();
                TL.LuaCore.NativePage.PageTask("InternalExecutePendingPageCommands").Wait();
                return;
            }

            TL.LuaCore.NativePage.PageTask("InternalClearPendingPageCommands").Wait();
            throw new ScriptException(thr.Message);

        }

        /// <summary>
        /// Maps slots 0, 1 and 2 to the RTObj fields shown; any other slot gives an empty string.
        /// </summary>
        private static string BuildScriptGetterId(int id)
        {
            switch (id)
            {
                case 0:
                    return "RTObj.CurrSTblId";
                case 1:
                    return "RTObj.CurrSSRecTblId";
                case 2:
                    return "RTObj.srcTblID";
                default:
                    return "";
            }
        }

        private static void RunScriptExecutor(BrarariaScriptRegisterObj wvReObj, ref byte[] currentTriggerScript, bool createNewLuaEngineForEachScriptAndExtendScriptWithCallGcCollect)
        {
            wvReObj.ScriptError = false;
            wvReObj.ScriptErrorMessage = "";

            // A top-level run starts with the environment marked as unloaded; this is what lets
            // the long-time flag replace the engine below.
            if (!wvReObj.TriggerScriptIsInProgress)
                wvReObj.EnvironmentIsLoaded = false;

            wvReObj.TriggerScriptIsInProgress = true;

            if (!wvReObj.EnvironmentIsLoaded)
            {
                if (createNewLuaEngineForEachScriptAndExtendScriptWithCallGcCollect)
                {
                    // The old engine is disposed before its replacement is created; when the flag
                    // is false, the existing engine keeps its global state between runs.
                    wvReObj.LuaEngine?.Dispose();
                    wvReObj.LuaEngine = new TL.LuaCore.LuaCore().GetLuaCore();
                }
                wvReObj.EnvironmentIsLoaded = true;
            }

            // Builds the preamble: tables with Id 42 in slot 0 and Id 7 in slot 1, plus a cached
            // object x with value 5, give "local
            // RTObj={};RTObj.CurrSTblId=42;RTObj.CurrSSRecTblId=7;local x=5;".
            var s0Preparation = String.Join("", wvReObj.RuntimeVars.Where(x => x.Typ == ObjType.CuSTbl).Select(x => $"{BuildScriptGetterId(x.CurrentUsing)}={x.Id};").ToArray());

            var s1Preparation = "";
            if (!string.IsNullOrEmpty(s0Preparation))
                s1Preparation = "local RTObj={};" + s0Preparation;

            // Values are inserted as their ToString text, so a cached value must already read as a
            // Lua expression; the runtimeObj entry is left out.
            s1Preparation += String.Join("", wvReObj.RuntimeVars.Where(x => !(x.Typ == ObjType.CuSTbl) && !(x.Typ == ObjType.RuntimeObjOnCache)).Select(x => $"local {x.Name}={x.Value?.ToString()};").ToArray());
            try
            {
                var s1Prep = System.Text.Encoding.UTF8.GetBytes(s1Preparation);

                wvReObj.LuaEngine.RunBrarariaScript(
                BuildFinalJScript(ref s1Prep, ref currentTriggerScript, isMainScript: true, createNewLuaEngineForEachScriptAndExtendScriptWithCallGcCollect));

            }
            catch (MoonSharp.Interpreter.ScriptRuntimeException e)
            {
                wvReObj.ScriptError = true;
                // When the MoonSharp error wraps an inner exception, that exception's message and
                // stack trace are used instead of the wrapper's.
                if (e.InnerException != null)
                {
                    wvReObj.ScriptErrorMessage = e.InnerException.Message;
                    Debugger.WriteLine("LuaScript LuaException StackTrace:{0}", e.InnerException.StackTrace);
                }
                else
                {
                    wvReObj.ScriptErrorMessage = e.Message;
                    Debugger.WriteLine("LuaScript LuaException StackTrace:{0}", e.StackTrace);
                }

                // On failure, tables whose reference counter is above 1 have their row snapshots
                // restored before they are released.
                wvReObj.DisposeRuntimeVars(hasScriptException: true);
            }
            catch (Exception e)
            {
                wvReObj.ScriptError = true;
                wvReObj.ScriptErrorMessage = e.Message;
                wvReObj.DisposeRuntimeVars(hasScriptException: true);
                Debugger.WriteLine("LuaScript Exception StackTrace:{0}", e.StackTrace);
            }

            try
            {
                // The stored error is rethrown only after cleanup. The finally releases the
                // registry on success; on failure it makes a second pass that finds the list
                // already null and only collects dead keys.
                if (wvReObj.ScriptError)
                    throw new ScriptException(wvReObj.ScriptErrorMessage);
            }
            finally
            {
                wvReObj.DisposeRuntimeVars(hasScriptException: false);
            }

        }



        /// <summary>
        /// Produces "local runningFN = function() " + preamble + body + "\nend; runningFN(); ", so
        /// the preamble's locals exist only inside that call. The newline keeps a trailing line
        /// comment in the body from swallowing "end". collectgarbage('collect') is appended only
        /// for a main script with the long-time flag set.
        /// </summary>
        private static byte[] BuildFinalJScript(ref byte[] runtimeObjects, ref byte[] sourceScript, bool isMainScript, bool createNewLuaEngineForEachScriptAndExtendScriptWithCallGcCollect)
        {
            var b1Script = "local runningFN = function() ";
            var b2Script = "\nend; runningFN(); ";

            string gcScript = "";
            return System.Text.Encoding.UTF8.GetBytes(b1Script)
                    .Concat(runtimeObjects).Concat(sourceScript)
                    .Concat(System.Text.Encoding.UTF8.GetBytes(b2Script + (isMainScript ? gcScript + ((createNewLuaEngineForEachScriptAndExtendScriptWithCallGcCollect) ? "collectgarbage('collect');" : "") : ""))).ToArray();
        }
    }

    public static class ModifyLuaScriptExecuteBehavior
    {
        public static bool CreateNewLuaEngineForEachScriptAndExtendScriptWithCallGcCollect = true;
        public static bool SuppressCreateNewLuaEngineForEachScriptAndExtendScriptWithCallGcCollectForOnAfterGetRecord = true;

        /// <summary>
        /// Replaces the shared engine immediately after disposing the old one, so any globals
        /// defined in the old engine are lost.
        /// </summary>
        public static void CreateNewLuaEngine()
        {
            BrarariaScriptInstance.BrarariaScriptRegisteredObjects.LuaEngine?.Dispose();
            BrarariaScriptInstance.BrarariaScriptRegisteredObjects.LuaEngine = new TL.LuaCore.LuaCore().GetLuaCore();
        }
    }
    /// <summary>
    /// Single shared state for script runs: the engine, the nesting flag, the last error, and the
    /// runtime variables injected into the next script.
    /// </summary>
    class BrarariaScriptRegisterObj
    {
        public TL.LuaCore.Lua LuaEngine { get; set; }

        public bool TriggerScriptIsInProgress { get; set; }

        public bool EnvironmentIsLoaded { get; set; }

        public bool ScriptError { get; set; }

        public string ScriptErrorMessage { get; set; }

        public List<SQLite.RuntimeVars> RuntimeVars { get; set; }

        /// <summary>
        /// Releases every UITable in the list unless it is flagged KeepInMem, then clears the list
        /// and sets it to null. On a script exception, a table with a reference counter above 1
        /// first gets its row snapshot restored. Dead engine keys are collected even when the list
        /// was already null.
        /// </summary>
        public void DisposeRuntimeVars(bool hasScriptException)
        {
            if (RuntimeVars != null)
            {
                lock (RuntimeVars)
                {
                    foreach (var @var in RuntimeVars)
                    {
                        var uiTable = @var.Value as LannoVex.UI.UITable;
                        if (uiTable != null)
                        {
                            if (hasScriptException && uiTable.GetReferenceCounter() > 1)
                            {
                                //in einem UITable steht in der row evtl. schon was, was in der Action noch gar nicht gesetzt werden sollte
                                uiTable.RestoreRowSnapshot();
                            }
                            if (!@var.KeepInMem)
                            {
                                uiTable.Dispose(true);
                            }
                        }
                    }
                    RuntimeVars.Clear();
                    RuntimeVars = null;
                }
            }

            LuaEngine?.CollectDeadKeys();
        }
    }

    class BrarariaScriptInstance
    {
        internal static BrarariaScriptRegisterObj BrarariaScriptRegisteredObjects;

        /// <summary>
        /// The static constructor creates the single shared registry, so
        /// BrarariaScriptRegisteredObjects is non-null by the first access.
        /// </summary>
        static BrarariaScriptInstance()
        {
            if (BrarariaScriptRegisteredObjects == null)
            {
                BrarariaScriptRegisteredObjects = new BrarariaScriptRegisterObj();
            }
        }
    }
}
