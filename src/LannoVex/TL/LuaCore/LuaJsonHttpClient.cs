/*
 * Offers a static factory that builds a new JsonHttpClient for the given URL on each call and
 * keeps no state of its own.
 */
using LannoVex.TL.LuaCore;
using MoonSharp.Interpreter;
using LannoVex;
using LannoVex.TL;
using System.ComponentModel.Design;
using LannoVex.UI;
using MoonSharp.Interpreter.Debugging;
using MoonSharp.Interpreter.Loaders;

namespace LannoVex.TL.LuaCore
{
    public class LuaJsonHttpClient
    {
        public static JsonHttpClient HttpClient(string url)
        {
            return new JsonHttpClient(url);
        }
    }
}
