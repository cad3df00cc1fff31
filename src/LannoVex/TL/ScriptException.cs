using System;

namespace LannoVex
{
    /// <summary>
    /// Raised for script-engine faults and for errors a script raises itself, so callers catch one
    /// exception type; the message is the one shown to the user.
    /// </summary>
    public class ScriptException : Exception
    {
        public ScriptException(string message) : base(message)
        {
        }

        public ScriptException(Exception innerException) : base(innerException?.Message, innerException)
        {
        }
    }
}
