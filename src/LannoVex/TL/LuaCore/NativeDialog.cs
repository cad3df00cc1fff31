using System;
using System.Threading.Tasks;
using LannoVex.Helper;

namespace LannoVex.TL.LuaCore
{
    /// <summary>
    /// MESSAGE, CONFIRM, ERROR and STRMENU. The dialogs go to the UI through LSGUIControllerBridge
    /// and the script waits until the user has answered.
    /// </summary>
    class NativeDialog
    {
        /// <summary>
        /// MESSAGE(text, ...): %1..%10 in text are replaced by the values, as in STRSUBSTNO.
        /// </summary>
        public static void Message(string text, string value1, string value2, string value3, string value4, string value5,
            string value6, string value7, string value8, string value9, string value10)
        {
            var message = SetFilterHelper.NavSubStringNo(text, value1, value2, value3, value4, value5, value6, value7, value8, value9, value10);
            WaitForAnswer(result => LSGUIControllerBridge.Instance.SendModalMessageDialog(message, result));
        }

        /// <summary>
        /// CONFIRM(question, ...): true when the user answers yes.
        /// </summary>
        public static bool Confirm(string question, string value1, string value2, string value3, string value4, string value5,
            string value6, string value7, string value8, string value9, string value10)
        {
            var text = SetFilterHelper.NavSubStringNo(question, value1, value2, value3, value4, value5, value6, value7, value8, value9, value10);
            Debugger.WriteLine(LoggingType.ScriptEngineConfirmEntryPoint, "CONFIRM:{0}", text);
            return WaitForAnswer(result => LSGUIControllerBridge.Instance.SendConfirmDialog(text, result)) is bool answer && answer;
        }

        /// <summary>
        /// ERROR(text): ends the script with text as error message.
        /// </summary>
        public static void Error(string text)
        {
            throw new ScriptException(text);
        }

        /// <summary>
        /// STRMENU(options, default): options separated by commas; returns the chosen option's
        /// number (1-based, 0 = cancelled).
        /// </summary>
        public static int StringMenu(string options, int standardChoice)
        {
            Debugger.WriteLine(LoggingType.ScriptEngineStringMenuEntryPoint, "STRMENU:{0}", options);
            return Convert.ToInt32(WaitForAnswer(result => LSGUIControllerBridge.Instance.SendStringMenuDialog(options, standardChoice, result)));
        }

        private static object WaitForAnswer(Action<PromptResult> send)
        {
            var tcs = new TaskCompletionSource<object>();
            send(new PromptResult { SetResult = o => tcs.TrySetResult(o) });
            return tcs.Task.Result;
        }
    }
}
