/*
 * Pairs a page command kind (open, close or go home) with the action to run for it.
 */
using System;

namespace EldeNo.Model
{
    internal class LuaPageGeneralCommand
    {
        internal enum PageCommandTypes
        {
            Open,
            Close,
            GoHome
        }

        public PageCommandTypes PageCommandType { get; set; }
        public Action ToDo { get; set; }
    }
}
