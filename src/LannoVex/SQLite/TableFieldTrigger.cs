/*
 * Holds the OnValidate trigger text attached to a column definition.
 */
namespace LannoVex.SQLite
{
    internal class TableFieldTrigger
    {
        public string OnValidate { get; set; }

    }
}
