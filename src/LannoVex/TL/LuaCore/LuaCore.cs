/*
 * Builds the scripting environment handed to Lua scripts. It creates a Lua wrapper, registers CLR
 * types with MoonSharp's UserData so scripts can hold instances and call their members, and binds
 * uppercase global names to delegates over static host helpers for dialogs, dates, formatting,
 * database, sync, pages and downloads. Everything is bound on the wrapper's ScriptEngine, the
 * Script that RunBrarariaScript executes, so scripts run through GetLuaCore().ScriptEngine see
 * these globals. UserData registration goes into MoonSharp's static registry and applies to every
 * Script in the process, while the globals belong to this one engine.
 */
using LannoVex.UI;
using MoonSharp.Interpreter;
using System;

namespace LannoVex.TL.LuaCore
{
    internal class LuaCore
    {
        /// <summary>
        /// Assigned in the constructor. Its Dispose clears the engine's globals, removing every
        /// binding made here.
        /// </summary>
        readonly Lua _lua;

        internal LuaCore()
        {
            if (_lua != null)
            {
                _lua?.Dispose();
                _lua = null;
                return;
            }

            try
            {
                // Created first so the globals table exists when the bindings below run.
                _lua = new Lua();

                // Registration lets values of these types cross into scripts as userdata whose
                // public members scripts can call; a new type passed to or returned from a bound
                // function needs its own line here.
                UserData.RegisterType<DateTime>();
                UserData.RegisterType<UITable>();
                UserData.RegisterType<NUITable>();
                UserData.RegisterType<Record>();
                UserData.RegisterType<LuaRecord>();
                UserData.RegisterType<DateTime>();
                UserData.RegisterType<byte[]>();
                // The PDF document, graphics, image and barcode classes are each registered
                // separately so scripts can build documents and call members of each specific
                // barcode class.
                UserData.RegisterType<Xfinium.Pdf.PdfFixedDocument>();
                UserData.RegisterType<Xfinium.Pdf.PdfPage>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfImage>();
                UserData.RegisterType<Xfinium.Pdf.PdfPageCollection>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfPageGraphics>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfStandardFont>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfRgbColor>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfBrush>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfPngImage>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfJpegImage>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfGraphics>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfBarcodeTextPosition>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfBarcode>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfCode39Barcode>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfCode128ABarcode>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfCode128BBarcode>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfEan13Barcode>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfEan8Barcode>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfIsbnBarcode>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfIssnBarcode>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfUpcaBarcode>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfUpceBarcode>();
                UserData.RegisterType<Xfinium.Pdf.Graphics.PdfQrBarcode>();
                UserData.RegisterType<System.IO.MemoryStream>();
                UserData.RegisterType<BrarariaEmail>();
                // Exposes the public chained setters and request methods of JsonHttpClient
                // instances to scripts; its private properties stay out of reach.
                UserData.RegisterType<JsonHttpClient>();

                // These two globals hold methods looked up by name string, so renaming the target
                // method is not caught at compile time. The Lua names also differ from the C#
                // method names.
                _lua.ScriptEngine.Globals["JsonHttpClient"] = typeof(LuaJsonHttpClient).GetMethod("HttpClient");
                _lua.ScriptEngine.Globals["Record"] = typeof(LuaRecord).GetMethod("nRecord");
                // The remaining globals are typed delegates. MoonSharp converts Lua arguments to
                // the delegate's parameter types on each call, and the delegate types here must
                // match the helpers' signatures for this file to compile.
                _lua.ScriptEngine.Globals["Debug"] = new Func<string, object, object>(NativeDebug.Debug);
                // The long run of object parameters lets scripts pass a string followed by up to
                // ten substitution values; GETTEXT below has the same shape.
                _lua.ScriptEngine.Globals["STRSUBSTNO"] = new Func<string, object, object, object, object, object, object, object, object, object, object, object>(NativeString.StSubStNo);
                _lua.ScriptEngine.Globals["FORMAT"] = new Func<object, string, string>(NativeFormat.Format);
                _lua.ScriptEngine.Globals["STRINGTOHEX"] = new Func<string, string>(NativeFormat.StringToHex);
                _lua.ScriptEngine.Globals["HEXTOSTRING"] = new Func<string, string>(NativeFormat.HexToString);
                _lua.ScriptEngine.Globals["GETTEXT"] = new Func<string, object, object, object, object, object, object, object, object, object, object, object>(NativeString.GetText);
                // Same pattern with strings: a message plus up to ten values. CONFIRM below takes
                // the same arguments and returns a bool.
                _lua.ScriptEngine.Globals["MESSAGE"] = new Action<string, string, string, string, string, string, string, string, string, string, string> (NativeDialog.Message);
                _lua.ScriptEngine.Globals["CONFIRM"] = new Func<string, string, string, string, string, string, string, string, string, string, string, bool>(NativeDialog.Confirm);
                _lua.ScriptEngine.Globals["ERROR"] = new Action<string>(NativeDialog.Error);
                _lua.ScriptEngine.Globals["STRMENU"] = new Func<string, int, int>(NativeDialog.StringMenu);
                _lua.ScriptEngine.Globals["TODAY"] = new Func<DateTime>(NativeDateTimeHelper.Today);
                _lua.ScriptEngine.Globals["WORKDATE"] = new Func<string, DateTime>(NativeDateTimeHelper.WorkDate);
                _lua.ScriptEngine.Globals["TIME"] = new Func<DateTime>(NativeDateTimeHelper.Time);
                _lua.ScriptEngine.Globals["CURRENTDATETIME"] = new Func<DateTime>(NativeDateTimeHelper.CurrentDatetime);
                _lua.ScriptEngine.Globals["DT2DATE"] = new Func<DateTime, DateTime>(NativeDateTimeHelper.Dt2Date);
                _lua.ScriptEngine.Globals["DT2TIME"] = new Func<DateTime, DateTime>(NativeDateTimeHelper.Dt2Time);
                _lua.ScriptEngine.Globals["DATE2DMY"] = new Func<DateTime, int, int>(NativeDateTimeHelper.Date2DMY);
                _lua.ScriptEngine.Globals["DATE2DWY"] = new Func<DateTime, int, int>(NativeDateTimeHelper.Date2DWY);
                _lua.ScriptEngine.Globals["CREATEDATETIME"] = new Func<DateTime, DateTime, DateTime>(NativeDateTimeHelper.CreateDateTime);
                _lua.ScriptEngine.Globals["CREATEDATE"] = new Func<int, int, int, DateTime>(NativeDateTimeHelper.CreateDate);
                _lua.ScriptEngine.Globals["CREATETIME"] = new Func<int, int, int, DateTime>(NativeDateTimeHelper.CreateTime);
                _lua.ScriptEngine.Globals["CHANGEDATE"] = new Func<DateTime, int, int, int, DateTime>(NativeDateTimeHelper.ChangeDate);
                _lua.ScriptEngine.Globals["CHANGETIME"] = new Func<DateTime, int, int, int, DateTime>(NativeDateTimeHelper.ChangeTime);
                _lua.ScriptEngine.Globals["CHANGEDATETIME"] = new Func<DateTime, int, int, int, int, int, int, DateTime>(NativeDateTimeHelper.ChangeDateTime);
                _lua.ScriptEngine.Globals["DATEDIFF"] = new Func<DateTime, DateTime, int, double>(NativeDateTimeHelper.DateDiff);
                _lua.ScriptEngine.Globals["TIMEDIFF"] = new Func<DateTime, DateTime, int, double>(NativeDateTimeHelper.TimeDiff);
                _lua.ScriptEngine.Globals["DATETIMEDIFF"] = new Func<DateTime, DateTime, int, double>(NativeDateTimeHelper.DateTimeDiff);
                // The script-facing names differ from the helpers they call; ANVEOUSERID and
                // ANVEOUSERDEVICEID map to BrarariaUserId and BrarariaUserDeviceId, so search both
                // sides when renaming.
                _lua.ScriptEngine.Globals["ANVEOUSERID"] = new Func<string>(NativeDb.BrarariaUserId);
                _lua.ScriptEngine.Globals["DEVICEID"] = new Func<string>(NativeDb.DeviceId);
                _lua.ScriptEngine.Globals["ANVEOUSERDEVICEID"] = new Func<string>(NativeDb.BrarariaUserDeviceId);
                _lua.ScriptEngine.Globals["GLOBALLANGUAGE"] = new Func<int>(NativeDb.GlobalLanguage);
                _lua.ScriptEngine.Globals["SETGLOBALLANGUAGE"] = new Func<int, int>(NativeDb.SetGlobalLanguage);
                _lua.ScriptEngine.Globals["GLOBALLANGUAGECODE"] = new Func<string>(NativeDb.GetGlobalLanguageCode);
                _lua.ScriptEngine.Globals["SETGLOBALLANGUAGECODE"] = new Func<string, string>(NativeDb.SetGlobalLanguageCode);
                _lua.ScriptEngine.Globals["COMPANYNAME"] = new Func<string>(NativeDb.CompanyName);
                _lua.ScriptEngine.Globals["GETOSNAME"] = new Func<string>(NativeDb.GetPlatformName);
                _lua.ScriptEngine.Globals["GETLASTSUCCESSSYNC"] = new Func<DateTime>(NativeDb.GetLastSuccessSync);
                _lua.ScriptEngine.Globals["GETLASTSYNCCOMP"] = new Func<DateTime>(NativeDb.GetLastSyncCompleteDateTime);
                _lua.ScriptEngine.Globals["CHECKTABLEEXIST"] = new Func<string, bool>(NativeDb.CheckTableExist);
                // PAGE_OPEN returns a bool; PAGE takes a page name plus up to nine values and
                // returns one object.
                _lua.ScriptEngine.Globals["PAGE_OPEN"] = new Func<string, object, object, bool, bool>(NativePage.Open);
                _lua.ScriptEngine.Globals["PAGE_OPENPREPARE"] = new Func<string, int, int, int, int>(NativePage.OpenPrepare);
                _lua.ScriptEngine.Globals["PAGE_EXISTPREPAREFN"] = new Func<string, int, int, bool>(NativePage.ExistPrepare);
                _lua.ScriptEngine.Globals["PAGE"] = new Func<string, object, object, object, 
                    object, object, object, object, object, object, object>(NativePage.Page);
                // SYNC_DB, AUTOSEND, RESET_DB and GO_OFFLINE are Actions, so scripts get no return
                // value from them.
                _lua.ScriptEngine.Globals["SYNC_DB"] = new Action<string, string, string, string, string>(NativeDb.SyncDb);                
                _lua.ScriptEngine.Globals["AUTOSEND"] = new Action<bool, int, string>(NativeDb.AutoSend);
                _lua.ScriptEngine.Globals["RESET_DB"] = new Action<string, string>(NativeDb.ResetDb);
                _lua.ScriptEngine.Globals["GO_OFFLINE"] = new Action(NativeDb.GO_OFFLINE);
                _lua.ScriptEngine.Globals["ACTIVATE_SQLITEPERFORMANCELOGGING"] = new Action(SQlitePerformance.ActivateSqLitePerformanceLogging);
                _lua.ScriptEngine.Globals["DEACTIVATE_SQLITEPERFORMANCELOGGING"] = new Action(SQlitePerformance.DeactivateSqLitePerformanceLogging);
                _lua.ScriptEngine.Globals["GETOPENSENDDATACOUNT"] = new Func<int>(NativeDb.GetOpenSendingTasksCount);
                // ADL_START and ADL_STOP return nothing, ADL_RESET returns a bool, and the two
                // count functions return ints that scripts can poll.
                _lua.ScriptEngine.Globals["ADL_START"] = new Action(AsyncDownloadHelper.StartAsyncDownload);
                _lua.ScriptEngine.Globals["ADL_STOP"] = new Action(AsyncDownloadHelper.StopAsyncDownload);
                _lua.ScriptEngine.Globals["ADL_RESET"] = new Func<bool>(AsyncDownloadHelper.ResetAllDownloads);
                _lua.ScriptEngine.Globals["ADL_COUNTOPENTASK"] = new Func<int>(AsyncDownloadHelper.GetOpenDownloadCount);
                _lua.ScriptEngine.Globals["ADL_COUNTFAILURETASK"] = new Func<int>(AsyncDownloadHelper.GetFailureDownloadCount);
                // The Base64 helpers come in text and byte-array pairs. Because byte[] is
                // registered above, scripts can hold GETBYTESFROMBASE64 results and pass them back
                // to GETBASE64FROMBYTES.
                _lua.ScriptEngine.Globals["GETTEXTFROMBASE64"] = new Func<string, string>(NativeFormat.GetTextFromBase64);
                _lua.ScriptEngine.Globals["GETBASE64FROMTEXT"] = new Func<string, string>(NativeFormat.GetBase64FromText);
                _lua.ScriptEngine.Globals["GETBYTESFROMBASE64"] = new Func<string, byte[]>(NativeFormat.GetBytesFromBase64);
                _lua.ScriptEngine.Globals["GETBASE64FROMBYTES"] = new Func<byte[], string>(NativeFormat.GetBase64FromBytes);

                // A local function lets the delegate be built without a separate host class;
                // scripts calling ISCLASSIC() get true.
                bool IsClassic()
                {
                    return true;
                }

                _lua.ScriptEngine.Globals["ISCLASSIC"] = new Func<bool>(IsClassic);
            }
            catch (Exception e)
            {
                // Wraps any failure from type registration or binding, so constructor callers
                // handle one exception type and never receive a partly set-up instance.
                throw new ScriptException(e);
            }
        }

        /// <summary>
        /// Returns the same wrapper on every call; scripts should run through its ScriptEngine,
        /// which holds all the globals bound in the constructor.
        /// </summary>
        public Lua GetLuaCore()
        {
            return _lua;
        }
    }
}
