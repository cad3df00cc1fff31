/*
 * Provides an empty Init and TranslateConstant, which ignores Id and returns a fixed text. With
 * arguments, the params array becomes string.Format's argument list, so only the first argument
 * appears: ("x", 5, 6) gives "test to:5".
 */
using MoonSharp.Interpreter;
using LannoVex.TL;
using LannoVex.BL;
using LannoVex.DL;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using LannoVex.SQLite;
using LannoVex.FileManager;
using LannoVex.TaskManagement.Helper;
using LannoVex.Package_Management.Sub_Processes;
using LannoVex.internalTable;
using LannoVex.Helper;
using LannoVex.RemoteManager.HttpConnector;

namespace LannoVex.UI
{
    public class UIStaticTextConstant
    {
        public static void Init()
        {
        }

        public static string TranslateConstant(string Id, params object[] args)
        {
            if (args.Length == 0)
            {
                return "test to";
            }
            else
            {
                return string.Format("test to:{0}", args);
            }
        }
    }
}
