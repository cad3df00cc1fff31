using System;
using MoonSharp.Interpreter;

namespace LannoVex.TL.LuaCore
{
    /// <summary>
    /// Derives from Script but runs everything through the separate ScriptEngine instance; globals
    /// set on this object itself never reach scripts run by RunBrarariaScript.
    /// </summary>
    class Lua : Script, IDisposable
    {
        public Script ScriptEngine { get; }
        bool _isDisposed;

        public Lua()
        {
            ScriptEngine = new Script();
        }

        /// <summary>
        /// Runs at most once; it empties the globals table so native delegates and userdata held
        /// there are released, and any exception is swallowed so disposal never throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_isDisposed)
                    return;
                _isDisposed = true;
                if (ScriptEngine?.Globals == null)
                    return;

                ScriptEngine.Globals.CollectDeadKeys();
                ScriptEngine.Globals.Clear();
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception)
            {
            }
        }

        public void CollectDeadKeys()
        {
            ScriptEngine?.Globals?.CollectDeadKeys();
        }

        /// <summary>
        /// Logs the script, then runs the raw bytes through the engine and returns the value from
        /// its top-level chunk.
        /// </summary>
        public DynValue RunBrarariaScript(byte[] script)
        {
            Debugger.WriteLine(LoggingType.ScriptEngineRunScript, script);
            using (var stream = new System.IO.MemoryStream(script))
                return ScriptEngine.DoStream(stream);
        }
    }
}
