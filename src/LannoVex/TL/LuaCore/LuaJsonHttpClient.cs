using LannoVex.TL.LuaCore;
using MoonSharp.Interpreter;
using LannoVex;
using Android.Graphics;
using LannoVex.TL.DOC.WORD;
using LannoVex.TL;
using System.ComponentModel.Design;
using LannoVex.UI;
using MoonSharp.Interpreter.Debugging;
using Xfinium.Pdf.Actions;
using MoonSharp.Interpreter.Loaders;

namespace LannoVex.TL.LuaCore
{
    public class LuaJsonHttpClient
    {
        /// <summary>
        /// Gives Lua scripts a static factory, so a script can create a JSON HTTP client for the
        /// given URL.
        /// </summary>
        public static JsonHttpClient HttpClient(string url)
        {
            return new JsonHttpClient(url);
        }
    }
}
