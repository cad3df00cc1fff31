/*
 * Holds option captions per language: each language code and ID carries a list that maps integer
 * option values to caption text.
 */
using System.Collections.Generic;

namespace LannoVex.SQLite
{
    internal class OptionMLCaption
    {
        public string langauageCode { get; set; }
        public int langID { get; set; }

        public List<OptionValues> optionMapping { get; set; }
    }

    internal class OptionValues
    {
        public int intValue { get; set; }
        public string caption { get; set; }
    }
}
