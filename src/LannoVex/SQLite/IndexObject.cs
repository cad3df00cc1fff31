/*
 * Describes an index by its name, its uniqueness and an array of column names.
 */
namespace LannoVex.SQLite
{
    internal class IndexObject
    {
        public string Name { get; set; }
        public bool IsUnique { get; set; }

        public string[] ColumnNames { get; set; }
    }
}
