using System;
using System.Threading.Tasks;
using LannoVex.UI;

namespace LannoVex.TL.LuaCore
{
    /// <summary>
    /// Page commands of the scripts (PAGE_OPEN, PAGE, ...). They are handed to the UI through
    /// LSGUIControllerBridge; the UI answers through RequestResult.
    /// </summary>
    class NativePage
    {
        /// <summary>
        /// PAGE_OPEN(pageCode[, pageTable[, srcTable[, asPopup]]]): the tables are kept beyond the
        /// end of the script run, because the new page goes on using them.
        /// </summary>
        public static bool Open(string pageCode, object pageTable = null, object srcTable = null, bool asPopup = false)
        {
            if (string.IsNullOrEmpty(pageCode))
                throw new ScriptException("PageCode cannot be empty");

            var page = pageTable as UITable;
            var src = srcTable as UITable;
            LuaRecord.KeepInMemory(page);
            LuaRecord.KeepInMemory(src);

            if (!LSGUIControllerBridge.Instance.DeactivateGuiPageRequest)
                LSGUIControllerBridge.Instance.SendOpenPageRequest(pageCode, page, src, null, asPopup);
            return true;
        }

        /// <summary>
        /// PAGE_OPENPREPARE(pageCode, pageTableId, srcTableId, asPopup): PAGE_OPEN for tables given
        /// by their ids (RTObj.CurrSTblId, ...; 0 = none). Returns the page table id.
        /// </summary>
        public static int OpenPrepare(string pageCode, int pageTableId, int srcTableId, int asPopup)
        {
            Open(pageCode, LuaRecord.nRecord(pageTableId), LuaRecord.nRecord(srcTableId), asPopup != 0);
            return pageTableId;
        }

        /// <summary>
        /// PAGE_EXISTPREPAREFN(pageCode, pageTableId, srcTableId): true when the page is defined
        /// and the given table ids (0 = none) belong to tables in memory.
        /// </summary>
        public static bool ExistPrepare(string pageCode, int pageTableId, int srcTableId)
        {
            if (string.IsNullOrEmpty(pageCode))
                return false;

            using (var pages = new UITable("ACF Brararia Page"))
            {
                if (!pages.GET(pageCode.ToUpper()))
                    return false;
            }

            return TableIsInMemory(pageTableId) && TableIsInMemory(srcTableId);
        }

        private static bool TableIsInMemory(int tableId)
        {
            if (tableId == 0)
                return true;
            try
            {
                return !string.IsNullOrEmpty(LuaRecord.nRecord(tableId)?.GetTableName());
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// PAGE(command, ...): a page command (PageScriptCallParameter) for the active page; waits
        /// for the UI's answer. An Exception as answer is thrown into the script.
        /// </summary>
        public static object Page(string command, object parm0, object parm1, object parm2, object parm3,
            object parm4, object parm5, object parm6, object parm7, object parm8)
        {
            if (string.IsNullOrEmpty(command))
                throw new ScriptException("PAGE: command cannot be empty");

            Debugger.WriteLine(LoggingType.ScriptEngineFunctionEntryPoint, "PAGE:{0}", command);
            var result = PageTask(command, parm0, parm1, parm2, parm3, parm4, parm5, parm6, parm7, parm8).Result;
            if (result is Exception e)
                throw e;
            return result;
        }

        /// <summary>
        /// Sends the command to the UI and returns a task that completes when the UI sets the
        /// result. With page requests deactivated or no UI listening it completes at once with null.
        /// </summary>
        public static Task<object> PageTask(string command, object parm0 = null, object parm1 = null, object parm2 = null,
            object parm3 = null, object parm4 = null, object parm5 = null, object parm6 = null, object parm7 = null, object parm8 = null)
        {
            if (LSGUIControllerBridge.Instance.DeactivateGuiPageRequest || !LSGUIControllerBridge.Instance.GUIDirectGETUIEventIsBounded)
                return Task.FromResult<object>(null);

            var tcs = new TaskCompletionSource<object>();
            var result = new RequestResult { SetResult = o => tcs.TrySetResult(o) };
            LSGUIControllerBridge.Instance.SendPageRequest(result, command, parm0, parm1, parm2, parm3, parm4, parm5, parm6, parm7, parm8);
            return tcs.Task;
        }
    }
}
